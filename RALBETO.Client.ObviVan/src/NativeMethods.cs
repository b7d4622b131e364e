using System;
using System.Runtime.InteropServices;

namespace RALBETO.Client.ObviVan {
    /// <summary>
    /// These are the Win32 SW_* show commands passed to ShowWindow. Maximize and ShowMaximized
    /// share the value 3, so either name sends the same command.
    /// </summary>
    internal enum WindowShowStyle : uint {
        /// <summary>Hides the window and activates another window.No activate</summary>
        Hide = 0,

        /// <summary>Activates and displays a window.  If the window is minimized or... ?restored to its original size and position.An application should specify this flag when displaying the window for the first time.No activate</summary>
        ShowNormal = 1,

        /// <summary>Activates the window and displays it as a minimized window.No activate</summary>
        ShowMinimized = 2,

        /// <summary>Maximizes the specified window. Plus activate.</summary>
        ShowMaximized = 3,

        /// <summary>Maximizes the specified window.  Plus activate.</summary>
        Maximize = 3,

        /// <summary>Displays a window in its most recent size and position.  This...The foreground window remains active.No activate</summary>
        ShowNormalNoActivate = 4,

        /// <summary>Activates the window and displays it in its current size and position.</summary>
        Show = 5,

        /// <summary>Minimizes the specified window and activates the next top-level... ?window .No activate</summary>
        Minimize = 6,

        /// <summary>Displays the window as a minimized window.  This value is... ?similar to SW.SHOWMINIMIZED, except the window is not activated.No activate</summary>
        ShowMinNoActivate = 7,

        /// <summary>Displays the window in its current size and position. Plus activate.</summary>
        ShowNoActivate = 8,

        /// <summary>Activates and displays the window.  If the window is minimized or... ?restored to its original size and position.An application should specify this flag when restoring a minimized window.Plus activate.</summary>
        Restore = 9,

        /// <summary>Sets the show state based on the SW_* value specified in the... ?STARTUPINFO structure passed to the CreateProcess function by the program that  started the application.No activate</summary>
        ShowDefault = 10,

        /// <summary>Windows XP SP2 and later. Minimizes a window, even if the thread that owns the window is hung. ...This flag should only be used when minimizing windows from a different thread.No activate</summary>
        ForceMinimized = 11
    }

    /// <summary>
    /// P/Invoke declarations into user32.dll; each BOOL result is marshalled to bool.
    /// </summary>
    public static class NativeMethods {
        #region Methods

        /// <summary>
        /// Returns false when Windows refuses to change the foreground window.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// The result reports whether the window was visible before the call, not whether the call
        /// succeeded.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Bool)]
        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);

        #endregion Methods
    }
}
