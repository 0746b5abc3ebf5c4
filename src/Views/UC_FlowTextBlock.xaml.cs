using System.Windows;
using System.Windows.Controls;

namespace MediaController.Views
{
    /// <summary>
    /// One line of text. The inner TextBlock's DataContext is this control, so a handler that hits
    /// the TextBlock reaches the row's item as the DataContext of this control.
    /// </summary>
    public partial class UC_FlowTextBlock : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(UC_FlowTextBlock));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public UC_FlowTextBlock()
        {
            InitializeComponent();
            ui_tbkText.DataContext = this;
        }
    }
}
