using MediaController.Common;
using MediaController.MediaServer;

namespace MediaController.ViewModels
{
    /// <summary>
    /// One entry of a renderer's playlist: the item, its playback position and whether it is the
    /// current track.
    /// </summary>
    public class PlayListItemViewModel : ViewModelBase
    {
        private readonly PlayListItem _item;
        private readonly PlayListItemPositionViewModel _currentPosition;
        private bool _currentTrack;

        /// <summary>
        /// The item keeps its index itself (ListIndex).
        /// </summary>
        public PlayListItemViewModel(int index, PlayListItem item)
        {
            _item = item;
            // Shares the item's position, which RendererControl reads when it resumes.
            _currentPosition = new PlayListItemPositionViewModel(item.CurrentPosition);
        }

        public PlayListItem DataItem
        {
            get { return _item; }
        }

        /// <summary>
        /// One instance per item: RendererState hooks its SeekPosition while the item is current.
        /// </summary>
        public PlayListItemPositionViewModel CurrentPosition
        {
            get { return _currentPosition; }
        }

        public string Title
        {
            get { return _item.LibraryContainer.Title; }
        }

        public bool CurrentTrack
        {
            get { return _currentTrack; }
            set
            {
                if (_currentTrack != value)
                {
                    _currentTrack = value;
                    OnPropertyChanged("CurrentTrack");
                }
            }
        }

        public bool IsPictureTrack
        {
            get { return _item.LibraryContainer.IsPhotoItem; }
        }

        /// <summary>
        /// Music wins over photo, and photo over video, as for LibraryContainerViewModel.
        /// </summary>
        public MEDIATYPE MediaType
        {
            get
            {
                if (_item.LibraryContainer.IsMusicItem)
                    return MEDIATYPE.MUSIC;
                else if (_item.LibraryContainer.IsPhotoItem)
                    return MEDIATYPE.PHOTO;
                else if (_item.LibraryContainer.IsVideoItem)
                    return MEDIATYPE.MOVIE;
                else
                    return MEDIATYPE.UNKNOWN;
            }
        }

        /// <summary>
        /// The item can be played while its server is listed by the server manager.
        /// </summary>
        public void CheckServerIsActive()
        {
            Server server = _item.LibraryContainer.Server;
            _item.ServerAvailable = server != null && server.IsValid();
        }
    }
}
