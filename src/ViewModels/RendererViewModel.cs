using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MediaController.Common;
using MediaController.MediaRenderer;
using MediaController.Utils;
using MediaController.ViewUtils;

namespace MediaController.ViewModels
{
    /// <summary>
    /// The view model of one renderer card: a network renderer (or a pinned one that is offline,
    /// known by its UDN only) or the local player. It forwards the playlist to the RendererState
    /// and the playback to the control view model, and keeps the card's pin and icon type in
    /// UserSettings.RendererConfigList.
    /// </summary>
    public class RendererViewModel : ViewModelBase, IDisposable
    {
        private const string LocalPlayerDeviceName = "__Local_Player__";
        private const string LocalPlayerName = "Local Player";

        private readonly RendererControlViewModelBase _control;
        private Renderer _renderer;
        private string _name;
        private RENDERERTYPE _renderType = RENDERERTYPE.UNKNOWN;
        private bool _isPinned;
        private bool _isCenter;
        private bool _isPlayListExpanded;

        private ICommand _playCommand;
        private ICommand _pauseCommand;
        private ICommand _stopCommand;
        private ICommand _nextCommand;
        private ICommand _prevCommand;
        private ICommand _volumeUpCommand;
        private ICommand _volumeDownCommand;
        private ICommand _muteCommand;
        private ICommand _removeItemCommand;
        private ICommand _clearPlayListCommand;
        private ICommand _playSelectedCommand;
        private ICommand _nextTimeoutCommand;

        public RendererViewModel(Renderer renderer)
            : this(renderer.UniqueDeviceName, renderer.Name, renderer)
        {
        }

        /// <summary>
        /// A pinned renderer that has not been found (yet): it shows the name stored with its pin.
        /// </summary>
        public RendererViewModel(string uniqueDeviceName)
            : this(uniqueDeviceName, null, null)
        {
        }

        /// <summary>
        /// The local player. Init(MediaElement) gives it the element to play in.
        /// </summary>
        public RendererViewModel()
        {
            UniqueDeviceName = LocalPlayerDeviceName;
            _name = LocalPlayerName;
            _renderType = RENDERERTYPE.LOCAL;
            _control = new LocalRendererControlViewModel(this);
            _control.UpdateUIEvent += control_UpdateUIEvent;
        }

        /// <summary>
        /// The control view model reads Renderer in its constructor, so it is set first. Its
        /// UpdateUIEvent is subscribed here before anything can use it.
        /// </summary>
        private RendererViewModel(string uniqueDeviceName, string name, Renderer renderer)
        {
            UniqueDeviceName = uniqueDeviceName;
            _name = name;
            _renderer = renderer;
            LoadUserConfig();
            _control = new RendererControlViewModel(this);
            _control.UpdateUIEvent += control_UpdateUIEvent;
            // A pinned placeholder is not Init'ed until its renderer is found; Init with no
            // renderer builds the slideshow timeouts that adding a picture to it needs.
            if (renderer == null)
                _control.rendererState.Init(renderer);
        }

        #region Properties

        public string UniqueDeviceName { get; private set; }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Null for the local player and for a pinned renderer that is offline.
        /// </summary>
        public Renderer Renderer
        {
            get { return _renderer; }
        }

        /// <summary>
        /// The icon type; a new value is stored with the renderer's config. The local player stays
        /// LOCAL, since its card is built around the MediaElement.
        /// </summary>
        public RENDERERTYPE RenderType
        {
            get { return _renderType; }
            set
            {
                if (_renderType == RENDERERTYPE.LOCAL || _renderType == value)
                    return;

                _renderType = value;
                OnPropertyChanged("RenderType");
                SaveUserConfig();
            }
        }

        /// <summary>
        /// A pinned renderer keeps its card while it is offline and is listed at the next start.
        /// </summary>
        public bool IsPinned
        {
            get { return _isPinned; }
            set
            {
                if (_isPinned == value)
                    return;

                _isPinned = value;
                OnPropertyChanged("IsPinned");
                SaveUserConfig();
            }
        }

        public bool IsRendererOn
        {
            get { return _renderer != null; }
        }

        public bool IsOperational
        {
            get { return IsRendererOn || _renderType == RENDERERTYPE.LOCAL; }
        }

        public bool IsCenter
        {
            get { return _isCenter; }
            set
            {
                _isCenter = value;
                OnPropertyChanged("IsCenter");
            }
        }

        /// <summary>
        /// Only MainViewModel's list of renderers on hold sets it.
        /// </summary>
        public bool IsOnHold { get; set; }

        /// <summary>
        /// Whether the card can show its controller: it plays, and has a track to play.
        /// </summary>
        public bool CanPlay
        {
            get { return IsOperational && CurrentTrack != null && CurrentState != PlayState.NoMediaPresent; }
        }

