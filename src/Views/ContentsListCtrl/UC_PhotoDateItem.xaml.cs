/*
 * A date item that flips its IsSelected dependency property on each left mouse press, so styles or
 * bindings can react to the selection state. A second dependency property holds the media type and
 * defaults to photo. Neither property changes the control directly, so any visible effect comes
 * from whatever binds to them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MediaController.Common;

namespace MediaController.Views.ContentsListCtrl
{
    /// <summary>
    /// UC_PhotoDateItem.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PhotoDateItem : UserControl
    {
        /// <summary>
        /// The property is registered under the name MediaType1 to match the wrapper below, so
        /// bindings must use MediaType1.
        /// </summary>
        public static DependencyProperty MediaTypeProperty = DependencyProperty.Register("MediaType1",
            typeof(MEDIATYPE),
            typeof(PhotoDateItem),
            new PropertyMetadata(MEDIATYPE.PHOTO,
                new PropertyChangedCallback(
                    delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
                    {

                    })));

        /// <summary>
        /// The default is false, so a new item starts unselected.
        /// </summary>
        public static DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",
            typeof(bool),
            typeof(PhotoDateItem),
            new PropertyMetadata(false,
                new PropertyChangedCallback(
                    delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
                    {

                    })));

        public MEDIATYPE MediaType1
        {
            get { return (MEDIATYPE)GetValue(MediaTypeProperty); }
            set { SetValue(MediaTypeProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public PhotoDateItem()
        {
            InitializeComponent();
            this.MouseLeftButtonDown += PhotoDateItem_MouseLeftButtonDown;
        }

        /// <summary>
        /// A second press deselects the item. The event is not marked handled, so parent elements
        /// still receive the press.
        /// </summary>
        void PhotoDateItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsSelected)
                IsSelected = false;
            else
                IsSelected = true;
        }
    }
}
