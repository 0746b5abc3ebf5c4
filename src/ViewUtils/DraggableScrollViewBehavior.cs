/*
 * Adds drag-to-scroll with a decelerating fling to a WPF ScrollViewer. A press records the start
 * point, lets scroll bars, headers, sliders and focused text boxes keep the drag, and pauses any
 * running fling. A move beyond 2 px captures the mouse, scrolls by the pointer delta and logs
 * recent samples. A release turns the fastest recent segment into two decelerating animations on
 * private dependency properties, whose change callbacks set the viewer's offsets.
 */
namespace MediaController.ViewUtils
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using MediaController.Utils;

    /// <summary>
    /// One pointer sample: its window-relative position and the wall-clock time it was taken.
    /// </summary>
    internal class MouseEventStruct
    {
        public Point thisPoint;
        public DateTime thisTime;
    }

    /// <summary>
    /// Bounded FIFO of samples; only the newest four survive, so release velocity reflects the end
    /// of the drag.
    /// </summary>
    internal class MouseEventQueue
    {
        private System.Collections.Generic.Queue<MouseEventStruct> eventQueue = new System.Collections.Generic.Queue<MouseEventStruct>();

        public void enqueue(Point point, DateTime time)
        {
            enqueue(new MouseEventStruct() { thisPoint = point, thisTime = time });
        }

        public void enqueue(MouseEventStruct eventData)
        {
            eventQueue.Enqueue(eventData);
            while (eventQueue.Count > 4)
            {
                eventQueue.Dequeue();
            }
        }

        public MouseEventStruct dequeue()
        {
            return eventQueue.Dequeue();
        }

        /// <summary>
        /// Returns samples oldest first and empties the queue, so the next gesture starts with no
        /// history.
        /// </summary>
        public MouseEventStruct[] dequeueAll()
        {
            MouseEventStruct[] results = eventQueue.ToArray();
            eventQueue.Clear();
            return results;
        }
    }

    public class DraggableScrollViewBehavior : Behavior<ScrollViewer>
    {
        /// <summary>
        /// The fling animates these properties on the behavior itself, and their callbacks push
        /// each frame into the ScrollViewer.
        /// </summary>
        internal static readonly DependencyProperty ScrollViewerHorizontalOffsetProperty = DependencyProperty.Register("ScrollViewerHorizontalOffset", typeof(double), typeof(DraggableScrollViewBehavior), new FrameworkPropertyMetadata(new PropertyChangedCallback(HorizontalOffsetChanged)));
        internal static readonly DependencyProperty ScrollViewerVerticalOffsetProperty = DependencyProperty.Register("ScrollViewerVerticalOffset", typeof(double), typeof(DraggableScrollViewBehavior), new FrameworkPropertyMetadata(new PropertyChangedCallback(VerticalOffsetChanged)));
        private MouseEventQueue _eventQueue = new MouseEventQueue();

        private bool _bLeftButtonDowned;
        private bool _bScrolling;
        /// <summary>
        /// Set when the press lands on a control that needs the drag itself, which disables drag
        /// scrolling until release.
        /// </summary>
        private bool _bScrollDowned;
        /// <summary>
        /// Mirrors CanContentScroll at press time; then vertical offsets count items, and
        /// _itemHeight is the assumed pixel height of one item.
        /// </summary>
        private bool _bScrollByUnit;
        private int _itemHeight = 35;
        private Point _prevPosition;
        private AnimationClock _horizontalClock;
        private AnimationClock _verticalClock;
        private double _scrollAmount = 0;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(AssociatedObject_PreviewMouseDown);
            AssociatedObject.PreviewMouseMove += new MouseEventHandler(AssociatedObject_PreviewMouseMove);
            AssociatedObject.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(AssociatedObject_PreviewMouseLeftButtonUp);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(AssociatedObject_PreviewMouseDown);
            AssociatedObject.PreviewMouseMove -= new MouseEventHandler(AssociatedObject_PreviewMouseMove);
            AssociatedObject.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(AssociatedObject_PreviewMouseLeftButtonUp);

            base.OnDetaching();
        }

        private void AssociatedObject_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _bLeftButtonDowned = true;
            // Window-relative, like GetPosition(null) in the move handler, so the deltas compare
            // like with like.
            _prevPosition = e.GetPosition(null);
            _bScrollDowned = false;
            _bScrolling = false;

            var mouseGridHitTest = VisualTreeHelper.HitTest(AssociatedObject, e.GetPosition(AssociatedObject));
            if (mouseGridHitTest != null)
            {
                if (mouseGridHitTest.VisualHit.FindParent(typeof(System.Windows.Controls.Primitives.ScrollBar), typeof(GridViewColumnHeader), typeof(Slider)) != null)
                {
                    _bScrollDowned = true;
                }
                else
                {
                    TextBox _tb = mouseGridHitTest.VisualHit.FindParent(typeof(TextBox)) as TextBox;
                    if (_tb != null && _tb.IsFocused)
                    {
                        _bScrollDowned = true;
                    }
                }
            }

            // Pausing freezes the animated offset, so the callbacks stop scrolling and the new
            // drag starts from where the fling stood.
            if (_horizontalClock != null && _horizontalClock.CurrentState == ClockState.Active)
            {
                _horizontalClock.Controller.Pause();
            }
            if (_verticalClock != null && _verticalClock.CurrentState == ClockState.Active)
            {
                _verticalClock.Controller.Pause();
            }

            _bScrollByUnit = AssociatedObject.CanContentScroll;
            if (_bScrollByUnit)
            {
                // Seeds the accumulator so item steps line up with the pressed row. Example: Y =
                // 50 gives 50 % 35 = 15 and a seed of 20; a further 15 px upward drag reaches 35
                // and scrolls one item.
                _scrollAmount = _itemHeight - (e.GetPosition(AssociatedObject).Y % _itemHeight);
            }
        }

        private void AssociatedObject_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_bLeftButtonDowned)
            {
                if (_bScrollDowned)
                {
                    return;
                }
                // The button is no longer down, so the release was missed; finish the gesture
                // here. The up handler never reads its arguments.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    AssociatedObject_PreviewMouseLeftButtonUp(null, null);
                    return;
                }
                Point currentPosition = e.GetPosition(null);
                // Until the pointer leaves the ±2 px box around the press point, the press counts
                // as a tap and passes through untouched.
                if (_bScrolling == false && IsInTappedThreshold(_prevPosition, currentPosition))
                {
                    return;
                }

                if (!AssociatedObject.IsMouseCaptured)
                {
                    AssociatedObject.CaptureMouse();
                }

                if (_bScrolling == false)
                {
                    _bScrolling = true;
                }

                e.Handled = true;
                // Previous minus current, so dragging upward moves the content forward, as with a
                // swipe.
                double verticalDelta = _prevPosition.Y - currentPosition.Y;
                double horizontalDelta = _prevPosition.X - currentPosition.X;

                AssociatedObject.ScrollToHorizontalOffset(AssociatedObject.HorizontalOffset + horizontalDelta);
                if (_bScrollByUnit)
                {
                    // Only whole items are applied and the remainder is kept. Example: 20 + 30 =
                    // 50 gives 1 item and leaves 15; the cast truncates toward zero, so -50 gives
                    // -1 and leaves -15.
                    _scrollAmount += verticalDelta;
                    AssociatedObject.ScrollToVerticalOffset(AssociatedObject.VerticalOffset + (int)(_scrollAmount / _itemHeight));
                    _scrollAmount -= ((int)(_scrollAmount / _itemHeight) * _itemHeight);
                }
                else
                {
                    AssociatedObject.ScrollToVerticalOffset(AssociatedObject.VerticalOffset + (verticalDelta));
                }
                _prevPosition = currentPosition;

                // Samples are logged only during a real drag, so a tap leaves none and no fling
                // follows.
                _eventQueue.enqueue(currentPosition, DateTime.Now);
            }
        }

        private void AssociatedObject_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _bLeftButtonDowned = false;
            if (_bScrollDowned)
            {
                return;
            }

            if (AssociatedObject.IsMouseCaptured)
            {
                AssociatedObject.ReleaseMouseCapture();
            }

            MouseEventStruct[] eventHistories = _eventQueue.dequeueAll();
            if (eventHistories.Length < 2)
            {
                return;
            }

            // Finds the fastest segment between consecutive samples and keeps its signed X and Y
            // speeds; pairs with zero time or distance are skipped to avoid dividing by zero.
            double maxVelocity = -1;
            double maxVelocityX = 0;
            double maxVelocityY = 0;
            // Used as the deceleration in px/s².
            double maximumSpeed = 5000;
            for (int i = 0; i < eventHistories.Length - 1; i++)
            {

                double deltaTime = eventHistories[i + 1].thisTime.Subtract(eventHistories[i].thisTime).TotalSeconds;
                double distance = Math.Sqrt(Math.Pow(eventHistories[i + 1].thisPoint.X - eventHistories[i].thisPoint.X, 2) + Math.Pow(eventHistories[i + 1].thisPoint.Y - eventHistories[i].thisPoint.Y, 2));
                if (deltaTime == 0 || distance == 0)
                {
                    continue;
                }

                double velocity = distance / deltaTime;
                if (velocity > maxVelocity)
                {
                    maxVelocity = velocity;
                    maxVelocityX = (eventHistories[i + 1].thisPoint.X - eventHistories[i].thisPoint.X) / deltaTime;
                    maxVelocityY = (eventHistories[i + 1].thisPoint.Y - eventHistories[i].thisPoint.Y) / deltaTime;
                }
            }
            if (maxVelocity == -1)
            {
                return;
            }

            DoubleAnimation horizontal = new DoubleAnimation();
            DoubleAnimation vertical = new DoubleAnimation();

            horizontal.From = AssociatedObject.HorizontalOffset;
            horizontal.DecelerationRatio = 1;
            vertical.From = AssociatedObject.VerticalOffset;
            vertical.DecelerationRatio = 1;

            // Uniform deceleration a from speed v stops after v/a seconds and v²/(2a) pixels, and
            // v·|v| keeps the sign. Example: vX = 1000 px/s gives 0.2 s and 100 px.
            horizontal.To = AssociatedObject.HorizontalOffset - (maxVelocityX * Math.Abs(maxVelocityX) / maximumSpeed / 2);
            horizontal.Duration = new Duration(TimeSpan.FromSeconds(Math.Abs(maxVelocityX) / maximumSpeed));
            // Rescales vertical speed and deceleration to items, after the horizontal animation
            // has used pixels. Example: 1000 px/s becomes about 28.6 items/s against 142.9, which
            // gives the same 0.2 s and about 2.86 items.
            if (_bScrollByUnit)
            {
                maxVelocityY = maxVelocityY / _itemHeight;
                maximumSpeed = maximumSpeed /_itemHeight;
            }
            vertical.To = AssociatedObject.VerticalOffset - (maxVelocityY * Math.Abs(maxVelocityY) / maximumSpeed / 2);
            vertical.Duration = new Duration(TimeSpan.FromSeconds(Math.Abs(maxVelocityY) / maximumSpeed));

            _horizontalClock = horizontal.CreateClock();
            _verticalClock = vertical.CreateClock();
            ApplyAnimationClock(ScrollViewerHorizontalOffsetProperty, _horizontalClock);
            ApplyAnimationClock(ScrollViewerVerticalOffsetProperty, _verticalClock);
        }

        private static void HorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DraggableScrollViewBehavior behavior = (DraggableScrollViewBehavior)d;
            if (behavior.AssociatedObject != null)
            {
                // Frames outside the scrollable range are dropped, so a fling past either end
                // stops at its last in-range value while the clock runs out.
                if ((double)e.NewValue >= 0 && (double)e.NewValue <= behavior.AssociatedObject.ScrollableWidth)
                {
                    behavior.AssociatedObject.ScrollToHorizontalOffset((double)e.NewValue);
                }
            }
        }

        private static void VerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DraggableScrollViewBehavior behavior = (DraggableScrollViewBehavior)d;
            if (behavior.AssociatedObject != null)
            {
                if ((double)e.NewValue >= 0 && (double)e.NewValue <= behavior.AssociatedObject.ScrollableHeight)
                {
                    behavior.AssociatedObject.ScrollToVerticalOffset((double)e.NewValue);
                }
            }
        }

        private void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {
            this.AssociatedObject_PreviewMouseLeftButtonUp(sender, new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left));
        }


        /// <summary>
        /// True when the second point is within 2 px of the first on both axes, bounds included.
        /// Example: (10,10) to (12,9) is a tap; (13,10) is not.
        /// </summary>
        private static bool IsInTappedThreshold(Point ptDown, Point ptUp)
        {
            int iWidthThreshold = 2;    // movement needed in order to drag items
            int iHeightThreshold = 2;
            if ((ptUp.X < (ptDown.X - iWidthThreshold)) || (ptUp.X > (ptDown.X + iWidthThreshold)))
            {
                return false;
            }
            else if ((ptUp.Y < (ptDown.Y - iHeightThreshold)) || (ptUp.Y > (ptDown.Y + iHeightThreshold)))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
