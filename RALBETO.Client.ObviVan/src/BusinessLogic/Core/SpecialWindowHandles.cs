/*
 * Win32 window-ordering handle values (the HWND_* constants), plus WINPOS, which holds a window's
 * size and position as doubles.
 */
namespace RALBETO.Client.ObviVan.BusinessLogic.Core {
    public enum SpecialWindowHandles {
        HWND_TOP = 0,
        HWND_BOTTOM = 1,
        HWND_TOPMOST = -1,
        HWND_NOTOPMOST = -2
    }

    public struct WINPOS {
        public double Height;
        public double Width;
        public double X;
        public double Y;
    }
}
