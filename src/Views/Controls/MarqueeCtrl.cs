/*
 * Draws a dark rounded strip and, while Enabled is true, moves a green gradient glow across it
 * from left to right and back, mirroring the glow whenever it moves leftward. Turning Enabled on
 * builds the visual tree and starts the animation, and turning it off or unloading the control
 * tears the tree down. Each SizeChanged restarts the animation with sizes taken from the current
 * height and width. The animation drives the nested glow type's Location property, and that
 * property's change callback places the glow on the canvas and sets its direction.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.Windows.Shapes;

namespace MediaController.Views.Controls
{
    class MarqueeCtrl : UserControl
    {
        #region public interface

        /// <summary>
        /// Setting this runs OnEnabledChanged only when the value actually changes, so assigning
        /// true twice does not rebuild the layout or restart the animation.
        /// </summary>
        public bool Enabled
        {
            set
            {
                this.SetValue(EnabledProperty, value);
            }

            get
            {
                return (bool)this.GetValue(EnabledProperty);
            }
        }

        #endregion
        #region static method

        static void OnEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Layout has to be built first, because BeginMarquee returns without doing anything
            // while mc is null.
            if ((bool)args.NewValue)
            {
                (obj as MarqueeCtrl).CreateLayout();
                (obj as MarqueeCtrl).BeginMarquee();
            }
            else
            {
                (obj as MarqueeCtrl).DestroyLayout();
            }
        }

        #endregion

        /// <summary>
        /// Root of the built tree; it is null whenever the layout has been destroyed or not yet
        /// created.
        /// </summary>
        private Canvas canvasRoot;

        /// <summary>
        /// dependency property
        /// </summary>
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.Register("Enabled",
                typeof(bool),
                typeof(MarqueeCtrl),
                new PropertyMetadata(new PropertyChangedCallback(OnEnabledChanged))
                                        { DefaultValue = false }
            );

        public MarqueeCtrl()
        {
            this.Unloaded += new RoutedEventHandler(OnUnLoaded);
            this.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CreateLayout();
        }

        public void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            DestroyLayout();
        }

        /// <summary>
        /// The glow is this many times as wide as the control is high.
        /// </summary>
        private const int widthRatio = 10;
        /// <summary>
        /// Nominal key times are one second per pixel of control width, so this ratio turns a
        /// 400-pixel-wide control into a sweep of 400 / 200 = 2 real seconds each way.
        /// </summary>
        private const int speedRatio = 200;
        /// <summary>
        /// Non-null only while the layout exists, and BeginMarquee uses this as its check that the
        /// marquee is enabled.
        /// </summary>
        private MarqueeCtrl.MargueeContent mc;
        private Border bdr;

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            BeginMarquee();
        }

        private void DestroyLayout()
        {
            // Clearing mc also makes later SizeChanged events do nothing until Enabled is turned
            // on again.
            mc = null;
            bdr = null;
            if (null != canvasRoot)
                canvasRoot.Children.Clear();
            canvasRoot = null;

            this.Content = null;
        }

        private void CreateLayout()
        {
            double width, height;
            // The glow is widthRatio times the control's height, so a 20-pixel-high strip gets a
            // 200-pixel glow. If Enabled turns on before layout, ActualHeight is 0 here, and
            // BeginMarquee sets the size again once SizeChanged reports the laid-out height.
            width = height = this.ActualHeight;
            canvasRoot = new Canvas();

            bdr = new Border()
            {
                Background = new SolidColorBrush(Color.FromRgb(0x5a, 0x56, 0x50)),
                BorderThickness = new Thickness(1, 1, 1, 1),
                CornerRadius = new CornerRadius(3),
                BorderBrush = new SolidColorBrush(Color.FromRgb(0x29, 0x28, 0x24))
            };

            // The background border is bound to the canvas's actual size, so it fills whatever
            // space layout gives the canvas without being resized by hand.
            System.Windows.Data.Binding wb = new System.Windows.Data.Binding()
            {
                Source = canvasRoot,
                Path = new PropertyPath(Canvas.ActualWidthProperty)
            };
            bdr.SetBinding(Border.WidthProperty, wb);
            System.Windows.Data.Binding hb = new System.Windows.Data.Binding()
            {
                Source = canvasRoot,
                Path = new PropertyPath(Canvas.ActualHeightProperty)
            };
            bdr.SetBinding(Border.HeightProperty, hb);
            canvasRoot.Children.Add(bdr);
              
            mc = new MargueeContent() { Width = width * widthRatio, Height = height};
            canvasRoot.Children.Add(mc);

            // The glow starts beyond the left edge and ends beyond the right edge, and clipping
            // hides the parts that lie outside the strip.
            canvasRoot.ClipToBounds = true;

            this.Content = canvasRoot;
        }

        private void BeginMarquee()
        {
            if (null == mc)
                return;
            // The size is refreshed here because CreateLayout took the height at creation time,
            // and layout or a resize may have changed it since.
            mc.Height = this.ActualHeight;
            mc.Width = this.ActualHeight * widthRatio;
            // The frames run from fully off the left edge to fully off the right edge and then
            // hold for 0.1 nominal seconds. With no KeySpline set, each spline frame moves
            // linearly. For a 400x20 control the glow is 200 wide and Location goes from -200 to
            // 600 in 400 nominal seconds.
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
            SplineDoubleKeyFrame frame1 = new SplineDoubleKeyFrame()
            {
                Value = (0 - mc.Width),
                KeyTime = TimeSpan.FromSeconds(0)
            };
            SplineDoubleKeyFrame frame2 = new SplineDoubleKeyFrame()
            {
                Value = (this.ActualWidth + mc.Width),
                KeyTime = TimeSpan.FromSeconds(this.ActualWidth)
            };
            SplineDoubleKeyFrame frame3 = new SplineDoubleKeyFrame()
            {
                Value = (this.ActualWidth + mc.Width),
                KeyTime = TimeSpan.FromSeconds(this.ActualWidth + 0.1)
            };

            animation.KeyFrames.Add(frame1);
            animation.KeyFrames.Add(frame2);
            animation.KeyFrames.Add(frame3);

            // AutoReverse plays the frames backwards, so Location decreases on the return pass,
            // and OnLocationChanged mirrors the glow during that pass.
            animation.AutoReverse = true;
            animation.RepeatBehavior = RepeatBehavior.Forever;
            animation.SpeedRatio = speedRatio;
            // Calling BeginAnimation again on the same property replaces the running animation, so
            // a resize restarts the sweep instead of stacking a second one.
            mc.BeginAnimation(MargueeContent.LocationProperty, animation);
        }

        /// <summary>
        /// The glow element. Its gradient is transparent at both ends and brightest at 80% of its
        /// width, so when it is not mirrored its bright part sits near the right-hand side.
        /// </summary>
        private class MargueeContent : UserControl
        {
            private static int count = 0;

            public MargueeContent()
            {
                LinearGradientBrush brush = new LinearGradientBrush()
                {
                    StartPoint = new Point(0, 0.5),
                    EndPoint = new Point(1, 0.5),

                };
                brush.GradientStops.Add(new GradientStop()
                {
                    Color = Color.FromArgb(0x0, 0x0, 0xff, 0x0),
                    Offset = 0.0
                });

                brush.GradientStops.Add(new GradientStop()
                {
                    Color = Color.FromArgb(0xc8, 0x0, 0xff, 0x0),
                    Offset = 0.8
                });

                brush.GradientStops.Add(new GradientStop()
                {
                    Color = Color.FromArgb(0x0, 0x0, 0xff, 0x0),
                    Offset = 1.0
                });
                ScaleTransform scaleTransform = new ScaleTransform(1, 1);
                this.Content = new ContentPresenter()
                {
                    Content = new Rectangle()
                    {
                        Fill = brush,
                    },
                    RenderTransform = scaleTransform
                };

                // A new element has no Canvas.Left set, so this reads the property's default value
                // (NaN). The change callback then runs and sets ScaleX to 1, because any
                // comparison with NaN is false.
                this.Location = Canvas.GetLeft(this);
            }

            #region dependency property

            public double Location
            {
                get
                {
                    return (double)this.GetValue(LocationProperty);
                }

                set
                {
                    this.SetValue(LocationProperty, value);
                }
            }

            #endregion

            /// <summary>
            /// dependency property
            /// </summary>
            public static readonly DependencyProperty LocationProperty = 
                DependencyProperty.Register("Location", 
                    typeof(double), 
                    typeof(MargueeContent),
                    new PropertyMetadata(new PropertyChangedCallback(OnLocationChanged)));

            /// <summary>
            /// Each animated step compares the old and new values. A decreasing Location means the
            /// glow is moving left, so it is flipped horizontally, while an increasing Location
            /// restores the normal orientation. The element is then moved to the new left position.
            /// </summary>
            public static void OnLocationChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
            {
                MargueeContent margue = obj as MargueeContent;
                double oldLocation = (double)args.OldValue;
                double newLocation = (double)args.NewValue;
                if (oldLocation > newLocation)
                {
                    ((margue.Content as ContentPresenter).RenderTransform as ScaleTransform).ScaleX = -1;
                }
                else
                {
                    ((margue.Content as ContentPresenter).RenderTransform as ScaleTransform).ScaleX = 1;
                }
                Canvas.SetLeft(margue, newLocation);
            }
        }
    }
}
