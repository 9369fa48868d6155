/*
 * Shows a borderless window that covers one screen and cannot be activated by the mouse. The
 * constructors choose a backdrop bitmap and the optional logo or splash overlay.
 * EnableSplashScreen sizes the window to the screen, shows it and brings it to the foreground, and
 * the hook installed in Window_Loaded answers WM_MOUSEACTIVATE with MA_NOACTIVATE. Mouse buttons,
 * F10 and Alt+F4 are swallowed, and PushToTop and PushToBottom change the window's z-order without
 * moving it, resizing it or activating it.
 */
namespace VSE
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Forms = System.Windows.Forms;

    public partial class TricasterSplashWindow : Window
    {
        /// <summary>
        /// Extended-style flag for a window that does not activate, together with the index
        /// GetWindowLong and SetWindowLong use to read and write extended styles.
        /// </summary>
        public const int WS_EX_NOACTIVATE = 0x08000000;
        public const int GWL_EXSTYLE = (-20);

        private const int WM_MOUSEACTIVATE = 0x0021;
        private const int MA_NOACTIVATE = 3;

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Values for the hwndInsertAfter argument of SetWindowPos: HWND_TOPMOST keeps the window
        /// above all windows that are not topmost, and HWND_BOTTOM puts it behind all other
        /// windows.
        /// </summary>
        public const int HWND_TOP = 0;
        public const int HWND_BOTTOM = 1;
        public const int HWND_TOPMOST = -1;
        public const int HWND_NOTOPMOST = -2;

        /// <summary>
        /// Combined in both push methods so that only the z-order changes; the size, the position
        /// and the activation state are kept.
        /// </summary>
        private const UInt32 SWP_NOSIZE = 0x0001;
        private const UInt32 SWP_NOMOVE = 0x0002;
        private const UInt32 SWP_NOACTIVATE = 0x0010;

        [DllImport("user32")]
        private static extern int SetWindowPos(IntPtr hWnd, int hwndInsertAfter, int x, int y, int cx, int cy, uint wFlags);

        public TricasterSplashWindow()
        {
            InitializeComponent();
        }


        /// <summary>
        /// With the icon, the larger bitmap is used and the logo is shown; without it, the tiny
        /// bitmap is used. Freezing makes the bitmap read-only and usable from other threads.
        /// </summary>
        public TricasterSplashWindow(bool showIcon)

        {
            InitializeComponent();
            
            BitmapImage image = null;

            if (showIcon)
            {
                LogoAlpha.Visibility = Visibility.Visible;
                image = new BitmapImage(new Uri("pack://application:,,,/Virtual Set Editor;component/Images/LaunchExternal_Desktop.bmp"));
            }
            else
            {
                image = new BitmapImage(new Uri("pack://application:,,,/Virtual Set Editor;component/Images/LaunchExternal_Desktop_Tiny.bmp"));
            }
            if(image != null)
            {
                image.Freeze();
                Backdrop.Source = image;
                Backdrop.Source.Freeze();
            }
        }


        /// <summary>
        /// The tiny backdrop is used in every case, and the logo and the splash overlay are
        /// switched on independently of each other.
        /// </summary>
        public TricasterSplashWindow(bool showIcon, bool showSplash)
        {
            InitializeComponent();

            BitmapImage image = new BitmapImage(new Uri("pack://application:,,,/Virtual Set Editor;component/Images/LaunchExternal_Desktop_Tiny.bmp"));
            if (image != null)
            {
                image.Freeze();
                Backdrop.Source = image;
                Backdrop.Source.Freeze();
            }

            if (showIcon)
                LogoAlpha.Visibility = Visibility.Visible;

            if (showSplash)
                Splash_Screen.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// The HwndSource exists only once the window has a handle, so the message hook is added
        /// here rather than in a constructor.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowInteropHelper wndHelper = new WindowInteropHelper(this);

            IntPtr hWnd = wndHelper.Handle;
            HwndSource source = HwndSource.FromHwnd(hWnd);

            this.WindowState = WindowState.Normal;

            source.AddHook(new HwndSourceHook(this.WndProc));
        }


        /// <summary>
        /// F10 arrives as Key.System and would activate the menu, and Alt+F4 would close the
        /// window, so marking either as handled stops it.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.System && e.SystemKey == Key.F10)
                e.Handled = true;

            if ((e.Key == Key.System && e.SystemKey == Key.F4 && Keyboard.Modifiers == ModifierKeys.Alt))
                e.Handled = true;
        }


        public static void EnableSplashScreen(TricasterSplashWindow splash, Forms.Screen screen)
        {
            // The window covers the whole screen passed in. The Forms.Screen bounds are device
            // pixels, so they are turned into WPF's device-independent units at the window's
            // scaling first.
            Matrix fromDevice = HwndSource.FromHwnd(new WindowInteropHelper(splash).EnsureHandle()).CompositionTarget.TransformFromDevice;
            Point topLeft = fromDevice.Transform(new Point(screen.Bounds.Left, screen.Bounds.Top));
            // The size goes through the same device-to-DIP matrix as the corner; at 150% scaling a
            // 1920 × 1080 screen becomes 1280 × 720.
            Point size = fromDevice.Transform(new Point(screen.Bounds.Width, screen.Bounds.Height));
            splash.Width = size.X;
            splash.Height = size.Y;
            splash.Left = topLeft.X;
            splash.Top = topLeft.Y;

            // The chrome is removed before Show. SetForegroundWindow then uses the handle made by
            // EnsureHandle to bring the window in front.
            splash.WindowState = WindowState.Normal;
            splash.WindowStyle = WindowStyle.None;
            splash.ResizeMode = ResizeMode.NoResize;

            splash.Show();
            SetForegroundWindow(new WindowInteropHelper(splash).Handle);
        }


        /// <summary>
        /// This handler and the three that follow mark every mouse button event as handled, so
        /// clicks never reach the content of the window.
        /// </summary>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }


        private void Window_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }


        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }


        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }


        /// <summary>
        /// HWND_BOTTOM places the window behind all others.
        /// </summary>
        public void PushToBottom()
        {
            WindowInteropHelper interopHelper = new WindowInteropHelper(this);
            SetWindowPos(interopHelper.Handle, HWND_BOTTOM, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOACTIVATE | SWP_NOMOVE);
        }


        /// <summary>
        /// HWND_TOPMOST keeps the window above every window that is not topmost, and SWP_NOACTIVATE
        /// still keeps the focus where it is.
        /// </summary>
        public void PushToTop()
        {
            WindowInteropHelper interopHelper = new WindowInteropHelper(this);
            SetWindowPos(interopHelper.Handle, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOACTIVATE | SWP_NOMOVE);
        }


        /// <summary>
        /// Any other message returns zero with handled left false, so WPF processes it as usual.
        /// </summary>
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if(msg == WM_MOUSEACTIVATE)
            {
                handled = true;
                return (IntPtr)MA_NOACTIVATE;
            }
            
            return IntPtr.Zero;
        }
    }
}
