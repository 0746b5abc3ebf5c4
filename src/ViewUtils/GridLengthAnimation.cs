/*
 * Animates a grid row or column size between the From and To GridLength values, which are
 * dependency properties so XAML and storyboards can set them. On each tick WPF calls
 * GetCurrentValue with the clock's progress, and the numeric values are interpolated linearly. The
 * result is always a Star length, whatever unit From and To carry.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace MediaController.ViewUtils
{
    class GridLengthAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));

        public override Type TargetPropertyType
        {
            get
            {
                return typeof(GridLength);
            }
        }

        /// <summary>
        /// Freezable clones and frozen copies of the animation start from this new instance of the
        /// same type.
        /// </summary>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        public GridLength From
        {
            get { return (GridLength)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public GridLength To
        {
            get { return (GridLength)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        /// <summary>
        /// Both branches give the same linear result: From at progress 0 and To at progress 1. For
        /// example, with From=2, To=1 and progress 0.25, the first branch gives (1-0.25)*(2-1)+1 =
        /// 1.75 star. The default origin and destination values are ignored.
        /// </summary>
        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue,
            AnimationClock animationClock)
        {
            double fromValue, toValue;
            
            fromValue = ((GridLength)GetValue(FromProperty)).Value;
            toValue = ((GridLength)GetValue(ToProperty)).Value;

            if (fromValue > toValue)
            {
                return new GridLength((1 - animationClock.CurrentProgress.Value)
                * (fromValue - toValue) + toValue, GridUnitType.Star);
            }
            else
            {
                return new GridLength(animationClock.CurrentProgress.Value
                * (toValue - fromValue) + fromValue, GridUnitType.Star);
            }
        }
    }
}
