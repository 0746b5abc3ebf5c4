/*
 * Movie playback controls that, once loaded with a data context, give the timeline and volume
 * sliders and the RendererViewModel to a new SliderHeaderControl.
 */
using System.Windows.Controls;
using MediaController.ViewModels;
using MediaController.ViewUtils;

namespace MediaController.Views.DeviceControl
{
	public partial class MovieControler : UserControl
	{
		public MovieControler()
		{
			this.InitializeComponent();
			Loaded += new System.Windows.RoutedEventHandler(MovieControler_Loaded);
		}

		private void MovieControler_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			if (DataContext != null)
				new SliderHeaderControl(ui_sldTimeline, ui_sldVolume, DataContext as RendererViewModel);
		}
	}
}
