/*
 * Main window that builds its child views only once a PeakMainViewModel arrives as DataContext,
 * giving each child its matching sub view model. If the window loads before that happens, a
 * loading visual is shown, and the DataContext handler removes it. The refresh button chooses
 * between the device list and the content library depending on which selector is visible. Full
 * mode moves one shared MediaElement between the device preview area and the local player. A
 * window-level KeyDown handler pushes TextBox text to its binding on Return, and closing disposes
 * the view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using MediaController.ViewModels;
using MediaController.ViewUtils;
using MediaController.Views.DeviceControl;
using MediaController.Utils;
using MediaController.Common;
using MediaController.Views.Setting;

namespace MediaController.Views
{
    public partial class PeakMain : Window
    {
        /// <summary>
        /// Guards DataContextChanged so the child views are built once; any later DataContext
        /// change, even to another PeakMainViewModel, is ignored.
        /// </summary>
        private bool _bDataContextInitialized = false;
        /// <summary>
        /// Non-null only while the loading visual is showing, that is, between Loaded and the first
        /// PeakMainViewModel DataContext.
        /// </summary>
        private LoadingPageHelper loadingHelper;

        public DeviceSelector uc_DeviceSelector;
        public ContentSelector uc_ContentSelector;
        public LocalPlayer localPlayer;
        public SettingMain settingMain;
        public GuideMain gMain;

        public MAINWINDOWSTATE currentState;

        /// <summary>
        /// Static, so the flag is shared by every PeakMain instance and can be read without one.
        /// </summary>
        private static Boolean bfoldermotionflag = false;

        public PeakMain()
        {
            InitializeComponent();            

            Loaded += PeakMain_Loaded;
            DataContextChanged += PeakMain_DataContextChanged;
            this.Closing += PeakMain_Closing;
            ui_btnDisplaySleep.Click += ui_btnDisplaySleep_Click;            
            ui_btnRefresh.Click += ui_btnRefresh_Click;
            ui_btnHelp.Click += (v, ee) => ShowGuide();

            // Registered on the window so that KeyDown events bubbling up from any element inside
            // reach TextBox_KeyDown.
            this.AddHandler(
                FrameworkElement.KeyDownEvent,
                new RoutedEventHandler(TextBox_KeyDown));
        }

        private void PeakMain_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!_bDataContextInitialized
                && e.NewValue is PeakMainViewModel)
            {
                _bDataContextInitialized = true;
                // check network
                (this.DataContext as PeakMainViewModel).CheckNetworkConnectivity();

                // Both selectors share gridMain, and the content selector starts collapsed, so the
                // refresh button first sees the device selector as visible.
                uc_DeviceSelector = new DeviceSelector();
                uc_ContentSelector = new ContentSelector();
                uc_DeviceSelector.DataContext = (e.NewValue as PeakMainViewModel).DeviceSelectorViewModel;
                uc_ContentSelector.DataContext = (e.NewValue as PeakMainViewModel).ContentSelectorViewModel;
                uc_ContentSelector.Visibility = Visibility.Collapsed;
                gridMain.Children.Add(uc_DeviceSelector);
                gridMain.Children.Add(uc_ContentSelector);

                // Hidden until full mode is entered; it spans one row and stretches to fill
                // gridLocalPlayer.
                localPlayer = new LocalPlayer();
                localPlayer.Visibility = Visibility.Collapsed;
                Grid.SetRowSpan(localPlayer, 1);
                localPlayer.HorizontalAlignment = HorizontalAlignment.Stretch;
                localPlayer.VerticalAlignment = VerticalAlignment.Stretch;
                gridLocalPlayer.Children.Add(localPlayer);

                settingMain = new SettingMain();
                settingMain.DataContext = (e.NewValue as PeakMainViewModel).SettingsViewModel;
                gridSetting.Children.Add(settingMain);

                gMain = new GuideMain();
                gMain.Width = 940;  gMain.Height = 510;
                gMain.HorizontalAlignment = HorizontalAlignment.Center;
                gMain.VerticalAlignment = VerticalAlignment.Center;
                gridHelp.Children.Add(gMain);

                // Hide the loading visual
                if (loadingHelper != null)
                {
                    // If Loaded ran before the view model arrived, the loading visual is already
                    // up and is stopped here. If the view model came first, Loaded sees the flag
                    // already set and never creates the visual.
                    loadingHelper.Stop();
                    loadingHelper = null;
                }
            }
        }
        /// <summary>
        /// The flag for check folder motion
        /// </summary>
        public static Boolean bFolderMotionFlag
        {
            set
            {
                bfoldermotionflag = value;
            }
            get
            {
                return bfoldermotionflag;
            }
        }

        private void PeakMain_Loaded(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;

            // The loading page is shown only while the children do not exist yet.
            if (!_bDataContextInitialized)
            {
                loadingHelper = new LoadingPageHelper(LayoutRoot);
            }
        }

        private void PeakMain_Closing(object sender, CancelEventArgs e)
        {
            ((PeakMainViewModel)this.DataContext).Dispose();
        }

        private void ui_btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Depends on DataContextChanged having created uc_DeviceSelector before any click.
            if (uc_DeviceSelector.Visibility == Visibility.Visible)
            {
                RefreshDevices();
            }
            else // content
            {
                RefreshAllContents();
            }
        }

        private void RefreshDevices()
        {
            (this.DataContext as PeakMainViewModel).DeviceSelectorViewModel.RefreshDevicesManually();
        }

        private void RefreshAllContents()
        {
            string warningMessage;

            // While library aggregation is running, only a warning is shown. Otherwise the user
            // must press OK before UpdateContents runs; any other result leaves the contents
            // untouched.
            if (LibraryAggregation.Instance.IsProcessing())
            {
                warningMessage = LocalizeResourceManager.GetString("STR_WARNING_UPDATING");
                CommonMessageBox.Show(MsgBoxButtonType.OK, MsgBoxIconType.Warning, warningMessage);
            }
            else
            {
                warningMessage = LocalizeResourceManager.GetString("STR_Z_WARNING_REFRESH_ALL");
                var pressedButton = CommonMessageBox.Show(MsgBoxButtonType.OK | MsgBoxButtonType.CANCEL, MsgBoxIconType.Info, warningMessage);
                if (pressedButton == MsgBoxButtonType.OK)
                {
                    (this.DataContext as PeakMainViewModel).ContentSelectorViewModel.UpdateContents();
                }                
            }       
        }

        private void ui_btnDisplaySleep_Click(object sender, RoutedEventArgs e)
        {
            // Turns the display off (lParam 2 of SC_MONITORPOWER); the next input turns it on again.
            App.Win32.SendMessage(new WindowInteropHelper(this).Handle, App.Win32.WM_SYSCOMMAND, (IntPtr)App.Win32.SC_MONITORPOWER, (IntPtr)2);
        }
        private void ui_btnCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ui_btnMinimizeWindow_Click(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        private void ui_btnMaximizeWindow_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between Maximized and Normal; a minimized window goes to Maximized.
            if (WindowState == WindowState.Maximized)
                WindowState = System.Windows.WindowState.Normal;
            else
                WindowState = System.Windows.WindowState.Maximized;
        }

        /// <summary>
        /// Shows the wait overlay and starts storyboardWait from the window resources;
        /// DisableSandGlass reverses both steps.
        /// </summary>
        public void EnableSandGlass()
        {
            var sb = this.Resources["storyboardWait"] as Storyboard;
            gridWait.Visibility = Visibility.Visible;
            sb.Begin();
        }
        public void DisableSandGlass()
        {
            var sb = this.Resources["storyboardWait"] as Storyboard;
            gridWait.Visibility = Visibility.Collapsed;
            sb.Stop();            
        }

        private MediaElement _mediaelementLocal;
        /// <summary>
        /// One MediaElement, created on first access and then reused; the full-mode methods move
        /// this same element between parents. Manual loaded and unloaded behavior stops WPF from
        /// closing or restarting the media when the element leaves one parent for another. NaN
        /// width and height mean automatic sizing.
        /// </summary>
        public MediaElement mediaelementLocal
        {
            get
            {
                if (_mediaelementLocal == null)
                {
                    _mediaelementLocal = new MediaElement();
                    _mediaelementLocal.LoadedBehavior = MediaState.Manual;
                    _mediaelementLocal.UnloadedBehavior = MediaState.Manual;
                    _mediaelementLocal.Width = Double.NaN;
                    _mediaelementLocal.Height = Double.NaN;
                }
                return _mediaelementLocal;
            }
        }

        /// <summary>
        /// Device control whose preview border hosts mediaelementLocal outside full mode; it must
        /// be assigned before any full-mode method runs.
        /// </summary>
        public DeviceControl.DeviceControl localplaycontentviewer;
        public Boolean isFullMode = false;

        public void ConvertFullMode()
        {
            // The local player's visibility stands for full mode: if it is visible, full mode is
            // left through the player's DisableFullMode, otherwise it is entered.
            if (localPlayer.Visibility == Visibility.Visible)
            {
                localPlayer.DisableFullMode();
            }
            else // disable
            {                
                EnableFullModeLocalPlayer();
            }
        }
        public void EnableFullModeLocalPlayer()
        {
            // Detaches the element first, because a WPF element can have only one visual parent
            // and the player could not host it otherwise.
            this.localplaycontentviewer.contentPreviewer.ui_bdrMediaElementArea.Children.Remove(mediaelementLocal);
            this.localPlayer.EnableFullMode(mediaelementLocal, this.localplaycontentviewer.DataContext as ViewModels.RendererViewModel);
            this.localPlayer.Visibility = System.Windows.Visibility.Visible;
            this.isFullMode = true;
        }
        public void DisableFullModeLocalPlayer()
        {
            // Puts the element back in the preview border and resets visibility and isFullMode, so
            // the next ConvertFullMode call enters full mode again.
            this.localplaycontentviewer.contentPreviewer.ui_bdrMediaElementArea.Children.Add(mediaelementLocal);
            this.localPlayer.Visibility = System.Windows.Visibility.Collapsed;
            this.isFullMode = false;
        }

        public void ShowGuide()
        {
            // The guide always reopens at the summary page, whatever page was last shown.
            gMain.CurrentMode = GuideMode.Summary;
            gridHelp.Visibility = Visibility.Visible;
        }

        public void HideGuide()
        {
            gridHelp.Visibility = Visibility.Collapsed;
        }

        // This is hack code to avoid showing first component as child

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // The returned peer reports no children, so UI automation clients see the window with
            // no child elements.
            return new _FakeWindowsPeer(this);
        }

        private class _FakeWindowsPeer : WindowAutomationPeer
        {
            public _FakeWindowsPeer(Window window)
                : base(window)
            { }

            protected override System.Collections.Generic.List<AutomationPeer> GetChildrenCore()
            {
                return null;
            }
        }

        /// <summary>
        /// The handler receives RoutedEventArgs, so it casts them to KeyEventArgs and the source to
        /// TextBox and ignores anything else. On Return, the Text binding writes its value to the
        /// source, which matters for bindings that do not update on every keystroke.
        /// </summary>
        private void TextBox_KeyDown(object sender, RoutedEventArgs e)
        {
            TextBox textBox = e.OriginalSource as TextBox;
            KeyEventArgs eventArgs = e as KeyEventArgs;

            if ((eventArgs != null) && (eventArgs.Key == Key.Return) && (textBox != null))
            {
                // Update data source only when the user hits Return button
                BindingExpression bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);

                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                }
            }
        }
    }
}
