/*
 * Code-behind for the playlist panel. Rows are reordered by dragging their handle button. The
 * mouse-down handler records the grabbed row and grab offset and starts a Move drag with a private
 * data format. The drag-over handler finds the insertion index, moves a translucent copy of the
 * row and a drop line drawn by DropAdorner, and scrolls near the list's edges; the drop handler
 * then asks the RendererViewModel to move the item. The expand toggle slides the panel and fades a
 * sibling area, and double-clicking row text plays the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using MediaController.Common;
using MediaController.Utils;
using MediaController.ViewUtils;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using MediaController.ViewModels;

namespace MediaController.Views.Renderer
{
    public partial class UC_PlayList : UserControl
    {
        private bool _bDrag = false;
        private ListViewItem _dragItem = null;
        private DropAdorner _dropTargetAdorner = null;
        private DragAdorner _dragTargetAdorner = null;
        /// <summary>
        /// Position of the pointer inside the grabbed row at press time; drag-over subtracts it so
        /// the floating copy keeps the same point under the cursor.
        /// </summary>
        private Point _grabOffset;
        /// <summary>
        /// Insertion index from 0 to the item count; -1 means no row has been hovered since the
        /// press, and drop then moves nothing.
        /// </summary>
        private int _targetIndex = -1;
        /// <summary>
        /// Counts consecutive drag-over events in the top or bottom edge zone, negative for top and
        /// positive for bottom, so scrolling happens only after the pointer lingers there.
        /// </summary>
        private int scrollCount;

        public ObservableCollection<PlayList> obsPlayList = new ObservableCollection<PlayList>();

        public UC_PlayList()
        {
            InitializeComponent();

            ui_tgbExpandList.Click += new RoutedEventHandler(ui_tgbExpandList_Click);

            itemsCtrl.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(itemsCtrl_PreviewMouseLeftButtonDown);
            itemsCtrl.PreviewMouseMove += new MouseEventHandler(itemsCtrl_PreviewMouseMove);
            itemsCtrl.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(itemsCtrl_PreviewMouseLeftButtonUp);

            itemsCtrl.AllowDrop = true;
            itemsCtrl.PreviewDragEnter += new DragEventHandler(itemsCtrl_PreviewDragEnter);
            itemsCtrl.PreviewDragOver += new DragEventHandler(itemsCtrl_PreviewDragOver);
            itemsCtrl.PreviewDragLeave += new DragEventHandler(itemsCtrl_PreviewDragLeave);
            itemsCtrl.PreviewDrop += new DragEventHandler(itemsCtrl_PreviewDrop);
        }

        void itemsCtrl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clears adorners left from an earlier drag before deciding whether this press starts
            // a new one.
            _targetIndex = -1;
            _bDrag = false;
            if (_dropTargetAdorner != null)
            {
                _dropTargetAdorner.Detatch();
                _dropTargetAdorner = null;
            }

            if (_dragTargetAdorner != null)
            {
                _dragTargetAdorner.Detatch();
                _dragTargetAdorner = null;
            }

            // Only presses on a row's handle button start a drag; other presses return unhandled
            // so the list treats them as normal clicks.
            ImageButton imgBtn = GetDragButton(e.OriginalSource as DependencyObject);
            if (imgBtn == null)
            {
                return;
            }

            _dragItem = Helper.FindParent(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (_dragItem == null)
            {
                return;
            }

            // Marking the press handled keeps it from reaching the list's own selection handling.
            e.Handled = true;
            _bDrag = true;

            _dragTargetAdorner = new DragAdorner(itemsCtrl, _dragItem, true, 0.7);

            _grabOffset = e.GetPosition(_dragItem);
            DataObject data = new DataObject("AllShare_PlayListDragItem", _dragItem.DataContext);

            // DoDragDrop does not return until the drag ends, so the drag-over and drop handlers
            // below run while this call is still on the stack.
            DragDrop.DoDragDrop(itemsCtrl, data, DragDropEffects.Move);
        }

        void itemsCtrl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
        }

        void itemsCtrl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_bDrag == true)
            {
                e.Handled = true;
                _bDrag = false;
                _dragItem = null;
                if (_dropTargetAdorner != null)
                {
                    _dropTargetAdorner.Detatch();
                    _dropTargetAdorner = null;
                }

                if (_dragTargetAdorner != null)
                {
                    _dragTargetAdorner.Detatch();
                    _dragTargetAdorner = null;
                }
            }
        }

        void itemsCtrl_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Entering runs the same logic as hovering so the drop line and the refused or allowed
            // effect appear on the first event.
            itemsCtrl_PreviewDragOver(sender, e);
        }

        void itemsCtrl_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Only a row dragged from this list can be dropped here; anything else is refused.
            if (_dragItem == null || !e.Data.GetDataPresent("AllShare_PlayListDragItem"))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            Point dragPos = e.GetPosition(_dragItem);

            if (_dragTargetAdorner == null)
            {
                _dragTargetAdorner = new DragAdorner(itemsCtrl, _dragItem, true, 0.7);
            }

            if (_dragTargetAdorner != null)
            {
                // Example: a row grabbed 10 units below its top, with the pointer now 60 below
                // that top, shifts the copy down by 50.
                _dragTargetAdorner.TopOffset = dragPos.Y - _grabOffset.Y;
            }

            // Over a gap or empty space, the previous target index and drop line are left as they
            // were.
            ListViewItem targetItem = Helper.FindParent(e.OriginalSource as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (targetItem == null)
            {
                return;
            }

            _targetIndex = itemsCtrl.ItemContainerGenerator.IndexFromContainer(targetItem);

            Point posInItem = e.GetPosition(targetItem);
            // The lower half of a row means insert after it: hovering the lower half of row 2
            // gives index 3.
            if (posInItem.Y > (targetItem.RenderSize.Height / 2))
            {
                _targetIndex++;
            }

            if (_dropTargetAdorner == null)
            {
                // Created once, on the first row hovered, and reused; it draws by DropTargetIndex,
                // not by which row it is attached to.
                _dropTargetAdorner = new DropAdorner(targetItem);
            }
            _dropTargetAdorner.DropTargetIndex = _targetIndex;
            _dropTargetAdorner.InvalidateVisual();

            Point posInList = e.GetPosition(this.itemsCtrl);

            // The edge zones are half a row high at the top and bottom of the list; the extra
            // bounds skip positions outside the list.
            if (posInList.Y < (_dragItem.RenderSize.Height / 2) && posInList.Y > 0)
            {
                // scroll up
                scrollCount--;
                // More than three events in a row in the zone scroll by one and reset the count,
                // which slows the scrolling.
                if (scrollCount < -3)
                {
                    ScrollViewer scroller = Helper.FindChild(this.itemsCtrl, typeof(ScrollViewer)) as ScrollViewer;
                    scroller.ScrollToVerticalOffset(scroller.VerticalOffset - 1);
                    scrollCount = 0;
                }
            }
            else if (posInList.Y > (this.itemsCtrl.RenderSize.Height - (_dragItem.RenderSize.Height / 2)) &&
                posInList.Y < (this.itemsCtrl.RenderSize.Height))
            {
                // scroll down
                scrollCount++;
                if (scrollCount > 3)
                {
                    ScrollViewer scroller = Helper.FindChild(this.itemsCtrl, typeof(ScrollViewer)) as ScrollViewer;
                    scroller.ScrollToVerticalOffset(scroller.VerticalOffset + 1);
                    scrollCount = 0;
                }
            }
            else
            {
                scrollCount = 0;
            }
            e.Handled = true;
        }

        void itemsCtrl_PreviewDragLeave(object sender, DragEventArgs e)
        {
            // Leaving the list removes both adorners; drag-over recreates them if the pointer
            // comes back, since _dragItem is still set.
            if (_dropTargetAdorner != null)
            {
                _dropTargetAdorner.Detatch();
                _dropTargetAdorner = null;
            }
            if (_dragTargetAdorner != null)
            {
                _dragTargetAdorner.Detatch();
                _dragTargetAdorner = null;
            }
        }

        void itemsCtrl_PreviewDrop(object sender, DragEventArgs e)
        {
            // _targetIndex is still -1 when no row was hovered during this drag, and then nothing
            // moves.
            if (_targetIndex != -1 && e.Data.GetDataPresent("AllShare_PlayListDragItem"))
            {
                int oldIndex = itemsCtrl.ItemContainerGenerator.IndexFromContainer(_dragItem);

                // The target counts the dragged row where it still is; positions after it shift
                // down by one once it is taken out. With A B C D, dragging B (index 1) onto the
                // lower half of C gives 3, passed on as 2. Dropping a row on either half of itself
                // passes its own index for both arguments.
                if (_targetIndex > oldIndex)
                {
                    _targetIndex--;
                }

                (this.DataContext as RendererViewModel).MovePlayListItem(oldIndex, _targetIndex);
            }

            if (_dropTargetAdorner != null)
            {
                _dropTargetAdorner.Detatch();
                _dropTargetAdorner = null;
            }

            if (_dragTargetAdorner != null)
            {
                _dragTargetAdorner.Detatch();
                _dragTargetAdorner = null;
            }

            // The drop ends the drag, so the state is cleared here as well as at the next press.
            _bDrag = false;
            _dragItem = null;
            e.Handled = true;
        }

        /// <summary>
        /// Walks up the visual tree from the hit element until it finds an ImageButton named
        /// ui_btnListDrag, returning null at the root, so a press anywhere inside the handle's
        /// visuals counts.
        /// </summary>
        private ImageButton GetDragButton(DependencyObject o)
        {
            if (o == null)
            {
                return null;
            }

            if ((o is ImageButton) == true && (o as ImageButton).Name.Equals("ui_btnListDrag"))
            {
                return o as ImageButton;
            }

            return GetDragButton(VisualTreeHelper.GetParent(o));
        }

        void ui_tgbExpandList_Click(object sender, RoutedEventArgs e)
        {
            // Checked means expanded: the panel slides up by 210 units and the top area fades out;
            // unchecked restores both.
            if (ui_tgbExpandList.IsChecked == true)
            {
                PlaylistAnimation(new Thickness(0, -210, 0, 0), 0);
            }
            else
            {
                PlaylistAnimation(new Thickness(0, 0, 0, 0), 1);
            }

            ui_tgbExpandList.Focus();
        }

        /// <summary>
        /// Runs a 0.5 s margin animation on this control and a 0.3 s opacity animation on the
        /// element named stackpanelTopArea, found through the parent. Both use a KeySpline of
        /// (0,1),(1,1), which moves quickly at first and eases into the end value. The control
        /// expects its Parent to be a Grid that can resolve that name.
        /// </summary>
        private void PlaylistAnimation(Thickness tkMargin, double nOpacityValue)
        {
            ThicknessAnimationUsingKeyFrames thnessAnimationKF = new ThicknessAnimationUsingKeyFrames(); // 키프레임 마진 애니메이션 객체 선언
            SplineThicknessKeyFrame thnessKeyFrame = new SplineThicknessKeyFrame( // 마진 키프레임 설정
                tkMargin,
                KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5)),
                new KeySpline(0, 1, 1, 1));
            thnessAnimationKF.KeyFrames.Add(thnessKeyFrame);        // 키프레임 추가

            DoubleAnimationUsingKeyFrames dblAnimationKF = new DoubleAnimationUsingKeyFrames();
            SplineDoubleKeyFrame dblOpacityKeyFrame = new SplineDoubleKeyFrame(
                nOpacityValue,
                KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3)),
                new KeySpline(0, 1, 1, 1));
            dblAnimationKF.KeyFrames.Add(dblOpacityKeyFrame);

            BeginAnimation(FrameworkElement.MarginProperty, thnessAnimationKF);                  // 마진 애니메이션 시작
            var node = (this.Parent as Grid).FindName("stackpanelTopArea");
            (node as FrameworkElement).BeginAnimation(UIElement.OpacityProperty, dblAnimationKF);             // 불투명도 애니메이션 시작

            // Opacity 0 goes with the expanded margin, so it stands for list view mode being on.
            if (nOpacityValue == 0)
            {
                (this.DataContext as RendererViewModel).SetPlayListViewMode(true);
            }
            else
            {
                (this.DataContext as RendererViewModel).SetPlayListViewMode(false);
            }
        }

        /// <summary>
        /// PlayList DoubleClick시 DataCommand.PlaySelected 가 수행된다.
        /// 단, PlayList의 Children인지 확인하는 것이 필요하다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Hit testing at the pointer finds the innermost visual there; only text elements
            // start playback, so double-clicks on buttons or empty space do nothing.
            HitTestResult hittest = VisualTreeHelper.HitTest(this, e.GetPosition(this));
            if (hittest != null)
            {
                if ((hittest.VisualHit is UC_FlowTextBlock == true) ||
                     (hittest.VisualHit is TextBlock == true))
                {
                    (DataContext as RendererViewModel).PlaySelectedCommand.Execute(sender);

                    // An expanded list is collapsed by unchecking the toggle and running its
                    // handler directly, since setting IsChecked in code does not raise Click; the
                    // handler ignores its arguments, so nulls are fine.
                    if (ui_tgbExpandList.IsChecked == true)
                    {
                        ui_tgbExpandList.IsChecked = false;
                        ui_tgbExpandList_Click(null, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws the insertion line for the playlist: a 3-unit black line across a row's top edge with
    /// a dot at each end. It joins the adorned element's adorner layer on creation and leaves it on
    /// Detatch. It ignores hit testing so drag events keep reaching the rows beneath.
    /// </summary>
    class DropAdorner : Adorner
    {
        AdornerLayer _adornLayer;

        public int DropTargetIndex
        {
            get;
            set;
        }

        public DropAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // The adorned element needs an adorner layer above it in the tree, since Add is called
            // on the result directly.
            _adornLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            _adornLayer.Add(this);
            IsHitTestVisible = false;
        }

        public void Detatch()
        {
            _adornLayer.Remove(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            ItemsControl itemsCtrl = ItemsControl.ItemsControlFromItemContainer(AdornedElement);
            // An index equal to the item count means after the last row; it is clamped to that row
            // and shifted down by its height below. With 5 items and index 5, row 4 is used and
            // the line drops to its bottom edge.
            int itemIndex = Math.Min(DropTargetIndex, itemsCtrl.Items.Count - 1);
            UIElement item = itemsCtrl.ItemContainerGenerator.ContainerFromIndex(itemIndex) as UIElement;
            // TranslatePoint gives the target row's position relative to the adorned row, the
            // coordinate space this adorner draws in.
            Rect itemRect = new Rect(item.TranslatePoint(new Point(), AdornedElement), item.RenderSize);

            if (DropTargetIndex == itemsCtrl.Items.Count)
            {
                itemRect.Y = itemRect.Y + item.RenderSize.Height;
            }

            Point pt1 = new Point(itemRect.X, itemRect.Y);
            Point pt2 = new Point(itemRect.Right, itemRect.Y);
            drawingContext.DrawLine(new Pen(Brushes.Black, 3), pt1, pt2);

            drawingContext.DrawEllipse(Brushes.Black, new Pen(Brushes.Black, 3), pt1, 2, 2);
            drawingContext.DrawEllipse(Brushes.Black, new Pen(Brushes.Black, 3), pt2, 2, 2);
        }
    }
}