        public bool IsPlayListExpanded
        {
            get { return _isPlayListExpanded; }
        }

        public PlayState CurrentState
        {
            get { return _control.rendererState.CurrentState; }
        }

        public int CurrentIndex
        {
            get { return _control.rendererState.CurrentIndex; }
        }

        public PlayListItemViewModel CurrentTrack
        {
            get { return _control.rendererState.CurrentTrack; }
        }

        /// <summary>
        /// The RendererState's own list, so the card's indexes are the state's.
        /// </summary>
        public PlayListViewModel PlayList
        {
            get { return _control.rendererState.PlayList; }
        }

        /// <summary>
        /// 0 to 100.
        /// </summary>
        public double Volume
        {
            get { return _control.Volume; }
            set { _control.Volume = value; }
        }

        /// <summary>
        /// As the control view models define it: true while the sound is on.
        /// </summary>
        public bool Mute
        {
            get { return _control.Mute; }
            set { _control.Mute = value; }
        }

        /// <summary>
        /// Seconds per picture of the slideshow; its text ("None" for 0) is shown on the photo
        /// controller.
        /// </summary>
        public RendererState.TimeoutItem CurrentTimeout
        {
            get { return _control.rendererState.currentTimeout; }
        }

        #endregion

        #region Commands

        public ICommand PlayCommand
        {
            get { return _playCommand ?? (_playCommand = new DelegateCommand(_control.PlayByButton)); }
        }

        public ICommand PauseCommand
        {
            get { return _pauseCommand ?? (_pauseCommand = new DelegateCommand(_control.PauseByButton)); }
        }

        public ICommand StopCommand
        {
            get { return _stopCommand ?? (_stopCommand = new DelegateCommand(_control.StopByButton)); }
        }

        public ICommand NextCommand
        {
            get { return _nextCommand ?? (_nextCommand = new DelegateCommand(_control.Next)); }
        }

        public ICommand PrevCommand
        {
            get { return _prevCommand ?? (_prevCommand = new DelegateCommand(_control.Prev)); }
        }

        public ICommand VolumeUpCommand
        {
            get { return _volumeUpCommand ?? (_volumeUpCommand = new DelegateCommand(_control.OnVolumeUpCommand)); }
        }

        public ICommand VolumeDownCommand
        {
            get { return _volumeDownCommand ?? (_volumeDownCommand = new DelegateCommand(_control.OnVolumeDownCommand)); }
        }

        public ICommand MuteCommand
        {
            get { return _muteCommand ?? (_muteCommand = new DelegateCommand(_control.OnMute)); }
        }

        /// <summary>
        /// The parameter is the PlayListItemViewModel to remove.
        /// </summary>
        public ICommand RemoveItemCommand
        {
            get { return _removeItemCommand ?? (_removeItemCommand = new DelegateCommand<PlayListItemViewModel>(_control.rendererState.RemoveItem)); }
        }

        /// <summary>
        /// Stops what plays, then empties the list.
        /// </summary>
        public ICommand ClearPlayListCommand
        {
            get
            {
                return _clearPlayListCommand ?? (_clearPlayListCommand = new DelegateCommand(() =>
                {
                    _control.ClearState();
                    _control.rendererState.ClearPlayList();
                }));
            }
        }

        /// <summary>
        /// The parameter is the playlist's ListViewItem.
        /// </summary>
        public ICommand PlaySelectedCommand
        {
            get { return _playSelectedCommand ?? (_playSelectedCommand = new DelegateCommand<object>(_control.Jump)); }
        }

        /// <summary>
        /// Steps the slideshow's seconds per picture: 2, 4, 8, none, then 2 again.
        /// </summary>
        public ICommand NextTimeoutCommand
        {
            get { return _nextTimeoutCommand ?? (_nextTimeoutCommand = new DelegateCommand(_control.rendererState.OnNextTimeoutCommand)); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A Renderer when the renderer is found, null when it goes offline (pinned), or the
        /// local player's MediaElement.
        /// </summary>
        public void Init(object renderer)
        {
            _renderer = renderer as Renderer;
            _control.SetRenderer(renderer);

            OnPropertyChanged("Renderer");
            OnPropertyChanged("IsRendererOn");
            OnPropertyChanged("IsOperational");
            OnPropertyChanged("VisibilityOffMsg");
        }

        /// <summary>
        /// Adds on the UI thread, in call order, since the card's list is bound to the playlist.
        /// </summary>
        public void AddToPlayListAsync(LibraryContainer lc)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => _control.rendererState.AddToPlayList(lc)));
        }

