/*
 * Shows one renderer as a WPF user control bound to a RendererViewModel, and drives the animations
 * around it. The view model's current track picks which of four controller panels is visible and
 * how wide the two grid columns are. Setting iOrder moves the control to the center or a side
 * level with a storyboard. A short tap raises Selected. The add button starts a chain of Completed
 * handlers that slides the main window's content selector in and animates its list items.
 * Subscriptions to the view model and to child controls are made in Loaded and undone in Unloaded,
 * which only the context constructor hooks up. Static fields are shared by every instance.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MediaController.Views.Renderer;
using MediaController.ViewModels;
using MediaController.ViewUtils;
using MediaController.Common;
using MediaController.Utils;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace MediaController.Views.DeviceControl
{
    /// <summary>
    /// Interaction logic for DeviceControl.xaml
    /// </summary>
    public partial class DeviceControl : UserControl
    {
        /// <summary>
        /// Bubbling event that ancestors can handle through the ToCenterAnimationCompleted CLR
        /// event below.
        /// </summary>
        public static readonly RoutedEvent ToCenterAnimationCompletedEvent = EventManager.RegisterRoutedEvent(
        "ToCenterAnimationCompleted",RoutingStrategy.Bubble,typeof(RoutedEventHandler),typeof(DeviceControl));
        /// <summary>
        /// Bubbling event raised by DeviceControl_MouseLeftButtonUp when a press and its release
        /// stay within 4 units of each other on both axes.
        /// </summary>
        public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent(
        "Selected",RoutingStrategy.Bubble,typeof(RoutedEventHandler),typeof(DeviceControl));

        public string strUniqName = null;

        /// <summary>
        /// Set by SetCurrentController to the media type whose panel it made visible. A null track
        /// or a FOLDER track leaves the previous value in place.
        /// </summary>
        public MEDIATYPE currentState = MEDIATYPE.NONE;

        /// <summary>
        /// The values peak at index 2, the same slot as iCenterRenderer, and fall off symmetrically
        /// on both sides.
        /// </summary>
        public static int[] RendererZIndex = { 1, 2, 3, 2, 1 };

        /// <summary>
        /// The change callback is empty, so setting DeviceControlState only stores the value for
        /// bindings and triggers.
        /// </summary>
        public static DependencyProperty DeviceControlStateProperty = DependencyProperty.Register(
                "DeviceControlState",
                typeof(DEVICECONTROLSTATE),
                typeof(DeviceControl),
                new PropertyMetadata((s,e)=>{
                })
                );

        /// <summary>
        /// The context from the constructor or SetDataContext. DeviceControl_Loaded assigns it
        /// again as DataContext and subscribes to it, and DeviceControl_Unloaded unsubscribes only
        /// when it is non-null.
        /// </summary>
        private object _objDContext = null;

        /// <summary>
        /// Backed by iOrderProperty, so each change of value runs OniOrderChanged.
        /// </summary>
        public int iOrder 
        {
            get { return (int)GetValue(iOrderProperty); }
            set { SetValue(iOrderProperty, value); }
        }

        
        private bool _bOperational = false;

        public event RoutedEventHandler ToCenterAnimationCompleted
        {
            add { AddHandler(ToCenterAnimationCompletedEvent, value); }
            remove { RemoveHandler(ToCenterAnimationCompletedEvent, value); }
        }

        public event RoutedEventHandler Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }
        private int _iOrder = 9999;
        /// <summary>
        /// Order slot that counts as the center. OniOrderChanged measures every control's distance
        /// from it to choose a storyboard. Because it is static, changing it affects all instances.
        /// </summary>
        public static int iCenterRenderer = 2;

        /// <summary>
        /// No default value is given, so the default is 0. Setting iOrder to 0 on a fresh control
        /// does not run OniOrderChanged, because the callback fires only on an actual change.
        /// </summary>
        public static readonly DependencyProperty iOrderProperty
            = DependencyProperty.Register(
                                          name: "iOrder",
                                          propertyType: typeof(int),
                                          ownerType: typeof(DeviceControl),
                                          typeMetadata: new FrameworkPropertyMetadata(OniOrderChanged)
                                         );

        /// <summary>
        /// Static and shared by all instances. Each OniOrderChanged call overwrites it with the
        /// storyboard it looked up.
        /// </summary>
        static Storyboard stb;

        /// <summary>
        /// Sets only the local flag. Unlike OniOrderChanged, it neither updates the view model's
        /// IsCenter nor starts an animation.
        /// </summary>
        public void SetCenter()
        {
            isCenter = true;
        }

        public void SetCenter(bool b)
        {
            isCenter = b;
        }

        /// <summary>
        /// Static flag that becomes true the first time the app resource MarginValue is written.
        /// After that, LastKeyFrames skips the write. No shown code sets it back to false.
        /// </summary>
        public static bool IsFirstMarginAnimation = false;

        public DEVICECONTROLSTATE DeviceControlState
        {
            get { return (DEVICECONTROLSTATE)GetValue(DeviceControlStateProperty); }
            set { SetValue(DeviceControlStateProperty, value); }
        }

        /// <summary>
        /// Kept as a field so aniShowContentSelector_Completed can detach from the same instance
        /// that KeyFrames_Completed created.
        /// </summary>
        private ThicknessAnimation aniShowContentSelector;

        public override void OnApplyTemplate()
        {
         
        }

        private void btnAddContent_Click(object sender, RoutedEventArgs e)
        {
             
        }

        /// <summary>
        /// Does not set DataContext, so the control inherits it from its parent in the element
        /// tree.
        /// </summary>
        public DeviceControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loaded and Unloaded are hooked only in this constructor, so the event wiring in
        /// DeviceControl_Loaded depends on it.
        /// </summary>
        public DeviceControl(object context)
        {
            InitializeComponent();

             // Subscribing to the view model waits until Loaded. Before that, only DataContext is
             // set.
             _objDContext = context;
            DataContext = context;
            this.Loaded += this.DeviceControl_Loaded;
            this.Unloaded += this.DeviceControl_Unloaded;
        }

        /// <summary>
        /// Depth-first search of the visual tree. It returns o itself if o is a ScrollViewer,
        /// otherwise the first one found among its descendants, and null when o is null or nothing
        /// matches. The tree is only filled in after the template is applied, so before loading
        /// this can return null.
        /// </summary>
        private ScrollViewer GetScrollViewer(DependencyObject o)
        {
            if (o == null) return null;

            if (o is ScrollViewer)
            { return o as ScrollViewer; }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);

                var result = GetScrollViewer(child);
                if (result != null) return result;
            }
            return null;
        }

        public bool Operational
        {
            get { return _bOperational; }
            set { _bOperational = value; }
        }

        /// <summary>
        /// A null context leaves the current DataContext and controllers unchanged. While the
        /// control is loaded, the PropertyChanged subscription moves to the new view model.
        /// </summary>
        public void SetDataContext(object context)
        {
            _objDContext = context;
            if (_objDContext != null)
            {
                // Detaches from the old view model before the swap, so the old one stops calling
                // Device_PropertyChanged on this control.
                if (this.IsLoaded)
                    (this.DataContext as RendererViewModel).PropertyChanged -= Device_PropertyChanged;
                this.DataContext = _objDContext;
                if (this.IsLoaded)
                    (this.DataContext as RendererViewModel).PropertyChanged += Device_PropertyChanged;
                // Brings the visible panel and the column widths in line with the new view model's
                // current track.
                this.SetCurrentController();
            }
                
        }

        private bool bDown;
        private Point ptDown;

        /// <summary>
        /// Animates both columns over 0.3 s from their current widths to star ratios. For example,
        /// (0.4, 0.6) gives the left column 40% and the right 60%, while (1, 0) gives the whole
        /// width to the left. The clone copies the duration. BeginAnimation replaces any animation
        /// already running on each column.
        /// </summary>
        private void RearrangeColumnDefinition(double leftRatio, double rightRatio)
        {
            GridLengthAnimation animation1 = new GridLengthAnimation()
            {
                Duration = TimeSpan.FromSeconds(0.3)
            };
            GridLengthAnimation animation2 = (GridLengthAnimation)animation1.Clone();
            animation1.From = this.colLeft.Width;
            animation2.From = this.colRight.Width;

            animation1.To = new GridLength(leftRatio, GridUnitType.Star);
            animation2.To = new GridLength(rightRatio, GridUnitType.Star);

            colLeft.BeginAnimation(ColumnDefinition.WidthProperty, animation1);
            colRight.BeginAnimation(ColumnDefinition.WidthProperty, animation2);
        }
        /// <summary>
        /// Shows exactly one panel for MUSIC, MOVIE or PHOTO. A FOLDER track, or any type not
        /// listed, leaves the visibility unchanged. This method never makes the LiveTV panel
        /// visible. A null track collapses all four panels. The column widths are recomputed on
        /// every path.
        /// </summary>
        private void SetCurrentController()
        {
            RendererViewModel rvm = this.DataContext as RendererViewModel;
                if (rvm.CurrentTrack != null)
                {
                    switch (rvm.CurrentTrack.MediaType)
                    {
                        case MEDIATYPE.FOLDER: break;
                        case MEDIATYPE.MUSIC:
                        #region MUSIC

                            ui_LiveTVControler.Visibility = System.Windows.Visibility.Collapsed;
                            ui_MovieControler.Visibility = System.Windows.Visibility.Collapsed;
                            ui_MusicControler.Visibility = System.Windows.Visibility.Visible;
                            ui_PhotoControler.Visibility = System.Windows.Visibility.Collapsed;


                            this.currentState = MEDIATYPE.MUSIC;
                        #endregion
                            break;
                        case MEDIATYPE.MOVIE:
                        #region MOVI
                            ui_LiveTVControler.Visibility = System.Windows.Visibility.Collapsed;
                            ui_MovieControler.Visibility = System.Windows.Visibility.Visible;
                            ui_MusicControler.Visibility = System.Windows.Visibility.Collapsed;
                            ui_PhotoControler.Visibility = System.Windows.Visibility.Collapsed;
                            this.currentState = MEDIATYPE.MOVIE;
                        #endregion
                            break;
                        case MEDIATYPE.PHOTO:
                        #region PHOTO
                            ui_LiveTVControler.Visibility = System.Windows.Visibility.Collapsed;
                            ui_MovieControler.Visibility = System.Windows.Visibility.Collapsed;
                            ui_MusicControler.Visibility = System.Windows.Visibility.Collapsed;
                            ui_PhotoControler.Visibility = System.Windows.Visibility.Visible;
                            this.currentState = MEDIATYPE.PHOTO;
                        #endregion
                            break;
                    }
                }
                else
                {
                    this.ui_LiveTVControler.Visibility = System.Windows.Visibility.Collapsed;
                    this.ui_MovieControler.Visibility = System.Windows.Visibility.Collapsed;
                    this.ui_MusicControler.Visibility = System.Windows.Visibility.Collapsed;
                    this.ui_PhotoControler.Visibility = System.Windows.Visibility.Collapsed;
                }
            RearrangeColumnSize();
        }
        /// <summary>
        /// Splits the columns 0.4/0.6 only when all of these hold: the renderer is on or local, it
        /// is the center, it has a track, and the state is not NoMediaPresent. Every other
        /// combination gives (1, 0). For example, a local centered renderer with a track in
        /// NoMediaPresent still gets (1, 0).
        /// </summary>
        private void RearrangeColumnSize()
        {
            RendererViewModel rvm = this.DataContext as RendererViewModel;
            if (rvm.IsRendererOn || rvm.RenderType == RENDERERTYPE.LOCAL)
            {
                if (rvm.IsCenter == true)
                {
                    if (rvm.CurrentTrack != null)
                    {
                        if (rvm.CurrentState != PlayState.NoMediaPresent)
                        {
                            RearrangeColumnDefinition(0.4, 0.6);
                        }
                        else
                        {
                            RearrangeColumnDefinition(1, 0);
                        }
                    }
                    else
                    {
                        RearrangeColumnDefinition(1, 0);
                    }
                }
                else
                {
                    RearrangeColumnDefinition(1, 0);
                }
            }
            else
            {
                if (rvm.IsCenter == true)
                {
                    RearrangeColumnDefinition(1, 0);
                }
                else
                {
                    RearrangeColumnDefinition(1, 0);
                }
            }
        }
        /// <summary>
        /// Reacts to three property names and ignores all others. The strings must match exactly
        /// the names the view model raises.
        /// </summary>
        private void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentTrack")
            {
                SetCurrentController();
            }
            else if (e.PropertyName == "UpdatePlaylistPosition")
            {
                // The view model signals that its playlist position moved, so the list is scrolled
                // to CurrentIndex.
                ScrollToIndex((this.DataContext as RendererViewModel).CurrentIndex);
            }

            else if (e.PropertyName == "VisibilityOffMsg")
            {
                // Only the column split is recomputed here. The visible panel stays the same.
                RearrangeColumnSize();
            }
        }

        /// <summary>
        /// Loaded can fire more than once as the control leaves and re-enters the tree. Every
        /// handler added here has a matching removal in DeviceControl_Unloaded, so the handlers do
        /// not pile up.
        /// </summary>
        private void DeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.addbutton.Click += this.addbutton_Click;

            if (_objDContext != null)
            {
                this.DataContext = _objDContext;
                (this.DataContext as RendererViewModel).PropertyChanged += Device_PropertyChanged;
                this.SetCurrentController();
            }
 
             
            // Preview (tunneling) events reach this control before its children handle the click,
            // so a tap on a child button still counts toward Selected.
            this.PreviewMouseLeftButtonDown += this.DeviceControl_MouseLeftButtonDown;
            this.PreviewMouseLeftButtonUp += this.DeviceControl_MouseLeftButtonUp;

            // All four panels' full-screen buttons share one handler.
            this.ui_MovieControler.ui_btnFullScreen.Click += this.enableFullScreen;
            this.ui_LiveTVControler.ui_btnFullScreen.Click += this.enableFullScreen;
            this.ui_MusicControler.ui_btnFullScreen.Click += this.enableFullScreen;
            this.ui_PhotoControler.ui_btnFullScreen.Click += this.enableFullScreen;

            // Scrolling waits for Loaded because the playlist's ScrollViewer exists only once the
            // visual tree is built.
            if (this.DataContext is RendererViewModel)
            {
                ScrollToIndex((this.DataContext as RendererViewModel).CurrentIndex);
            }
        }

        /// <summary>
        /// Undoes the subscriptions of DeviceControl_Loaded, so a later Loaded does not add them
        /// twice and the view model does not hold on to an unloaded control.
        /// </summary>
        private void DeviceControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.addbutton.Click -= this.addbutton_Click;

            if (_objDContext != null)
                (this.DataContext as RendererViewModel).PropertyChanged -= Device_PropertyChanged;

            this.PreviewMouseLeftButtonDown -= this.DeviceControl_MouseLeftButtonDown;
            this.PreviewMouseLeftButtonUp -= this.DeviceControl_MouseLeftButtonUp;

            this.ui_MovieControler.ui_btnFullScreen.Click -= this.enableFullScreen;
            this.ui_LiveTVControler.ui_btnFullScreen.Click -= this.enableFullScreen;
            this.ui_MusicControler.ui_btnFullScreen.Click -= this.enableFullScreen;
            this.ui_PhotoControler.ui_btnFullScreen.Click -= this.enableFullScreen;
        }

        /// <summary>
        /// Scrolls the playlist's first ScrollViewer to offset index - 1. For example, index 5
        /// gives offset 4. If none is found, nothing happens.
        /// </summary>
        private void ScrollToIndex(int index)
        {
            var sv = GetScrollViewer(this.uC_PlayList.itemsCtrl);
            if (sv != null)
            {
                sv.ScrollToVerticalOffset((double)index-1);
            }
        }

        /// <summary>
        /// Casts the main window to PeakMain and asks it to switch the local player to full mode.
        /// </summary>
        private void enableFullScreen(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as PeakMain).EnableFullModeLocalPlayer();
        }


        /// <summary>
        /// Undoes the look set by addbutton_Click. The scale returns to 1.0, the list and pin fade
        /// back to opacity 1, and the add button's side margins return to 20. ui_tbkRenderer stays
        /// collapsed until the DeviceNameDown storyboard finishes. The handler removes itself, so
        /// repeated calls do not stack subscriptions.
        /// </summary>
        public void hide_ContentListAnimation()
        {

            ((Application.Current.MainWindow as PeakMain).Resources["DeviceNameDown"] as Storyboard).Completed += DeviceControl_Completed;
            ((Application.Current.MainWindow as PeakMain).Resources["DeviceNameDown"] as Storyboard).Begin(Application.Current.MainWindow as PeakMain);

            DoubleAnimationUsingKeyFrames dbKeyframe = new DoubleAnimationUsingKeyFrames();
            SplineDoubleKeyFrame keyframe_1 = new SplineDoubleKeyFrame(1.0, TimeSpan.FromSeconds(0.5), new KeySpline(0.000, 1.000, 1.000, 1.000));
            dbKeyframe.KeyFrames.Add(keyframe_1);

            this.sc_MoveArea.BeginAnimation(ScaleTransform.ScaleXProperty, dbKeyframe);

            // The top area fades back in only when the playlist is not expanded. Otherwise its
            // opacity is left as it is.
            if (this.uC_PlayList.ui_tgbExpandList.IsChecked == false)
            {
                DoubleAnimationUsingKeyFrames topMoveArea_Opacity = new DoubleAnimationUsingKeyFrames();
                SplineDoubleKeyFrame topMoveArea_keyframe_Opacity = new SplineDoubleKeyFrame(1.0, TimeSpan.FromSeconds(0.3), new KeySpline(0.000, 1.000, 1.000, 1.000));
                topMoveArea_Opacity.KeyFrames.Add(topMoveArea_keyframe_Opacity);
                this.stackpanelTopArea.BeginAnimation(UIElement.OpacityProperty, topMoveArea_Opacity);
            }

            this.ui_tbkRenderer.Visibility = System.Windows.Visibility.Collapsed;

            DoubleAnimationUsingKeyFrames dbKeyframe_Opacity = new DoubleAnimationUsingKeyFrames();
            SplineDoubleKeyFrame keyframe_Opacity = new SplineDoubleKeyFrame(1.0, TimeSpan.FromSeconds(0.3), new KeySpline(0.000, 1.000, 1.000, 1.000));
            dbKeyframe_Opacity.KeyFrames.Add(keyframe_Opacity);
            this.list.BeginAnimation(UIElement.OpacityProperty, dbKeyframe_Opacity);
            this.toggleButtonPin.BeginAnimation(UIElement.OpacityProperty, dbKeyframe_Opacity);

            this.addbutton.BeginAnimation(FrameworkElement.MarginProperty, new ThicknessAnimation(new Thickness(20, this.addbutton.Margin.Top, 20, this.addbutton.Margin.Bottom), TimeSpan.FromSeconds(0.3)));
            this.ui_addbuttonContent.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, TimeSpan.FromSeconds(0.3)));
        }

        /// <summary>
        /// Starts the content selector chain. The main window is marked CONTENTSELECTOR,
        /// DeviceNameUp plays, and sc_MoveArea's X scale grows to 1.5 over 0.5 s. When that scale
        /// animation completes, KeyFrames_Completed slides the selector in, and the selector's own
        /// completion runs aniShowContentSelector_Completed. Meanwhile the top area, list and pin
        /// fade to 0 over 0.3 s.
        /// </summary>
        private void addbutton_Click(object sender, RoutedEventArgs e)
        {
            DefineClass.PlaySoundEffect(SOUND_EFFECT.APPMODE_GROW_UP);
            #region ADD_CONTENT_TO_PLATLIST

            (Application.Current.MainWindow as PeakMain).currentState = MAINWINDOWSTATE.CONTENTSELECTOR;
            ((Application.Current.MainWindow as PeakMain).Resources["DeviceNameUp"] as Storyboard).Begin(Application.Current.MainWindow as PeakMain);

            DoubleAnimationUsingKeyFrames dbKeyframe = new DoubleAnimationUsingKeyFrames();
            SplineDoubleKeyFrame keyframe_1 = new SplineDoubleKeyFrame(1.5, TimeSpan.FromSeconds(0.5), new KeySpline(0.000, 1.000, 1.000, 1.000));
            dbKeyframe.KeyFrames.Add(keyframe_1);
            // This handler is the only link to the next step of the chain. Without it, the content
            // selector never appears.
            dbKeyframe.Completed += KeyFrames_Completed;
            this.sc_MoveArea.BeginAnimation(ScaleTransform.ScaleXProperty, dbKeyframe);

            DoubleAnimationUsingKeyFrames dbKeyframe2 = new DoubleAnimationUsingKeyFrames();
            SplineDoubleKeyFrame keyframe_2 = new SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.3), new KeySpline(0.000, 1.000, 1.000, 1.000));
            dbKeyframe2.KeyFrames.Add(keyframe_2);
            this.stackpanelTopArea.BeginAnimation(UIElement.OpacityProperty, dbKeyframe2);

            DoubleAnimationUsingKeyFrames dbKeyframe3 = new DoubleAnimationUsingKeyFrames();
            SplineDoubleKeyFrame keyframe_3 = new SplineDoubleKeyFrame(0, TimeSpan.FromSeconds(0.3), new KeySpline(0.000, 1.000, 1.000, 1.000));
            dbKeyframe3.KeyFrames.Add(keyframe_3);
            this.list.BeginAnimation(UIElement.OpacityProperty, dbKeyframe3);
            this.toggleButtonPin.BeginAnimation(UIElement.OpacityProperty, dbKeyframe3);

            // Keeps the current top and bottom margins and shrinks only the left and right margins
            // to 1.
            this.addbutton.BeginAnimation(FrameworkElement.MarginProperty, new ThicknessAnimation(new Thickness(1, this.addbutton.Margin.Top, 1, this.addbutton.Margin.Bottom), TimeSpan.FromSeconds(0.3)));
            this.ui_addbuttonContent.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, TimeSpan.FromSeconds(0.3)));
            #endregion
        }

        /// <summary>
        /// Removes itself first, so each hide_ContentListAnimation call shows ui_tbkRenderer
        /// exactly once.
        /// </summary>
        private void DeviceControl_Completed(object sender, EventArgs e)
        {
            ((Application.Current.MainWindow as PeakMain).Resources["DeviceNameDown"] as Storyboard).Completed -= DeviceControl_Completed;
            this.ui_tbkRenderer.Visibility = System.Windows.Visibility.Visible;
        }

        
        /// <summary>
        /// Slides the content selector up from one window height below its place. For a window 800
        /// high, the start margin is (0, 800, 0, -800) and the end margin is (0, -60, 0, 0) after
        /// 0.5 s. The start margin is applied before the selector is made visible, so it does not
        /// flash at its final place. A new animation replaces the field on each call.
        /// </summary>
        private void KeyFrames_Completed(object sender, EventArgs e)
        {
            aniShowContentSelector = new ThicknessAnimation();
            aniShowContentSelector.Duration = TimeSpan.FromSeconds(0.5);
            aniShowContentSelector.To = new Thickness(0, -60, 0, 0);
            aniShowContentSelector.From = new Thickness(0, (Application.Current.MainWindow as PeakMain).Height, 0, -(Application.Current.MainWindow as PeakMain).Height);
            (Application.Current.MainWindow as PeakMain).uc_ContentSelector.Margin = (Thickness)aniShowContentSelector.From;
            (Application.Current.MainWindow as PeakMain).uc_ContentSelector.Visibility = System.Windows.Visibility.Visible;
            aniShowContentSelector.Completed += aniShowContentSelector_Completed;
            (Application.Current.MainWindow as PeakMain).uc_ContentSelector.BeginAnimation(FrameworkElement.MarginProperty, aniShowContentSelector);
        }

        /// <summary>
        /// Finds the first StackPanel inside the selector's current list view. With children
        /// present, each child's bottom margin animates to 20 on a staggered schedule. If the panel
        /// exists but has no children and bFolderMotionFlag is false, the MarginValue resource is
        /// set directly. With no StackPanel at all, the list view's own margin animates instead.
        /// </summary>
        private void show_ContentListItemAnimation()
        {
            var currentList = (Application.Current.MainWindow as PeakMain).uc_ContentSelector.GetCurrentListView();

            var stp = Helper.FindChild(currentList, typeof(StackPanel)) as StackPanel;

            double v = 0.3;

            if (stp != null)
            {
                // When bFolderMotionFlag is true and there are no children, iCount is 0, the loop
                // body never runs and LastKeyFrames is not reached.
                if (stp.Children.Count > 0 || PeakMain.bFolderMotionFlag)
                {
                    var iCount = stp.Children.Count;
                   
                    for (int i = 0; i < iCount; i++)
                    {
                        ThicknessAnimationUsingKeyFrames thicknessAnimationUsingKeyFrames = new ThicknessAnimationUsingKeyFrames();
                        if (i == iCount - 1)
                            thicknessAnimationUsingKeyFrames.Completed += LastKeyFrames;
                        // HoldEnd keeps each item's animated margin after its animation ends.
                        thicknessAnimationUsingKeyFrames.FillBehavior = FillBehavior.HoldEnd;
                        SplineThicknessKeyFrame keyframe = new SplineThicknessKeyFrame() { KeyTime = TimeSpan.FromSeconds(1 * v), Value = new Thickness(0, 0, 0, 20), KeySpline = new KeySpline(0.000, 1.000, 1.000, 1.000) };
                        thicknessAnimationUsingKeyFrames.KeyFrames.Add(keyframe);
                        stp.Children[i].BeginAnimation(FrameworkElement.MarginProperty, thicknessAnimationUsingKeyFrames);

                        // Each item finishes 0.2 s after the one before. With three items the key
                        // times are 0.3, 0.5 and 0.7 s, and the last one triggers LastKeyFrames.
                        v = v + 0.2;
                    }
                }
                else
                {
                    IsFirstMarginAnimation = true;
                    (Application.Current as App).Resources["MarginValue"] = new Thickness(0, 0, 0, 20);
                }
            }
            else
            {
                ThicknessAnimationUsingKeyFrames fileAni = new ThicknessAnimationUsingKeyFrames();
                fileAni.Completed += FileKeyFrmaes;
                // With Stop, the margin drops back to its earlier value when the animation ends,
                // so FileKeyFrmaes writes the end value as a local value.
                fileAni.FillBehavior = FillBehavior.Stop;
                SplineThicknessKeyFrame keyframe = new SplineThicknessKeyFrame() { KeyTime = TimeSpan.FromSeconds(0.5), Value = new Thickness(20, 20, 20, 20), KeySpline = new KeySpline(0.000, 1.000, 1.000, 1.000) };
                fileAni.KeyFrames.Add(keyframe);
                currentList.BeginAnimation(Control.MarginProperty, fileAni);
            }
        }

        /// <summary>
        /// Publishes the final item margin as the app resource MarginValue. This happens only the
        /// first time, guarded by the static IsFirstMarginAnimation.
        /// </summary>
        private void LastKeyFrames(object sender, EventArgs e)
        {
            var currentList = (Application.Current.MainWindow as PeakMain).uc_ContentSelector.GetCurrentListView();
            var stp = Helper.FindChild(currentList, typeof(StackPanel)) as StackPanel;

            if (!IsFirstMarginAnimation)
            {
                IsFirstMarginAnimation = true;
                (Application.Current as App).Resources["MarginValue"] = new Thickness(0, 0, 0, 20);
            }
        }

        private void FileKeyFrmaes(object sender, EventArgs e)
        {
            var currentList = (Application.Current.MainWindow as PeakMain).uc_ContentSelector.GetCurrentListView();
            currentList.Margin = new Thickness(20, 20, 20, 20);
        }

        /// <summary>
        /// Last step of the chain. It starts the item animation, detaches itself, fades in the
        /// arrow over 0.2 s and collapses the main window's device selector.
        /// </summary>
        private void aniShowContentSelector_Completed(object sender, EventArgs e)
        {
            show_ContentListItemAnimation();
            aniShowContentSelector.Completed -= aniShowContentSelector_Completed;
            (Application.Current.MainWindow as PeakMain).uc_ContentSelector.ui_ImgArrowDeviceSelector.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, TimeSpan.FromSeconds(0.2)));
            (Application.Current.MainWindow as PeakMain).uc_DeviceSelector.Visibility = System.Windows.Visibility.Collapsed;
            (Application.Current.MainWindow as PeakMain).uc_ContentSelector.Margin = new Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// GetPosition(null) measures relative to the window's root element, so the down and up
        /// points are in the same coordinates even if this control moves.
        /// </summary>
        private void DeviceControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bDown = true;
            ptDown = e.GetPosition(null);
        }
        private void DeviceControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release without a recorded press, such as a press that started outside the
            // control, never raises Selected.
            if (bDown && this.IsInTappedThreshold(ptDown, e.GetPosition(null)))
            {
                this.RaiseEvent(new RoutedEventArgs(SelectedEvent, this));
            }
            bDown = false;
        }

        /// <summary>
        /// A square test, inclusive of the edges. From a press at (100, 100), a release at (104,
        /// 96) passes and a release at (105, 100) fails.
        /// </summary>
        private bool IsInTappedThreshold(Point ptDown, Point ptUp)
        {
            int dist = 4;
            if ((ptUp.X < ptDown.X - dist) ||
                (ptUp.X > ptDown.X + dist) ||
                (ptUp.Y < ptDown.Y - dist) ||
                (ptUp.Y > ptDown.Y + dist))
            {
                return false;
            }
            else return true;
        }
        private void btn_ContentsListClick(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Runs on each change of iOrder. It updates both the view model's IsCenter and the local
        /// flag, then picks a storyboard by distance from iCenterRenderer. With the center at 2,
        /// order 2 gives stbToCenter, 1 or 3 gives stbToLevel1, and anything else gives
        /// stbToLevel2. Before starting the storyboard, its GridLengthAnimation children are
        /// retargeted so they begin at the current column widths.
        /// </summary>
        public static void OniOrderChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DeviceControl deviceControl = obj as DeviceControl;
            if (deviceControl == null) return;

            // Inside the callback, iOrder already holds the new value, so this matches the
            // comparison against newOrder below.
            if(deviceControl.iOrder == iCenterRenderer)
                (deviceControl.DataContext as RendererViewModel).IsCenter = deviceControl.isCenter = true;
            else
                (deviceControl.DataContext as RendererViewModel).IsCenter = deviceControl.isCenter = false;
            
            int newOrder = (int)args.NewValue;

            string strStbName = null;
            if (newOrder == iCenterRenderer)
            {
                strStbName = "stbToCenter";
                stb = (deviceControl.FindResource(strStbName) as Storyboard);
            }
            else if(Math.Abs(newOrder - iCenterRenderer) == 1)
            {
                strStbName = "stbToLevel1";
                stb = (deviceControl.FindResource(strStbName) as Storyboard);
            }
            else
            {
                strStbName = "stbToLevel2";
                stb = (deviceControl.FindResource(strStbName) as Storyboard);
            }

            GridLength curL = deviceControl.colLeft.Width;
            GridLength curR = deviceControl.colRight.Width;
            RendererViewModel rvm = deviceControl.DataContext as RendererViewModel;

            if (stb != null)
            {
                foreach(var t in stb.Children)
                {
                    if(t is GridLengthAnimation)
                    {
                        string strTargetName = Storyboard.GetTargetName((t as GridLengthAnimation));
                        // The default targets are (1, 0). Only a move to the center whose view
                        // model reports CanPlay uses the split 0.4 / 0.6.
                        if(strTargetName.Equals("colLeft"))
                        {
                            (t as GridLengthAnimation).From = curL;
                            (t as GridLengthAnimation).To = new GridLength(1, GridUnitType.Star);
                            if (strStbName.Equals("stbToCenter") && rvm.CanPlay)
                            {
                                (t as GridLengthAnimation).To = new GridLength(0.4, GridUnitType.Star);
                            }
                        }
                        else if(strTargetName.Equals("colRight"))
                        {
                            (t as GridLengthAnimation).From = curR;
                            (t as GridLengthAnimation).To = new GridLength(0, GridUnitType.Star);
                            if (strStbName.Equals("stbToCenter") && rvm.CanPlay)
                            {
                                (t as GridLengthAnimation).To = new GridLength(0.6, GridUnitType.Star);
                            }
                        }
                    }
                }
                stb.Begin();
            }
        }

        /// <summary>
        /// Read-only view of isCenter, which SetCenter and OniOrderChanged write.
        /// </summary>
        public bool bCenter
        {
            get
            {
                return isCenter;
            }
        }
        bool isCenter = false;

        /// <summary>
        /// Forces a synchronous layout pass of this control.
        /// </summary>
        void OnComplete(object sender, EventArgs e)
        {
            this.UpdateLayout();
        }

        DoubleAnimation widthAni;
        /// <summary>
        /// Animates Width over 0.3 s from the current value to newWidth. An Auto (NaN) width starts
        /// at 0, so SetWidth(300) on an auto-sized control goes from 0 to 300. FillBehavior.Stop
        /// removes the animated value at the end, so widthAni_Completed stores the target as the
        /// local Width to keep it.
        /// </summary>
        public void SetWidth(double newWidth)
        {
            widthAni = new DoubleAnimation()
            {
                Duration = TimeSpan.FromSeconds(0.3),
                FillBehavior = FillBehavior.Stop,
            };

            try
            {
                widthAni.From = double.IsNaN(this.Width) ? 0d : this.Width;
            }
            catch(Exception )
            {
                widthAni.From = 0;
            }

            widthAni.To = newWidth;
            widthAni.Completed += widthAni_Completed;
            this.BeginAnimation(FrameworkElement.WidthProperty, widthAni);
        }

        /// <summary>
        /// Reads the target from the widthAni field, which a later SetWidth call replaces.
        /// </summary>
        void widthAni_Completed(object sender, EventArgs e)
        {
            widthAni.Completed -= widthAni_Completed;

            this.Width = (double)widthAni.To;
        }
    }
}
