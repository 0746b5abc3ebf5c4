using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MediaController.Views.Renderer
{
    /// <summary>
    /// Draws a copy of the dragged row over the list, TopOffset below the place where the row
    /// was when the drag began.
    /// </summary>
    class DragAdorner : Adorner
    {
        AdornerLayer _adornLayer;
        Rectangle _ghost;
        Point _itemPosition;
        double _topOffset;

        public double TopOffset
        {
            set
            {
                _topOffset = value;
                // Updating the layer makes it ask for GetDesiredTransform again, so the copy moves
                // to the new offset.
                _adornLayer.Update(AdornedElement);
            }
        }

        /// <summary>
        /// With useVisualBrush the copy shows the row itself; otherwise it is a grey box of the
        /// row's size.
        /// </summary>
        public DragAdorner(UIElement owner, UIElement adornElement, bool useVisualBrush, double opacity) : base(owner)
        {
            _ghost = new Rectangle();
            _ghost.Width = adornElement.RenderSize.Width;
            _ghost.Height = adornElement.RenderSize.Height;
            // The VisualBrush paints the live row, so the copy changes with it.
            _ghost.Fill = useVisualBrush ? (Brush)new VisualBrush(adornElement) : Brushes.Gray;
            _ghost.Opacity = opacity;
            AddVisualChild(_ghost);

            // The row's place in the owner's coordinates is taken once, when the drag begins.
            _itemPosition = adornElement.TranslatePoint(new Point(), owner);

            _adornLayer = AdornerLayer.GetAdornerLayer(owner);
            _adornLayer.Add(this);
            // The copy lets mouse and drop events through to the list under it.
            IsHitTestVisible = false;
        }

        public void Detatch()
        {
            _adornLayer.Remove(this);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// There is only one child, so the index is not checked.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _ghost;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _ghost.Measure(constraint);
            return _ghost.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _ghost.Arrange(new Rect(_ghost.DesiredSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // The base transform comes first, then the shift to the row's place plus TopOffset.
            result.Children.Add(new TranslateTransform(_itemPosition.X, _itemPosition.Y + _topOffset));
            return result;
        }
    }
}
