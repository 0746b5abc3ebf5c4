/*
 * WPF user control code-behind; its constructor only loads the content declared in the
 * accompanying XAML.
 */
using System.Windows;
using System.Windows.Controls;
using MediaController.ViewUtils;
using MediaController.Utils;

using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;

namespace MediaController
{
    public partial class UC_MusicAlbumJacket : UserControl
    {
        #region Constructor...
        public UC_MusicAlbumJacket()
        {
            // This must run first so that the markup's elements and bindings exist.
            InitializeComponent();
        }
        #endregion
    }
}
