using System.Windows.Controls;

namespace MediaController.Views.Setting
{
    /// <summary>
    /// SettingLocalServer.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingLocalServer : UserControl
    {
        public SettingLocalServer()
        {
            InitializeComponent();
        }
    }
}
