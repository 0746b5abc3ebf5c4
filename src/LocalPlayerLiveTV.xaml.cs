/*
 * WPF user control code-behind whose constructor just builds the control from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using MediaController.ViewUtils;
using System.Windows.Media.Animation;
using System.Management;

namespace MediaController
{
    public partial class LocalPlayerLiveTV : UserControl
    {
        #region Constructor...
        public LocalPlayerLiveTV()
        {
            // Loads the markup's elements; named elements are unusable before this call.
            InitializeComponent();
        }
        #endregion
    }
}
