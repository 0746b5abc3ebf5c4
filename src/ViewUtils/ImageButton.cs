using System.Windows.Controls;

namespace MediaController.ViewUtils
{
    /// <summary>
    /// The button type the views use for their image buttons; it looks and behaves as a Button.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
