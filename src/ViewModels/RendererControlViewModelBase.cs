using MediaController.MediaRenderer;

namespace MediaController.ViewModels
{
    /// <summary>
    /// What a renderer card asks of its player: RendererControlViewModel drives a network renderer,
    /// LocalRendererControlViewModel the local MediaElement. Each keeps its playlist and play state
    /// in rendererState, which its constructor creates.
    /// </summary>
    public abstract class RendererControlViewModelBase
    {
        public delegate void UpdateUIEventHandler(RendererUIChangedPoint point);

        /// <summary>
        /// Reached by RendererViewModel too, which forwards the playlist members to it.
        /// </summary>
        protected internal RendererState rendererState;

        public abstract event UpdateUIEventHandler UpdateUIEvent;

        /// <summary>
        /// A Renderer, a MediaElement or null, as the subclass takes it.
        /// </summary>
        public abstract void SetRenderer(object renderer);

        public abstract void PlayByButton();

        public abstract void Jump(PlayListItemViewModel targetItem);

        /// <summary>
        /// selected is the playlist's ListViewItem.
        /// </summary>
        public abstract void Jump(object selected);

        public abstract void AutoNext();

        public abstract void Next();

        public abstract void Prev();

        public abstract void PauseByButton();

        public abstract void StopByButton();

        /// <summary>
        /// position is a percentage of the track's duration.
        /// </summary>
        public abstract void SeekToPosition(double position);

        public abstract double Volume { get; set; }

        public abstract double GetVolume();

        public abstract bool SetVolume(double volume);

        public abstract void OnVolumeUpCommand();

        public abstract void OnVolumeDownCommand();

        public abstract void OnMute();

        public abstract bool GetMute();

        public abstract bool Mute { get; set; }

        public abstract bool CanDoMute { get; }

        public abstract bool SetMute(bool fMute);

        public abstract bool CanSetVolume { get; }

        public abstract void ClearState();
    }
}
