/*
 * User control that shows or hides its controller content by switching ui_ContentContol between
 * Visible and Collapsed; Collapsed also frees the layout space.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using MediaController.ViewUtils;
using MediaController.Common;

namespace MediaController
{
  public partial class LocalPlayerMovie : UserControl
  {
    public LocalPlayerMovie()
    {
      InitializeComponent();
    }

    public void ShowController()
    {
      ui_ContentContol.Visibility = Visibility.Visible;
    }

    public void HideController()
    {
      ui_ContentContol.Visibility = Visibility.Collapsed;
    }
  }
}
