/*
 * Gives a WPF window without system chrome the Win32 behaviour it would otherwise lack.
 * PrepareCustomWindowChrome installs WindowProc on the window's HWND and binds the standard
 * minimize, maximize, restore, close and system-menu commands. WindowProc swallows non-client
 * double-clicks and middle-button presses and passes WM_GETMINMAXINFO to WmGetMinMaxInfo. That
 * method sizes the maximized window to the nearest monitor's work area and asks the Taskbar class,
 * which queries the shell with SHAppBarMessage, whether an auto-hidden taskbar needs a spare
 * pixel. The structs and enums mirror the native Win32 layouts these calls read and write.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace Shared.Helpers
{
    public static partial class WindowHelpers
    {
        /// <summary>
        /// Two ints in sequence, matching the native POINT that MINMAXINFO and MonitorFromPoint
        /// expect.
        /// </summary>
        public struct POINT

        {
            public int x;

            public int y;

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO

        {
            /// <summary>
            /// GetMonitorInfo requires cbSize to hold the structure's size before the call.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));

            public RECT rcMonitor;

            public RECT rcWork;

            public int dwFlags;
        }

        /// <summary>
        /// Describes the main taskbar only; every value is read once in the constructor.
        /// </summary>
        private sealed class Taskbar
        {
            private const string MainTaskbarClass = "Shell_TrayWnd";

            private const string SecondaryTaskbarClass = "Shell_SecondaryTrayWnd";

            public System.Drawing.Rectangle Bounds { get; private set; }

            /// <summary>
            /// When the position query fails, this keeps its default of Left (0), not Unknown, so
            /// callers must check IsValidTaskbar first.
            /// </summary>
            public TaskbarPosition Position { get; private set; }

            public System.Drawing.Point Location => Bounds.Location;

            public System.Drawing.Size Size => Bounds.Size;

            public bool AlwaysOnTop { get; private set; }

            public bool AutoHide { get; private set; }

            public bool MultiTaskBars { get; private set; }

            public bool IsValidTaskbar { get; private set; }

            public Taskbar()
            {
                IntPtr handle = FindWindow(MainTaskbarClass, null);

                // The way we'll get information about the taskbar is
                // by using SHAppBarMessage. This sends an appbar
                // message to the system.
                APPBARDATA pData = new APPBARDATA
                {
                    cbSize = (uint)Marshal.SizeOf(typeof(APPBARDATA)),
                    hWnd = handle
                };

                // First we'll get the position of the taskbar.
                IntPtr result = SHAppBarMessage(ABM.GetTaskbarPos, ref pData);

                // If the result is IntPtr.Zero, the message failed.
                if (result == IntPtr.Zero)
                {
                    IsValidTaskbar = false;
                }
                else
                {
                    // ABE and TaskbarPosition both number Left, Top, Right and Bottom as 0 to 3,
                    // so the cast maps edges directly; for example, uEdge 3 becomes Bottom.
                    Position = (TaskbarPosition)pData.uEdge;
                    Bounds = System.Drawing.Rectangle.FromLTRB(
                        pData.rc.left,
                        pData.rc.top,
                        pData.rc.right,
                        pData.rc.bottom);

                    // We'll now get the state of the taskbar, letting us
                    // know if it's always on top or set to auto-hide.
                    pData.cbSize = (uint)Marshal.SizeOf(typeof(APPBARDATA));
                    result = SHAppBarMessage(ABM.GetState, ref pData);
                    // ABM.GetState returns the flags in the result itself, not in pData.
                    ABS state = (ABS)result.ToInt32();

                    AlwaysOnTop = state.HasFlag(ABS.AlwaysOnTop);
                    AutoHide = state.HasFlag(ABS.Autohide);

                    // There can be multiple taskbars.
                    // We check for a secondary taskbar here.
                    MultiTaskBars = (FindWindow(SecondaryTaskbarClass, null) != IntPtr.Zero);

                    IsValidTaskbar = true;
                }
            }
        }

        /// <summary>
        /// Values match the shell's ABE_ edge codes returned in APPBARDATA.uEdge.
        /// </summary>
        public enum ABE : uint
        {
            Left = 0,
            Top = 1,
            Right = 2,
            Bottom = 3
        }

        /// <summary>
        /// Values match the shell's ABM_ message codes passed to SHAppBarMessage.
        /// </summary>
        public enum ABM : uint
        {
            New = 0,
            Remove = 1,
            QueryPos = 2,
            SetPos = 3,
            GetState = 4,
            GetTaskbarPos = 5,
            Activate = 6,
            GetAutoHideBar = 7,
            SetAutoHideBar = 8,
            WindowPosChanged = 9,
            SetState = 10
        }

        [Flags]
        public enum ABS : uint
        {
            Autohide = 0x1,
            AlwaysOnTop = 0x2
        }

        /// <summary>
        /// cbSize must hold the structure's size for SHAppBarMessage to accept it.
        /// </summary>
        public struct APPBARDATA

        {
            public uint cbSize;

            public IntPtr hWnd;

            public uint uCallbackMessage;

            public ABE uEdge;

            public RECT rc;

            public int lParam;
        }

        /// <summary>
        /// Five POINTs in the same order as the native MINMAXINFO, so it can be copied from and
        /// back to the message's lParam.
        /// </summary>
        private struct MINMAXINFO
        {
            public POINT ptReserved;

            public POINT ptMaxSize;

            public POINT ptMaxPosition;

            public POINT ptMinTrackSize;

            public POINT ptMaxTrackSize;
        }

        public struct RECT

        {
            public int left;

            public int top;

            public int right;

            public int bottom;
        }
        /// <summary>
        /// The order from Left to Bottom must match ABE for the cast in Taskbar.
        /// </summary>
        private enum TaskbarPosition
        {
            Unknown = -1,
            Left,
            Top,
            Right,
            Bottom
        }

        public struct WINDOWPLACEMENT
        {
            public uint length;

            public uint flags;

            public uint showCmd;

            public POINT ptMinPosition;

            public POINT ptMaxPosition;

            public RECT rcNormalPosition;

            public RECT rcDevice;
        }

        private const int SW_SHOWMAXIMIZED = 3;

        private const int SM_CXMAXTRACK = 59;

        private const int SM_CYMAXTRACK = 60;

        private const int WM_MBUTTONDOWN = 519;

        private const int WM_NCLBUTTONDBLCLK = 163;

        private const int WM_GETMINMAXINFO = 0x24;

        private const int MONITOR_DEFAULTTONEAREST = 2;

        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        [DllImport("user32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32")]
        internal static extern IntPtr MonitorFromPoint(POINT pt, int flags);

        [DllImport("user32", SetLastError = true)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("shell32")]
        internal static extern IntPtr SHAppBarMessage(ABM dwMessage, ref APPBARDATA pData);

        [DllImport("user32")]
        internal static extern bool GetWindowPlacement(IntPtr hwnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32")]
        internal static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// For WM_GETMINMAXINFO, handled stays false so the default handling still runs and reads
        /// the limits written into lParam. Setting handled to true for non-client double-clicks and
        /// middle-button presses keeps them from reaching the window.
        /// </summary>
        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_GETMINMAXINFO:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = false;
                    break;
                case WM_NCLBUTTONDBLCLK:
                    handled = true;
                    break;
                case WM_MBUTTONDOWN:
                    handled = true;
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Maximizes a window without system chrome over the work area of its nearest monitor, not
        /// over the taskbar. An auto-hidden taskbar keeps one pixel free on its edge, so it can still
        /// come up.
        /// </summary>
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            // For example, with a monitor at (1920,0)-(3840,1080) and a work area at
            // (1920,0)-(3840,1040), the maximized position is (0,0) and the size is 1920×1040; an
            // auto-hidden top taskbar would change these to (0,1) and 1920×1039.
            var mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            var monitorInfo = new MONITORINFO();
            // If no monitor information is available, the structure is written back unchanged.
            if (monitor != IntPtr.Zero && GetMonitorInfo(monitor, monitorInfo))
            {
                // The maximized position is relative to the monitor's top-left corner.
                RECT work = monitorInfo.rcWork;
                RECT area = monitorInfo.rcMonitor;
                mmi.ptMaxPosition = new POINT(work.left - area.left, work.top - area.top);
                mmi.ptMaxSize = new POINT(work.right - work.left, work.bottom - work.top);

                // The taskbar is queried on every WM_GETMINMAXINFO, so a changed auto-hide setting
                // takes effect on the next maximize.
                var taskbar = new Taskbar();
                if (taskbar.IsValidTaskbar && taskbar.AutoHide)
                {
                    switch (taskbar.Position)
                    {
                        case TaskbarPosition.Left:
                            mmi.ptMaxPosition.x += 1;
                            mmi.ptMaxSize.x -= 1;
                            break;
                        case TaskbarPosition.Top:
                            mmi.ptMaxPosition.y += 1;
                            mmi.ptMaxSize.y -= 1;
                            break;
                        case TaskbarPosition.Right:
                            mmi.ptMaxSize.x -= 1;
                            break;
                        case TaskbarPosition.Bottom:
                            mmi.ptMaxSize.y -= 1;
                            break;
                    }
                }
            }

            // Copies the edited values back into the memory that lParam points to, where the
            // system reads them.
            Marshal.StructureToPtr(mmi, lParam, true);
        }

        public static void PrepareCustomWindowChrome(Window window)
        {
            // The hook needs a real HWND, which exists only once SourceInitialized fires, and is
            // skipped in the designer.
            if (!DesignerProperties.GetIsInDesignMode(window))
            {
                window.SourceInitialized += (sender, args) =>
                {
                    // Handle window size
                    HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(WindowProc);
                };
            }

            // Each binding casts the command parameter to Window, so callers must pass the window
            // to act on as the parameter.
            window.CommandBindings.Add(new CommandBinding(
                SystemCommands.ShowSystemMenuCommand, OnShowSystemMenu));

            window.CommandBindings.Add(new CommandBinding(
                SystemCommands.MinimizeWindowCommand, (s, e) => SystemCommands.MinimizeWindow((Window)e.Parameter)));

            window.CommandBindings.Add(new CommandBinding(
                SystemCommands.MaximizeWindowCommand, (s, e) => SystemCommands.MaximizeWindow((Window)e.Parameter)));

            window.CommandBindings.Add(new CommandBinding(
                SystemCommands.RestoreWindowCommand, (s, e) => SystemCommands.RestoreWindow((Window)e.Parameter)));

            window.CommandBindings.Add(new CommandBinding(
                SystemCommands.CloseWindowCommand, (s, e) => SystemCommands.CloseWindow((Window)e.Parameter)));

            void OnShowSystemMenu(object sender, ExecutedRoutedEventArgs e)
            {
                Window window = (Window)e.Parameter;
                // Opens the system menu 28 units below the window's top-left corner, converted to
                // screen coordinates.
                SystemCommands.ShowSystemMenu(window, window.PointToScreen(new Point(0, 28)));
            }
        }
    }
}
