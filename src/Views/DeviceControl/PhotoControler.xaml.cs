/*
 * Once the control is loaded, ties its timeline slider to a SliderHeaderControl with the
 * RendererViewModel taken from DataContext, and skips this when DataContext is null.
 */
using System.Windows;
using System.Windows.Controls;
using MediaController.ViewModels;
using MediaController.ViewUtils;

namespace MediaController.Views.DeviceControl
{
    public partial class PhotoControler : UserControl
    {
        public PhotoControler()
        {
            InitializeComponent();
            Loaded += PhotoControler_Loaded;
        }

        private void PhotoControler_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                new SliderHeaderControl(this.ui_sldTimeline, null, this.DataContext as RendererViewModel);
            }
        }
    }
}
