using System.Windows.Controls.Primitives;

namespace MediaController.ViewUtils
{
    /// <summary>
    /// The toggle button type the views use for their image toggles; it looks and behaves as a
    /// ToggleButton.
    /// </summary>
    public class ImageToggleButton : ToggleButton
    {
    }
}
