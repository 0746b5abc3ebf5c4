using MediaController.Common;
using MediaController.MediaRenderer;

namespace MediaController.Formats
{
    /// <summary>
    /// Picks the res entry of a playlist item that a renderer is to play.
    /// </summary>
    public interface IResolutionSelector
    {
        Resolution GetBestResolution(Renderer renderer, PlayListItem item);
    }
}
