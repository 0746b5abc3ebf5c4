/*
 * Drives one media renderer from the UI: play, pause, stop, seek, jumping, next and previous,
 * automatic advance, volume and mute, with RendererState holding the playlist, current index and
 * play state. Each private wrapper (Play, Pause, Stop, Seek, ControlVolume) turns a false return
 * from the renderer, a missing renderer or a StandardErrorException into a ControlResult, and the
 * play commands set CurrentState from that result and pass failures to HandleError.
 * RendererState's seek, media-ended, volume-reload and UI events are routed back into this class,
 * and renderer StateChanged notifications are moved onto the dispatcher thread before the cached
 * volume is updated. Volume and mute changes notify the view through UpdateUIEvent.
 */
namespace MediaController.ViewModels
{
    using MediaController.Common;
    using MediaController.MediaRenderer;
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    public class RendererControlViewModel : RendererControlViewModelBase
    {
        /// <summary>
        /// Volume saved when Mute is set to false and restored when Mute is set to true; it is 0
        /// until the first such save.
        /// </summary>
        private double _lastVolume;
        private RendererViewModel rendererVM;
        private MediaController.MediaRenderer.Renderer renderer;
        /// <summary>
        /// Backing delegate for UpdateUIEvent; raised with Volume after volume or mute changes and
        /// with PlayState from ClearState, and also fed by RendererState's own UI events.
        /// </summary>
        private RendererControlViewModelBase.UpdateUIEventHandler updateUIEvent;
        /// <summary>
        /// Cached volume returned by Volume. It is refreshed from renderer "Volume" notifications,
        /// after a successful Volume set, and on ReloadVolumeEvent.
        /// </summary>
        private double _volume;
        /// <summary>
        /// Null until CanSetVolume probes the renderer; the probe result then stays cached, and
        /// SetRenderer does not reset it.
        /// </summary>
        private bool? _supportsSetVolume = new bool?();
        /// <summary>
        /// Nothing in this class changes it, so GetMute asks the renderer whenever one is set and
        /// CanDoMute reports true.
        /// </summary>
        private bool _canDoMute = true;

        /// <summary>
        /// The state's events are wired before SetRenderer runs Init. When the view model has no
        /// renderer yet, renderer stays null and every control wrapper reports its error code until
        /// SetRenderer is called.
        /// </summary>
        public RendererControlViewModel(RendererViewModel rendererViewModel)
        {
            this.rendererVM = rendererViewModel;
            base.rendererState = new RendererState();
            this.rendererState.SeekToPositionEvent += new RendererState.SeekToPositionEventArgs(this.rendererState_SeekToPositionEvent);
            this.rendererState.MediaEndedEvent += new RendererState.MediaEndedEventHandler(this.rendererState_MediaEndedEvent);
            this.rendererState.ReloadVolumeEvent += new RendererState.ReloadVolumeEventHandler(this.rendererState_ReloadVolumeEvent);
            this.rendererState.UpdateUIEvent += new RendererControlViewModelBase.UpdateUIEventHandler(this.rendererState_UpdateUIEvent);

            if (rendererViewModel.Renderer != null)
            {
                this.SetRenderer(rendererViewModel.Renderer);
            }
        }

        /// <summary>
        /// Subscribers are kept in updateUIEvent, which the handlers below invoke. Add and remove are
        /// synchronized on this instance.
        /// </summary>
        public override event RendererControlViewModelBase.UpdateUIEventHandler UpdateUIEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.updateUIEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.updateUIEvent -= value;
            }
        }

        /// <summary>
        /// Relays RendererState's UI notifications to this object's subscribers; with none attached
        /// it does nothing.
        /// </summary>
        private void rendererState_UpdateUIEvent(RendererUIChangedPoint point)
        {
            if (this.updateUIEvent != null)
            {
                this.updateUIEvent(point);
            }
        }

        /// <summary>
        /// GetVolume gives 50 outside Play and Pause, on picture tracks and without a renderer, so
        /// a reload in those cases sets the cache to 50.
        /// </summary>
        private void rendererState_ReloadVolumeEvent()
        {
            this._volume = this.GetVolume();
        }

        /// <summary>
        /// End of media advances through AutoNext, which stops instead when the last item has
        /// finished.
        /// </summary>
        private void rendererState_MediaEndedEvent()
        {
            this.AutoNext();
        }

        /// <summary>
        /// The position is a percentage of the track's length, converted in Seek.
        /// </summary>
        private void rendererState_SeekToPositionEvent(double position)
        {
            this.SeekToPosition(position);
        }

        /// <summary>
        /// A null argument keeps the current renderer. The state is initialised with the new
        /// renderer before its StateChanged notifications are hooked.
        /// </summary>
        public override void SetRenderer(object obj_renderer)
        {
            if (obj_renderer == null)
                return;

            MediaController.MediaRenderer.Renderer renderer = obj_renderer as MediaController.MediaRenderer.Renderer;
            this.renderer = renderer;
            base.rendererState.Init(renderer);
            renderer.StateChanged += new StateChangedDelegate(this.renderer_StateChanged);
        }

        /// <summary>
        /// Renderer notifications may come from other threads; off the UI thread the handler
        /// re-posts itself with BeginInvoke and returns, so the switch runs only on the dispatcher
        /// thread. With no current Application the notification is ignored.
        /// </summary>
        private void renderer_StateChanged(string message, string value)
        {
            if (Application.Current == null)
                return;

            if ((!Application.Current.Dispatcher.CheckAccess()))
            {
                Application.Current.Dispatcher.BeginInvoke(new StateChangedDelegate(this.renderer_StateChanged), new object[] { message, value });
            }
            else
            {
                double volume;

                switch (message)
                {
                    case "Volume":
                        // A non-numeric value leaves the cache as it was and raises nothing; "37"
                        // sets the cache to 37 and raises a Volume UI update.
                        if (!double.TryParse(value, out volume)) break;
                        this._volume = volume;
                        if (this.updateUIEvent != null)
                        {
                            this.updateUIEvent(RendererUIChangedPoint.Volume);
                        }
                        return;
                    // Transport status and any other message are ignored here.
                    case "TransportStatus":
                        return;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Sends the current track's DataItem to the renderer. Success needs a true return; a false
        /// return or a missing renderer gives StandardError.Play, and a StandardErrorException
        /// supplies its own code. Other exceptions are not caught.
        /// </summary>
        private ControlResult Play()
        {
            ControlResult result = new ControlResult();

            try
            {
                if (this.renderer != null)
                {
                    if (this.renderer.Play(base.rendererState.CurrentTrack.DataItem))
                    {
                        result.bSuccess = true;
                    }
                    else
                    {
                        result.bSuccess = false;
                        result.errorCode = StandardError.Play;
                    }
                }
                else
                {
                    result.bSuccess = false;
                    result.errorCode = StandardError.Play;
                }
            }
            catch (StandardErrorException exception)
            {
                result.bSuccess = false;
                result.errorCode = exception.Error;
            }

            return result;
        }

        /// <summary>
        /// Picture tracks report success without any renderer call; otherwise failures map to
        /// StandardError.Pause as in Play.
        /// </summary>
        private ControlResult Pause()
        {
            ControlResult result = new ControlResult();

            try
            {
                if (base.rendererState.IsPictureTrack)
                {
                    result.bSuccess = true;
                }
                else if (this.renderer != null)
                {
                    if (this.renderer.Pause(base.rendererState.CurrentTrack.DataItem))
                    {
                        result.bSuccess = true;
                    }
                    else
                    {
                        result.bSuccess = false;
                        result.errorCode = StandardError.Pause;
                    }
                }
                else
                {
                    result.bSuccess = false;
                    result.errorCode = StandardError.Pause;
                }
            }
            catch (StandardErrorException exception)
            {
                result.bSuccess = false;
                result.errorCode = exception.Error;
            }

            return result;
        }

        /// <summary>
        /// Same pattern as Play, with StandardError.Stop as the fallback code.
        /// </summary>
        private ControlResult Stop()
        {
            ControlResult result = new ControlResult();

            try
            {
                if (this.renderer != null)
                {
                    if (this.renderer.Stop(base.rendererState.CurrentTrack.DataItem))
                    {
                        result.bSuccess = true;
                    }
                    else
                    {
                        result.bSuccess = false;
                        result.errorCode = StandardError.Stop;
                    }
                }
                else
                {
                    result.bSuccess = false;
                    result.errorCode = StandardError.Stop;
                }
            }
            catch (StandardErrorException exception)
            {
                result.bSuccess = false;
                result.errorCode = exception.Error;
            }

            return result;
        }

        /// <summary>
        /// Position is a percentage that GetPositionFromDouble turns into a time within the current
        /// track; failures fall back to StandardError.Seek.
        /// </summary>
        private ControlResult Seek(double position)
        {
            ControlResult result = new ControlResult();

            try
            {
                if (this.renderer != null)
                {
                    if (this.renderer.Seek(base.rendererState.CurrentTrack.DataItem, this.GetPositionFromDouble(position)))
                    {
                        result.bSuccess = true;
                    }
                    else
                    {
                        result.bSuccess = false;
                        result.errorCode = StandardError.Seek;
                    }
                }
                else
                {
                    result.bSuccess = false;
                    result.errorCode = StandardError.Seek;
                }
            }
            catch (StandardErrorException exception)
            {
                result.bSuccess = false;
                result.errorCode = exception.Error;
            }

            return result;
        }

        /// <summary>
        /// The value goes to the renderer unchanged; only the up and down commands clamp it to
        /// 0–100. Failures fall back to StandardError.Volume.
        /// </summary>
        private ControlResult ControlVolume(double volume)
        {
            ControlResult result = new ControlResult();

            try
            {
                if (this.renderer != null)
                {
                    if (this.renderer.SetVolume(volume))
                    {
                        result.bSuccess = true;
                    }
                    else
                    {
                        result.bSuccess = false;
                        result.errorCode = StandardError.Volume;
                    }
                }
                else
                {
                    result.bSuccess = false;
                    result.errorCode = StandardError.Volume;
                }
            }
            catch (StandardErrorException exception)
            {
                result.bSuccess = false;
                result.errorCode = exception.Error;
            }

            return result;
        }

        /// <summary>
        /// Only writes CurrentIndex; callers pick the index, including the wrap-around in Next and
        /// Prev.
        /// </summary>
        private void SetAsCurrent(int index)
        {
            base.rendererState.CurrentIndex = index;
        }

        /// <summary>
        /// Toggles playback. While playing it pauses, except on a picture track whose
        /// currentTimeout.duration is 0, where the press is ignored. Otherwise it enters Invoke,
        /// then plays on the dispatcher: success moves a picture track straight to Play and other
        /// media to Transitioning, and failure moves to Stopped and passes the code to HandleError.
        /// </summary>
        public override void PlayByButton()
        {
            if (base.rendererState.CurrentState == PlayState.Play)
            {
                if ((base.rendererState.IsPictureTrack) && ((base.rendererState.currentTimeout.duration == 0)))
                    return;
                this.PauseByButton();
            }
            else
            {
                base.rendererState.CurrentState = PlayState.Invoke;

                // Dispatcher.Invoke at Input priority blocks this caller until the play attempt
                // and the state change have run on the UI thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Input, (Action)delegate
                {
                    base.rendererState.bShowMessage = true;
                    ControlResult result = this.Play();

                    if (result.bSuccess)
                    {
                        if (base.rendererState.IsPictureTrack)
                        {
                            base.rendererState.CurrentState = PlayState.Play;
                        }
                        else
                        {
                            base.rendererState.CurrentState = PlayState.Transitioning;
                        }
                    }
                    else
                    {
                        base.rendererState.CurrentState = PlayState.Stopped;
                        base.rendererState.HandleError(result.errorCode);
                    }
                });
            }
        }

        /// <summary>
        /// Selects the target item, then plays it the same way as PlayByButton, with bShowMessage
        /// false instead of true.
        /// </summary>
        public override void Jump(PlayListItemViewModel targetItem)
        {
            base.rendererState.CurrentState = PlayState.Invoke;
            this.SetAsCurrent(base.rendererState.PlayList.IndexOf(targetItem));

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Input, (Action)delegate
            {
                base.rendererState.bShowMessage = false;
                ControlResult result = this.Play();

                if (result.bSuccess)
                {
                    if (base.rendererState.IsPictureTrack)
                    {
                        base.rendererState.CurrentState = PlayState.Play;
                    }
                    else
                    {
                        base.rendererState.CurrentState = PlayState.Transitioning;
                    }
                }
                else
                {
                    base.rendererState.CurrentState = PlayState.Stopped;
                    base.rendererState.HandleError(result.errorCode);
                }
            });
        }

        /// <summary>
        /// A selection that is not a ListViewItem, or content that is not a PlayListItemViewModel,
        /// is ignored.
        /// </summary>
        public override void Jump(object selected)
        {
            ListViewItem item = selected as ListViewItem;
            if (item == null)
                return;
            PlayListItemViewModel content = item.Content as PlayListItemViewModel;
            if (content == null)
                return;
            this.Jump(content);
        }

        /// <summary>
        /// Called when media ends. After the last item it stops; otherwise it moves to the next
        /// item and plays it directly, without the Invoke state or the dispatcher. On success only
        /// a picture track changes state, to Play. FormatNotSupported stops at once; any other
        /// failure is retried, up to three attempts in all, and if every attempt fails it stops and
        /// reports the first attempt's error code.
        /// </summary>
        public override void AutoNext()
        {
            if (base.rendererState.CurrentIndex == (base.rendererState.PlayList.Count - 1))
            {
                this.StopByButton();
            }
            else
            {
                this.SetAsCurrent(base.rendererState.CurrentIndex + 1);
                base.rendererState.bShowMessage = false;
                ControlResult result = this.Play();

                if (result.bSuccess)
                {
                    if (base.rendererState.IsPictureTrack)
                    {
                        base.rendererState.CurrentState = PlayState.Play;
                    }
                }
                else if (result.errorCode != StandardError.FormatNotSupported)
                {
                    // i runs 2 then 1: two retries.
                    for (int i = 2; i > 0; i--)
                    {
                        ControlResult retryResult = this.Play();
                        if (retryResult.bSuccess)
                        {
                            if (base.rendererState.IsPictureTrack)
                            {
                                base.rendererState.CurrentState = PlayState.Play;
                            }
                            return;
                        }

                    }

                    base.rendererState.CurrentState = PlayState.Stopped;
                    base.rendererState.HandleError(result.errorCode);
                }
                else
                {
                    base.rendererState.CurrentState = PlayState.Stopped;
                    base.rendererState.HandleError(result.errorCode);
                }
            }
        }

        /// <summary>
        /// Wraps from the last item to the first: with 5 items and index 4, the next index is 0.
        /// The play step matches PlayByButton's play branch.
        /// </summary>
        public override void Next()
        {
            base.rendererState.CurrentState = PlayState.Invoke;

            if (base.rendererState.CurrentIndex == (base.rendererState.PlayList.Count - 1))
                this.SetAsCurrent(0);
            else
                this.SetAsCurrent(base.rendererState.CurrentIndex + 1);

            base.rendererState.bShowMessage = true;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Input, (Action)delegate
            {
                ControlResult result = this.Play();

                if (result.bSuccess)
                {
                    if (base.rendererState.IsPictureTrack)
                    {
                        base.rendererState.CurrentState = PlayState.Play;
                    }
                    else
                    {
                        base.rendererState.CurrentState = PlayState.Transitioning;
                    }
                }
                else
                {
                    base.rendererState.CurrentState = PlayState.Stopped;
                    base.rendererState.HandleError(result.errorCode);
                }
            });
        }

        /// <summary>
        /// Wraps from the first item to the last: with 5 items and index 0, the new index is 4.
        /// </summary>
        public override void Prev()
        {
            base.rendererState.CurrentState = PlayState.Invoke;

            if (base.rendererState.CurrentIndex == 0)
                this.SetAsCurrent(base.rendererState.PlayList.Count - 1);
            else
                this.SetAsCurrent(base.rendererState.CurrentIndex - 1);
            base.rendererState.bShowMessage = true;

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Input, (Action)delegate
            {
                ControlResult result = this.Play();

                if (result.bSuccess)
                {
                    if (base.rendererState.IsPictureTrack)
                    {
                        base.rendererState.CurrentState = PlayState.Play;
                    }
                    else
                    {
                        base.rendererState.CurrentState = PlayState.Transitioning;
                    }
                }
                else
                {
                    base.rendererState.CurrentState = PlayState.Stopped;
                    base.rendererState.HandleError(result.errorCode);
                }
            });
        }

        /// <summary>
        /// On failure the state is left as it was and only the error is reported.
        /// </summary>
        public override void PauseByButton()
        {
            base.rendererState.bShowMessage = false;

            ControlResult result = this.Pause();
            if (result.bSuccess)
            {
                base.rendererState.CurrentState = PlayState.Pause;
            }
            else
            {
                base.rendererState.HandleError(result.errorCode);
            }
        }

        /// <summary>
        /// Already Stopped or NoMediaPresent: it just sets Stopped without calling the renderer.
        /// Otherwise it clears bMediaEnding, stops the renderer, and ends in Stopped whether or not
        /// the stop succeeded, reporting a failure.
        /// </summary>
        public override void StopByButton()
        {
            if ((base.rendererState.CurrentState == PlayState.NoMediaPresent) || (base.rendererState.CurrentState == PlayState.Stopped))
            {
                base.rendererState.CurrentState = PlayState.Stopped;
            }
            else
            {
                base.rendererState.bShowMessage = false;
                base.rendererState.bMediaEnding = false;

                ControlResult result = this.Stop();
                if (result.bSuccess)
                {
                    base.rendererState.CurrentState = PlayState.Stopped;
                }
                else
                {
                    base.rendererState.CurrentState = PlayState.Stopped;
                    base.rendererState.HandleError(result.errorCode);
                }
            }
        }

        /// <summary>
        /// Treats the position as a percentage of the track's duration: for a 200 s track, 25 gives
        /// 2 s per percent times 25, which is 50 s.
        /// </summary>
        private TimeSpan GetPositionFromDouble(double position)
        {
            double secondsPerPercent = base.rendererState.CurrentTrack.CurrentPosition.Duration.TotalSeconds / 100.0;
            return TimeSpan.FromSeconds(secondsPerPercent * position);
        }

        /// <summary>
        /// Seeking is skipped on picture tracks. A failure is reported only for a position above 0,
        /// so a failed seek to the start stays silent.
        /// </summary>
        public override void SeekToPosition(double position)
        {
            if ((base.rendererState.CurrentTrack != null) && (base.rendererState.IsPictureTrack))
                return;

            ControlResult result = this.Seek(position);

            if (result.bSuccess)
                return;

            if (position > 0)
            {
                base.rendererState.HandleError(result.errorCode);
            }
        }

        #region implement class RendererCotnrolViewModelBase

        /// <summary>
        /// The setter calls the renderer only when the value differs from the cache, and on success
        /// re-reads the volume instead of storing the requested value. It raises a Volume UI update
        /// every time, even when nothing changed or the set failed.
        /// </summary>
        public override double Volume
        {
            get
            {
                return this._volume;
            }
            set
            {
                if ((value != this._volume) && this.SetVolume(value))
                {
                    this._volume = this.GetVolume();
                }
                if (this.updateUIEvent != null)
                {
                    this.updateUIEvent(RendererUIChangedPoint.Volume);
                }
            }
        }

        /// <summary>
        /// Falls back to 50 outside Play and Pause, on a picture track, or with no renderer; only
        /// otherwise does it query the renderer.
        /// </summary>
        public override double GetVolume()
        {
            if ((base.rendererState.CurrentState != PlayState.Play) && (base.rendererState.CurrentState != PlayState.Pause))
                return 50;
            if ((base.rendererState.CurrentTrack != null) && (base.rendererState.IsPictureTrack))
                return 50;
            if (this.renderer == null)
                return 50;

            return this.renderer.GetVolume();
        }

        /// <summary>
        /// Returns false outside Play and Pause, and true on a picture track without touching the
        /// renderer. A renderer failure, including a missing renderer, goes to HandleError and
        /// returns false.
        /// </summary>
        public override bool SetVolume(double volume)
        {
            if ((base.rendererState.CurrentState != PlayState.Play) && (base.rendererState.CurrentState != PlayState.Pause))
                return false;
            if ((base.rendererState.CurrentTrack != null) && (base.rendererState.IsPictureTrack))
                return true;

            ControlResult result = this.ControlVolume(volume);

            if (result.bSuccess)
                return true;

            base.rendererState.HandleError(result.errorCode);

            return false;
        }

        /// <summary>
        /// Steps from the renderer's volume rather than the cache, by 1, capped at 100: 99 becomes
        /// 100, and 100 stays 100.
        /// </summary>
        public override void OnVolumeUpCommand()
        {
            double volume = this.GetVolume();
            volume += 1;

            if (volume > 100)
                volume = 100;

            this.Volume = volume;
        }

        /// <summary>
        /// Steps down by 1 and stops at 0, so 0 stays 0.
        /// </summary>
        public override void OnVolumeDownCommand()
        {
            double volume = this.GetVolume();

            volume -= 1;

            if (volume < 0)
                volume = 0;

            this.Volume = volume;
        }

        /// <summary>
        /// Toggles the renderer's mute; when the mute state is unknown GetMute gives false, so the
        /// toggle mutes.
        /// </summary>
        public override void OnMute()
        {
            this.SetMute(!this.GetMute());
        }

        public override bool GetMute()
        {
            if ((this._canDoMute) && (this.renderer != null))
            {
                // A null answer counts as not muted.
                bool? mute = this.renderer.GetMute();
                if (mute != null)
                {
                    return (bool)mute;
                }
            }
            return false;
        }

        /// <summary>
        /// Volume-based mute, separate from SetMute: the getter is true while the cached volume is
        /// non-zero. Setting false saves the volume and sets 0; setting true restores it, so 40
        /// becomes 0 and then 40 again. The Volume setter has already raised one UI update, so
        /// subscribers get a second.
        /// </summary>
        public override bool Mute
        {
            get
            {
                return (this._volume != 0);
            }
            set
            {
                if (value)
                {
                    this.Volume = this._lastVolume;
                }
                else
                {
                    this._lastVolume = this._volume;
                    this.Volume = 0.0;
                }

                if (this.updateUIEvent != null)
                {
                    this.updateUIEvent(RendererUIChangedPoint.Volume);
                }
            }
        }

        /// <summary>
        /// Reflects _canDoMute, which stays true here.
        /// </summary>
        public override bool CanDoMute
        {
            get
            {
                return this._canDoMute;
            }
        }

        /// <summary>
        /// Uses the renderer's own mute. Without a renderer it fails. The UI is notified only on
        /// success.
        /// </summary>
        public override bool SetMute(bool fMute)
        {
            if ((this.renderer != null) && this.renderer.SetMute(fMute))
            {
                if (this.updateUIEvent != null)
                {
                    this.updateUIEvent(RendererUIChangedPoint.Volume);
                }
                return true;
            }
            return false;
        }
                   
        /// <summary>
        /// Probes once by writing the current volume back, and caches the result in
        /// _supportsSetVolume. A refusal or any exception marks volume as unsupported. Outside Play
        /// and Pause, or with no renderer, it returns false without probing or caching.
        /// </summary>
        public override bool CanSetVolume
        {
            get
            {
                if ((base.rendererState.CurrentState != PlayState.Play) && (base.rendererState.CurrentState != PlayState.Pause))
                    return false;
                if (this._supportsSetVolume != null)
                    return (bool)this._supportsSetVolume;
                
                try
                {
                    if (this.renderer != null)
                    {
                        // Writing back the volume just read tests support without changing the
                        // level on a renderer that accepts it.
                        this._supportsSetVolume = this.renderer.SetVolume(this.renderer.GetVolume());
                    }
                }
                catch
                {
                    this._supportsSetVolume = false;
                }

                return this._supportsSetVolume == true;
            }
        }

        /// <summary>
        /// Only stops when there is a current track and the state is not already Stopped. The Stop
        /// result is ignored: the state is forced to Stopped and a PlayState UI update is raised
        /// either way.
        /// </summary>
        public override void ClearState()
        {
            if ((base.rendererState.CurrentTrack != null) && (base.rendererState.CurrentState != PlayState.Stopped))
            {
                this.Stop();
                base.rendererState.CurrentState = PlayState.Stopped;
                if (this.updateUIEvent != null)
                {
                    this.updateUIEvent(RendererUIChangedPoint.PlayState);
                }
            }
        }
        #endregion
    }
}
