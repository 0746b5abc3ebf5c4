/*
 * Wraps a LibraryContainer media entry for WPF binding, exposing its metadata with empty or zero
 * defaults when no container is present. It builds child view models lazily and, when an item's
 * check state changes, keeps the group and "select all" checkboxes in the main window's content
 * selector in step. Album art goes through a static pipeline: reading Icon queues a weak reference
 * and wakes one background thread, started by the static constructor. That thread hands each
 * request that has an art URI to its own short-lived thread, which runs a dispatcher until the
 * BitmapImage download completes or fails. evtImageLoaded lets only one download run at a time,
 * and finished images are frozen and passed to the UI thread, which raises the Icon change.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MediaController.Common;

using MediaController.ViewUtils;
using MediaController.Utils;
using MediaController.Views;

using System.Windows.Controls;
using System.Windows.Data;

#endregion

namespace MediaController.ViewModels
{
    public class LibraryContainerViewModel : ViewModelBase
    {
        /// <summary>
        /// Both backslash and forward slash count as path separators when shortening folder paths.
        /// </summary>
        readonly char[] splitChar = { '\\', '/' };

        #region Fields

        private readonly LibraryContainer _LibraryContainer;
        private ObservableCollection<LibraryContainerViewModel> _Children;
        private static List<WeakReference> imgUpdates = new List<WeakReference>();
        /// <summary>
        /// Cached album art. It stays null until a download completes and the UI thread assigns it.
        /// </summary>
        private BitmapImage img = null;
        private static AutoResetEvent imgUpdateEvent = new AutoResetEvent(false);
        private static object imgUpdateLock = new object();
        private ICommand quickAddToPlayList;
        private bool _isFiltered = true;
        private bool bItemChecked = false;

        public bool IsServerChecked = true;

        /// <summary>
        /// Caches for Folder and FolderToView, computed on demand.
        /// </summary>
        private string folder;
        private string folderToView;
        /// <summary>
        /// Holds weak references, so a queued request does not keep its view model alive. Icon, the
        /// worker thread and CancelPendingUpdates all lock on this queue itself.
        /// </summary>
        private static Queue<TypedWeakReference<LibraryContainerViewModel>>
            pendingImageUpdates
                =
                new
                    Queue
                    <TypedWeakReference
                        <LibraryContainerViewModel>>
                    ();

        /// <summary>
        /// Auto-reset event that Icon signals and the worker waits on. Several signals before the
        /// worker wakes count as one, which is why the worker drains the whole queue on each wake.
        /// </summary>
        private static AutoResetEvent
            evtImageUpdate = new AutoResetEvent(false);

        /// <summary>
        /// Starts signalled so the first download can begin. The worker waits on it before starting
        /// each download thread, and it is set again on completion, failure or an unusable URI, so
        /// at most one download is in flight.
        /// </summary>
        private static AutoResetEvent
            evtImageLoaded = new AutoResetEvent
                (true);

        private static Thread
            thImageUpdate;


        #endregion Fields

        #region Constructors

        /// <summary>
        /// Every instance increments NumItems atomically, and the finalizer decrements it.
        /// </summary>
        public LibraryContainerViewModel(LibraryContainer libraryContainer)
        {
            _LibraryContainer = libraryContainer;
            Interlocked.Increment(ref NumItems);
        }

        /// <summary>
        /// Count of instances created and not yet finalized.
        /// </summary>
        public static int
            NumItems;

        /// <summary>
        /// Recomputes the header checkboxes for the tabs of the changed item's media type, then
        /// always for the All tab. An UNKNOWN item updates only the All tab. Music also updates
        /// album groups and photo also updates date groups; movie updates only folders and files.
        /// </summary>
        private void SetSelectAllCheckboxStatus(LibraryContainerViewModel checkedItem)
        {
            switch (checkedItem.MediaType)
            {
                case Common.MEDIATYPE.MOVIE:
                    SetFolderListCheckbox(((PeakMain)Application.Current.MainWindow).uc_ContentSelector.lvContents_Moviefolder,
                        MainViewModel.ContentSelectorViewModel.MovieFolderCollection, this);
                    SetFileListCheckbox(((PeakMain)Application.Current.MainWindow).uc_ContentSelector.lvContents_Moviefile,
                        MainViewModel.ContentSelectorViewModel.MovieFileCollection, this); 
                    break;
                case Common.MEDIATYPE.MUSIC:
                    SetFolderListCheckbox(((PeakMain)Application.Current.MainWindow).uc_ContentSelector.lvContents_Musicfolder,
                        MainViewModel.ContentSelectorViewModel.MusicFolderCollection, this);
                    SetFileListCheckbox(((PeakMain)Application.Current.MainWindow).uc_ContentSelector.lvContents_Musicfile,
                        MainViewModel.ContentSelectorViewModel.MusicFileCollection, this);

                    SetAlbumListcheckbox(((PeakMain)Application.Current.MainWindow).uc_ContentSelector.lvContents_album,
                        MainViewModel.ContentSelectorViewModel.MusicAlbumCollection, this);
                    break;
                 case Common.MEDIATYPE.PHOTO:
                    SetFolderListCheckbox(((PeakMain)Application.Current.MainWindow).uc_ContentSelector.lvContents_PhotoFolder,
                        MainViewModel.ContentSelectorViewModel.PhotoFolderCollection, this);
                    SetDateListcheckbox(((PeakMain)Application.Current.MainWindow).uc_ContentSelector.lvContents_Photodate,
                        MainViewModel.ContentSelectorViewModel.PhotoDateCollection, this);
                    break;

                default: 
                    break;
            }
            ///ALL TAB
            SetFileListCheckbox(((PeakMain)Application.Current.MainWindow).uc_ContentSelector.lvContents_Allfile,
                        MainViewModel.ContentSelectorViewModel.AllFileCollection, this);
            SetFolderListCheckbox(((PeakMain)Application.Current.MainWindow).uc_ContentSelector.lvContents_Allfolder,
                        MainViewModel.ContentSelectorViewModel.AllFolderCollection, this);
        }

        /// <summary>
        /// TAB(Music or Video or Photo) specific part.
        /// Grouping listbox control for [Folder] part.  
        /// </summary>
        /// <param name="listView"></param>
        /// <param name="collection"></param>
        /// <param name="checkedItem"></param>
        /// 
        private void SetGroupCheckbox(
                    ListView listView, 
                    ListCollectionView collection, 
                    LibraryContainerViewModel checkedItem,
                    string groupName
            )
        {
            ///Setting All
            for (int groupIndex = 0; groupIndex < collection.Groups.Count; groupIndex++)
            {
                // Only the group whose name equals groupName (the changed item's folder, date or
                // album) is examined. The static Equals also handles null names.
                if (Equals((collection.Groups[groupIndex] as CollectionViewGroup).Name, groupName))
                {
                    // Becomes true if any item in the group is unchecked. An empty group leaves it
                    // false, so its checkbox ends up checked.
                    bool bFindUncheckedItem = false;
                    for (int fileIndex = 0;
                            fileIndex <
                            (collection.Groups[groupIndex] as CollectionViewGroup).Items.Count;
                            fileIndex++)
                    {
                        var file =
                            (collection.Groups[groupIndex] as CollectionViewGroup).
                                Items
                                [fileIndex] as LibraryContainerViewModel;
                        if (file.IsItemChecked == false)
                        {
                            bFindUncheckedItem = true;
                        }
                    }

                    // The first StackPanel under the list view is taken as the host of the group
                    // containers. If none is found, such as before the view is rendered, nothing
                    // is updated.
                    StackPanel itemsHost = (StackPanel)Helper.FindChild(listView, typeof(StackPanel));
                    if (itemsHost == null)
                        return;

                    // Each child of the host is cast to GroupItem, and only the one whose
                    // DataContext is this group gets its checkbox set.
                    foreach (GroupItem folderContainer in itemsHost.Children)
                        if (collection.Groups[groupIndex] == (folderContainer.DataContext as CollectionViewGroup))
                        {
                            CheckBox
                                folderCheckbox =
                                    (CheckBox)
                                    Helper.
                                        FindChild
                                        (folderContainer,
                                            typeof(CheckBox));
                            // The group checkbox is checked only when every item in the group is
                            // checked. With three items and one unchecked, it is cleared.
                            if (bFindUncheckedItem == false)
                            {
                                folderCheckbox.IsChecked = true;
                            }
                            else
                                folderCheckbox.IsChecked = false;
                        }

                }
            }

        }

        private void SetFolderListCheckbox(
            ListView listView, 
            ListCollectionView collection, 
            LibraryContainerViewModel checkedItem
            )
        {
            // The group is chosen by the changed item's combined server-and-path Folder value.
            SetGroupCheckbox(listView, collection, checkedItem, checkedItem.Folder);
        }

        private void SetDateListcheckbox(
            ListView listView,
            ListCollectionView collection,
            LibraryContainerViewModel checkedItem
            )
        {
            // The group is chosen by the changed item's Date.
            SetGroupCheckbox(listView, collection, checkedItem, checkedItem.Date);
        }

        private void SetAlbumListcheckbox(
            ListView listView,
            ListCollectionView collection,
            LibraryContainerViewModel checkedItem
            )
        {
            // The group is chosen by the changed item's Album.
            SetGroupCheckbox(listView, collection, checkedItem, checkedItem.Album);
        }

        private void SetFileListCheckbox(
        ListView listView, ListCollectionView collection, LibraryContainerViewModel checkedItem)
        {
            bool bFindUncheckedItem = false;
            // Scans every item in the view, which is after any filter, so hidden items do not
            // affect the result.
            for (int fileIndex = 0; fileIndex < collection.Count; fileIndex++)
            {
                var file =
                    collection.GetItemAt(fileIndex) as LibraryContainerViewModel;
                if (file.IsItemChecked == false)
                {
                    bFindUncheckedItem = true;
                }
            }

            // The list view is treated as a GridView, and every column whose header is a CheckBox
            // gets the same state: checked only when no unchecked item was found.
            for (int cnt = 0; cnt < (listView.View as GridView).Columns.Count; cnt++)
            {
                CheckBox selectAllCheckbox = (listView.View as GridView).Columns[cnt].Header as CheckBox;
                if (selectAllCheckbox != null)
                {
                    if (bFindUncheckedItem == true)
                    {
                        selectAllCheckbox.IsChecked = false;
                    }
                    else
                    {
                        selectAllCheckbox.IsChecked = true;
                    }
                }
            }
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets a media type of the LibraryContainer item.
        /// </summary>
        public MEDIATYPE MediaType
        {
            get
            {
                if (_LibraryContainer == null)
                    return MEDIATYPE.UNKNOWN;
                else
                {
                    // The order of the checks decides the type: music first, then photo, then
                    // video. An item flagged as more than one gets the first matching type.
                    if (IsMusicTrack)
                        return MEDIATYPE.MUSIC;
                    else if (IsPictureTrack)
                        return MEDIATYPE.PHOTO;
                    else if (IsVideoTrack)
                        return MEDIATYPE.MOVIE;
                    else
                        return MEDIATYPE.UNKNOWN;
                }
            }
        }

        /// <summary>
        /// Gets the number of child LibraryContainer's.
        /// </summary>
        public int ChildrenCount
        {
            get
            {
                // Returns zero when either the container or its child list is missing.
                if ((_LibraryContainer == null) || (_LibraryContainer.Children == null))
                    return 0;
                return _LibraryContainer.Children.Count;
            }
        }

        public bool IsAvailable
        {
            get
            {
                // True only when a container is present and it has an underlying object.
                return (_LibraryContainer != null) && (_LibraryContainer.InternalObject != null);
            }
        }

        public string Folder
        {
            get
            {
                // Built once from the server's unique device name followed by StoragePath, or by
                // LibraryPath when StoragePath is empty. For example, a name "uuid:x" and a path
                // "/Music/Rock" give "uuid:x/Music/Rock". An empty result is rebuilt on every
                // read.
                if (string.IsNullOrEmpty(folder))
                {
                    if (string.IsNullOrEmpty(_LibraryContainer.StoragePath))
                        folder = _LibraryContainer.Server.UniqueDeviceName + _LibraryContainer.LibraryPath;
                    else
                        folder = _LibraryContainer.Server.UniqueDeviceName + _LibraryContainer.StoragePath;
                }

                return folder;
            }
            set
            {
                // Setting Folder also recomputes the shortened display form.
                folder = value;
                folderToView = GetFolderStringToView(folder);
            }
        }

        public string FolderToView
        {
            get
            {
                // Reads the folder field rather than the Folder property, so it stays empty until
                // Folder has been read or set. An empty result is retried on the next read.
                if (string.IsNullOrEmpty(folderToView))
                {
                    folderToView = GetFolderStringToView(folder);
                }
                return folderToView;
            }
        }

        private string GetFolderStringToView(string strOrgPath)
        {
            if (string.IsNullOrEmpty(strOrgPath))
                return "";

            // Keeps the last two path segments. "uuid:x/Music/Rock" gives "Music\Rock", "a/b"
            // gives "b", a string with no separator gives "\", and a trailing separator as in
            // "a/b/" gives "b\".
            string[] folders = strOrgPath.Split(splitChar);
            var len = folders.Length;
            if (len == 0)
                return "";
            if (len == 1)
                return "\\";
            if (len == 2)
                return folders[1];

            return folders[len - 2] + "\\" + folders[len - 1];
        }

        public string Server
        {
            get
            {
                if (_LibraryContainer == null)
                    return string.Empty;

                return _LibraryContainer.Server.Name;
            }
        }

        public string ServerUDN
        {
            get
            {
                if (_LibraryContainer == null)
                    return string.Empty;

                return _LibraryContainer.Server.UniqueDeviceName;
            }
        }

        /// <summary>
        /// Main view model.
        /// </summary>
        public PeakMainViewModel MainViewModel
        {
            get
            {
                // Null when the main window's DataContext is not a PeakMainViewModel.
                if (Application.Current.MainWindow.DataContext == null)
                    return null;

                return Application.Current.MainWindow.DataContext as PeakMainViewModel;
            }
        }

        /// <summary>
        /// Gets command to add selected items to play list.
        /// </summary>
        public ICommand QuickAddToPlayList
        {
            get
            {
                // The command is created on first read and reused after that.
                if (quickAddToPlayList == null)
                    quickAddToPlayList =
                        new DelegateCommand
                            (OnQuickAddToPlayListCommand
                                );

                return quickAddToPlayList;
            }
        }

        /// <summary>
        /// Quick add to play list command.
        /// </summary>
        private void OnQuickAddToPlayListCommand()
        {
            // Does nothing without a main view model or a center renderer. Otherwise only this one
            // container is added.
            if (MainViewModel != null && MainViewModel.DeviceSelectorViewModel.CenterRenderer != null)
            {
                /* Add single item to the current play list. */
                MainViewModel.DeviceSelectorViewModel.CenterRenderer.AddToPlayListAsync(_LibraryContainer);
            }
        }

        /// <summary>
        /// Loads the children of this LibraryContainerViewModel.
        /// </summary>
        /// <returns>An observable collection of LibraryContainerViewModel.</returns>
        private ObservableCollection<LibraryContainerViewModel> LoadChildren()
        {
            var col = new ObservableCollection<LibraryContainerViewModel>();

            // Each child gets a new view model, and each one increments NumItems.
            foreach (LibraryContainer child in _LibraryContainer.Children)
            {
                col.Add
                    (new LibraryContainerViewModel
                        (child));
            }
            return col;
        }

        /// <summary>
        /// Gets the LibraryContainer children of this LibraryContainer .
        /// </summary>
        public ObservableCollection<LibraryContainerViewModel> Children
        {
            get
            {
                // Built on first read and kept until Refresh discards it.
                if (_Children == null)
                {
                    _Children = LoadChildren();
                }
                return _Children;
            }
        }

        public bool IsMusicAlbum
        {
            get
            {
                if (_LibraryContainer == null)
                    return false;

                return _LibraryContainer.IsMusicAlbum;
            }
        }

        public bool IsPhotoAlbum
        {
            get
            {
                if (_LibraryContainer == null)
                    return false;

                return _LibraryContainer.IsPhotoAlbum;
            }
        }

        public bool IsMusicPlayList
        {
            get
            {
                if (_LibraryContainer == null)
                    return false;

                return _LibraryContainer.IsMusicPlayList;
            }
        }

        public bool IsMusicTrack
        {
            get
            {
                if (_LibraryContainer == null)
                    return false;

                return _LibraryContainer.IsMusicItem;
            }
        }

        public bool IsPictureTrack
        {
            get
            {
                if (_LibraryContainer == null)
                    return false;

                return _LibraryContainer.IsPhotoItem;
            }
        }

        public bool IsVideoTrack
        {
            get
            {
                if (_LibraryContainer == null)
                    return false;

                return _LibraryContainer.IsVideoItem;
            }
        }

        public bool IsContainer
        {
            get
            {
                if (_LibraryContainer == null)
                    return false;

                return _LibraryContainer.IsContainer;
            }
        }

        /// <summary>
        /// Gets the Visibility of container item.
        /// </summary>
        public Visibility IsContainerItem
        {
            get
            {
                // Only containers are shown. A missing container is collapsed.
                if (_LibraryContainer != null && _LibraryContainer.IsContainer)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public bool IsItemChecked
        {
            get { return bItemChecked; }
            set
            {
                // Returning early on an unchanged value keeps TotCheckedItemCount moving by
                // exactly one per real transition. The setter needs MainViewModel to be non-null.
                if (value == bItemChecked) return;
                bItemChecked = value;

                if (bItemChecked == true)
                    MainViewModel.ContentSelectorViewModel.TotCheckedItemCount += 1;
                else
                    MainViewModel.ContentSelectorViewModel.TotCheckedItemCount -= 1;
                OnPropertyChanged("IsItemChecked");
                // After the count and change notification, the header checkboxes are recomputed
                // from the new state.
                SetSelectAllCheckboxStatus(this);
            }
        }

        /// <summary>
        /// Gets the Visibility of a media item.
        /// </summary>
        public Visibility IsMediaItem
        {
            get
            {
                if (_LibraryContainer == null)
                    return Visibility.Collapsed;
                // Top-level entries and containers are collapsed, so only leaf media items are
                // shown.
                if (_LibraryContainer.IsTopLevel
                    ||
                    _LibraryContainer.IsContainer
                    )
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets the icon to display (album artwork) for this LibraryContainer.
        /// </summary>
        public BitmapImage Icon
        {
            get
            {
                // While no image is cached, every read queues another request and wakes the
                // worker, so repeated reads before a download finishes queue several requests for
                // this item. The getter returns null until OnImageUpdated stores the image and
                // raises Icon.
                if (_LibraryContainer != null
                    && img == null
                    )
                {
                    img = null;
                    lock (pendingImageUpdates)
                    {
                        pendingImageUpdates.Enqueue(new TypedWeakReference<LibraryContainerViewModel>(this));
                    }

                    evtImageUpdate.Set();

                }

                return img;
            }
        }

        /// <summary>
        /// Gets the LibraryContainer. 
        /// </summary>
        public LibraryContainer ItemData
        {
            get { return _LibraryContainer; }
        }

        /// <summary>
        /// Gets this LibraryContainers name. 
        /// </summary>
        public string Name
        {
            get
            {
                if (_LibraryContainer == null)
                    return string.Empty;

                return _LibraryContainer.Title;
            }
        }

        /// <summary>
        /// Gets the album name for this LibraryContainer (if any).
        /// </summary>
        public string Album
        {
            get
            {
                if (_LibraryContainer == null)
                    return string.Empty;

                return _LibraryContainer.Album;
            }
        }

        /// <summary>
        /// Gets the artist name for this LibraryContainer (if any).
        /// </summary>
        public string Artist
        {
            get
            {
                if (_LibraryContainer == null)
                    return string.Empty;

                return _LibraryContainer.Artist;
            }
        }

        /// <summary>
        /// Gets the genre for this LibraryContainer (if any).
        /// </summary>
        public string Genre
        {
            get
            {
                if (_LibraryContainer == null)
                    return string.Empty;

                return _LibraryContainer.Genre;
            }
        }

        /// <summary>
        /// Gets the # of seconds this LibraryContainer will play.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                // A zero span stands for no container.
                if (_LibraryContainer == null)
                    return new TimeSpan(0, 0, 0);

                return Helper.GetTimeSpan(_LibraryContainer.Duration);
            }
        }

        /// <summary>
        /// Gets the Date(if any).
        /// </summary>
        public string Date
        {
            get
            {
                if (_LibraryContainer == null)
                    return string.Empty;

                return _LibraryContainer.Date;
            }
        }

        /// <summary>
        /// Gets the size of this LibraryContainer (if any).
        /// </summary>
        public double Size
        {
            get
            {
                if (_LibraryContainer == null)
                    return 0;

                // The container's Size is converted to a double, and 0 is returned when there is
                // no container.
                return Convert.ToDouble(_LibraryContainer.Size);
            }
        }

        #endregion Public Properties

        #region Private static methods
        /// <summary>
        /// Background thread that loads/updates all our thumbnail images.
        /// </summary>
        private static void ImageUpdateProcessingThread()
        {
            // Runs as a background thread at below-normal priority, so it does not keep the
            // process alive or compete with the UI.
            Thread
                .CurrentThread
                .IsBackground = true;
            Thread
                .CurrentThread
                .Priority = ThreadPriority.BelowNormal;
            // Loops for the lifetime of the process: it waits for a wake and then drains the
            // queue.
            while (true)
            {
                // Any exception is swallowed and the loop goes back to waiting. Requests still
                // queued wait for the next signal.
                try
                {
                    if (!evtImageUpdate.WaitOne()) break;

                    lock (pendingImageUpdates)
                    {
                        // This continue skips back to waiting on the event when nothing is queued.
                        if (pendingImageUpdates.Count == 0) continue;
                    }

                    // Drains every queued request, because several Icon signals may have merged
                    // into one wake.
                    while (true)
                    {
                        LibraryContainerViewModel viewModel = null;
                        lock (pendingImageUpdates)
                        {
                            if (pendingImageUpdates.Count == 0) break;
                            var request = pendingImageUpdates.Dequeue();

                            viewModel = request.Target;
                            // A view model that has been collected is dropped, and the next
                            // request is taken.
                            if (viewModel == null)
                            {
                                continue;
                            }
                        }


                        // Only entries with an art URI start a download; the others are discarded.
                        if (!string.IsNullOrEmpty(viewModel._LibraryContainer.ArtUri))
                        {
                            // Blocks until the previous download has finished or failed, so
                            // downloads run one after another.
                            evtImageLoaded.WaitOne();
                            // Each download gets its own thread, because it runs its own
                            // dispatcher loop until the download ends.
                            new Thread(LoadSingleBitmap)
                            {
                                Priority = ThreadPriority.Lowest
                            }
                                .Start(viewModel);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Thread to asynchronously load thumbnail images.
        /// </summary>
        /// <param name="lcObj">Object to display images for.</param>
        private static void LoadSingleBitmap(object lcObj)
        {
            Thread.CurrentThread.IsBackground = true;
            var lc = lcObj as LibraryContainerViewModel;

            BitmapImage img = new BitmapImage();
            img.BeginInit();

            // The extra query parameter goes after "&" when a query already exists and after "?"
            // otherwise. For example, "/art.jpg" becomes "/art.jpg?dummy=" plus the tick count,
            // and "/art?id=7" becomes "/art?id=7&dummy=" plus the tick count.
            var sUrl = lc._LibraryContainer.ArtUri;
            if (sUrl.Contains("?"))
                sUrl = sUrl + "&dummy=" + Environment.TickCount;
            else
                sUrl = sUrl + "?dummy=" + Environment.TickCount;

            if (!sUrl.StartsWith(Uri.UriSchemeHttp))
            {
                sUrl = Uri.UriSchemeHttp + "://" +
                       lc._LibraryContainer.Server.NetworkInterfaceIPAddress + sUrl;
            }

            // An address that is not a URI fails like a download, so the next one can start.
            Uri uri;
            if (!Uri.TryCreate(sUrl, UriKind.Absolute, out uri))
            {
                evtImageLoaded.Set();
                return;
            }

            // Add a random value to trick caching of the albumart. Needed to support DVB Channel logos which are dynamic.
            img.UriSource = uri;
            // The handlers are attached before EndInit, which starts the download.
            img.DownloadCompleted += lc.OnImageUpdated;
            img.DownloadFailed += lc.OnImageFailed;
            img.EndInit();

            // Pumps this thread's dispatcher so the BitmapImage download events are raised here.
            // Run returns when a handler calls InvokeShutdown, and the thread then ends.
            Dispatcher.Run();
        }

        #endregion Private static methods

        #region Private instance methods

        /// <summary>
        /// Called when a thumbnail image fails to download properly.
        /// </summary>
        /// <param name="sender">Event args.</param>
        /// <param name="e">Event args.</param>
        private void OnImageFailed(object sender, EventArgs e)
        {
            // Opens the gate for the next download and ends this thread's dispatcher loop. The
            // icon stays null, so a later read of Icon queues the item again.
            evtImageLoaded.Set();
            Dispatcher.CurrentDispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Called when a thumbnail image is finished downloading. This gets called 
        /// within a background thread.
        /// </summary>
        /// <param name="sender">Event args.</param>
        /// <param name="e">Event args.</param>
        private void OnImageUpdated(object sender, EventArgs e)
        {
            var image = sender as BitmapImage;

            // Freezing makes the image usable on the UI thread, which did not create it.
            image.Freeze();
            // Invoke waits until the UI thread has stored the image and raised Icon at ContextIdle
            // priority. Only then is the gate released and the loop shut down.
            Application
                .Current
                .Dispatcher
                .Invoke(() =>
                {
                    img = image;
                    OnPropertyChanged("Icon");
                }
                    , DispatcherPriority.ContextIdle
                    );
            evtImageLoaded.Set();
            Dispatcher.CurrentDispatcher.InvokeShutdown();
        }

        #endregion Private instance methods

        #region public methods

        public void Refresh()
        {
            // Clearing before dropping the collection lets bound views remove the old items. The
            // next read of Children then rebuilds from the refreshed container.
            if (_Children != null)
            {
                _Children.Clear();
            }
            _Children = null;
            if (_LibraryContainer != null)
            {
                _LibraryContainer.Refresh();
            }
        }

        ~LibraryContainerViewModel()
        {
            Interlocked.Decrement(ref NumItems);
        }

        static LibraryContainerViewModel()
        {
            // Starts the single image worker thread the first time the type is used.
            thImageUpdate = new Thread(ImageUpdateProcessingThread);
            thImageUpdate.Start();
        }

        /// <summary>
        /// Clears all pending image update/load requests.
        /// This should be called on browsing to a new LibraryContainer to free up resources for
        /// image loading.
        /// </summary>
        public static void CancelPendingUpdates()
        {
            // Reset discards a pending wake, and the queue is emptied under its lock. A download
            // already running is not stopped.
            evtImageUpdate.Reset();

            lock (pendingImageUpdates)
            {
                pendingImageUpdates.Clear();
            }
        }
        #endregion
    }

    /// <summary>
    /// WeakReference with a typed Target. For a reference type T, a collected object reads as null.
    /// </summary>
    public class TypedWeakReference<T> : WeakReference
    {
        public TypedWeakReference(T obj) : base(obj) { }

        public new T Target
        {
            get { return (T)base.Target; }
            set { base.Target = value; }
        }
    }
}
