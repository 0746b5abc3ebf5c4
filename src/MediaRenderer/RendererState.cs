/*
 * Tracks playback state, play position and the playlist for one output: either a remote Renderer
 * or a local WPF MediaElement, chosen by which Init overload is called. For a Renderer, a
 * BackgroundWorker polls position once a second through a TrackPositionTracker and hands each
 * TrackUpdateResult back through ProgressChanged. For a MediaElement, a one-shot Timer runs
 * TrackUpdatePosition on the dispatcher and re-arms itself after each run. Renderer TransportState
 * notifications and a five-second watchdog DispatcherTimer set CurrentState, whose setter pauses
 * or resumes polling, drives the slideshow helper for picture tracks and raises updateUIEvent. The
 * playlist and current track are loaded from a per-output XML history file in Init and written
 * back in Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using MediaController.Common;
using MediaController.MediaServer;
using MediaController.ViewModels;
using MediaController.ViewUtils;
using MediaController.Utils;

namespace MediaController.MediaRenderer
{
    /// <summary>
    /// Holds the flags _pauseTrackPositionUpdate, bMediaEnding and currentState, which the polling
    /// worker thread and the UI thread both read.
    /// </summary>
    public class RendererState : IDisposable
    {
        /// <summary>
        /// Position timeout used to determine the rate (in milliseconds)
        /// at which the track position bar is updated.
        /// </summary>
        private const int POSITION_TIMEOUT = 1000;

        /// <summary>
        /// Picture poll time to capture state of the slideshow timer
        /// </summary>
        private const int PICTURE_POSITION_TIMEOUT = 300;

        /// <summary>
        /// One poll's outcome, passed from the worker thread to trackUpdateWorker_ProgressChanged
        /// as ReportProgress user state; fields left unset stay at TimeSpan.Zero and false.
        /// </summary>
        private class TrackUpdateResult
        {
            public TimeSpan duration;
            public TimeSpan position;
            public bool bMediaEnded;
        };

        public delegate void MediaEndedEventHandler();
        public delegate void ReloadVolumeEventHandler();
        /// <summary>
        /// Receives the seek target as the track's position value; GetPositionFromDouble treats
        /// that value as a percentage of the duration.
        /// </summary>
        public delegate void SeekToPositionEventArgs(double position);

        #region Member variable
        /// <summary>
        /// Set only by Init(Renderer); GetPlayHistoryFileName and the polling code use whichever of
        /// _renderer or _element is set.
        /// </summary>
        private Renderer _renderer;
        private MediaElement _element;
        private RendererControlViewModelBase.UpdateUIEventHandler updateUIEvent;
        private ReloadVolumeEventHandler reloadVolumeEvent;

        private bool disposed = false;

        public PlayState TargetState;
        #endregion

        #region Constructor
        private readonly PlayListViewModel _playList = new PlayListViewModel();
        private PlayState currentState = PlayState.Stopped;
        private bool isBusy;
        private int currentIndex;
        /// <summary>
        /// When true, both pollers skip reading the position. Every CurrentState except Play sets
        /// it, and polling errors also set it.
        /// </summary>
        private bool _pauseTrackPositionUpdate;
        /// <summary>
        /// Created only by Init(MediaElement). It is a one-shot timer with an infinite period, so
        /// TrackUpdatePosition must re-arm it after each run or polling stops.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Slideshow timeouts in seconds, where 0 means no automatic advance. The array order is
        /// the cycle that OnNextTimeoutCommand steps through, and it also seeds
        /// dictionaryTimeoutList.
        /// </summary>
        private readonly int[] timeoutlist = new[] { 2, 4, 8, 0 };
        private SlideshowHelper slideshowHelper;

        /// <summary>
        /// Set by the worker once under 15 seconds of a renderer track remain. It is cleared when
        /// the end is reported. It is volatile because the worker thread writes it while other
        /// threads may read it.
        /// </summary>
        public volatile bool bMediaEnding = false;
        private BackgroundWorker trackUpdateWorker;
        private SeekToPositionEventArgs seekToPositionEvent;
        private MediaEndedEventHandler mediaEndedEvent;

        public bool bShowMessage = false;

        private TimeoutItem _currentTimeout;
        private System.Collections.IDictionary _dictTimeout;

        public RendererState()
        {
            // The watchdog timer belongs to the dispatcher of the thread that constructs this
            // object, so its Tick runs there. It is only started and stopped through IsBusy.
            _playbackStartTimer = new DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
            _playbackStartTimer.Interval = TimeSpan.FromSeconds(5);
            _playbackStartTimer.Tick += new EventHandler(_playbackStartTimer_Tick);
        }
        #endregion

        #region Public initializer
        /// <summary>
        /// Initializes the RendererState with a renderer object.
        /// </summary>
        /// <param name="renderer"></param>
        public void Init(Renderer renderer)
        {
            // Reading the property builds the timeout list and may set currentTimeout from the
            // saved setting. This happens before LoadPlayHistory can make a picture track current,
            // and the CurrentIndex setter then reads currentTimeout.duration.
            var i = dictionaryTimeoutList.Count;
            if (renderer != null)
            {
                // The field is assigned before LoadPlayHistory because GetPlayHistoryFileName
                // builds the history file name from it.
                _renderer = renderer;

                LoadPlayHistory();

                // The worker is started only on the first Init with a renderer; later calls reuse
                // the running loop.
                if (trackUpdateWorker == null)
                {
                    trackUpdateWorker = new BackgroundWorker();
                    trackUpdateWorker.WorkerReportsProgress = true;
                    trackUpdateWorker.WorkerSupportsCancellation = true;
                    trackUpdateWorker.DoWork += new DoWorkEventHandler(trackUpdateWorker_DoWork);
                    trackUpdateWorker.ProgressChanged += new ProgressChangedEventHandler(trackUpdateWorker_ProgressChanged);
                    // BackgroundWorker raises ProgressChanged on the synchronization context
                    // captured here. When Init runs on the UI thread, the playlist items are
                    // therefore updated on the UI thread while DoWork stays on a pool thread.
                    trackUpdateWorker.RunWorkerAsync();
                }

                _renderer.StateChanged += new StateChangedDelegate(_renderer_StateChanged);
            }
        }

        /// <summary>
        /// Initializes the RendererState with a MediaElement object.
        /// </summary>
        /// <param name="element"></param>
        public void Init(MediaElement element)
        {
            // As in the Renderer overload, this builds the timeout list and default before history
            // loading can select a picture track.
            var i = dictionaryTimeoutList.Count;
            if (element != null)
            {
                _element = element;

                LoadPlayHistory();

                if(_timer == null) {
                    // The first tick is due after 300 ms if the track restored from history is a
                    // picture, otherwise after 1000 ms. The Infinite period makes it fire once.
                    _timer = new Timer(TrackUpdatePosition, null, GetTimerUpdateTime(), Timeout.Infinite);
                }
            }
        }
        #endregion

        #region Public Event
        /// <summary>
        /// The UpdateUI event which will be triggered from RendererState
        /// then listened by Content2ViewModelBase
        /// </summary>
        public event RendererControlViewModelBase.UpdateUIEventHandler UpdateUIEvent
        {
            add
            {
                updateUIEvent += value;
            }
            remove
            {
                updateUIEvent -= value;
            }
        }

        public event ReloadVolumeEventHandler ReloadVolumeEvent
        {
            add
            {
                reloadVolumeEvent += value;
            }
            remove
            {
                reloadVolumeEvent -= value;
            }
        }
        #endregion

        #region Renderer events
        /// <summary>
        /// Listens for changes to the renderer and updates UI or other states accordingly.
        /// Changes are triggered via LastChange notifications.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="value"></param>
        private void _renderer_StateChanged(string message, string value)
        {
            /*
             UPnP State Variable reference:
             http://upnp.org/sdcps-and-certification/standards/sdcps/
              - Section 2.5.2.17 for TransportState
              
            At present we only care about the play and pause states
            as the buttons themselves allow us to handle wider state
            changes - i.e. if we know pause was hit, and stop and play
            have their own buttons, we can match states relatively
            easily.
            */
            if (Application.Current == null) return;

            // Notifications may arrive on a non-UI thread. The handler re-posts itself with the
            // same arguments and returns, so everything below runs on the dispatcher thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new StateChangedDelegate(_renderer_StateChanged),
                    message, value);
                return;
            }

            // Only the TransportState variable is handled; any other message is ignored.
            switch (message)
            {
                case "TransportState":
                    // Matching is case-insensitive. For example, "Playing" and "PLAYING" both
                    // reach the Play case.
                    switch (value.ToUpperInvariant())
                    {
                        case "PAUSED_PLAYBACK":
                            CurrentState = PlayState.Pause;
                            break;
                        case "PLAYING":
                            {
                                // Polling is re-enabled here, and the Play branch of the
                                // CurrentState setter clears the same flag again.
                                DisableTrackPositionUpdates(false);
                                CurrentState = PlayState.Play;
                                if (reloadVolumeEvent != null)
                                {
                                    // Subscribers reload the volume after playback starts, and
                                    // then the UI is told to refresh its volume display.
                                    reloadVolumeEvent();
                                }
                                updateUIEvent(RendererUIChangedPoint.Volume);
                                break;
                            }
                        case "TRANSITIONING":
                            {
                                // Setting Transitioning marks the state busy, which starts the
                                // watchdog in _playbackStartTimer_Tick until Play is reported or
                                // the retries run out.
                                CurrentState = PlayState.Transitioning;
                                DisableTrackPositionUpdates(true);
                                break;
                            }
                        case "NO_MEDIA_PRESENT":
                            {
                                // This case leaves CurrentState unchanged.
                                Console.WriteLine("NO_MEDIA_PRESENT");
                                break;
                            }
                        default:
                            // Every other transport value, such as a stop, is treated as Stopped.
                            CurrentState = PlayState.Stopped;
                            break;
                    }
                    // On a stop, the bar is reset to the start. This also happens after
                    // NO_MEDIA_PRESENT when the state was already Stopped.
                    if (CurrentTrack != null && CurrentState == PlayState.Stopped)
                        CurrentTrack.CurrentPosition.Position = new TimeSpan(0);
                    break;
            }
        }
        #endregion

        #region Public IDisposable
        /// <summary>
        /// Disposes of the RendererState.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) saves history and stops both pollers; SuppressFinalize then skips the
            // finalizer, which would do nothing further.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Protected IDisposable
        /// <summary>
        /// Disposes of object resources and detaches from listening
        /// for renderer change events.
        /// </summary>
        public void Dispose(bool disposing)
        {
            // A second call does nothing, because the disposed flag makes the body run only once.
            if (!disposed)
            {
                if (disposing)
                {
                    // History is saved before polling stops, while the playlist and current index
                    // are still intact.
                    SavePlayHistory();
                    if (trackUpdateWorker != null)
                    {
                        // CancelAsync only sets CancellationPending. The DoWork loop sees it, or
                        // the field set to null just below, after its current one-second sleep,
                        // and then disposes its tracker.
                        trackUpdateWorker.CancelAsync();
                        trackUpdateWorker.Dispose();
                        trackUpdateWorker = null;
                    }

                    if (_timer != null)
                    {
                        // The timer is stopped before it is disposed, so no further due time is
                        // scheduled.
                        _timer.Change(Timeout.Infinite, Timeout.Infinite);
                        _timer.Dispose();
                        _timer = null;
                    }
                }
                disposed = true;
            }
        }

        ~RendererState()
        {
            // The finalizer path only marks the object disposed; history is not saved and no timer
            // is touched.
            Dispose(false);
        }
        #endregion

        #region Playlist management

        /// <summary>
        /// Gets/sets the current state of the renderer.
        /// </summary>
        public PlayState CurrentState
        {
            get { return currentState; }
            set
            {


                {
                    // Each branch sets IsBusy and the polling flag. Only Play re-enables polling.
                    // Invoke and Transitioning mark the state busy, which starts the watchdog
                    // timer. States not listed change neither.
                    switch (value)
                    {
                        case PlayState.Play:
                            IsBusy = false;
                            
                            // The slideshow helper is driven only while the current track is a
                            // picture. For other tracks it is left in whatever state it was.
                            if (slideshowHelper != null && IsPictureTrack)
                            {
                                slideshowHelper.Start();
                            }
                            _pauseTrackPositionUpdate = false;
                            break;
                        case PlayState.Pause:
                            IsBusy = false;
                            if (slideshowHelper != null && IsPictureTrack)
                            {
                                slideshowHelper.Pause();
                            }
                            _pauseTrackPositionUpdate = true;
                            break;
                        case PlayState.Stopped:
                            IsBusy = false;
                            _pauseTrackPositionUpdate = true;
                            if (slideshowHelper != null && IsPictureTrack)
                            {
                                slideshowHelper.Stop();
                            }
                            break;
                        case PlayState.Invoke:
                            IsBusy = true;
                            _pauseTrackPositionUpdate = true;
                            break;
                        case PlayState.Transitioning:
                            IsBusy = true;
                            _pauseTrackPositionUpdate = true;
                            break;
                    }
                }

                // The field is written after the switch, so the slideshow and IsBusy calls above
                // still see the previous state. The UI is then notified on every assignment, even
                // when the value is unchanged.
                currentState = value;
                updateUIEvent(RendererUIChangedPoint.PlayState);
            }
        }

        /// <summary>
        /// Gets/sets the busy state of the renderer.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (value)
                {
                    isBusy = true;
                    // Resetting tickCount gives the watchdog its full set of retries each time the
                    // state becomes busy.
                    tickCount = 0;
                    _playbackStartTimer.Start();
                }
                else
                {
                    isBusy = false;
                    // Leaving the busy state stops the watchdog, which is how a Play reported by
                    // the renderer ends the retries.
                    _playbackStartTimer.Stop();
                }
            }
        }
        /// <summary>
        /// Gets a reference to the playlist view model. The playlist itself should only be
        /// modified through RendererState methods to ensure that the UI is updated when
        /// needed.
        /// </summary>
        public PlayListViewModel PlayList
        {
            get { return _playList; }
        }
        /// <summary>
        /// Gets/sets the current play index in the playlist. This operation also sets
        /// the CurrentTrack property of the track in the playlist appropriately.
        /// </summary>
        public int CurrentIndex
        {
            get
            {
                return currentIndex;
            }
            set
            {
                // The seek handler is detached from the old track while CurrentTrack still
                // resolves to it. That leaves only the new current track routing seeks to
                // CurrentPosition_SeekPosition.
                if (CurrentTrack != null)
                    CurrentTrack.CurrentPosition.SeekPosition -= CurrentPosition_SeekPosition;

                currentIndex = value;

                // Every item's CurrentTrack flag is recomputed, so at most one item is marked.
                // With an index of -1, no item is marked.
                foreach (var item in PlayList)
                    item.CurrentTrack = (item == CurrentTrack);

                if (CurrentTrack != null)
                {
                    CurrentTrack.CurrentTrack = true;
                    CurrentTrack.CurrentPosition.SeekPosition += CurrentPosition_SeekPosition;
                }

                // For a picture track, the slideshow helper is created lazily with the chosen
                // timeout and reset. Its duration and position are copied onto the track so the
                // bar starts from the helper's values.
                if ((CurrentTrack != null) && (this.IsPictureTrack))
                {
                    if (slideshowHelper == null)
                    {
                        slideshowHelper = new SlideshowHelper(currentTimeout.duration);
                    }

                    slideshowHelper.Reset();
                    CurrentTrack.CurrentPosition.Duration = slideshowHelper.Duration;
                    CurrentTrack.CurrentPosition.Position = slideshowHelper.Position;
                }

                updateUIEvent(RendererUIChangedPoint.CurrentItem);
            }
        }

        public PlayListItemViewModel CurrentTrack
        {
            get
            {
                // Indexes at or past the end return null at once. A negative index, such as the -1
                // set by ClearPlayList, reaches the indexer, whose exception is caught and also
                // yields null.
                if (currentIndex >= PlayList.Count) return null;
                try
                {
                    return PlayList[CurrentIndex];
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        public bool IsPictureTrack
        {
            get
            {
                if (CurrentTrack == null) return false;
                return CurrentTrack.IsPictureTrack;
            }
        }

        private TimeSpan GetPositionFromDouble(double position)
        {
            // The position argument is a percentage. For example, a 200-second track gives 2
            // seconds per percent, so 25 maps to 50 seconds.
            double duration = CurrentTrack.CurrentPosition.Duration.TotalSeconds / 100.0;
            TimeSpan ts = TimeSpan.FromSeconds(duration * position);
            return ts;
        }

        /// <summary>
        /// NOTIFY handlers to observe track position and seek positions
        /// </summary>
        public event SeekToPositionEventArgs SeekToPositionEvent
        {
            add
            {
                seekToPositionEvent += value;
            }
            remove
            {
                seekToPositionEvent -= value;
            }
        }

        /// <summary>
        /// Notify for changes to the seek position on the Position property.
        /// Only send a seek request to server if the CurrentState is Play
        /// (changing the current position should change the seek position)
        /// when state is paused (should just change the current position without
        /// seeking).
        /// </summary>
        /// <param name="position"></param>
        void CurrentPosition_SeekPosition(double position)
        {
            // The flag keeps both pollers from overwriting the position while seek subscribers
            // run. The finally block sets it back to false whatever its earlier value.
            _pauseTrackPositionUpdate = true;
            try
            {
                if (seekToPositionEvent != null)
                {
                    seekToPositionEvent(position);
                }
                // While paused, no poll updates the position, so the track's position is set
                // locally from the view value instead.
                if (CurrentState == PlayState.Pause)
                {
                    this.CurrentTrack.CurrentPosition.Position =
                        GetPositionFromDouble(this.CurrentTrack.CurrentPosition.PositionView);
                }
            }
            finally
            {
                _pauseTrackPositionUpdate = false;
            }
        }

        public void DisableTrackPositionUpdates(bool value)
        {
            _pauseTrackPositionUpdate = value;
        }

        /// <summary>
        /// Picture tracks are polled every 300 ms so the slideshow can advance close to its
        /// timeout; other tracks are polled every 1000 ms.
        /// </summary>
        private int GetTimerUpdateTime()
        {
            if (CurrentTrack != null && CurrentTrack.IsPictureTrack)
            {
                return PICTURE_POSITION_TIMEOUT;
            }
            return POSITION_TIMEOUT;
        }

        /// <summary>
        /// Raised from three places: TrackUpdatePosition for local or slideshow ends,
        /// ProgressChanged when the worker flags an end, and nowhere else in this class.
        /// </summary>
        public event MediaEndedEventHandler MediaEndedEvent
        {
            add
            {
                mediaEndedEvent += value;
            }
            remove
            {
                mediaEndedEvent -= value;
            }
        }

        private delegate void TrackUpdatePositionDelegate(object state);

        /// <summary>
        /// The lock object is static, so position updates from every RendererState instance run one
        /// at a time.
        /// </summary>
        private static readonly object _SyncLock = new object();
        /*
         * Although we are updating the remote renderers position via polling,
         * we shouldn't have to dispose the timer until the RendererState is
         * disposed.
         */
        void TrackUpdatePosition(object state)
        {
            // Without an application, the method returns before the timer is re-armed, so local
            // polling stops.
            if (Application.Current == null) return;
            try
            {
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    /* It's very important to pass the state here.  If we don't 
                     * pass state through then the next timer won't wait at all
                     * before running another UI access, so the UI will start
                     * hanging. */
                    Application.Current.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new TrackUpdatePositionDelegate(TrackUpdatePosition),
                        state);
                    return;
                }
                
                // This lock code runs on the dispatcher thread. The timer is held off for the
                // whole update and re-armed in the finally block, so ticks never overlap.
                lock (_SyncLock)
                {

                    if(_timer != null) {
                        // Don't talk to the RendererState
                        // while we're still busy processing
                        _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    }

                    try
                    {
                        // Mustn't try to update position after the list has been cleared
                        if ((_renderer != null || _element != null) && CurrentTrack != null)
                        {
                            // Positions are read only while playing and not paused. Otherwise the
                            // timer is simply re-armed.
                            if ((_pauseTrackPositionUpdate == false) && (CurrentState == PlayState.Play))
                            {
                                if ((CurrentTrack != null) && (this.IsPictureTrack))
                                {
                                    if (slideshowHelper == null)
                                    {
                                        slideshowHelper = new SlideshowHelper(currentTimeout.duration);
                                    }

                                    if (slideshowHelper.HasExpired() == true)
                                    {
                                        CurrentTrack.CurrentPosition.Duration = slideshowHelper.Duration;
                                        CurrentTrack.CurrentPosition.Position = slideshowHelper.Position;
                                        if (CurrentState == PlayState.Play)
                                        {
                                            TimeSpan currentDuration = slideshowHelper.Duration;
                                            // A zero duration is the None timeout, so an expired
                                            // helper with no duration never ends the slide.
                                            if (currentDuration.TotalSeconds != 0)
                                            {
                                                if (mediaEndedEvent != null)
                                                {
                                                    mediaEndedEvent();
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        CurrentTrack.CurrentPosition.Duration = slideshowHelper.Duration;
                                        CurrentTrack.CurrentPosition.Position = slideshowHelper.Position;
                                    }
                                }
                                else if (CurrentTrack != null)
                                {
                                    try
                                    {
                                        PlayListItemPosition pos = null;
                                        
                                        if (_renderer != null)
                                        {
                                            pos = _renderer.GetCurrentTrackPosition(CurrentTrack.DataItem);
                                        }
                                        else if (_element != null)
                                        {
                                            Duration dur = _element.NaturalDuration;
                                            // NaturalDuration has no TimeSpan until media is
                                            // opened, so no position is taken until then.
                                            if (_element.NaturalDuration.HasTimeSpan)
                                            {
                                                pos = new PlayListItemPosition(_element.NaturalDuration.TimeSpan, _element.Position);
                                            }
                                        }

                                        if (pos != null)
                                        {
                                            // A zero duration from the source does not overwrite a
                                            // duration already known.
                                            if (pos.Duration != TimeSpan.Zero)
                                            {
                                                CurrentTrack.CurrentPosition.Duration = pos.Duration;
                                            }
                                            CurrentTrack.CurrentPosition.Position = pos.Position;


                                            TimeSpan durationLeft = CurrentTrack.CurrentPosition.Duration - CurrentTrack.CurrentPosition.Position;
                                            // The end is signalled when under 2 seconds remain.
                                            // For example, with 180 s duration and 178.5 s
                                            // position, 1.5 s are left and MediaEndedEvent is
                                            // raised. This repeats on each tick that still finds
                                            // the track in that window.
                                            if (CurrentTrack.CurrentPosition.Duration.TotalSeconds > 0 && durationLeft < new TimeSpan(0, 0, 2))
                                            {
                                                if (mediaEndedEvent != null)
                                                {
                                                    mediaEndedEvent();
                                                }
                                            }
                                        }
                                    }
                                    catch (StandardErrorException)
                                    {
                                        // There is a problem with the renderer and the track position could not be updated
                                        DisableTrackPositionUpdates(true);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {

                        if(_timer != null) {
                            // Restart timer as we've finished our job
                            _timer.Change(GetTimerUpdateTime(), Timeout.Infinite);
                        }
                    }
                }

            }
            catch (InvalidOperationException)
            {
                // Assume we're in shutdown
                Application.Current.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new TrackUpdatePositionDelegate(TrackUpdatePosition),
                    state);
           }
        }

        private void trackUpdateWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

            // Only TrackUpdateResult payloads are applied; any other user state is ignored.
            TrackUpdateResult state = e.UserState as TrackUpdateResult;

            if (state != null)
            {

                // A duration is applied only when positive, but a position of zero is accepted. A
                // zeroed end or idle result therefore moves the bar to the start while keeping the
                // known duration.
                if (CurrentTrack != null && state.duration.TotalSeconds > 0)
                {
                    CurrentTrack.CurrentPosition.Duration = state.duration;
                }
                if (CurrentTrack != null && state.position.TotalSeconds >= 0)
                {
                    CurrentTrack.CurrentPosition.Position = state.position;
                }

                if (state.bMediaEnded)
                {
                    if (mediaEndedEvent != null)
                    {
                        mediaEndedEvent();
                    }
                }
            }
        }

        private void trackUpdateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The tracker is created and disposed on the worker thread, wrapping the renderer
            // passed to Init. It is disposed when the loop exits.
            TrackPositionTracker tracker = new TrackPositionTracker(_renderer);
            // The worker is used through sender, since Dispose nulls the field at any time.
            BackgroundWorker worker = (BackgroundWorker)sender;
            while (true)
            {
                // The loop sleeps before each poll, so the first report comes one POSITION_TIMEOUT
                // after start, and a cancel is seen at most that long after Dispose.
                Thread.Sleep(POSITION_TIMEOUT);

                if (trackUpdateWorker == null || worker.CancellationPending)
                {
                    tracker.Dispose();
                    return;
                }

                // While polling is paused, the only work is finishing an end that was flagged
                // earlier. Once the renderer state becomes Stopped, a single zeroed result with
                // bMediaEnded is reported and the flag is cleared.
                if (_pauseTrackPositionUpdate)
                {
                    if (bMediaEnding)
                    {
                        if (CurrentState == PlayState.Stopped)
                        {
                            TrackUpdateResult endResult = new TrackUpdateResult();
                            endResult.duration = endResult.position = TimeSpan.Zero;
                            endResult.bMediaEnded = true;
                            worker.ReportProgress(0, endResult);
                            bMediaEnding = false;
                        }
                    }
                }
                else
                {
                    // The result starts as zeros. If the state is not Play, those zeros are
                    // reported as they are.
                    TrackUpdateResult result = new TrackUpdateResult();

                    result.bMediaEnded = false;

                    if (CurrentState == PlayState.Play)
                    {
                        if ((CurrentTrack != null) && (this.IsPictureTrack))
                        {
                            if (slideshowHelper == null)
                            {
                                slideshowHelper = new SlideshowHelper(currentTimeout.duration);
                            }

                            if (slideshowHelper.HasExpired() == true)
                            {
                                result.duration = slideshowHelper.Duration;
                                result.position = slideshowHelper.Position;
                                if (CurrentState == PlayState.Play)
                                {
                                    TimeSpan currentDuration = slideshowHelper.Duration;
                                    if (currentDuration.TotalSeconds != 0)
                                    {
                                        result.bMediaEnded = true;
                                    }
                                }
                            }
                            else
                            {
                                result.duration = slideshowHelper.Duration;
                                result.position = slideshowHelper.Position;
                            }
                        }
                        else if (CurrentTrack != null)
                        {

                            try
                            {
                                PlayListItemPosition pos = null;
                                if (_renderer != null)
                                {
                                    pos = tracker.GetCurrentTrackPosition(CurrentTrack.DataItem);

                                    // An end is reported only after an earlier poll flagged the
                                    // last 15 seconds and the tracker now reads Stopped or no
                                    // media. A stop in the middle of a track therefore never
                                    // counts as an end.
                                    if (bMediaEnding == true && (tracker.CurrentState == PlayState.Stopped ||
                                        tracker.CurrentState == PlayState.NoMediaPresent))
                                    {
                                        result.bMediaEnded = true;
                                        bMediaEnding = false;
                                    }
                                }
                                else if (_element != null)
                                {
                                    Duration dur = _element.NaturalDuration;
                                    if (_element.NaturalDuration.HasTimeSpan)
                                    {
                                        pos = new PlayListItemPosition(_element.NaturalDuration.TimeSpan, _element.Position);
                                    }
                                }

                                if (pos != null)
                                {
                                    result.duration = pos.Duration;
                                    result.position = pos.Position;

                                    TimeSpan durationLeft = pos.Duration - pos.Position;

                                    // For example, a 240 s track at 228 s has 12 s left, which is
                                    // under 15 s, so bMediaEnding is set. A later poll or the
                                    // paused branch then reports the end once the renderer stops.
                                    if (pos.Duration.TotalSeconds > 0 && durationLeft < new TimeSpan(0, 0, 15))
                                    {
                                        bMediaEnding = true;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure turns polling off; the flag is cleared again when
                                // the renderer reports PLAYING.
                                DisableTrackPositionUpdates(true);
                            }
                        }
                    }
                    worker.ReportProgress(0, result);
                }
            }
        }

        /// <summary>
        /// Each known error is mapped to a localized string, and then the sound effect plays. Only
        /// FormatNotSupported shows a message box. SeekNotSupported stays silent apart from the
        /// sound. Any other value throws before the sound plays.
        /// </summary>
        public void HandleError(StandardError state)
        {
            string message = "";
            switch (state)
            {
                case StandardError.Generic:
                    message = LocalizeResourceManager.GetString("STR_ERR_GENERIC");
                    break;
                case StandardError.Play:
                    message = LocalizeResourceManager.GetString("STR_ERR_PLAY");
                    break;
                case StandardError.Pause:
                    message = LocalizeResourceManager.GetString("STR_ERR_PAUSE");
                    break;
                case StandardError.Stop:
                    message = LocalizeResourceManager.GetString("STR_ERR_STOP");
                    break;
                case StandardError.Seek:
                    message = LocalizeResourceManager.GetString("STR_ERR_SEEK");
                    break;
                case StandardError.Volume:
                    message = LocalizeResourceManager.GetString("STR_ERR_VOLUME");
                    break;
                case StandardError.Mute:
                    message = LocalizeResourceManager.GetString("STR_ERR_MUTE");
                    break;
                case StandardError.FormatNotSupported:
                    message = LocalizeResourceManager.GetString("STR_ERR_FORMAT");
                    CommonMessageBox.Show(MsgBoxButtonType.OK, MsgBoxIconType.Warning, message);
                    break;
                case StandardError.SeekNotSupported:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("state");
            }
            DefineClass.PlaySoundEffect(SOUND_EFFECT.MOVE_TO_LEFT_SPACE);

        }

        #region Timeout list

        public TimeoutItem currentTimeout
        {
            get
            {
                return _currentTimeout;
            }
            // The new timeout applies at once to a running slideshow helper. It is also saved to
            // user settings, and that saved value seeds the default on the next start.
            set
            {
                _currentTimeout = value;
                if (slideshowHelper != null)
                {
                    slideshowHelper.Duration = TimeSpan.FromSeconds(value.duration);
                }
                UserSettings.Instance.SlideShowTimeout = value.duration;
                updateUIEvent(RendererUIChangedPoint.Property);
            }
        }

        public System.Collections.IDictionary dictionaryTimeoutList
        {
            get
            {
                // The list is built once, on first access. Keys are distinct TimeoutItem instances
                // holding their display text. For a saved 4, the entries are "2 Sec", "4 Sec", "8
                // Sec" and "None", and the 4-second item becomes current.
                if (_dictTimeout == null)
                {
                    _dictTimeout = new Dictionary<TimeoutItem, string>();

                    // The startup default is the saved setting's entry, "None" (0) until the user
                    // picks another. It is applied only if nothing has set currentTimeout yet.
                    int savedTimeout = UserSettings.Instance.SlideShowTimeout;
                    TimeoutItem defaultTimeout = null;
                    foreach (var timeout in timeoutlist)
                    {
                        TimeoutItem timeoutItem = new TimeoutItem { duration = timeout };
                        _dictTimeout.Add(timeoutItem, timeoutItem.text);

                        // If setting data same with constants list default value at boot time
                        if (timeoutItem.duration == savedTimeout)
                        {
                            defaultTimeout = timeoutItem;
                        }
                    }

                    updateUIEvent(RendererUIChangedPoint.Property);

                    // A saved value not in timeoutlist, such as 5, finds no match and leaves
                    // currentTimeout null.
                    if (defaultTimeout != null && currentTimeout == null)
                    {
                        currentTimeout = defaultTimeout;
                    }
                }

                return _dictTimeout;
            }
        }

        public void OnNextTimeoutCommand()
        {
            int index = -1;
            // The loop finds the last entry not above the current duration, stopping at an exact
            // match. For example, 4 stops at index 1, so the next is 8. 8 gives index 3, so the
            // next is 0. 0 matches index 3, wraps and gives 2.
            for (int i = 0; i < timeoutlist.Length; i++)
            {
                if (currentTimeout.duration >= timeoutlist[i])
                {
                    index = i;
                }
                if (currentTimeout.duration == timeoutlist[i])
                    break;
            }
            index++;
            // Past the last entry, the index wraps to the first. A duration not in the list, such
            // as 5, reaches index 3 and wraps to 2 seconds.
            if (index >= timeoutlist.Length)
                index = 0;


            this.currentTimeout = new TimeoutItem
                                      {
                                          duration = timeoutlist[index]
                                      };
        }

        public class TimeoutItem
        {
            public int duration { get; set; }

            /// <summary>
            /// The text shown for the timeout: 0 gives "None", and any other value gives, for
            /// example, "8 Sec".
            /// </summary>
            public string text
            {
                get
                {
                    if (duration == 0)
                    {
                        return "None";
                    }
                    else
                    {
                        return duration + " Sec";
                    }
                }
            }
        }

        #endregion

        #region Timer

        private readonly DispatcherTimer _playbackStartTimer;
        private int tickCount = 0;

        void _playbackStartTimer_Tick(object sender, EventArgs e)
        {
            // Each tick asks the renderer for its state. With no renderer, the tick does nothing
            // and the timer keeps running until IsBusy is cleared.
            if (_renderer != null)
            {
                PlayState rendererState = PlayState.Stopped;
                rendererState = _renderer.GetCurrentState();

                // After busy starts, ticks come every 5 seconds, and six retries are allowed. The
                // seventh tick without Play, about 35 seconds in, reports the play error.
                if (rendererState == PlayState.Transitioning && tickCount < 6)
                {
                    _playbackStartTimer.Start();
                    tickCount++;
                }
                else if (rendererState == PlayState.Play)
                {
                    // Setting Play clears IsBusy, which stops this timer.
                    CurrentState = PlayState.Play;
                }
                else
                {
                    if (tickCount < 6)
                    {
                        _playbackStartTimer.Start();
                        tickCount++;
                    }
                    else
                    {
                        _playbackStartTimer.Stop();
                        HandleError(StandardError.Play);
                        //Assume that there was an error and try to change the state back.
                        CurrentState = PlayState.Stopped;

                        _renderer.Control.DetachEvents();
                    }
                }
            }
        }
        #endregion

        #region Playlist History

        private string GetPlayHistoryFileName()
        {
            
            // The history directory is created under the user application directory even if no
            // output is set. In that case the returned name is empty, and both callers return
            // early.
            string strPath = Path.Combine(UserSettings.Instance.UserApplicationDirectory, "PlayHistory");
            string historyFileName = string.Empty;

            if (!Directory.Exists(strPath))
            {
                Directory.CreateDirectory(strPath);
            }

            if (_renderer != null)
            {
                // Each renderer gets its own file, named from its unique device name with invalid
                // file-name characters replaced by "-". The local player uses a fixed name.
                historyFileName = Path.Combine(strPath, string.Format("{0}.xml",
                    Helper.ReplaceInvalidFileNameChars(_renderer.UniqueDeviceName, "-")));
            }
            else if (_element != null)
            {
                historyFileName = Path.Combine(strPath, string.Format("{0}.xml",
                    Helper.ReplaceInvalidFileNameChars("__AllShare_Local_Player__", "-")));
            }

            return historyFileName;
        }

        private void LoadPlayHistory()
        {
            string historyFileName = GetPlayHistoryFileName();

            if (string.IsNullOrEmpty(historyFileName)) return;

            if (File.Exists(historyFileName))
            {
                // The current playlist is replaced only when a history file exists; otherwise it
                // is kept as it is.
                _playList.Clear();
                // Get reference to server manager for LibraryContainer creation in PlayHistory
                IServerManager manager = ((Application.Current.MainWindow as Views.PeakMain).DataContext as PeakMainViewModel).ContentSelectorViewModel.ServerManager;

                XmlTextReader xr = null;
                try
                {
                    xr = new XmlTextReader(historyFileName);
                    // DTDs are rejected and the resolver is removed, so no external resources are
                    // loaded while reading the file.
                    xr.DtdProcessing = DtdProcessing.Prohibit;
                    xr.XmlResolver = null;

                    while (xr.Read())
                    {
                        bool bIsCurrentTrack = false;
                        if (xr.NodeType == XmlNodeType.Element && xr.Name == "Item")
                        {
                            // Create a new library item with no server info
                            LibraryContainer lc = new LibraryContainer(manager);

                            int nListIndex = Convert.ToInt32(xr.GetAttribute("Index"));
                            // This reads the children of one Item until its end tag. For each
                            // known element, Read moves to its text node, whose value is stored.
                            // Unknown elements are skipped.
                            while (xr.Read())
                            {
                                if (xr.NodeType == XmlNodeType.Element)
                                {
                                    switch (xr.Name)
                                    {
                                        case "UniqueDeviceName":
                                            xr.Read();
                                            lc.UniqueDeviceName = xr.Value;
                                            break;
                                        case "Id":
                                            xr.Read();
                                            lc.Id = xr.Value;
                                            break;
                                        case "Title":
                                            xr.Read();
                                            lc.Title = xr.Value;
                                            break;
                                        case "Duration":
                                            xr.Read();
                                            lc.Duration = xr.Value;
                                            break;
                                        case "Size":
                                            xr.Read();
                                            lc.Size = xr.Value;
                                            break;
                                        case "IsContainer":
                                            xr.Read();
                                            lc.IsContainer = Convert.ToBoolean(xr.Value);
                                            break;
                                        case "IsMusicAlbum":
                                            xr.Read();
                                            lc.IsMusicAlbum = Convert.ToBoolean(xr.Value);
                                            break;
                                        case "IsPhotoAlbum":
                                            xr.Read();
                                            lc.IsPhotoAlbum = Convert.ToBoolean(xr.Value);
                                            break;
                                        case "IsFolder":
                                            xr.Read();
                                            lc.IsFolder = Convert.ToBoolean(xr.Value);
                                            break;
                                        case "IsVideoItem":
                                            xr.Read();
                                            lc.IsVideoItem = Convert.ToBoolean(xr.Value);
                                            break;
                                        case "IsMusicItem":
                                            xr.Read();
                                            lc.IsMusicItem = Convert.ToBoolean(xr.Value);
                                            break;
                                        case "IsPhotoItem":
                                            xr.Read();
                                            lc.IsPhotoItem = Convert.ToBoolean(xr.Value);
                                            break;
                                        case "CurrentTrack":
                                            xr.Read();
                                            if (Convert.ToBoolean(xr.Value))
                                                bIsCurrentTrack = true;
                                            break;
                                    }
                                }
                                else if (xr.NodeType == XmlNodeType.EndElement)
                                {
                                    if (xr.Name == "Item")
                                        break;
                                }
                            }
                            // AddToPlayList makes the first item current, and a later item marked
                            // CurrentTrack then moves the index to itself. If several items are
                            // marked, the last one wins.
                            AddToPlayList(lc);
                            if (bIsCurrentTrack)
                                CurrentIndex = PlayList.Count-1;
                        }
                    }
                    xr.Close();
                }
                catch (Exception)
                {
                    // Any read or conversion error discards everything loaded so far, leaving an
                    // empty playlist.
                    _playList.Clear();
                    if (xr != null)
                        xr.Close();
                }
            }
        }

        public void SavePlayHistory()
        {
            // An empty playlist writes nothing, leaving any earlier history file in place.
            if (_playList.Count == 0)
                return;

            string historyFileName = GetPlayHistoryFileName();

            if (string.IsNullOrEmpty(historyFileName)) return;

            // The writer creates or overwrites the file. Element names and order match the cases
            // that LoadPlayHistory reads back.
            XmlTextWriter xw = new XmlTextWriter(historyFileName, new UTF8Encoding());

            xw.Formatting = Formatting.Indented;

            xw.WriteStartElement("PlayHistory");
            foreach (PlayListItemViewModel playListItem in _playList)
            {
                xw.WriteStartElement("Item");

                xw.WriteAttributeString("Index", playListItem.DataItem.ListIndex.ToString());
                xw.WriteElementString("UniqueDeviceName", playListItem.DataItem.LibraryContainer.UniqueDeviceName);
                xw.WriteElementString("Id", playListItem.DataItem.LibraryContainer.Id);
                xw.WriteElementString("Title", playListItem.DataItem.LibraryContainer.Title);
                xw.WriteElementString("Duration", playListItem.DataItem.LibraryContainer.Duration);
                xw.WriteElementString("Size", playListItem.DataItem.LibraryContainer.Size);
                xw.WriteElementString("IsContainer", playListItem.DataItem.LibraryContainer.IsContainer.ToString());
                xw.WriteElementString("IsMusicAlbum", playListItem.DataItem.LibraryContainer.IsMusicAlbum.ToString());
                xw.WriteElementString("IsPhotoAlbum", playListItem.DataItem.LibraryContainer.IsPhotoAlbum.ToString());
                xw.WriteElementString("IsFolder", playListItem.DataItem.LibraryContainer.IsFolder.ToString());
                xw.WriteElementString("IsVideoItem", playListItem.DataItem.LibraryContainer.IsVideoItem.ToString());
                xw.WriteElementString("IsMusicItem", playListItem.DataItem.LibraryContainer.IsMusicItem.ToString());
                xw.WriteElementString("IsPhotoItem", playListItem.DataItem.LibraryContainer.IsPhotoItem.ToString());

                // Exactly the current track is written as True, which LoadPlayHistory uses to
                // restore CurrentIndex.
                if (CurrentTrack == playListItem)
                    xw.WriteElementString("CurrentTrack", bool.TrueString);
                else
                    xw.WriteElementString("CurrentTrack", bool.FalseString);

                xw.WriteEndElement();
            }
            xw.WriteEndElement();
            xw.Close();
        }
        #endregion

        #region Playlist manipulation

        public PlayListItemViewModel AddToPlayList(LibraryContainer lc)
        {
            int currentIndex = _playList.Count;

            // The playlist holds at most 1000 items, indexes 0 to 999. For example, with 1000
            // items already present, null is returned and nothing is added.
            if (currentIndex > 999)
            {
                return null;
            }

            PlayListItemViewModel playListItemViewModel =
              new PlayListItemViewModel(currentIndex, new PlayListItem(lc, currentIndex));

            playListItemViewModel.CheckServerIsActive();

            _playList.Add(playListItemViewModel);
            // The first item added to an empty list becomes current through the setter, which
            // subscribes its seek handler and sets up a slideshow for a picture.
            if (currentIndex == 0)
            {
                CurrentIndex = 0;
            }

            updateUIEvent(RendererUIChangedPoint.PlayListCount);

            return playListItemViewModel;
        }

        public void MovePlayListItem(int indexFrom, int indexTo)
        {
            // The current item is captured before the move so that its new position can be found
            // afterwards.
            PlayListItemViewModel currentTrack = CurrentTrack;

            _playList.MoveItem(indexFrom, indexTo);

            // The index follows the current item, whether it moved itself or another item moved
            // across it. Like RemoveItem, this writes the field, as the current item is unchanged.
            currentIndex = _playList.IndexOf(currentTrack);

            updateUIEvent(RendererUIChangedPoint.PlayListOrder);
        }

        public void ClearPlayList()
        {
            _playList.Clear();
            // After Clear, the setter with -1 finds no current track, so no item is marked and
            // CurrentTrack reads null.
            CurrentIndex = -1;
            updateUIEvent(RendererUIChangedPoint.PlayListCount);
            updateUIEvent(RendererUIChangedPoint.CurrentItem);
        }

        public void RemoveItem(PlayListItemViewModel itemRemove)
        {
            PlayListItemViewModel currentTrack = CurrentTrack;

            _playList.RemoveItem(itemRemove);

            // When the current item is removed, the index stays, so the next item slides into the
            // current slot. For example, removing the current item at index 2 of 3 leaves a count
            // of 2, so the index wraps to 0.
            if (currentTrack == itemRemove)
            {
                if (currentIndex == _playList.Count)
                {
                    currentIndex = 0;
                }
                // The index is written directly rather than through CurrentIndex, and the item
                // flags are recomputed here instead.
                foreach (var item in PlayList)
                    item.CurrentTrack = (item == CurrentTrack);

                updateUIEvent(RendererUIChangedPoint.CurrentItem);
            }
            else
            {
                // When another item is removed, the index follows the current item. For example,
                // removing index 1 while index 3 is current makes the current index 2.
                currentIndex = _playList.IndexOf(currentTrack);
            }

            updateUIEvent(RendererUIChangedPoint.PlayListCount);
        }

        #endregion
        #endregion
    }
}
