/*
 * Code-behind for the loading page user control, which only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MediaController
{
    public partial class LoadingPage : UserControl
    {
        public LoadingPage()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
