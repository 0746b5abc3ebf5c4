/*
 * Observer interface with one method each for renderer addition, removal and a finished search.
 */
using MediaController.Formats;

namespace MediaController.MediaRenderer
{
    public interface IRendererManagerCallback
    {
        void RendererAdded(Renderer renderer);
        void RendererRemoved(Renderer renderer);
        void RendererSearchComplete();
    }
}
