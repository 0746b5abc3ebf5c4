using System.Windows.Controls;

namespace MediaController.Views.Setting
{
    /// <summary>
    /// SettingRemoteServer.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingRemoteServer : UserControl
    {
        public SettingRemoteServer()
        {
            InitializeComponent();
        }
    }
}
