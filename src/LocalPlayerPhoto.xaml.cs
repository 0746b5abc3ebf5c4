/*
 * Photo view of the local player; its owner shows or collapses the controller part.
 */
using System.Windows;
using System.Windows.Controls;

namespace MediaController
{
  public partial class LocalPlayerPhoto : UserControl
  {
    public LocalPlayerPhoto()
    {
      InitializeComponent();
    }

    public void ShowController()
    {
      ui_ContentContol.Visibility = Visibility.Visible;
    }

    public void HideController()
    {
      // Collapsed also frees the controller's layout space.
      ui_ContentContol.Visibility = Visibility.Collapsed;
    }
  }
}
