using System.Windows.Controls;

namespace MediaController.Views.Setting
{
    /// <summary>
    /// SettingNetwork.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingNetwork : UserControl
    {
        public SettingNetwork()
        {
            // Builds the XAML-declared elements; named fields stay null until this call returns.
            InitializeComponent();
        }
    }
}
