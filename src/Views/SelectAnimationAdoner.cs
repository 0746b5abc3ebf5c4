/*
 * Draws a selection highlight over an element as an adorner. A grid holds the given image with a
 * partly transparent tint border (alpha 80 of 255) laid on top, and the border's margin comes from
 * the image's Tag when one is set. The grid is the adorner's single visual child, arranged to fill
 * the final size and reset to the image's actual height each time it is fetched. A bubbling
 * SelectedAnimation routed event and an args type carrying X and Y positions are declared
 * alongside it.
 */
using System;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MediaController.Views
{
    public class SelectAnimationEventArgs : RoutedEventArgs
    {
        public double nYPosition;
        public double nXPosition;
        public SelectAnimationEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
             
        }
    }

    public class SelectAnimationAdoner:Adorner
    {
        private UIElement _adornerElement;
        public Image _imgBrush;
        public Grid _gridLayout;

        public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent(
      "SelectedAnimation", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectAnimationAdoner));

        // event 
        public event RoutedEventHandler SelectedAnimation
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }  

        public SelectAnimationAdoner(UIElement adornerElement, Image imgBrush)
            : base(adornerElement)
        { 
            _adornerElement = adornerElement;
            _imgBrush = imgBrush;
             
            _gridLayout = new Grid();
            _gridLayout.Height = _imgBrush.ActualHeight;
            
            _gridLayout.Children.Add(_imgBrush);
            
            Border border = new Border();
            if (imgBrush.Tag != null)
            {
                // When set, Tag must hold a Thickness, since it is unboxed directly; a value of
                // any other type throws InvalidCastException.
                border.Margin = (Thickness)imgBrush.Tag;
            }             
            border.Background = new SolidColorBrush(Color.FromArgb(80, 166, 202, 17));
             
            _gridLayout.Children.Add(border);  
           
            // Both calls are needed because the adorner hosts the grid itself; VisualChildrenCount
            // and GetVisualChild below report it as the only child.
            this.AddLogicalChild(_gridLayout);  
            this.AddVisualChild(_gridLayout);   
        }
          
        protected override Size ArrangeOverride(Size finalSize)
        {
            _gridLayout.Arrange(new Rect(new Point(0, 0), new Size(finalSize.Width, finalSize.Height)));
            return base.ArrangeOverride(finalSize);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException("index");
            _gridLayout.Height = _imgBrush.ActualHeight;
            return _gridLayout;
        }  
    }
}
