using System;
using System.Runtime.InteropServices;

namespace Components.UI.WindowedControls
{
    /// <summary>
    /// Window procedures for HwndSource.AddHook that keep a maximized borderless window to its
    /// monitor: to the work area, so the taskbar shows, or to the monitor's full bounds.
    /// </summary>
    public static class FullscreenUtils
    {
        private const int WM_GETMINMAXINFO = 0x0024;
        private const int MONITOR_DEFAULTTONEAREST = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT { public int X, Y; }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO { public POINT ptReserved, ptMaxSize, ptMaxPosition, ptMinTrackSize, ptMaxTrackSize; }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO { public int cbSize; public RECT rcMonitor, rcWork; public int dwFlags; }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);

        public static IntPtr MaximizedSizeFixWindowProc_ShowTaskbar(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return FitMaximized(hwnd, msg, lParam, true, ref handled);
        }

        public static IntPtr MaximizedSizeFixWindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return FitMaximized(hwnd, msg, lParam, false, ref handled);
        }

        private static IntPtr FitMaximized(IntPtr hwnd, int msg, IntPtr lParam, bool workArea, ref bool handled)
        {
            if (msg != WM_GETMINMAXINFO) return IntPtr.Zero;

            var monitorInfo = new MONITORINFO { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
            if (!GetMonitorInfo(MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST), ref monitorInfo)) return IntPtr.Zero;

            RECT area = workArea ? monitorInfo.rcWork : monitorInfo.rcMonitor;
            RECT monitor = monitorInfo.rcMonitor;
            var info = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            info.ptMaxPosition.X = area.Left - monitor.Left;
            info.ptMaxPosition.Y = area.Top - monitor.Top;
            info.ptMaxSize.X = area.Right - area.Left;
            info.ptMaxSize.Y = area.Bottom - area.Top;
            Marshal.StructureToPtr(info, lParam, true);
            handled = true;
            return IntPtr.Zero;
        }
    }
}
