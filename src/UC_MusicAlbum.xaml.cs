/*
 * Code-behind for a WPF user control whose constructor only loads the layout defined in XAML.
 */
using MediaController.Utils;
using MediaController.ViewUtils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MediaController
{
	/// <summary>
	/// UC_MusicAlbum.xaml 的交互逻辑
	/// </summary>
	public partial class UC_MusicAlbum : UserControl
	{
		public UC_MusicAlbum()
		{
			this.InitializeComponent();
		}
	}
}
