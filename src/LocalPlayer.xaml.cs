/*
 * Hosts a shared MediaElement in a full-mode player view and moves it between the music, movie and
 * photo sub-players as the bound view model's current track changes type. EnableFullMode must run
 * first: it stores the element and view model, subscribes to PropertyChanged and picks a
 * sub-player. DisableFullMode detaches the element, unsubscribes and hands control back to the
 * main window. A fit-to-screen pair saves the main window's state and max size, turns it into a
 * borderless window maximized to its monitor through Win32 calls, and later restores it.
 * Controller overlays hide after five seconds through a DispatcherTimer, and left clicks either
 * toggle them or, on a double click, ask the main window to switch full mode.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using MediaController.ViewModels;
using MediaController.ViewUtils;
using MediaController.Common;
using MediaController.Views;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace MediaController
{
    public partial class LocalPlayer : UserControl
    {
        public MediaElement managedMediaElement;
        RendererViewModel _rvm;
        /// <summary>
        /// Window state captured by FitToScreen and put back by RestoreScreen; wMaxWidth and
        /// wMaxHeight hold the max size that is saved and restored the same way.
        /// </summary>
        WindowState winStateBeforeFitToScreen;
        /// <summary>
        /// True between FitToScreen and RestoreScreen; it decides whether the return button leaves
        /// fit-to-screen or leaves full mode.
        /// </summary>
        bool bFittedToScreen = false;
        double wMaxWidth;
        double wMaxHeight;
        /// <summary>
        /// Time of the previous left click. It starts at the default DateTime, so the first click
        /// can never count as the second half of a double click.
        /// </summary>
        DateTime _lastClick;
        /// <summary>
        /// Set when a click completes a double click, so that an immediately following quick click
        /// starts a new pair instead of toggling again.
        /// </summary>
        bool _doubleclickHandled = false;
        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);

        [DllImport("user32.dll")]
        public static extern bool GetMonitorInfo(HandleRef hmonitor, [In, Out] MONITORINFOEX monitorInfo);
        /// <summary>
        /// Win32 flag asking MonitorFromWindow to return the nearest monitor when the window lies
        /// on none.
        /// </summary>
        private const int MONITOR_DEFAULTTONEAREST = 2;
        public MEDIATYPE currentMediaType
        {
            get
            {
                return _currentMediaType;
            }
            // Moves managedMediaElement into the grid of the sub-player for the new type and shows
            // only that sub-player. For example, going from MUSIC to MOVIE removes the element
            // from the music grid, collapses music and adds the element to the movie grid. FOLDER
            // and UNKNOWN leave the element detached and the visibilities unchanged.
            // managedMediaElement must be set first, and any parent it has is assumed to be a
            // Grid.
            set
            {
                // do nothing, if the current player is aligned with the type
                if (_currentMediaType == value)
                    return;

                // change Media Element's parent first
                if (managedMediaElement.Parent != null) ((Grid)managedMediaElement.Parent).Children.Remove(managedMediaElement);

                // show the proper player and attach MediaElement to the player
                switch (value)
                {
                    case MEDIATYPE.MUSIC:
                        localplayerMusic.Visibility = System.Windows.Visibility.Visible;
                        localplayerMovie.Visibility = System.Windows.Visibility.Collapsed;
                        localplayerPhoto.Visibility = System.Windows.Visibility.Collapsed;
                        localplayerMusic.gridContent.Children.Add(managedMediaElement);
                        break;
                    case MEDIATYPE.MOVIE:
                        localplayerMusic.Visibility = System.Windows.Visibility.Collapsed;
                        localplayerMovie.Visibility = System.Windows.Visibility.Visible;
                        localplayerPhoto.Visibility = System.Windows.Visibility.Collapsed;
                        localplayerMovie.gridContent.Children.Add(managedMediaElement);
                        break;
                    case MEDIATYPE.PHOTO:
                        localplayerMusic.Visibility = System.Windows.Visibility.Collapsed;
                        localplayerMovie.Visibility = System.Windows.Visibility.Collapsed;
                        localplayerPhoto.Visibility = System.Windows.Visibility.Visible;
                        localplayerPhoto.gridContent.Children.Add(managedMediaElement);
                        break;
                    case MEDIATYPE.FOLDER:
                    case MEDIATYPE.UNKNOWN:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("value");
                }

                // Stored only after the switch completes, so a value that throws leaves the stored
                // type unchanged.
                _currentMediaType = value;
            }
        }
        
        MEDIATYPE _currentMediaType = MEDIATYPE.UNKNOWN;

        public LocalPlayer()
        {
            InitializeComponent();
            
            Loaded += LocalPlayer_Loaded;
            MouseLeftButtonDown += LocalPlayer_MouseLeftButtonDown;
            PreviewMouseLeftButtonDown += LocalPlayer_PreviewMouseLeftButtonDown;

            // Auto-hide delay for the controller overlays; ShowController and the preview click
            // handler restart it.
            timer.Interval = TimeSpan.FromSeconds(5);
            timer.Tick += timer_Tick;
        }

        private void LocalPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            ui_btnReturn.Click += ui_btnReturn_Click;
            ui_btnFitFull.Click += ui_btnFitFull_Click;
        }

        private void ui_btnFitFull_Click(object sender, RoutedEventArgs e)
        {
            FitToScreen();
        }

        private void ui_btnReturn_Click(object sender, RoutedEventArgs e)
        {
            // The first press only leaves fit-to-screen; pressing again while not fitted stops the
            // auto-hide timer and leaves full mode.
            if (!bFittedToScreen)
            {
                timer.Stop();
                DisableFullMode();
            }
            else
            {
                RestoreScreen();
            }
        }

        /// <summary>
        /// Subscribes to the view model on every call, and DisableFullMode undoes that
        /// subscription. The element must be assigned before currentMediaType is set, because the
        /// setter re-parents it.
        /// </summary>
        public void EnableFullMode(MediaElement element, RendererViewModel rvm)
        {
            this.DataContext = rvm;
            managedMediaElement = element;
            rvm.PropertyChanged += new PropertyChangedEventHandler(rvm_PropertyChanged);

            //for initialViewModel
            if (_rvm == null)
            {
                //music player
                localplayerMusic.DataContext = rvm;
                // The slider helpers and the sub-players' DataContext are set only on the first
                // call, while _rvm is still null; later calls change only this control's
                // DataContext.
                new SliderHeaderControl(localplayerMusic.Slider_TimeControl, null, rvm);
                //movie player
                localplayerMovie.DataContext = rvm;
                new SliderHeaderControl(localplayerMovie.Slider_TimeControl, null, rvm);
                
                //photo player
                localplayerPhoto.DataContext = rvm;
                new SliderHeaderControl(localplayerPhoto.Slider_TimeControl, null, rvm);
            }

            _rvm = rvm;

            // mode conversion and ghost mediaelement removal
            if (_rvm.CurrentTrack != null)
            {
                // With no current track, the type stays UNKNOWN as left by DisableFullMode, so the
                // element stays detached until a CurrentTrack change arrives.
                currentMediaType = _rvm.CurrentTrack.MediaType;
            }

            ui_btnFitFull.Visibility = System.Windows.Visibility.Visible;

            ShowController();
        }

        void rvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a non-null new track switches the sub-player; clearing the track keeps the
            // current one.
            if (e.PropertyName.Equals("CurrentTrack") && _rvm.CurrentTrack != null)
            {
                currentMediaType = _rvm.CurrentTrack.MediaType;
            }
        }

        /// <summary>
        /// Unsubscribes, detaches the element and restores the window if it is fitted, then tells
        /// the main window that full mode has ended.
        /// </summary>
        public void DisableFullMode()
        {
            _rvm.PropertyChanged -= rvm_PropertyChanged;
            if (managedMediaElement != null && managedMediaElement.Parent != null)
                ((Grid)managedMediaElement.Parent).Children.Remove(managedMediaElement);

            if (bFittedToScreen)
            {
                RestoreScreen();
            }

            (Application.Current.MainWindow as PeakMain).DisableFullModeLocalPlayer();

            // Set through the field so the setter is skipped. Without this reset, re-entering with
            // the same media type would hit the setter's early return and leave the element
            // detached.
            _currentMediaType = MEDIATYPE.UNKNOWN;
            managedMediaElement = null;
        }

        /// <summary>
        /// Saves the state and max size that RestoreScreen needs before GoFullscreen overwrites
        /// them.
        /// </summary>
        public void FitToScreen()
        {
            Window wnd = Application.Current.MainWindow;
            this.winStateBeforeFitToScreen = wnd.WindowState;
            this.wMaxWidth = wnd.MaxWidth;
            this.wMaxHeight = wnd.MaxHeight;
            this.ui_btnFitFull.Visibility = System.Windows.Visibility.Collapsed;
            // Dropping to Normal first makes the Maximized assignment in GoFullscreen a real state
            // change, so the window re-maximizes with the new style and limits.
            wnd.WindowState = WindowState.Normal;


            GoFullscreen(wnd);
            bFittedToScreen = true;
        }

        /// <summary>
        /// Puts back the saved max size and window state, but sets the style and resize mode to
        /// fixed values rather than saved ones.
        /// </summary>
        public void RestoreScreen()
        {
            Window wnd = Application.Current.MainWindow;
            wnd.MaxWidth = this.wMaxWidth;
            wnd.MaxHeight = this.wMaxHeight;

            wnd.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
            wnd.WindowState = winStateBeforeFitToScreen;
            wnd.ResizeMode = ResizeMode.CanResize;

            this.ui_btnFitFull.Visibility = Visibility.Visible;
            bFittedToScreen = false;
        }

        /// <summary>
        /// Removes the border and resizing, then caps the window at its monitor's full rectangle
        /// (rcMonitor, not the rcWork work area) and maximizes it.
        /// </summary>
        public static void GoFullscreen(Window window)
        {
            window.WindowStyle = WindowStyle.None;
            window.ResizeMode = ResizeMode.NoResize;
            var interopHelper = new WindowInteropHelper(window);
            var monitor = MonitorFromWindow(interopHelper.Handle, MONITOR_DEFAULTTONEAREST);
            var monitorInfo =  new MONITORINFOEX();
            // cbSize must hold the marshaled size of the structure before GetMonitorInfo fills it.
            monitorInfo.cbSize = Marshal.SizeOf(monitorInfo);

            GetMonitorInfo(new HandleRef(window, monitor), monitorInfo);

            var source = HwndSource.FromHwnd(interopHelper.Handle);
            // Without an HwndSource or a composition target, the method returns with the border
            // already removed but the window not maximized.
            if (source == null) return;
            if (source.CompositionTarget == null) return;
            var matrix = source.CompositionTarget.TransformFromDevice;
            var monitorArea = monitorInfo.rcMonitor;
          
            // rcMonitor is in device pixels and TransformFromDevice converts it to WPF units; for
            // example, a 1920×1080 monitor at 150% scaling yields 1280×720.
            var monitorSize = matrix.Transform(new Point(monitorArea.Right - monitorArea.Left, monitorArea.Bottom - monitorArea.Top));
            window.MaxWidth = monitorSize.X;
            window.MaxHeight = monitorSize.Y;
            window.WindowState =  WindowState.Maximized;
        }

        /// <summary>
        /// Calling Stop and then Start restarts the five-second countdown from zero on every call.
        /// </summary>
        private void ShowController()
        {
            this.ui_ConsoleContol.Visibility = Visibility.Visible;

            localplayerMusic.ShowController();
            localplayerMovie.ShowController();
            localplayerPhoto.ShowController();

            _bShowController = true;
            timer.Stop();
            timer.Start();

        }
        /// <summary>
        /// Because the timer is stopped, a hidden overlay stays hidden until a click shows it
        /// again.
        /// </summary>
        private void HideController()
        {
            this.ui_ConsoleContol.Visibility = Visibility.Collapsed;

            localplayerMusic.HideController();
            localplayerMovie.HideController();
            localplayerPhoto.HideController();

            _bShowController = false;
            timer.Stop();
        }

        /// <summary>
        /// Declared as a class so it is passed by reference. The field order and the 32-character
        /// device name must match the native layout that GetMonitorInfo writes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MONITORINFOEX
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] szDevice;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }


        /// <summary>
        /// Records whether ShowController or HideController ran last; clicks toggle the overlays
        /// based on it.
        /// </summary>
        bool _bShowController = true;
        DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// Each click toggles the overlays, and two clicks less than 0.3 s apart also ask the main
        /// window to convert full mode; Abs is needed because _lastClick lies in the past. Trace:
        /// clicks at 0, 0.2, 0.4 and 0.6 s toggle full mode on the second, reset the flag on the
        /// third and toggle again on the fourth.
        /// </summary>
        private void LocalPlayer_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // do double click for full mode toggle.
            if (Math.Abs(this._lastClick.Subtract(DateTime.Now).TotalSeconds) < 0.3)
            {
                if (this._doubleclickHandled == true)
                {
                    this._doubleclickHandled = false;
                }
                else
                {
                    (Application.Current.MainWindow as PeakMain).ConvertFullMode();
                    this._doubleclickHandled = true;
                };
            }
            else
            {
                this._doubleclickHandled = false;
            }
            this._lastClick = DateTime.Now;

            if (_bShowController)
            {
                this.HideController();
            }
            else
            {
                this.ShowController();
            }
        }

        /// <summary>
        /// Preview runs for clicks anywhere in the control, including on child controls, so any
        /// click while the overlays are visible restarts the hide countdown.
        /// </summary>
        private void LocalPlayer_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_bShowController)
            {
                timer.Stop();
                timer.Start();
            }
        }

        /// <summary>
        /// Fires once per countdown: it hides visible overlays and stops so that it does not
        /// repeat.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (_bShowController)
                this.HideController();
            timer.Stop();
        }
    }
}
