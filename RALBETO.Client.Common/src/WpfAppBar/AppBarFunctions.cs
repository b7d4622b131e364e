/*
 * Keeps one record per docked window in a static dictionary, created on first lookup from the
 * window's style, resize mode, topmost flag, position and size at that moment. SetAppBar registers
 * the window with the shell once (ABM_NEW plus a hook on its HwndSource), removes its border and
 * places it through ABSetPos. The hook calls ABSetPos again whenever the shell reports a position
 * change. Docking to None unregisters the window and puts back the recorded values. Every call
 * touches Window members and the shared dictionary, so calls belong on the window's UI thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using RALBETO.Client.Common.WpfAppBar.Interop;

namespace RALBETO.Client.Common.WpfAppBar.Interop
{
    /// <summary>Screen edge a window docks to as an application bar (shell ABE_* values).</summary>
    public enum ABEdge
    {
        /// <summary>
        /// Only the top and bottom shell edges exist here; ABSetPos treats every edge other than
        /// Top as the bottom.
        /// </summary>
        Top = 1,
        Bottom = 3,
        /// <summary>
        /// None takes the value 4 from the member before it; SetAppBar returns before None can
        /// reach the shell.
        /// </summary>
        None
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// Message codes passed as dwMessage to SHAppBarMessage: register, unregister, propose a
        /// rectangle, reserve it.
        /// </summary>
        public const int ABM_NEW = 0;
        public const int ABM_REMOVE = 1;
        public const int ABM_QUERYPOS = 2;
        public const int ABM_SETPOS = 3;
        /// <summary>
        /// Notification code the shell puts in wParam of the registered callback message when bars
        /// or the taskbar move.
        /// </summary>
        public const int ABN_POSCHANGED = 1;

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Laid out in field order to match the shell's structure; cbSize must hold its byte size,
        /// which NewData fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uCallbackMessage;
            public int uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        [DllImport("shell32.dll")]
        public static extern UIntPtr SHAppBarMessage(int dwMessage, ref APPBARDATA pData);

        /// <summary>
        /// Returns the same message number for the same string in every process, so repeated
        /// registrations get one id.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string msg);
    }
}

namespace RALBETO.Client.Common.WpfAppBar
{
    /// <summary>
    /// Docks a WPF window to a screen edge through the shell's application-bar messages, so the
    /// desktop's work area leaves room for it; ABEdge.None gives the space back and restores the
    /// window's earlier style, size and position.
    /// </summary>
    public static class AppBarFunctions
    {
        /// <summary>
        /// Per-window state: shell registration, the last requested edge and child element used for
        /// re-placement, and the values RestoreWindow puts back.
        /// </summary>
        private class RegisterInfo
        {
            /// <summary>
            /// Message number from RegisterWindowMessage; it is 0 until the window is registered,
            /// and WndProc compares incoming messages with it.
            /// </summary>
            public int CallbackId;
            public bool IsRegistered;
            public Window Window;
            public ABEdge Edge;
            public FrameworkElement ChildElement;
            public WindowStyle OriginalStyle;
            /// <summary>
            /// Recorded once, when GetRegisterInfo first sees the window, and reused by every later
            /// restore, because entries stay in the dictionary.
            /// </summary>
            public Point OriginalPosition;
            public Size OriginalSize;
            public ResizeMode OriginalResizeMode;
            public bool OriginalTopmost;

            /// <summary>
            /// On a position change this re-runs ABSetPos with the stored edge and child element
            /// and marks the message handled; every other message passes through untouched.
            /// </summary>
            public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
            {
                if (msg == CallbackId && wParam.ToInt32() == NativeMethods.ABN_POSCHANGED)
                {
                    ABSetPos(Edge, Window, ChildElement);
                    handled = true;
                }
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Keyed by window instance; entries are never removed, so a window keeps its record and
        /// first-seen values after docking to None.
        /// </summary>
        private static readonly Dictionary<Window, RegisterInfo> RegisteredWindows = new Dictionary<Window, RegisterInfo>();

        private static RegisterInfo GetRegisterInfo(Window appbarWindow)
        {
            RegisterInfo reg;
            if (!RegisteredWindows.TryGetValue(appbarWindow, out reg))
            {
                // Edge starts at Top, but SetAppBar overwrites it straight away; the size comes
                // from ActualWidth and ActualHeight, the laid-out size.
                reg = new RegisterInfo
                {
                    CallbackId = 0,
                    Window = appbarWindow,
                    IsRegistered = false,
                    Edge = ABEdge.Top,
                    OriginalStyle = appbarWindow.WindowStyle,
                    OriginalPosition = new Point(appbarWindow.Left, appbarWindow.Top),
                    OriginalSize = new Size(appbarWindow.ActualWidth, appbarWindow.ActualHeight),
                    OriginalResizeMode = appbarWindow.ResizeMode,
                    OriginalTopmost = appbarWindow.Topmost
                };
                RegisteredWindows.Add(appbarWindow, reg);
            }
            return reg;
        }

        private static void RestoreWindow(Window appbarWindow)
        {
            var info = GetRegisterInfo(appbarWindow);
            appbarWindow.WindowStyle = info.OriginalStyle;
            appbarWindow.ResizeMode = info.OriginalResizeMode;
            appbarWindow.Topmost = info.OriginalTopmost;
            appbarWindow.Left = info.OriginalPosition.X;
            appbarWindow.Top = info.OriginalPosition.Y;
            // Position and size return to the values from the first lookup, not to those before
            // any later docking.
            appbarWindow.Width = info.OriginalSize.Width;
            appbarWindow.Height = info.OriginalSize.Height;
        }

        public static void SetAppBar(Window appbarWindow, ABEdge edge, FrameworkElement childElement = null, bool topMost = true)
        {
            // Stored before the None check, so the hook re-places the window with the latest
            // request.
            var info = GetRegisterInfo(appbarWindow);
            info.Edge = edge;
            info.ChildElement = childElement;

            // Reads the window handle through WindowInteropHelper, so calls belong after the
            // window has one; before that the handle is zero.
            var abd = NewData(appbarWindow);

            if (edge == ABEdge.None)
            {
                // Only a registered window is removed from the shell; docking to None twice simply
                // restores the window again.
                if (info.IsRegistered)
                {
                    NativeMethods.SHAppBarMessage(NativeMethods.ABM_REMOVE, ref abd);
                    info.IsRegistered = false;
                }
                RestoreWindow(appbarWindow);
                return;
            }

            // Registration happens once per window; later calls with another edge only re-place
            // it.
            if (!info.IsRegistered)
            {
                info.IsRegistered = true;
                info.CallbackId = NativeMethods.RegisterWindowMessage("AppBarMessage");
                // The shell sends its notifications for this bar as this message number, which
                // WndProc listens for.
                abd.uCallbackMessage = info.CallbackId;
                NativeMethods.SHAppBarMessage(NativeMethods.ABM_NEW, ref abd);

                // Without this hook the window would keep its old rectangle when the taskbar or
                // another bar moves.
                var source = HwndSource.FromHwnd(abd.hWnd);
                if (source != null) source.AddHook(info.WndProc);
            }

            // A borderless, non-resizable window fills exactly the rectangle that ABSetPos
            // assigns.
            appbarWindow.WindowStyle = WindowStyle.None;
            appbarWindow.ResizeMode = ResizeMode.NoResize;
            appbarWindow.Topmost = topMost;

            ABSetPos(info.Edge, appbarWindow, childElement);
        }

        /// <summary>
        /// A fresh structure for each call, with only its size and the window handle set; callers
        /// fill in the edge, rectangle or callback id.
        /// </summary>
        private static NativeMethods.APPBARDATA NewData(Window appbarWindow)
        {
            var abd = new NativeMethods.APPBARDATA();
            abd.cbSize = Marshal.SizeOf(abd);
            abd.hWnd = new WindowInteropHelper(appbarWindow).Handle;
            return abd;
        }

        /// <summary>
        /// Asks the shell for the rectangle on the edge (sized from the window, or from the child
        /// element when one is given), reserves it and moves the window there. The move runs at
        /// ApplicationIdle priority so the shell has finished re-laying the work area first.
        /// </summary>
        private static void ABSetPos(ABEdge edge, Window appbarWindow, FrameworkElement childElement)
        {
            var barData = NewData(appbarWindow);
            barData.uEdge = (int)edge;

            // The shell works in device pixels; WPF sizes are in 1/96 inch units.
            var toPixel = new Matrix(1, 0, 0, 1, 0, 0);
            // Without a presentation source the identity matrix stays, so WPF units pass as pixels
            // unchanged.
            var source = PresentationSource.FromVisual(appbarWindow);
            if (source != null && source.CompositionTarget != null) toPixel = source.CompositionTarget.TransformToDevice;

            // Only the height of this size is used, because the bar spans the work area's full
            // width; at 150% scaling, for example, a 40-unit high window becomes 60 pixels.
            var sizeInPixels = childElement == null
                                   ? toPixel.Transform(new Vector(appbarWindow.ActualWidth, appbarWindow.ActualHeight))
                                   : toPixel.Transform(new Vector(childElement.ActualWidth, childElement.ActualHeight));
            // SystemParameters.WorkArea is the primary display's work area in WPF units, so the
            // bar lies on that display.
            var actualWorkArea = SystemParameters.WorkArea;
            var workTopLeft = toPixel.Transform(new Point(actualWorkArea.Left, actualWorkArea.Top));
            var workBottomRight = toPixel.Transform(new Point(actualWorkArea.Right, actualWorkArea.Bottom));

            // The int casts truncate these edges, while the bar's far edge is rounded; at 150% a
            // 1280 by 680 work area gives 0 to 1920 across, a 60-pixel Top bar 0 to 60, a Bottom
            // bar 960 to 1020.
            barData.rc.left = (int)workTopLeft.X;
            barData.rc.right = (int)workBottomRight.X;
            if (edge == ABEdge.Top)
            {
                barData.rc.top = (int)workTopLeft.Y;
                barData.rc.bottom = (int)Math.Round(workTopLeft.Y + sizeInPixels.Y);
            }
            else
            {
                barData.rc.bottom = (int)workBottomRight.Y;
                barData.rc.top = (int)Math.Round(workBottomRight.Y - sizeInPixels.Y);
            }

            // QUERYPOS lets the shell shrink the proposal to avoid the taskbar and other bars;
            // SETPOS then reserves the possibly adjusted rectangle in barData.rc, which the rest
            // of the method reads.
            NativeMethods.SHAppBarMessage(NativeMethods.ABM_QUERYPOS, ref barData);
            NativeMethods.SHAppBarMessage(NativeMethods.ABM_SETPOS, ref barData);

            // Matrix is a struct, so inverting the copy leaves toPixel intact; in the example a
            // 960-pixel top and a 60-pixel height map back to 640 and 40 units.
            var fromPixel = toPixel;
            fromPixel.Invert();
            var location = fromPixel.Transform(new Point(barData.rc.left, barData.rc.top));
            var dimension = fromPixel.Transform(new Vector(barData.rc.right - barData.rc.left, barData.rc.bottom - barData.rc.top));
            var rect = new Rect(location, new Size(dimension.X, dimension.Y));

            // The rectangle is computed now, but the window takes it only when the dispatcher
            // reaches idle, after this method has returned.
            appbarWindow.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                appbarWindow.Width = rect.Width;
                appbarWindow.Height = rect.Height;
                appbarWindow.Top = rect.Top;
                appbarWindow.Left = rect.Left;
            }));
        }
    }
}