        /// <summary>
        /// Adds, then plays the new item; a full playlist (AddToPlayList gives null) plays nothing.
        /// </summary>
        public void AddToPlayListAndPlayAsync(LibraryContainer lc)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                PlayListItemViewModel item = _control.rendererState.AddToPlayList(lc);
                if (item != null)
                    _control.Jump(item);
            }));
        }

        public void MovePlayListItem(int indexFrom, int indexTo)
        {
            _control.rendererState.MovePlayListItem(indexFrom, indexTo);
        }

        public void SetPlayListViewMode(bool expanded)
        {
            _isPlayListExpanded = expanded;
            OnPropertyChanged("IsPlayListExpanded");
        }

        public void DisableTrackPositionUpdates(bool disable)
        {
            _control.rendererState.DisableTrackPositionUpdates(disable);
        }

        public void ServerAdded(string uniqueDeviceName)
        {
            SetServerAvailable(uniqueDeviceName, true);
        }

        public void ServerRemoved(string uniqueDeviceName)
        {
            SetServerAvailable(uniqueDeviceName, false);
        }

        /// <summary>
        /// Asks again of every item whether its server is there.
        /// </summary>
        public void UpdatePlayListStatus()
        {
            foreach (PlayListItemViewModel item in PlayList)
            {
                item.CheckServerIsActive();
            }
        }

        public void SavePlayHistory()
        {
            _control.rendererState.SavePlayHistory();
        }

        /// <summary>
        /// Saves the play history and stops the position updates.
        /// </summary>
        public void Dispose()
        {
            _control.rendererState.Dispose();
        }

        private void SetServerAvailable(string uniqueDeviceName, bool available)
        {
            foreach (PlayListItemViewModel item in PlayList)
            {
                if (item.DataItem.LibraryContainer.UniqueDeviceName == uniqueDeviceName)
                    item.DataItem.ServerAvailable = available;
            }
        }

        /// <summary>
        /// Turns what changed in the player into the names the views listen for: "PlayList" for the
        /// content area's count, "CurrentTrack" and "UpdatePlaylistPosition" for the card.
        /// </summary>
        private void control_UpdateUIEvent(RendererUIChangedPoint point)
        {
            switch (point)
            {
                case RendererUIChangedPoint.CurrentItem:
                    OnPropertyChanged("CurrentTrack");
                    OnPropertyChanged("CurrentIndex");
                    OnPropertyChanged("CanPlay");
                    OnPropertyChanged("UpdatePlaylistPosition");
                    break;
                case RendererUIChangedPoint.PlayListCount:
                case RendererUIChangedPoint.PlayListOrder:
                    OnPropertyChanged("PlayList");
                    OnPropertyChanged("CurrentIndex");
                    OnPropertyChanged("UpdatePlaylistPosition");
                    break;
                case RendererUIChangedPoint.PlayState:
                    OnPropertyChanged("CurrentState");
                    OnPropertyChanged("CanPlay");
                    break;
                case RendererUIChangedPoint.Volume:
                    OnPropertyChanged("Volume");
                    OnPropertyChanged("Mute");
                    break;
                case RendererUIChangedPoint.Property:
                    OnPropertyChanged("CurrentTimeout");
                    break;
            }
        }

        /// <summary>
        /// Matches by UDN, as ServerViewModel does. A placeholder without a name takes the stored
        /// one.
        /// </summary>
        private void LoadUserConfig()
        {
            var deviceConfig = UserSettings.Instance.RendererConfigList.FirstOrDefault(dc => dc.UniqueDeviceName.Equals(UniqueDeviceName));
            if (deviceConfig != null)
            {
                _isPinned = deviceConfig.IsMarked;
                if (!string.IsNullOrEmpty(deviceConfig.Type))
                    _renderType = (RENDERERTYPE)Enum.Parse(typeof(RENDERERTYPE), deviceConfig.Type);
                if (_name == null)
                    _name = deviceConfig.DisplayName;
            }
        }

        /// <summary>
        /// The local player is always listed and always LOCAL, so nothing of it is stored.
        /// </summary>
        private void SaveUserConfig()
        {
            if (_renderType == RENDERERTYPE.LOCAL)
                return;

            var deviceConfig = UserSettings.Instance.RendererConfigList.FirstOrDefault(dc => dc.UniqueDeviceName.Equals(UniqueDeviceName));
            if (deviceConfig == null)
            {
                deviceConfig = new DeviceConfig();

                UserSettings.Instance.RendererConfigList.Add(deviceConfig);
            }
            deviceConfig.UniqueDeviceName = UniqueDeviceName;
            deviceConfig.DisplayName = _name;
            deviceConfig.Type = _renderType.ToString();
            deviceConfig.IsMarked = _isPinned;

            UserSettings.Instance.SaveSettings();
        }

        #endregion
    }
}
