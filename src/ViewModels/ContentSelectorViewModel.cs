/*
 * Backs a WPF content browser that shows media items from discovered servers in nine filtered,
 * grouped or sorted views of one shared collection, and sends checked items to the center
 * renderer's playlist. Server discovery results arrive through the IServerManagerCallback methods,
 * which keep Servers in step and pass each server to LibraryAggregation. Aggregation events then
 * add wrapped items to Contents on the UI thread. currentViewMode picks the active view, and each
 * Show command sets it and then reapplies the search filter to that view. Check commands set
 * per-item flags, while the select-all header checkboxes are found in the main window's visual
 * tree and kept in step with those flags.
 */
namespace MediaController.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using MediaController.Common;
    using MediaController.MediaServer;
    using MediaController.Properties;
    using MediaController.Views;
    using MediaController.ViewUtils;
    using MediaController.Utils;
    using System.ComponentModel;

    /// <summary>
    /// Implements IServerManagerCallback so the ServerManager created in the constructor can report
    /// servers to it. Several members reach into Application.Current.MainWindow, so they need a
    /// main window that is a PeakMain whose DataContext is a PeakMainViewModel.
    /// </summary>
    public class ContentSelectorViewModel : ViewModelBase, IDisposable, IServerManagerCallback
    {
        // Flag: Has Dispose already been called?
        bool disposed = false;

        /// <summary>
        /// Starts collapsed. The currentViewMode setter makes it visible for the four folder modes
        /// and collapses it for every other mode.
        /// </summary>
        Visibility _visibilityBtnsForFolder = Visibility.Collapsed;

        public Visibility VisibilityBtnsForFolder
        {
            get { return _visibilityBtnsForFolder; }
            set
            {
                _visibilityBtnsForFolder = value;
                OnPropertyChanged("VisibilityBtnsForFolder");
            }
        }

        CURRENTVIEWMODE _oldViewMode = CURRENTVIEWMODE.ALLFOLDER;
        /// <summary>
        /// Holds the mode that was current before the last actual change and is written only by the
        /// currentViewMode setter. After construction it is ALLFOLDER, because the constructor
        /// switches from the ALLFOLDER default to MOVIEFOLDER.
        /// </summary>
        public CURRENTVIEWMODE oldViewMode
        {
            get;
            set;
        }

        CURRENTVIEWMODE _currentViewMode = CURRENTVIEWMODE.ALLFOLDER;
        /// <summary>
        /// The Is...Mode flags below have no fields of their own and are computed from this value,
        /// so the setter raises a notification for each of them as well as for itself.
        /// </summary>
        public CURRENTVIEWMODE currentViewMode
        {
            get { return _currentViewMode; }
            set
            {
                // Setting the same mode again returns here, so no notifications fire and
                // oldViewMode keeps its earlier value.
                if (_currentViewMode == value)
                    return;

                oldViewMode = _currentViewMode;
                _currentViewMode = value;

                // Example: switching from MOVIEFOLDER to MOVIEFILE collapses the folder buttons,
                // and switching to ALLFOLDER shows them again.
                if ((_currentViewMode == CURRENTVIEWMODE.MOVIEFOLDER) || (_currentViewMode == CURRENTVIEWMODE.PHOTOFOLDER) || (_currentViewMode == CURRENTVIEWMODE.MUSICFOLDER) || (_currentViewMode == CURRENTVIEWMODE.ALLFOLDER))
                    VisibilityBtnsForFolder = System.Windows.Visibility.Visible;
                else
                    VisibilityBtnsForFolder = System.Windows.Visibility.Collapsed;

                OnPropertyChanged("currentViewMode");
                OnPropertyChanged("IsMovieMode");
                OnPropertyChanged("IsPhotoMode");
                OnPropertyChanged("IsMusicMode");
                OnPropertyChanged("IsAllMode");
                OnPropertyChanged("IsMovieFolderMode");
                OnPropertyChanged("IsMusicFolderMode");
                OnPropertyChanged("IsPhotoFolderMode");
                OnPropertyChanged("IsAllFolderMode");
                OnPropertyChanged("IsMovieFileMode");
                OnPropertyChanged("IsMusicFileMode");
                OnPropertyChanged("IsAllFileMode");
                OnPropertyChanged("IsPhotoDateMode");
                OnPropertyChanged("IsMusicAlbumMode");
            }
        }

        /// <summary>
        /// Unchecks the select-all header checkbox of all nine lists at once, not just the current
        /// one, and touches only those controls; callers clear each item's IsItemChecked
        /// themselves. The cast means the main window must be a PeakMain.
        /// </summary>
        private void ResetSelectAllCheckbox()
        {
            PeakMain mw = Application.Current.MainWindow as PeakMain;
            ResetGroupList(mw.uc_ContentSelector.lvContents_album);
            ResetGroupList(mw.uc_ContentSelector.lvContents_Allfolder);
            ResetGroupList(mw.uc_ContentSelector.lvContents_Moviefolder);
            ResetGroupList(mw.uc_ContentSelector.lvContents_Musicfolder);
            ResetGroupList(mw.uc_ContentSelector.lvContents_Photodate);
            ResetGroupList(mw.uc_ContentSelector.lvContents_PhotoFolder);

            ResetFileList(mw.uc_ContentSelector.lvContents_Moviefile);
            ResetFileList(mw.uc_ContentSelector.lvContents_Musicfile);
            ResetFileList(mw.uc_ContentSelector.lvContents_Allfile);
        }

        /// <summary>
        /// Group header checkboxes sit inside the GroupItems under the StackPanel that
        /// Helper.FindChild returns for the list. If no StackPanel is returned, nothing is changed.
        /// </summary>
        private void ResetGroupList(ListView listView)
        {
            StackPanel sp = (StackPanel)Helper.FindChild(listView, typeof(StackPanel));
            if (sp == null)
                return;

            // Every child of that panel is cast to GroupItem, so the panel must hold only
            // GroupItems. A group without a CheckBox is skipped.
            foreach (System.Windows.Controls.GroupItem item in sp.Children)
            {
                CheckBox cb = (CheckBox)Helper.FindChild(item, typeof(CheckBox));

                if (cb != null)
                    cb.IsChecked = false;
            }
        }

        /// <summary>
        /// File lists carry their select-all box as the header of a GridView column. Only the first
        /// column whose header is a CheckBox is cleared, and the list's View must be a GridView.
        /// </summary>
        private void ResetFileList(ListView listView)
        {
            for (int inx = 0; inx < (listView.View as GridView).Columns.Count; inx++)
            {                
                if ((listView.View as GridView).Columns[inx].Header is CheckBox)
                {
                    ((listView.View as GridView).Columns[inx].Header as CheckBox).IsChecked = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Makes the select-all checkbox of the given mode's list match the IsItemChecked flags of
        /// the items that list currently shows. Group views have one checkbox per group and file
        /// views have one for the whole list. An unlisted mode changes nothing.
        /// </summary>
        public void RefreshSelectAllCheckboxStatus(CURRENTVIEWMODE curViewMode)
        {
            switch (curViewMode)
            {
                case CURRENTVIEWMODE.MOVIEFOLDER:
                    RefreshGroupViewCheckboxStatus((Application.Current.MainWindow as PeakMain).uc_ContentSelector.lvContents_Moviefolder, MovieFolderCollection);
                    break;
                case CURRENTVIEWMODE.PHOTOFOLDER:
                    RefreshGroupViewCheckboxStatus((Application.Current.MainWindow as PeakMain).uc_ContentSelector.lvContents_PhotoFolder, PhotoFolderCollection);
                    break;
                case CURRENTVIEWMODE.MUSICFOLDER:
                    RefreshGroupViewCheckboxStatus((Application.Current.MainWindow as PeakMain).uc_ContentSelector.lvContents_Musicfolder, MusicFolderCollection);
                    break;
                case CURRENTVIEWMODE.ALLFOLDER:
                    RefreshGroupViewCheckboxStatus((Application.Current.MainWindow as PeakMain).uc_ContentSelector.lvContents_Allfolder, AllFolderCollection);
                    break;

                case CURRENTVIEWMODE.MUSICFILE:
                    RefreshFileViewCheckboxStatus((Application.Current.MainWindow as PeakMain).uc_ContentSelector.lvContents_Musicfile, MusicFileCollection);
                    break;
                case CURRENTVIEWMODE.MOVIEFILE:
                    RefreshFileViewCheckboxStatus((Application.Current.MainWindow as PeakMain).uc_ContentSelector.lvContents_Moviefile, MovieFileCollection);
                    break;
                case CURRENTVIEWMODE.ALLFILE:
                    RefreshFileViewCheckboxStatus((Application.Current.MainWindow as PeakMain).uc_ContentSelector.lvContents_Allfile, AllFileCollection);
                    break;

                case CURRENTVIEWMODE.PHOTODATE:
                    RefreshGroupViewCheckboxStatus((Application.Current.MainWindow as PeakMain).uc_ContentSelector.lvContents_Photodate, PhotoDateCollection);
                    break;
                case CURRENTVIEWMODE.MUSICALBUM:
                    RefreshGroupViewCheckboxStatus((Application.Current.MainWindow as PeakMain).uc_ContentSelector.lvContents_album, MusicAlbumCollection);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// For each group, anyUnchecked turns true at the first unchecked item and stays true.
        /// After every item the matching GroupItem's checkbox is set, so once the last item is seen
        /// the box is checked only if all items in the group are. Example: items that are checked,
        /// unchecked, checked leave the box unchecked. A group with no items leaves its box as it
        /// was, and a missing StackPanel ends the whole method.
        /// </summary>
        private void RefreshGroupViewCheckboxStatus(ListView listView, ListCollectionView collection)
        {
            for (int i = 0; i < collection.Groups.Count; i++)
            {
                bool anyUnchecked = false;
                for (int j = 0; j < (collection.Groups[i] as CollectionViewGroup).Items.Count; j++)
                {
                    LibraryContainerViewModel item = (collection.Groups[i] as CollectionViewGroup).Items[j] as LibraryContainerViewModel;
                    if (item.IsItemChecked == false)
                    {
                        anyUnchecked = true;
                    }

                    StackPanel sp = (StackPanel)Helper.FindChild(listView, typeof(StackPanel));
                    if (sp == null)
                        return;

                    foreach (System.Windows.Controls.GroupItem spItem in sp.Children)
                    {
                        // A GroupItem's DataContext is its CollectionViewGroup, which is how the
                        // header for group i is matched.
                        if (collection.Groups[i] == (spItem.DataContext as CollectionViewGroup))
                        {
                            CheckBox cb = (CheckBox)Helper.FindChild(spItem, typeof(CheckBox));
                            if (anyUnchecked == false)
                                cb.IsChecked = true;
                            else
                                cb.IsChecked = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// collection.Count and GetItemAt cover only items that pass the view's current filter, so
        /// hidden items do not affect the result. An empty view leaves anyUnchecked false, which
        /// checks the header box.
        /// </summary>
        private void RefreshFileViewCheckboxStatus(ListView listView, ListCollectionView collection)
        {
            bool anyUnchecked = false;
            for (int i = 0; i < collection.Count; i++)
            {
                LibraryContainerViewModel item = collection.GetItemAt(i) as LibraryContainerViewModel;
                if (item.IsItemChecked == false)
                {
                    anyUnchecked = true;                    
                }
            }

            // Unlike ResetFileList, this sets every column header that is a CheckBox, not just the
            // first.
            for (int i = 0; i < (listView.View as GridView).Columns.Count; i++)
            {                
                if ((listView.View as GridView).Columns[i].Header is CheckBox)
                {
                    if (anyUnchecked)
                        ((listView.View as GridView).Columns[i].Header as CheckBox).IsChecked = false;
                    else
                        ((listView.View as GridView).Columns[i].Header as CheckBox).IsChecked = true;
                }
            }
        }

        /// <summary>
        /// All nine views wrap the same Contents collection, so an item added to or removed from it
        /// appears in or leaves every view whose filter accepts it. The views differ only in
        /// filter, grouping and sort, and their private setters are used only in the constructor.
        /// </summary>
        public ListCollectionView MovieFolderCollection { get; private set; }
        public ListCollectionView MovieFileCollection { get; private set; }
        public ListCollectionView PhotoFolderCollection { get; private set; }
        public ListCollectionView PhotoDateCollection { get; private set; }
        public ListCollectionView MusicFolderCollection { get; private set; }
        public ListCollectionView MusicFileCollection { get; private set; }
        public ListCollectionView MusicAlbumCollection { get; private set; }
        public ListCollectionView AllFolderCollection { get; private set; }
        public ListCollectionView AllFileCollection { get; private set; }

        /// <summary>
        /// Holds one ServerViewModel per server UDN, kept sorted by Name. ServerAdded and
        /// ServerRemoved change it on the UI thread while holding its lock.
        /// </summary>
        SortableObservableCollection<ServerViewModel> servers = new SortableObservableCollection<ServerViewModel>();

        /// <summary>
        /// Order matters here: Contents must exist before the views wrap it, and the views must
        /// exist before the initial mode is set.
        /// </summary>
        public ContentSelectorViewModel()
        {
            serverManager = new ServerManager();
            // Registers this instance so serverManager can call the IServerManagerCallback methods
            // below.
            serverManager.Observers.Add(this);

            // Both ItemAdded and ItemRemoved go to one handler, which tells them apart by whether
            // NewItem or OldItem is set.
            MediaController.Common.LibraryAggregation.Instance.ItemAdded += new EventHandler<LibraryAggregatoinEventArgs>(LibraryAggregation_ItemChanged);
            MediaController.Common.LibraryAggregation.Instance.ItemRemoved += new EventHandler<LibraryAggregatoinEventArgs>(LibraryAggregation_ItemChanged);
            MediaController.Common.LibraryAggregation.Instance.OneAggregationUpdated += new EventHandler(LibraryAggregation_OneAggregationUpdated);
            MediaController.Common.LibraryAggregation.Instance.AllItemCleared += new EventHandler(LibraryAggregation_AllItemCleared);
            Contents = new SortableObservableCollection<LibraryContainerViewModel>();

#region Set folder collections
            MediaController.ViewUtils.CustomStringComparer comparerGroup = new MediaController.ViewUtils.CustomStringComparer();
            // Sort key for the folder views is Folder, a backslash, then Name, so items sort by
            // folder first and by name within it. Example: Folder "Videos\Trips" and Name "a.mp4"
            // give "Videos\Trips\a.mp4".
            comparerGroup.SetFunc((n) => { return (n as LibraryContainerViewModel).Folder + "\\" + (n as LibraryContainerViewModel).Name ?? ""; });

            MediaController.ViewUtils.CustomStringComparer comparerGroupDate = new MediaController.ViewUtils.CustomStringComparer();
            // The photo-by-date view sorts on Date, with a null Date turned into an empty string,
            // so all undated items share one key.
            comparerGroupDate.SetFunc((n) => { return (n as LibraryContainerViewModel).Date ?? ""; });

            MediaController.ViewUtils.CustomStringComparer comparerName = new MediaController.ViewUtils.CustomStringComparer();
            comparerName.SetFunc((n) => { return (n as LibraryContainerViewModel).Name ?? ""; });

            MediaController.ViewUtils.CustomStringComparer comparerAlbum = new MediaController.ViewUtils.CustomStringComparer();
            // The album view sorts on Album, and a null album sorts as the empty string.
            comparerAlbum.SetFunc((n) => { return (n as LibraryContainerViewModel).Album ?? ""; });

            MovieFolderCollection = new ListCollectionView(Contents);
            // Grouping on Folder gives one CollectionViewGroup per distinct Folder value.
            // OnAddGroupToPlayListCommand and OnCheckGroupCommand each work on one such group.
            MovieFolderCollection.GroupDescriptions.Add(new PropertyGroupDescription("Folder"));
            // Initial filter: only video items from checked servers. SearchContents later replaces
            // it with FindItem, which keeps the same type test.
            MovieFolderCollection.Filter = new Predicate<object>(ContainsMovie);
            MovieFolderCollection.CustomSort = comparerGroup;

            
            MovieFileCollection = new ListCollectionView(Contents);
            MovieFileCollection.Filter = new Predicate<object>(ContainsMovie);
            MovieFileCollection.CustomSort = comparerName;

            
            PhotoFolderCollection = new ListCollectionView(Contents);
            PhotoFolderCollection.GroupDescriptions.Add(new PropertyGroupDescription("Folder"));
            PhotoFolderCollection.Filter = new Predicate<object>(ContainsPhoto);
            PhotoFolderCollection.CustomSort = comparerGroup;

            
            PhotoDateCollection = new ListCollectionView(Contents);
            // Groups photos by their Date value, matching the Date sort key above.
            PhotoDateCollection.GroupDescriptions.Add(new PropertyGroupDescription("Date"));
            PhotoDateCollection.Filter = new Predicate<object>(ContainsPhoto);
            PhotoDateCollection.CustomSort = comparerGroupDate;

            
            MusicFolderCollection = new ListCollectionView(Contents);
            MusicFolderCollection.GroupDescriptions.Add(new PropertyGroupDescription("Folder"));
            MusicFolderCollection.Filter = new Predicate<object>(ContainsMusic);
            MusicFolderCollection.CustomSort = comparerGroup;

            
            MusicFileCollection = new ListCollectionView(Contents);
            MusicFileCollection.Filter = new Predicate<object>(ContainsMusic);
            MusicFileCollection.CustomSort = comparerName;

            
            MusicAlbumCollection = new ListCollectionView(Contents);
            MusicAlbumCollection.GroupDescriptions.Add(new PropertyGroupDescription("Album"));
            MusicAlbumCollection.Filter = new Predicate<object>(ContainsMusic);
            MusicAlbumCollection.CustomSort = comparerAlbum;
            
            
            // The two All views start with no filter, so until SearchContents gives them FindItem
            // they show every item, including items whose server is unchecked.
            AllFolderCollection = new ListCollectionView(Contents);
            AllFolderCollection.GroupDescriptions.Add(new PropertyGroupDescription("Folder"));
            AllFolderCollection.CustomSort = comparerGroup;

            AllFileCollection = new ListCollectionView(Contents);
            AllFileCollection.CustomSort = comparerName;
#endregion

            // MainViewModel is read from the window's DataContext, so subscribing to its device
            // selector waits until that DataContext changes. The main window must already exist
            // when this constructor runs.
            Application.Current.MainWindow.DataContextChanged += new DependencyPropertyChangedEventHandler(MainWindow_DataContextChanged);

            // _currentViewMode starts as ALLFOLDER, so this is a real change: it fires all mode
            // notifications, shows the folder buttons and records ALLFOLDER in oldViewMode.
            currentViewMode = CURRENTVIEWMODE.MOVIEFOLDER;
        }

        bool _isCheckedItemExist = false;
        /// <summary>
        /// Raises its notification on every set, and is also set from TotCheckedItemCount.
        /// </summary>
        public bool IsCheckedItemExist
        {
            get { return _isCheckedItemExist; }
            set
            {
                _isCheckedItemExist = value;
                OnPropertyChanged("IsCheckedItemExist");
            }
        }

        int totCheckedItemCount = 0;
        public int TotCheckedItemCount
        {
            get { return totCheckedItemCount; }
            // Setting the count raises no notification for the count itself, only through
            // IsCheckedItemExist. Example: 0 or a negative value gives false, while 3 gives true.
            set
            {
                totCheckedItemCount = value;
                IsCheckedItemExist = (totCheckedItemCount > 0 ? true : false);
            }
        }

        /// <summary>
        /// Runs on every DataContext change and adds a new subscription each time. The new
        /// DataContext must be a PeakMainViewModel with a DeviceSelectorViewModel; otherwise
        /// MainViewModel or its member is null and the access throws.
        /// </summary>
        void MainWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
           this.MainViewModel.DeviceSelectorViewModel.PropertyChanged += new PropertyChangedEventHandler(DeviceSelectorViewModel_PropertyChanged);
        }

        /// <summary>
        /// Hooked only to the center renderer held in subscribedCenterRenderer. The bChanged setter
        /// notifies on every assignment, so setting false and then true raises two notifications
        /// and leaves the value true.
        /// </summary>
        private void CenterRenderer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PlayList")
            {
                this.OnPropertyChanged("nPlayList");     

                this.bChanged = false;
                this.bChanged = true;
            }
        }

        private RendererViewModel subscribedCenterRenderer;

        private void DeviceSelectorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new center renderer changes both the playlist count and the renderer name, so both
            // derived properties are announced again.
            if (e.PropertyName == "CenterRenderer")
            {
                this.OnPropertyChanged("nPlayList");
                this.OnPropertyChanged("CurrentRendererName");

                // Subscribing to the new center renderer lets nPlayList refresh when its playlist
                // changes. The previous center renderer is unsubscribed first.
                if (this.subscribedCenterRenderer != null)
                    this.subscribedCenterRenderer.PropertyChanged -= new PropertyChangedEventHandler(CenterRenderer_PropertyChanged);
                this.subscribedCenterRenderer = this.MainViewModel.DeviceSelectorViewModel.CenterRenderer;
                if (this.subscribedCenterRenderer != null)
                    this.subscribedCenterRenderer.PropertyChanged += new PropertyChangedEventHandler(CenterRenderer_PropertyChanged);
            }                
        }

        /// <summary>
        /// Read again on each access. It is null unless the main window's DataContext is a
        /// PeakMainViewModel; some callers below check for null and others assume a value.
        /// </summary>
        public PeakMainViewModel MainViewModel
        {
            get { return Application.Current.MainWindow.DataContext as PeakMainViewModel; }
        }

        /// <summary>
        /// Created in the constructor and not replaced anywhere in this class.
        /// </summary>
        IServerManager serverManager = null;

        public IServerManager ServerManager
        {
            get { return serverManager; }
        }

        public SortableObservableCollection<ServerViewModel> Servers
        {
            get { return servers; }
        }

        /// <summary>
        /// Source for all nine views. Every add, remove and clear in this class happens under
        /// lock(Contents).
        /// </summary>
        public SortableObservableCollection<LibraryContainerViewModel> Contents { get; private set; }
        /// <summary>
        /// Setting this property does not start a search and raises no notification.
        /// ClearSearchText empties it and announces the change, and SearchContents takes its text
        /// as a parameter.
        /// </summary>
        public string SearchText { get; set; }

        /// <summary>
        /// The Is...Mode flags only read currentViewMode; its setter raises their notifications.
        /// </summary>
        public bool IsMovieFolderMode
        {
            get
            {
                return (currentViewMode == CURRENTVIEWMODE.MOVIEFOLDER);
            }
        }

        public bool IsMusicFolderMode
        {
            get
            {
                return (currentViewMode == CURRENTVIEWMODE.MUSICFOLDER);
            }
        }

        public bool IsPhotoFolderMode
        {
            get
            {
                return (currentViewMode == CURRENTVIEWMODE.PHOTOFOLDER);
            }
        }

        public bool IsAllFolderMode
        {
            get
            {
                return (currentViewMode == CURRENTVIEWMODE.ALLFOLDER);
            }
        }

        public bool IsMovieFileMode
        {
            get
            {
                return (currentViewMode == CURRENTVIEWMODE.MOVIEFILE);
            }
        }

        public bool IsMusicFileMode
        {
            get
            {
                return (currentViewMode == CURRENTVIEWMODE.MUSICFILE);
            }
        }

        public bool IsAllFileMode
        {
            get
            {
                return (currentViewMode == CURRENTVIEWMODE.ALLFILE);
            }
        }

        public bool IsPhotoDateMode
        {
            get
            {
                return (currentViewMode == CURRENTVIEWMODE.PHOTODATE);
            }
        }

        public bool IsMusicAlbumMode
        {
            get
            {
                return (currentViewMode == CURRENTVIEWMODE.MUSICALBUM);
            }
        }

        /// <summary>
        /// Each group flag is true for any sub-view of its media type. The Show...View commands use
        /// these flags to decide whether to reset to that type's folder view.
        /// </summary>
        public bool IsMovieMode
        {
            get
            {
                return ((currentViewMode == CURRENTVIEWMODE.MOVIEFOLDER) || (currentViewMode == CURRENTVIEWMODE.MOVIEFILE));
            }
        }

        public bool IsPhotoMode
        {
            get
            {
                return ((currentViewMode == CURRENTVIEWMODE.PHOTOFOLDER) || (currentViewMode == CURRENTVIEWMODE.PHOTODATE));
            }
        }

        public bool IsMusicMode
        {
            get
            {
                return ((currentViewMode == CURRENTVIEWMODE.MUSICFOLDER) || (currentViewMode == CURRENTVIEWMODE.MUSICFILE) || (currentViewMode == CURRENTVIEWMODE.MUSICALBUM));
            }
        }
        public bool IsAllMode
        {
            get
            {
                return ((currentViewMode == CURRENTVIEWMODE.ALLFOLDER) || (currentViewMode == CURRENTVIEWMODE.ALLFILE));
            }
        }

        bool isAllGroupExpanded = false;
        /// <summary>
        /// Raises its notification only when the value actually changes.
        /// </summary>
        public bool ISAllGroupExpanded
        {
            get { return isAllGroupExpanded; }
            set
            {
                if (isAllGroupExpanded == value)
                    return;

                isAllGroupExpanded = value;
                OnPropertyChanged("ISAllGroupExpanded");
            }
        }

        DelegateCommand<object> addGroupToPlayList;
        /// <summary>
        /// Each command property creates its DelegateCommand on the first read and returns that
        /// same instance afterwards.
        /// </summary>
        public ICommand AddGroupToPlayList
        {
            get
            {
                if (addGroupToPlayList == null)
                {
                    addGroupToPlayList = new DelegateCommand<object>(OnAddGroupToPlayListCommand);
                }
                return addGroupToPlayList;
            }
        }        

        DelegateCommand<object> checkGroup;
        /// <summary>
        /// The parameter is the group header CheckBox, whose DataContext is the group.
        /// </summary>
        public ICommand CheckGroup
        {
            get
            {
                if (checkGroup == null)
                {
                    checkGroup = new DelegateCommand<object>(OnCheckGroupCommand);
                }
                return checkGroup;
            }
        }

        DelegateCommand<object> checkAll;
        /// <summary>
        /// The parameter is the select-all header CheckBox of the current list.
        /// </summary>
        public ICommand CheckAll
        {
            get
            {
                if (checkAll == null)
                {
                    checkAll = new DelegateCommand<object>(OnCheckAllCommand);
                }
                return checkAll;
            }
        }

        DelegateCommand addCheckedItemToPlayList;
        public ICommand AddCheckedItemToPlayList
        {
            get
            {
                if (addCheckedItemToPlayList == null)
                {
                    addCheckedItemToPlayList = new DelegateCommand(OnAddCheckItemToPlayListCommand);
                }
                return addCheckedItemToPlayList;
            }
        }

        DelegateCommand<object> checkServer;
        public ICommand CheckServer
        {
            get
            {
                if (checkServer == null)
                {
                    checkServer = new DelegateCommand<object>(OnCheckServerCommand);
                }
                return checkServer;
            }
        }

        DelegateCommand playNow;
        public ICommand PlayNow
        {
            get
            {
                if (playNow == null)
                {
                    playNow = new DelegateCommand(OnPlayNowCommand);
                }
                return playNow;
            }
        }

        DelegateCommand setLocalServer;
        public ICommand SetLocalServer
        {
            get
            {
                if (setLocalServer == null)
                {
                    setLocalServer = new DelegateCommand(OnSetLocalServer);
                }
                return setLocalServer;
            }
        }

        DelegateCommand showMovieView;
        public ICommand ShowMovieView
        {
            get
            {
                if (showMovieView == null)
                {
                    showMovieView = new DelegateCommand(OnShowMovieViewCommand);
                }
                return showMovieView;
            }
        }

        DelegateCommand showPhotoView;
        public ICommand ShowPhotoView
        {
            get
            {
                if (showPhotoView == null)
                {
                    showPhotoView = new DelegateCommand(OnShowPhotoViewCommand);
                }
                return showPhotoView;
            }
        }

        DelegateCommand showMusicView;
        public ICommand ShowMusicView
        {
            get
            {
                if (showMusicView == null)
                {
                    showMusicView = new DelegateCommand(OnShowMusicViewCommand);
                }
                return showMusicView;
            }
        }

        DelegateCommand showAllView;
        public ICommand ShowAllView
        {
            get
            {
                if (showAllView == null)
                {
                    showAllView = new DelegateCommand(OnShowAllViewCommand);
                }
                return showAllView;
            }
        }

        DelegateCommand showMovieFolderView;
        public ICommand ShowMovieFolderView
        {
            get
            {
                if (showMovieFolderView == null)
                {
                    showMovieFolderView = new DelegateCommand(OnShowMovieFolderViewCommand);
                }
                return showMovieFolderView;
            }
        }

        DelegateCommand showMovieFileView;
        public ICommand ShowMovieFileView
        {
            get
            {
                if (showMovieFileView == null)
                {
                    showMovieFileView = new DelegateCommand(OnShowMovieFileViewCommand);
                }
                return showMovieFileView;
            }
        }

        DelegateCommand showPhotoFolderView;
        public ICommand ShowPhotoFolderView
        {
            get
            {
                if (showPhotoFolderView == null)
                {
                    showPhotoFolderView = new DelegateCommand(OnShowPhotoFolderViewCommand);
                }
                return showPhotoFolderView;
            }
        }

        DelegateCommand showPhotoDateView;
        public ICommand ShowPhotoByDateView
        {
            get
            {
                if (showPhotoDateView == null)
                {
                    showPhotoDateView = new DelegateCommand(OnShowPhotoDateViewCommand);
                }
                return showPhotoDateView;
            }
        }


        DelegateCommand showMusicFolderView;
        public ICommand ShowMusicFolderView
        {
            get
            {
                if (showMusicFolderView == null)
                {
                    showMusicFolderView = new DelegateCommand(OnShowMusicFolderViewCommand);
                }
                return showMusicFolderView;
            }
        }

        DelegateCommand showMusicFileView;
        public ICommand ShowMusicFileView
        {
            get
            {
                if (showMusicFileView == null)
                {
                    showMusicFileView = new DelegateCommand(OnShowMusicFileViewCommand);
                }
                return showMusicFileView;
            }
        }

        DelegateCommand showMusicAlbumView;
        public ICommand ShowMusicAlbumView
        {
            get
            {
                if (showMusicAlbumView == null)
                {
                    showMusicAlbumView = new DelegateCommand(OnShowMusicAlbumViewCommand);
                }
                return showMusicAlbumView;
            }
        }

        DelegateCommand showAllFolderView;
        public ICommand ShowAllFolderView
        {
            get
            {
                if (showAllFolderView == null)
                {
                    showAllFolderView = new DelegateCommand(OnShowAllFolderViewCommand);
                }
                return showAllFolderView;
            }
        }

        DelegateCommand showAllFileView;
        public ICommand ShowAllFileView
        {
            get
            {
                if (showAllFileView == null)
                {
                    showAllFileView = new DelegateCommand(OnShowAllFileViewCommand);
                }
                return showAllFileView;
            }
        }   

        /// <summary>
        /// param must be a CollectionViewGroup, and its items are queued in group order. The
        /// renderer is checked again for every item, so with no center renderer nothing is queued.
        /// Check flags are left as they are.
        /// </summary>
        private void OnAddGroupToPlayListCommand(object param)
        {
            CollectionViewGroup cg = param as CollectionViewGroup;
            foreach (LibraryContainerViewModel item in cg.Items)
            {
                if (this.MainViewModel != null && this.MainViewModel.DeviceSelectorViewModel.CenterRenderer != null)
                    this.MainViewModel.DeviceSelectorViewModel.CenterRenderer.AddToPlayListAsync(item.ItemData);
            }
        }

        /// <summary>
        /// The CheckBox's DataContext is the group it heads. An indeterminate (null) IsChecked
        /// counts as unchecked, and only items in that group of the filtered view change.
        /// </summary>
        private void OnCheckGroupCommand(object param)
        {
            if (param == null)
                return;

            CheckBox cb = param as CheckBox;
            CollectionViewGroup cg = cb.DataContext as CollectionViewGroup;

            bool bChecked = false;
            if (cb.IsChecked != null)
                bChecked = (bool)cb.IsChecked;
            
            foreach (LibraryContainerViewModel item in cg.Items)
            {
                item.IsItemChecked = bChecked;
            }
        }

        /// <summary>
        /// Only items the current view shows are changed. Items filtered out by media type, an
        /// unchecked server or the search keep their flags. Example: with search "trip" in movie
        /// file mode, checking all marks only the matching movies.
        /// </summary>
        private void OnCheckAllCommand(object param)
        {
            if (param == null)
                return;

            CheckBox cb = param as CheckBox;
            bool bChecked = false;

            if (cb.IsChecked != null)
                bChecked = (bool)cb.IsChecked;

            ListCollectionView items;
            items = GetCollection(_currentViewMode);
            if (items == null)
                return;
            
            foreach (LibraryContainerViewModel item in items)
            {
                item.IsItemChecked = bChecked;
            }
        }

        /// <summary>
        /// Sets IsServerChecked on every item in Contents whose ServerUDN matches the server's UDN,
        /// ignoring case. The filters drop items with IsServerChecked false, so SearchContents runs
        /// last to reapply the current view's filter and hide or show those items.
        /// </summary>
        private void OnCheckServerCommand(object param)
        {
            if (param == null)
                return;

            CheckBox cb = param as CheckBox;
            ServerViewModel server = cb.DataContext as ServerViewModel;

            bool bChecked = false;
            if (cb.IsChecked != null)
                bChecked = (bool)cb.IsChecked;
            
            foreach (LibraryContainerViewModel item in Contents)
            {
                if (String.Equals(item.ServerUDN, server.UniqueDeviceName, StringComparison.OrdinalIgnoreCase))
                {
                    item.IsServerChecked = bChecked;
                }
            }

            SearchContents(lastSearchString);
        }

        /// <summary>
        /// Walks all of Contents, not the current view, so checked items hidden by a filter are
        /// queued too. Items are queued in Contents order and unchecked as they go. With no main
        /// view model or center renderer nothing happens and the flags stay set.
        /// </summary>
        private void OnAddCheckItemToPlayListCommand()
        {
            if (this.MainViewModel == null || this.MainViewModel.DeviceSelectorViewModel.CenterRenderer == null)
                return;

            foreach (LibraryContainerViewModel item in Contents)
            {
                if (item.IsItemChecked)
                {
                    this.MainViewModel.DeviceSelectorViewModel.CenterRenderer.AddToPlayListAsync(item.ItemData);
                    item.IsItemChecked = false;
                }
            }

            // Item flags were already cleared above; this clears the header checkboxes to match.
            ResetSelectAllCheckbox();
        }

        /// <summary>
        /// Lets code outside the command binding run the same play-now action.
        /// </summary>
        public void InvokePlayNowCommand()
        {
            OnPlayNowCommand();
        }

        /// <summary>
        /// The first checked item in Contents order is added and played, and the rest are only
        /// appended. Example: checked A, B, C give AddToPlayListAndPlayAsync(A), then
        /// AddToPlayListAsync for B and for C. Every handled item is unchecked and the headers are
        /// reset.
        /// </summary>
        private void OnPlayNowCommand()
        {
            if (this.MainViewModel == null || this.MainViewModel.DeviceSelectorViewModel.CenterRenderer == null)
                return;

            bool firstItem = true;
            foreach (LibraryContainerViewModel item in Contents)
            {
                if (item.IsItemChecked)
                {
                    if (firstItem)
                    {
                        this.MainViewModel.DeviceSelectorViewModel.CenterRenderer.AddToPlayListAndPlayAsync(item.ItemData);
                        firstItem = false;
                    }
                    else
                    {
                        this.MainViewModel.DeviceSelectorViewModel.CenterRenderer.AddToPlayListAsync(item.ItemData);
                    }
                    item.IsItemChecked = false;
                }
            }

            ResetSelectAllCheckbox();
        }

        private void OnSetLocalServer()
        {
            this.MainViewModel.SettingsViewModel.ShowAsLocalServerTab();
        }

        /// <summary>
        /// Switching media type resets to that type's folder view and clears the search. Pressed
        /// while already in any movie sub-view, it does nothing, so the sub-view and search text
        /// stay.
        /// </summary>
        private void OnShowMovieViewCommand()
        {
            if (!IsMovieMode)
            {
                // ClearSearchText runs first, so the following SearchContents call gets a null
                // search string and the new view shows everything of its type.
                ClearSearchText();
                OnShowMovieFolderViewCommand();
            }
        }

        private void OnShowPhotoViewCommand()
        {
            if (!IsPhotoMode)
            {
                ClearSearchText();
                OnShowPhotoFolderViewCommand();
            }
        }

        private void OnShowMusicViewCommand()
        {
            if (!IsMusicMode)
            {
                ClearSearchText();
                OnShowMusicFolderViewCommand();
            }
        }

        private void OnShowAllViewCommand()
        {
            if (!IsAllMode)
            {
                ClearSearchText();
                OnShowAllFolderViewCommand();
            }
        }

        /// <summary>
        /// The mode is set before SearchContents because both GetCollection and FindItem read it.
        /// In the reverse order, the filter would be put on the previous view's collection.
        /// </summary>
        private void OnShowMovieFolderViewCommand()
        {
            currentViewMode = CURRENTVIEWMODE.MOVIEFOLDER;
            SearchContents(lastSearchString);
        }

        private void OnShowMovieFileViewCommand()
        {
            currentViewMode = CURRENTVIEWMODE.MOVIEFILE;
            SearchContents(lastSearchString);
        }

        private void OnShowPhotoFolderViewCommand()
        {
            currentViewMode = CURRENTVIEWMODE.PHOTOFOLDER;
            SearchContents(lastSearchString);
        }

        private void OnShowPhotoDateViewCommand()
        {
            currentViewMode = CURRENTVIEWMODE.PHOTODATE;
            SearchContents(lastSearchString);
        }

        private void OnShowMusicFolderViewCommand()
        {
            currentViewMode = CURRENTVIEWMODE.MUSICFOLDER;
            SearchContents(lastSearchString);
        }

        private void OnShowMusicFileViewCommand()
        {
            currentViewMode = CURRENTVIEWMODE.MUSICFILE;
            SearchContents(lastSearchString);
        }

        private void OnShowMusicAlbumViewCommand()
        {
            currentViewMode = CURRENTVIEWMODE.MUSICALBUM;
            SearchContents(lastSearchString);
        }

        private void OnShowAllFolderViewCommand()
        {
            currentViewMode = CURRENTVIEWMODE.ALLFOLDER;
            SearchContents(lastSearchString);
        }

        private void OnShowAllFileViewCommand()
        {
            currentViewMode = CURRENTVIEWMODE.ALLFILE;
            SearchContents(lastSearchString);
        }

        /// <summary>
        /// Resets lastSearchString even if SearchText is already empty, but fires the notification
        /// only when there was text to clear. It does not refilter any view by itself.
        /// </summary>
        private void ClearSearchText()
        {
            lastSearchString = null;
            if (!String.IsNullOrEmpty(SearchText))
            {
                SearchText = String.Empty;
                OnPropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// Initial filter of the movie views: false for items from an unchecked server, otherwise
        /// true only for video items.
        /// </summary>
        public bool ContainsMovie(object de)
        {
            LibraryContainerViewModel lc = de as LibraryContainerViewModel;
            if (lc.IsServerChecked == false)
                return false;

            if (lc.IsVideoTrack)
                return true;

            return false;
        }

        public bool ContainsPhoto(object de)
        {
            LibraryContainerViewModel lc = de as LibraryContainerViewModel;
            if (lc.IsServerChecked == false)
                return false;

            if (lc.IsPictureTrack)
                return true;

            return false;
        }

        public bool ContainsMusic(object de)
        {
            LibraryContainerViewModel lc = de as LibraryContainerViewModel;
            if (lc.IsServerChecked == false)
                return false;

            if (lc.IsMusicTrack)
                return true;

            return false;
        }

        /// <summary>
        /// Excludes only items from unchecked servers, whatever their media type.
        /// </summary>
        public bool ContainsAll(object de)
        {
            LibraryContainerViewModel lc = de as LibraryContainerViewModel;
            if (lc.IsServerChecked == false)
                return false;

            return true;
        }

        /// <summary>
        /// Delegates to serverManager, which has this instance in its Observers from the
        /// constructor.
        /// </summary>
        public void StartFindServers()
        {
            serverManager.FindServers();
        }

        public Server GetServerByName(string UDN)
        {
            return serverManager.GetServerByName(UDN);
        }

        /// <summary>
        /// Last text given to SearchContents. The view commands and OnCheckServerCommand pass it
        /// back in, so changing view keeps the search.
        /// </summary>
        string lastSearchString = null;
        /// <summary>
        /// Stores the text and puts FindItem on the current view's collection only; assigning
        /// Filter makes the ListCollectionView re-evaluate every item. Other views keep whatever
        /// filter they had until they become current again.
        /// </summary>
        public void SearchContents(string text)                
        {
            lastSearchString = text;

            ListCollectionView items;
            items = GetCollection(_currentViewMode);
            if (items == null)
                return;

            items.Filter = new Predicate<object>(FindItem);
        }

        /// <summary>
        /// Filter used once a search has been applied. It checks the server first, then the media
        /// type for the current mode, then the search text. ALLFOLDER and ALLFILE match no case in
        /// the switch, so they skip the type test.
        /// </summary>
        private bool FindItem(object de)
        {
            LibraryContainerViewModel lc = de as LibraryContainerViewModel;
            bool bItemFound = false;

            if (lc.IsServerChecked == false)
                return false;


            switch (currentViewMode)
            {
                case CURRENTVIEWMODE.MOVIEFOLDER:
                case CURRENTVIEWMODE.MOVIEFILE:
                    if (lc.IsVideoTrack == false)
                        return false;
                    break;

                case CURRENTVIEWMODE.PHOTOFOLDER:
                case CURRENTVIEWMODE.PHOTODATE:
                    if (lc.IsPictureTrack == false)
                        return false;
                    break;
                case CURRENTVIEWMODE.MUSICFOLDER:
                case CURRENTVIEWMODE.MUSICFILE:
                case CURRENTVIEWMODE.MUSICALBUM:
                    if (lc.IsMusicTrack == false)
                        return false;
                    break;
            }     

            // Empty text, or text shorter than three characters, matches every item that passed
            // the checks above. Example: "ab" shows everything, while "abc" starts to narrow the
            // view.
            if (String.IsNullOrEmpty(lastSearchString))
                return true;

            if (lastSearchString.Length < 3)
                return true;

            // Case-insensitive substring test on Name first, then on FolderToView. Example: search
            // "Trip" matches a file named "trip1.mp4", or any item whose FolderToView contains
            // "trips".
            bItemFound = (lc.Name.ToLowerInvariant().Contains(lastSearchString.ToLowerInvariant()));
            if (bItemFound)
            {
                return (bItemFound);
            }
            else
            {
                bItemFound = (lc.FolderToView.ToLowerInvariant().Contains(lastSearchString.ToLowerInvariant()));
                return (bItemFound);
            }
        }

        /// <summary>
        /// Builds a short folder label from the last two path parts, splitting on both backslash
        /// and slash. Examples: "C:\Media\Movies" gives "Media\Movies", "Media/Clips" gives
        /// "Clips", and a path with no separator gives a single backslash. A null value gives null.
        /// </summary>
        String GetFolderParameter(object value)
        {
            if (value == null)
                return null;

            string folder = (value as LibraryContainerViewModel).Folder;
            char[] _splitter = { '\\' , '/'};
            string[] values = folder.Split(_splitter);

            int len = values.Length;
            if (len == 0)
                return "";
            else if (len == 1)
                return @"\";
            else if (len == 2)
                return values[1];           
            else
                return values[len - 2] + "\\" + values[len - 1];
        }

        /// <summary>
        /// Full reload: clears the search, empties the aggregation, then drops every server and
        /// discovers them again through RefreshDevices.
        /// </summary>
        public void UpdateContents()
        {            
            ClearSearchText();            
            MediaController.Common.LibraryAggregation.Instance.ClearAll();
            RefreshDevices();        
        }

        public void RefreshDevices()
        {
            // Returns without change while the aggregation reports that it is processing.
            if (MediaController.Common.LibraryAggregation.Instance.IsProcessing())
            {
                return;
            }

            // The loop ends only when Servers is empty. Each ReportServerRemoval call must
            // therefore lead to that server leaving Servers, as ServerRemoved does; otherwise the
            // same first server is taken again.
            while (true)
            {
                ServerViewModel server = Servers.FirstOrDefault();
                if (server == null) 
                    break;

                serverManager.ReportServerRemoval(server.ItemData);
            }

            // Discovery restarts only after every known server has been reported removed.
            StartFindServers();
        }

        /// <summary>
        /// Walks from the end so RemoveAt does not shift indexes not yet visited. Example: removing
        /// index 3 from five items leaves indexes 0 to 2 in place for the next steps. Matching here
        /// is an exact, case-sensitive == on the UDN.
        /// </summary>
        void ClearServerItems(Server server)
        {
            lock (Contents)
            {
                if (Contents.Count > 0)
                {
                    for (int i = Contents.Count - 1; i >= 0; i--)
                    {
                        if (Contents[i].ServerUDN == server.UniqueDeviceName)
                        {
                            Contents.RemoveAt(i);
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Reloads one server. It leaves the aggregation and its items leave Contents before it is
        /// added back, so items from the new load are not caught by the clear.
        /// </summary>
        public void UpdateContents(Server server)
        {
            MediaController.Common.LibraryAggregation.Instance.RemoveServer(server, true);
            ClearServerItems(server);
            MediaController.Common.LibraryAggregation.Instance.AddServer(server);
        }

        void LibraryAggregation_ItemChanged(object sender, LibraryAggregatoinEventArgs e)
        {
            // Only added items are handled. A non-null NewItem is wrapped in a
            // LibraryContainerViewModel and added on the UI thread, because WPF collection views
            // over Contents need changes on their dispatcher thread. Dispatcher.Invoke waits for
            // the add, so the raising thread blocks until it is done. When Application.Current is
            // null, nothing happens.
            if (e.NewItem != null && Application.Current != null)
            {
                bool bPriorityItem = true;
                if (bPriorityItem)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        lock (Contents)
                        {
                            Contents.Add(new LibraryContainerViewModel(e.NewItem));
                        }
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        lock (Contents)
                        {
                            Contents.Add(new LibraryContainerViewModel(e.NewItem));
                        }
                    }));
                }
            }
            else
            {                
                if (e.OldItem != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                    }));
                }                
            }            
        }

        void LibraryAggregation_OneAggregationUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Empties Contents under its lock on whichever thread raised the event.
        /// </summary>
        void LibraryAggregation_AllItemCleared(object sender, EventArgs e)
        {
            lock (Contents)
            {
                Contents.Clear();
            }
        }


        #region IServerManagerCallback
        public void ServerAdded(Server server)
        {
            // From any other thread the whole call is marshalled to the UI thread, because Servers
            // is bound to the UI; the Servers lock is then never held while waiting on that thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new Action(() => ServerAdded(server)));
                return;
            }
            lock (Servers)
            {
                // Duplicates are found by an exact UDN match. Only a new server gets a
                // ServerViewModel, a re-sort by Name and an AddServer call on the aggregation.
                // Example: the same UDN reported twice gives one entry and one AddServer call.
                if (Servers.Where(s => s.UniqueDeviceName.Equals(server.UniqueDeviceName)).Count() == 0)
                {
                    if (Application.Current.Dispatcher.CheckAccess())
                    {
                        Servers.Add(new ServerViewModel(server));
                        Servers.Sort(s => s.Name);
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            Servers.Add(new ServerViewModel(server));
                            Servers.Sort(s => s.Name);
                        }));
                    }

                    MediaController.Common.LibraryAggregation.Instance.AddServer(server);
                }
                int serverCount = Servers.Count;
                // Every renderer is told about the server on every call, including repeated
                // reports of a known server.
                foreach (var rvm in this.MainViewModel.DeviceSelectorViewModel.Renderers)
                {
                    if (Application.Current.Dispatcher.CheckAccess())
                    {
                        rvm.ServerAdded(server.UniqueDeviceName);
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            rvm.ServerAdded(server.UniqueDeviceName);
                        }));
                    }
                }
            }
        }

        public void ServerRemoved(Server server)
        {
            // Removing the entry, detaching its content and telling renderers all happen
            // together on the UI thread while the Servers lock is held. The lock is taken there,
            // as in ServerAdded, so no thread holds it while waiting on the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    lock (Servers)
                    {
                        // A server that is not in Servers is still removed from the aggregation
                        // and from Contents, and the renderers are still told.
                        ServerViewModel serverViewModel = (from r in Servers where r.UniqueDeviceName.Equals(server.UniqueDeviceName) select r).FirstOrDefault();
                        if (serverViewModel != null)
                        {
                            Servers.Remove(serverViewModel);
                        }

                        MediaController.Common.LibraryAggregation.Instance.RemoveServer(server, false);
                        ClearServerItems(server);

                        foreach (var rvm in this.MainViewModel.DeviceSelectorViewModel.Renderers)
                        {
                            rvm.ServerRemoved(server.UniqueDeviceName); 
                        }
                    }
                }));
            int serverCount = Servers.Count;
        }

        public void ServerSearchComplete()
        {

        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Calls Dispose(true) and then SuppressFinalize, so the finalizer does not run again for
        /// an instance that has been disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records that disposal happened, and the flag makes later calls do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                this.disposed = true;
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called, and passes false.
        /// </summary>
        ~ContentSelectorViewModel()
        {
            Dispose(false);
        }
        #endregion

        bool _bChanged = false;
        /// <summary>
        /// Raises its notification on every assignment, even when the value is unchanged;
        /// CenterRenderer_PropertyChanged depends on this.
        /// </summary>
        public bool bChanged
        {
            get { return _bChanged; }
            set
            {
                _bChanged = value;
                OnPropertyChanged("bChanged");
            }
        }

        /// <summary>
        /// Count of the center renderer's playlist. Any exception along the chain, such as no main
        /// view model or no center renderer, gives 0. It is announced again when the center
        /// renderer or its PlayList changes.
        /// </summary>
        public int nPlayList
        {
            get
            {
                int count = 0;

                try
                {
                    count = this.MainViewModel.DeviceSelectorViewModel.CenterRenderer.PlayList.Count;
                }
                catch (Exception ex)
                {

                }

                return count;
            }
        }

        /// <summary>
        /// Falls back to "No Renderer" whenever reading the center renderer's Name through the
        /// chain throws.
        /// </summary>
        public string CurrentRendererName
        {
            get
            {
                string renderName = "No Renderer";

                try
                {
                    renderName = this.MainViewModel.DeviceSelectorViewModel.CenterRenderer.Name;
                }
                catch (Exception ex) { }

                return renderName;
            }
        }

        /// <summary>
        /// Maps each mode to its view, and any other value falls back to AllFileCollection.
        /// </summary>
        private ListCollectionView GetCollection(CURRENTVIEWMODE viewMode)
        {
            switch(viewMode)
            {
                case CURRENTVIEWMODE.MOVIEFOLDER:
                    return MovieFolderCollection;            
                case CURRENTVIEWMODE.MOVIEFILE:
                    return MovieFileCollection;
                case CURRENTVIEWMODE.PHOTOFOLDER:
                    return PhotoFolderCollection;                            
                case CURRENTVIEWMODE.PHOTODATE:
                    return PhotoDateCollection;
                case CURRENTVIEWMODE.MUSICFOLDER:
                    return MusicFolderCollection;                
                case CURRENTVIEWMODE.MUSICFILE:
                    return MusicFileCollection;
                case CURRENTVIEWMODE.MUSICALBUM:
                    return MusicAlbumCollection;
                case CURRENTVIEWMODE.ALLFOLDER:
                    return AllFolderCollection;
                case CURRENTVIEWMODE.ALLFILE:
                    return AllFileCollection;
                default:
                    return AllFileCollection;                                       
            }
        }
    }
}
