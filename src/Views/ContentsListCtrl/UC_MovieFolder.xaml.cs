/*
 * Code-behind for the movie folder view: the constructor loads its XAML layout and subscribes to
 * the Loaded event of the element named list.
 */
using System.Windows;
using System.Windows.Controls;

namespace MediaController.Views.ContentsListCtrl
{
    /// <summary>
    /// UC_MovieFolder.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UC_MovieFolder : UserControl
    {
        public UC_MovieFolder()
        {
            InitializeComponent();
            list.Loaded += list_Loaded;
        }

        void list_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
