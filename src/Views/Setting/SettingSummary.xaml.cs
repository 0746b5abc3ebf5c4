using System.Windows.Controls;

namespace MediaController.Views.Setting
{
    /// <summary>
    /// SettingSummary.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingSummary : UserControl
    {
        public SettingSummary()
        {
            InitializeComponent();
        }
    }
}
