/*
 * Drives playback on a local WPF MediaElement for a playlist held in the inherited rendererState.
 * User commands (play, pause, stop, next, previous, jump, volume, mute) act on the element and
 * move rendererState.CurrentState through Invoke, Transitioning, Play, Pause and Stopped. Element
 * events and events raised by rendererState feed back into the same methods, for example media end
 * leading to AutoNext. SetRenderer must run before any playback or volume call, because every such
 * call dereferences the element it stores. UI refreshes go out through UpdateUIEvent with a
 * RendererUIChangedPoint saying what changed.
 */
using MediaController.Formats;
using MediaController.MediaRenderer;
using MediaController.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MediaController.ViewModels
{
    public class LocalRendererControlViewModel : RendererControlViewModelBase
    {
        MediaElement _localElement = null;
        RendererViewModel _rendererViewModel = null;
        /// <summary>
        /// Holds the subscribers added through the overridden UpdateUIEvent, so this class can
        /// invoke them directly; every notification checks it for null first.
        /// </summary>
        private RendererControlViewModelBase.UpdateUIEventHandler _updateUIEvent;

        /// <summary>
        /// Hooks rendererState's seek, media-ended, volume-reload and UI-update events so that
        /// state-driven requests run through this class's own SeekToPosition, AutoNext, GetVolume
        /// and UI notification.
        /// </summary>
        public LocalRendererControlViewModel(RendererViewModel rendererViewModel)
        {
            _rendererViewModel = rendererViewModel;
            rendererState = new RendererState();
            rendererState.SeekToPositionEvent += rendererState_SeekToPositionEvent;
            rendererState.MediaEndedEvent += rendererState_MediaEndedEvent;
            rendererState.ReloadVolumeEvent += rendererState_ReloadVolumeEvent;
            rendererState.UpdateUIEvent += rendererState_UpdateUIEvent;
        }

        void rendererState_UpdateUIEvent(RendererUIChangedPoint point)
        {
            if (_updateUIEvent != null)
            {
                _updateUIEvent(point);
            }
        }

        void rendererState_ReloadVolumeEvent()
        {
            _volume = GetVolume();
        }

        void rendererState_MediaEndedEvent()
        {
            AutoNext();
        }

        void rendererState_SeekToPositionEvent(double position)
        {
            SeekToPosition(position);
        }

        public override event RendererControlViewModelBase.UpdateUIEventHandler UpdateUIEvent
        {
            add
            { 
                _updateUIEvent += value;
            }
            remove
            {
                _updateUIEvent -= value;
            }
        }

        /// <summary>
        /// Picks a resolution for the current track, using the user's stored protocol info when one
        /// is set and the track's native resolution otherwise, then loads and starts it. Any
        /// exception, including the NullReferenceException raised if no resolution comes back,
        /// becomes a failed result with StandardError.Play and is not rethrown.
        /// </summary>
        ControlResult Play()
        {
            ControlResult result = new ControlResult();
            try
            {
                {
                    ResolutionSelector selector = new ResolutionSelector();
                    Common.Resolution selected = null;
                    if (!string.IsNullOrEmpty(UserSettings.Instance.LocalPlayerProtocolInfo))
                    {
                        selected = selector.GetBestResolution(UserSettings.Instance.LocalPlayerProtocolInfo, rendererState.CurrentTrack.DataItem);
                    }
                    else
                    {
                        selected = selector.GetNativeResolution(rendererState.CurrentTrack.DataItem);
                    }


                    _localElement.Source = selected.Url;
                    _localElement.Play();
                    result.bSuccess = true;
                }
            }
            catch (Exception)
            {
                result.bSuccess = false;
                result.errorCode = StandardError.Play;
            }

            return result;
        }
        /// <summary>
        /// Works as a toggle: while playing it pauses. While paused it resumes the loaded source
        /// without calling Play again. From any other state it loads the current track from
        /// scratch.
        /// </summary>
        public override void PlayByButton()
        {
            if (rendererState.CurrentState == Common.PlayState.Play)
            {
                PauseByButton();
                return;
            }

            rendererState.bShowMessage = true;
            if (rendererState.CurrentState == Common.PlayState.Pause)
            {
                _localElement.Play();
                rendererState.CurrentState = Common.PlayState.Play;
                return;
            }

            rendererState.CurrentState = Common.PlayState.Invoke;
            ControlResult result = Play();
            if (result.bSuccess)
            {
                // Both progress values run from 0 to 1, so anything short of a fully buffered and
                // downloaded source stays Transitioning. For example, 1.0 × 0.5 = 0.5 gives
                // Transitioning, and 1.0 × 1.0 gives Play. The buffering and media-opened handlers
                // later move the state to Play.
                rendererState.CurrentState = _localElement.BufferingProgress*_localElement.DownloadProgress < 1 ? Common.PlayState.Transitioning : Common.PlayState.Play;
            }
            else
            {
                rendererState.CurrentState = Common.PlayState.Stopped;
                rendererState.HandleError(result.errorCode);
            }
            
        }

        public override void Jump(PlayListItemViewModel targetItem)
        {
            rendererState.CurrentState = Common.PlayState.Invoke;
            // The item's index in the playlist becomes the current index before Play reads
            // rendererState.CurrentTrack.
            SetAsCurrent(rendererState.PlayList.IndexOf(targetItem));
            rendererState.bShowMessage = false;

            ControlResult result = Play();
            if (result.bSuccess)
            {
                rendererState.CurrentState = _localElement.BufferingProgress*_localElement.DownloadProgress < 1 ? Common.PlayState.Transitioning : Common.PlayState.Play;
            }
            else
            {
                rendererState.CurrentState = Common.PlayState.Stopped;
                rendererState.HandleError(result.errorCode);
            }
        }

        public override void Jump(object selected)
        {
            // A selection that is not a ListViewItem, or whose content is not a playlist item, is
            // ignored.
            ListViewItem item = selected as ListViewItem;
            if (item == null)
            {
                return;
            }
            PlayListItemViewModel content = item.Content as PlayListItemViewModel;
            if (content == null)
            {
                return;
            }
            Jump(content);
        }

        /// <summary>
        /// Called when a track ends. On the last item it stops rather than wrapping, unlike Next.
        /// It never sets Invoke or Transitioning, and touches the state only on failure.
        /// </summary>
        public override void AutoNext()
        {

            if (rendererState.CurrentIndex == rendererState.PlayList.Count - 1)
            {
                StopByButton();
                return;
            }

            SetAsCurrent(rendererState.CurrentIndex + 1);
            rendererState.bShowMessage = false;
            ControlResult result = Play();
            if (!result.bSuccess)
            {
                rendererState.CurrentState = Common.PlayState.Stopped;
                rendererState.HandleError(result.errorCode);
            }
        }

        /// <summary>
        /// Wraps around: from the last item it goes to index 0.
        /// </summary>
        public override void Next()
        {
            rendererState.CurrentState = Common.PlayState.Invoke;
            if (rendererState.CurrentIndex == rendererState.PlayList.Count - 1)
            {
                SetAsCurrent(0);
            }
            else
            {
                SetAsCurrent(rendererState.CurrentIndex + 1);
            }

            rendererState.bShowMessage = true;
            ControlResult result = Play();
            if (result.bSuccess)
            {
                rendererState.CurrentState = _localElement.BufferingProgress*_localElement.DownloadProgress < 1 ? Common.PlayState.Transitioning : Common.PlayState.Play;
            }
            else
            {
                rendererState.CurrentState = Common.PlayState.Stopped;
                rendererState.HandleError(result.errorCode);
            }
        }

        /// <summary>
        /// Wraps around: from index 0 it goes to the last item.
        /// </summary>
        public override void Prev()
        {
            rendererState.CurrentState = Common.PlayState.Invoke;
            if (rendererState.CurrentIndex == 0)
            {
                SetAsCurrent(rendererState.PlayList.Count - 1);
            }
            else
            {
                SetAsCurrent(rendererState.CurrentIndex - 1);
            }

            rendererState.bShowMessage = true;
            ControlResult result = Play();
            if (result.bSuccess)
            {
                rendererState.CurrentState = _localElement.BufferingProgress * _localElement.DownloadProgress < 1 ? Common.PlayState.Transitioning : Common.PlayState.Play;
            }
            else
            {
                rendererState.CurrentState = Common.PlayState.Stopped;
                rendererState.HandleError(result.errorCode);
            }
        }

        public override void PauseByButton()
        {
            _localElement.Pause();
            rendererState.CurrentState = Common.PlayState.Pause;
        }

        /// <summary>
        /// Clearing Source unloads the media, so a later PlayByButton goes through a full Play
        /// instead of a resume. The track's displayed position is reset to 0, so a current track
        /// must exist.
        /// </summary>
        public override void StopByButton()
        {
            _localElement.Stop();
            _localElement.Source = null;
            rendererState.CurrentTrack.CurrentPosition.PositionView = 0;
            rendererState.CurrentState = Common.PlayState.Stopped;
        }

        /// <summary>
        /// Turns a percentage of the track into a time. For example, a 200 s duration gives 2 s per
        /// percent, so position 25 becomes 50 s.
        /// </summary>
        TimeSpan GetPositionFromDouble(double position)
        {
            double total = rendererState.CurrentTrack.CurrentPosition.Duration.TotalSeconds;
            double secondsPerPercent = total / 100;
            return TimeSpan.FromSeconds(secondsPerPercent * position);

        }
        public override void SeekToPosition(double position)
        {
            if (rendererState.CurrentTrack == null)
            {
                return;
            }

            // Picture tracks have no timeline, so seeking is skipped for them.
            if (!rendererState.IsPictureTrack)
            {
                _localElement.Position = GetPositionFromDouble(position);
            }
        }

        /// <summary>
        /// Cached volume on the 0–100 scale. It is refreshed from GetVolume after a successful set,
        /// on media open or buffering end, and when rendererState asks for a reload.
        /// </summary>
        private double _volume = 0;
        private double _lastVolume;
        public override double Volume
        {
            get
            {
                return _volume;
            }
            // SetVolume runs only when the value differs from the cache, and the cache is re-read
            // from the element rather than taking the requested value. The Volume UI notification
            // goes out even when nothing changed.
            set
            {
                if (value != _volume)
                {
                    if (SetVolume(value))
                    {
                        _volume = GetVolume();
                    }
                }
                if (_updateUIEvent != null)
                {
                    _updateUIEvent(RendererUIChangedPoint.Volume);
                }
            }
        }

        /// <summary>
        /// Runs opposite to IsMuted: reading true means the element is audible, and assigning true
        /// unmutes it. GetMute and SetMute use IsMuted directly.
        /// </summary>
        public override bool Mute
        {
            get
            {
                return !_localElement.IsMuted;
            }
            set
            {
                //not muted
                _localElement.IsMuted = !value;
                if (_updateUIEvent != null)
                {
                    _updateUIEvent(RendererUIChangedPoint.Volume);
                }
            }
        }

        /// <summary>
        /// Only Play or Pause accept a change. Picture tracks report success without touching the
        /// element. The 0–100 scale maps onto the element's 0–1 range, so 40 becomes 0.4.
        /// </summary>
        public override bool SetVolume(double volume)
        {
            if (rendererState.CurrentState != Common.PlayState.Play && rendererState.CurrentState != Common.PlayState.Pause)
            {
                return false;
            }

            if (rendererState.CurrentTrack != null && rendererState.IsPictureTrack)
            {
                return true;
            }

            _localElement.Volume = volume / 100;
            return true;
        }

        /// <summary>
        /// Returns a default of 50 when nothing is playing or paused, or when the track is a
        /// picture. Otherwise it scales the element's 0–1 volume back to 0–100.
        /// </summary>
        public override double GetVolume()
        {
            if (rendererState.CurrentState != Common.PlayState.Play && rendererState.CurrentState != Common.PlayState.Pause)
            {
                return 50;
            }

            if (rendererState.CurrentTrack != null && rendererState.IsPictureTrack)
            {
                return 50;
            }

            return _localElement.Volume * 100;
        }


        /// <summary>
        /// Steps by one unit and clamps at 100; for example, 99.5 becomes 100.5 and is clamped to
        /// 100. Assigning Volume sends the change through SetVolume and the UI notification.
        /// </summary>
        public override void OnVolumeUpCommand()
        {
            double volume = GetVolume();
            ++volume;
            if (volume > 100)
            {
                volume = 100;
            }
            Volume = volume;
        }

        /// <summary>
        /// Steps down by one unit and clamps at 0.
        /// </summary>
        public override void OnVolumeDownCommand()
        {
            double volume = GetVolume();
            --volume;
            if (volume < 0)
            {
                volume = 0;
            }
            Volume = volume;
        }

        public override void OnMute()
        {
            SetMute(!GetMute());
        }
        bool _canDoMute = true;
        public override bool GetMute()
        {
            if (!_canDoMute)
            {
                return false;
            }

            return _localElement.IsMuted;
        }
        public override bool SetMute(bool fMute)
        {
            _localElement.IsMuted = fMute;
            if (_updateUIEvent != null)
            {
                _updateUIEvent(RendererUIChangedPoint.Volume);
            }
            return true;
        }
        /// <summary>
        /// Lazily filled cache for CanSetVolume. It is consulted only while the state is Play or
        /// Pause.
        /// </summary>
        bool? _supportsSetVolume;
        public override bool CanSetVolume
        {
            get
            {
                if (rendererState.CurrentState != Common.PlayState.Play && rendererState.CurrentState != Common.PlayState.Pause)
                {
                    return false;
                }

                if (_supportsSetVolume.HasValue)
                {
                    return _supportsSetVolume.Value;
                }
                try
                {
                    _supportsSetVolume = true;
                }
                catch
                {
                    _supportsSetVolume = false;
                }
                return _supportsSetVolume.Value;
            }
        }

        public override bool CanDoMute
        {
            get { return _canDoMute; }
        }
        /// <summary>
        /// The argument must be a MediaElement. Any other object leaves _localElement null, and the
        /// event subscriptions below then throw. rendererState.Init receives the same element
        /// before the handlers are attached.
        /// </summary>
        public override void SetRenderer(object renderer)
        {
            _localElement = renderer as MediaElement;
            rendererState.Init(_localElement);

            _localElement.Loaded += new RoutedEventHandler(_localElement_Loaded);
            _localElement.BufferingStarted += new RoutedEventHandler(_localElement_BufferingStarted);
            _localElement.BufferingEnded += new RoutedEventHandler(_localElement_BufferingEnded);
            _localElement.MediaOpened += new RoutedEventHandler(_localElement_MediaOpened);
            _localElement.MediaEnded += new RoutedEventHandler(_localElement_MediaEnded);
            _localElement.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(_localElement_MediaFailed);
            _localElement.Unloaded += new RoutedEventHandler(_localElement_Unloaded);
        }

        void _localElement_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Playback failures reported by the element are passed to rendererState as
        /// StandardError.Play, and the state becomes Stopped.
        /// </summary>
        void _localElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            rendererState.HandleError(StandardError.Play);
            rendererState.CurrentState = Common.PlayState.Stopped;
        }

        /// <summary>
        /// Only non-picture tracks advance automatically when the element reports the end of media.
        /// </summary>
        void _localElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            if (!rendererState.IsPictureTrack)
            {
                AutoNext();
            }
        }

        /// <summary>
        /// When the media opens after a Transitioning state, position updates come back on and the
        /// volume cache and UI are refreshed. The state is set to Play in every case.
        /// </summary>
        void _localElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (rendererState.CurrentState == Common.PlayState.Transitioning)
            {
                rendererState.DisableTrackPositionUpdates(false);
                _volume = GetVolume();
                if (_updateUIEvent != null)
                {
                    _updateUIEvent(RendererUIChangedPoint.Volume);
                }
            }

            rendererState.CurrentState = Common.PlayState.Play;
        }

        /// <summary>
        /// Undoes what BufferingStarted did, but only if the state is still Transitioning, so
        /// buffering that ends after a pause or stop leaves that state alone.
        /// </summary>
        void _localElement_BufferingEnded(object sender, RoutedEventArgs e)
        {
            if (rendererState.CurrentState == Common.PlayState.Transitioning)
            {
                rendererState.DisableTrackPositionUpdates(false);
                rendererState.CurrentState = Common.PlayState.Play;
                _volume = GetVolume();
                if (_updateUIEvent != null)
                {
                    _updateUIEvent(RendererUIChangedPoint.Volume);
                }
            }
        }

        /// <summary>
        /// Buffering during active playback leaves the state as Play. From any other state it moves
        /// to Transitioning and freezes track position updates until buffering ends or the media
        /// opens.
        /// </summary>
        void _localElement_BufferingStarted(object sender, RoutedEventArgs e)
        {
            if (rendererState.CurrentState != Common.PlayState.Play)
            {
                rendererState.CurrentState = Common.PlayState.Transitioning;
                rendererState.DisableTrackPositionUpdates(true);
            }
        }

        void _localElement_Loaded(object sender, RoutedEventArgs e)
        {
            
        }


        /// <summary>
        /// Does nothing when there is no current track. Otherwise, if playback is not stopped, it
        /// stops, forces Stopped, and sends a PlayState notification so the UI reflects the reset.
        /// </summary>
        public override void ClearState()
        {
            if (rendererState.CurrentTrack == null)
            {
                return;
            }
            if (rendererState.CurrentState != Common.PlayState.Stopped)
            {
                StopByButton();
                rendererState.CurrentState = Common.PlayState.Stopped;
                if (_updateUIEvent != null)
                {
                    _updateUIEvent(RendererUIChangedPoint.PlayState);
                }
            }
        }

        /// <summary>
        /// Changing the current index is what Play later reads through rendererState.CurrentTrack.
        /// </summary>
        void SetAsCurrent(int index)
        {
            rendererState.CurrentIndex = index;
        }
    }
}
