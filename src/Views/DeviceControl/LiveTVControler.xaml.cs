using System.Windows.Controls;
using MediaController.ViewModels;
using MediaController.ViewUtils;

namespace MediaController.Views.DeviceControl
{
	//라이브 TV를 위한 별도의 UserControl이 정의되어 있지만,
	//MovieControler의 UI를 재활용할 수 있도록 UserControl에서
	//상속받도록 변경했음.
	public partial class LiveTVControler : UserControl
	{
		public LiveTVControler()
		{
			this.InitializeComponent();
			this.Loaded += new System.Windows.RoutedEventHandler(LiveTVControler_Loaded);
		}

		/// <summary>
		/// The same slider wiring as the movie panel; nothing is wired when DataContext is null on
		/// load.
		/// </summary>
		private void LiveTVControler_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			if (DataContext != null)
				new SliderHeaderControl(ui_sldTimeline, ui_sldVolume, DataContext as RendererViewModel);
		}
	}
}
