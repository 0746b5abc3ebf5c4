/*
 * Code-behind for a photo date view that loads its XAML and hooks a Loaded handler with an empty
 * body, adding no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace MediaController.Views.ContentsListCtrl
{
    /// <summary>
    /// UC_PhotoDateMode.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UC_PhotoDateMode : UserControl
    {
        public UC_PhotoDateMode()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(UC_PhotoDateMode_Loaded);
        }

        private void UC_PhotoDateMode_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
