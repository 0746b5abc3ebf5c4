/*
 * Code-behind for a music control panel. Once the control has loaded, it passes its timeline and
 * volume sliders and its RendererViewModel to a new SliderHeaderControl.
 */
using System.Windows;
using System.Windows.Controls;
using MediaController.ViewUtils;
using MediaController.ViewModels;

namespace MediaController.Views.DeviceControl
{
    public partial class MusicControler : UserControl
    {
        public MusicControler()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(MusicControler_Loaded);
        }

        void MusicControler_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
                new SliderHeaderControl(ui_sldTimeline, ui_sldVolume, DataContext as RendererViewModel);
        }
    }
}
