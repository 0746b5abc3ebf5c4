/*
 * Drives the main window of a media controller: it lists media servers and renderers reported by
 * the server and renderer managers, mirrors the aggregated media library into per-category
 * collections, and tracks whether library sharing is on. The constructor either enters the main
 * view at once when sharing is already enabled or leaves the sharing prompt up; the prompt's Yes
 * and No commands, and DisplaySharingOptions when the prompt is turned off, all end in InitData,
 * which registers this object as manager observer and starts device discovery. Library events are
 * marshalled to the UI thread through the application dispatcher before they touch bound
 * collections, and the server and renderer lists are guarded by locking the collections
 * themselves. Three timers and a background thread keep scanning state, sharing status and device
 * lists current until Dispose stops the timers.
 */
namespace MediaController.ViewModels
{
   #region System Imports

   using System;
   using System.Collections.ObjectModel;
   using System.Linq;
   using System.Reflection;
   using System.Security;
   using System.Threading;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Controls.Primitives;
   using System.Windows.Input;
   using System.Windows.Media.Effects;
   using System.Windows.Threading;

   using Microsoft.Win32.SafeHandles;

   using NETWORKLIST;

   using MediaController.Common;
   using MediaController.MediaRenderer;
   using MediaController.MediaServer;
   using MediaController.Utils;

   #endregion
   public class MainViewModel : ViewModelBase, IDisposable, IRendererManagerCallback, IServerManagerCallback
   {
       #region Fields (6) 

      /// <summary>
      /// Seconds the renderer scan indicator stays up before the scan is treated as finished.
      /// </summary>
      private const int SCAN_TIMEOUT = 180;
      /// <summary>
      /// Milliseconds; used both as the period of the sharing status timer and as the pause
      /// SharingMonitor takes before re-reading the sharing state.
      /// </summary>
      private const int SHARING_TIMEOUT = 500;

      private ErrorViewModel _errorViewModel = new ErrorViewModel(null);
      private InformationErrorViewModel _informationErrorViewModel = new InformationErrorViewModel(null);

       private ViewUtils.SortableObservableCollection<ServerViewModel> _servers = new ViewUtils.SortableObservableCollection<ServerViewModel>();
       private ViewUtils.SortableObservableCollection<RendererViewModel> _renderers = new ViewUtils.SortableObservableCollection<RendererViewModel>();
       /// <summary>
       /// Renderers that were reported as removed are parked here with IsOnHold set, so
       /// RendererAdded can put the same view model back when the device reappears with the same
       /// UniqueDeviceName.
       /// </summary>
       private ViewUtils.SortableObservableCollection<RendererViewModel> _renderersOnHold = new ViewUtils.SortableObservableCollection<RendererViewModel>();
    // Destruction

    bool disposed;
    Common.SharingService SharingService;
    MediaServer.IServerManager ServerManager;

    MediaRenderer.IRendererManager RendererManager;
    private bool _sharingEnabled = false;
    private string _shararingName = string.Empty;
    private string _warningNoDevicesText;

    private string _scrollTriggerLetter = string.Empty;

    private SettingsViewModel _settingsViewModel = new SettingsViewModel();

    /// <summary>
    /// One-shot timer that ends the renderer scanning indicator after SCAN_TIMEOUT.
    /// </summary>
    private Timer _scanningTimeout;
    /// <summary>
    /// Polls the sharing state every SHARING_TIMEOUT milliseconds.
    /// </summary>
    private Timer _sharingTimeout;
    /// <summary>
    /// Created by InitData; repeats device discovery every 60 seconds.
    /// </summary>
    private Timer _deviceScanningTimer;
    /// <summary>
    /// Background thread running SharingMonitor; Dispose does not stop it.
    /// </summary>
    private Thread _sharingMonitor;

    #endregion Fields

    #region Constructors (1) 

    public MainViewModel()
    {
        SharingService = new Common.SharingService();
        ServerManager = new MediaServer.ServerManager();
        RendererManager = new MediaRenderer.RendererManager();

        this.AllItems = new ViewUtils.SortableObservableCollection<LibraryContainerViewModel>();
        this.VideoItems = new ViewUtils.SortableObservableCollection<LibraryContainerViewModel>();
        this.MusicItems = new ViewUtils.SortableObservableCollection<LibraryContainerViewModel>();
        this.PhotoItems = new ViewUtils.SortableObservableCollection<LibraryContainerViewModel>();

        this.AllFolders = new ViewUtils.SortableObservableCollection<LibraryContainerViewModel>();
        this.VideoFolders = new ViewUtils.SortableObservableCollection<LibraryContainerViewModel>();
        this.MusicFolders = new ViewUtils.SortableObservableCollection<LibraryContainerViewModel>();
        this.PhotoFolders = new ViewUtils.SortableObservableCollection<LibraryContainerViewModel>();

        // No library view is chosen yet, so Items stays null until a Show*Library command picks
        // one; SearchItems relies on this to do nothing.
        this.Items = null;

        // Only the backing field changes here; the SearchVisible getter keeps reporting Hidden
        // until MainViewVisibility becomes Visible.
        SearchVisible = System.Windows.Visibility.Visible;

        // Folder views are the default, so the Show*Library commands pick the *Folders collections
        // until ShowFoldersOn is set to false.
        _showFolders = true;

        this.libraryManager = LibraryAggregation.Instance;
        // Both add and remove events go to one handler, which tells them apart by whether NewItem
        // is null.
        this.libraryManager.ItemAdded += new EventHandler<LibraryAggregatoinEventArgs>(collection_ItemChanged);
        this.libraryManager.ItemRemoved += new EventHandler<LibraryAggregatoinEventArgs>(collection_ItemChanged);
        // Read before the branch below so the prompt is skipped when sharing is already on.
        SharingEnabled = SharingService.GetSharing();



        // Initial device state: no servers yet and renderer scanning in progress; the getters
        // still hide all three until the main view is visible.
        NoRenderers = System.Windows.Visibility.Hidden;
        NoServers = System.Windows.Visibility.Visible;
        ScanningRenderers = System.Windows.Visibility.Visible;
        
        this.WarningNoDevicesText = (string)ViewUtils.ResourceDictionaryUtil.Resources["WarningNoDevicesText"];
        
        // With sharing already on, OnYesCommand shows the main view and calls InitData; otherwise
        // the prompt stays unless the user setting says to skip it.
        if (SharingEnabled)
        {
            this.OnYesCommand();
        }
        else
        {
            DisplaySharingOptions();
        }

        // Period is not positive, so the callback runs once after SCAN_TIMEOUT seconds; if by then
        // no renderer has been added, the "no renderers" warning replaces the scanning indicator.
        this._scanningTimeout = new Timer(
            new TimerCallback((state) =>
                
                {
                    ScanningRenderers = System.Windows.Visibility.Hidden;
                    if (Renderers.Count==0)
                    {
                        NoRenderers = System.Windows.Visibility.Visible;
                    }
                } ), 
            null, 
            new TimeSpan(0, 0, SCAN_TIMEOUT), 
            new TimeSpan(-1));

        // Started after the sharing branch above, so its first status refresh sees SharingService
        // already set up.
        this._sharingMonitor = new Thread(SharingMonitor);
        this._sharingMonitor.Start();

        // First fires after 500 ms and then every 500 ms; UpdateSharingStatus hops onto the UI
        // thread itself.
        this._sharingTimeout = new Timer(UpdateSharingStatus, null, new TimeSpan(0, 0, 0, 0, SHARING_TIMEOUT), new TimeSpan(0, 0, 0, 0, SHARING_TIMEOUT));
    }

    #endregion Constructors

    /// <summary>
    /// Mirrors one library change into the view collections: a non-null NewItem is wrapped once and
    /// the same view model is added to AllItems plus each category it belongs to; otherwise the
    /// view model whose ItemData equals OldItem is looked up and removed from every collection.
    /// Dispatcher.Invoke blocks until the UI thread has applied the change, so bound collections
    /// are only modified on that thread.
    /// </summary>
    private void collection_ItemChanged(object sender, LibraryAggregatoinEventArgs e)
    {
        if (e.NewItem!=null)
        {
            var vm = new LibraryContainerViewModel(e.NewItem);
            
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    this.AllItems.Add(vm);
                    if (e.NewItem.IsVideoItem)
                        this.VideoItems.Add(vm);
                    if (e.NewItem.IsMusicItem)
                        this.MusicItems.Add(vm);
                    if (e.NewItem.IsPhotoItem)
                        this.PhotoItems.Add(vm);
                }
                );
        
        }
        else
        {
            // Search runs on the calling thread; if the removed item was never added, vm is null
            // and nothing is dispatched.
            var vm = this.AllItems.FirstOrDefault(lcvm => lcvm.ItemData.Equals(e.OldItem));
            if (vm != null)
            {
               Application.Current.Dispatcher.Invoke(() =>
               {
                   this.AllItems.Remove(vm);
                   // Removal picks categories from the view model's own flags, while adding above
                   // uses the item's IsVideoItem, IsMusicItem and IsPhotoItem.
                   if (vm.IsVideoTrack)
                       this.VideoItems.Remove(vm);
                   if (vm.IsMusicTrack)
                       this.MusicItems.Remove(vm);
                   if (vm.IsPictureTrack)
                       this.PhotoItems.Remove(vm);
               });
            }
        }
    }

      #region Properties (34) 
      public LibraryContainer DragAndDropSource { get; set; }

       public ViewUtils.SortableObservableCollection<ServerViewModel> Servers
       {
           get { return this._servers; }
       }

       public ViewUtils.SortableObservableCollection<RendererViewModel> Renderers
       {
           get { return this._renderers; }
       }

       private ViewUtils.SortableObservableCollection<LibraryContainerViewModel> _items;

       /// <summary>
       /// The setter raises no change notification; every caller that swaps Items raises "Items"
       /// itself afterwards.
       /// </summary>
       public ViewUtils.SortableObservableCollection<LibraryContainerViewModel> Items
       {
            get { return _items; }
            set { _items = value; }
       }

       /// <summary>
       /// Holds the unfiltered collection while a search is active; SearchItems sets and clears it.
       /// </summary>
       public ViewUtils.SortableObservableCollection<LibraryContainerViewModel> Temp { get; set; }

       public ViewUtils.SortableObservableCollection<LibraryContainerViewModel> VideoItems { get; set; }
       public ViewUtils.SortableObservableCollection<LibraryContainerViewModel> MusicItems { get; set; }
       public ViewUtils.SortableObservableCollection<LibraryContainerViewModel> PhotoItems { get; set; }
       public ViewUtils.SortableObservableCollection<LibraryContainerViewModel> AllItems { get; set; }
       public ViewUtils.SortableObservableCollection<LibraryContainerViewModel> VideoFolders { get; set; }
       public ViewUtils.SortableObservableCollection<LibraryContainerViewModel> MusicFolders { get; set; }
       public ViewUtils.SortableObservableCollection<LibraryContainerViewModel> PhotoFolders { get; set; }
       public ViewUtils.SortableObservableCollection<LibraryContainerViewModel> AllFolders { get; set; }


       /// <summary>
       /// Raises SharingEnabled only on a real change, so the 500 ms polling does not flood
       /// bindings with notifications.
       /// </summary>
       public bool SharingEnabled
       {
           get { return _sharingEnabled; }
           set
           {
               if (_sharingEnabled != value)
               {
                   this._sharingEnabled = value;
                   this.OnPropertyChanged("SharingEnabled");
               }
           }
       }

       /// <summary>
       /// Built from the SharingText or SharingText2 resource format with the library name;
       /// notifies only when the text changes.
       /// </summary>
       public string SharingName
       {
           get { return this._shararingName; }
           set
           {
               if (!this._shararingName.Equals(value))
               {
                   this._shararingName = value;
                   this.OnPropertyChanged("SharingName");
               }
           }
       }

       /// <summary>
       /// Computed on every read from _sharingEnabled: Visible when sharing is on, Hidden
       /// otherwise.
       /// </summary>
       public Visibility SharingEnabledVisibility
       {

           get
           {
               if (!_sharingEnabled)
                   return System.Windows.Visibility.Hidden;

               return System.Windows.Visibility.Visible;
           }
       }

       Visibility _mainViewVisibility = System.Windows.Visibility.Hidden;

       /// <summary>
       /// Setter is private and changed only by the sharing prompt commands; it also re-raises
       /// NoRenderers, NoServers and ScanningRenderers because their getters hide them while the
       /// main view is hidden.
       /// </summary>
       public Visibility MainViewVisibility
       {
            get { return _mainViewVisibility; }
            private set
            {
                if (_mainViewVisibility != value)
                {
                    _mainViewVisibility = value;
                    this.OnPropertyChanged("MainViewVisibility");
                    this.OnPropertyChanged("NoRenderers");
                    this.OnPropertyChanged("NoServers");
                    this.OnPropertyChanged("ScanningRenderers");
                }
                
            }
       }
       Visibility _sharingOptionsVisibility=System.Windows.Visibility.Visible;

       /// <summary>
       /// Hidden once the user answers the sharing prompt or the prompt is skipped.
       /// </summary>
       public Visibility SharingViewVisibility
       {
           get { return _sharingOptionsVisibility; }
           private set
           {
               if (_sharingOptionsVisibility != value)
               {
                   _sharingOptionsVisibility = value;
                   this.OnPropertyChanged("SharingViewVisibility");
               }
           }
       }

       Visibility _searchVisible = System.Windows.Visibility.Hidden;

       /// <summary>
       /// Reports Visible only when both the main view and the stored value are Visible; for
       /// example, the constructor stores Visible, but bindings see Hidden until OnYesCommand or
       /// OnNoCommand shows the main view.
       /// </summary>
       public Visibility SearchVisible
       {
           get
           {
               if (this.MainViewVisibility == System.Windows.Visibility.Visible && this._searchVisible == System.Windows.Visibility.Visible)
                   return this._searchVisible;
               return System.Windows.Visibility.Hidden;
           }
           set
           {
               if (_searchVisible != value)
               {
                   this._searchVisible = value;
                   this.OnPropertyChanged("SearchVisible");
               }
           }
       }

       CustomStack<ObservableCollection<LibraryContainerViewModel>> _navigationStack = new CustomStack<ObservableCollection<LibraryContainerViewModel>>();
       public CustomStack<ObservableCollection<LibraryContainerViewModel>> NavigationStack
       {
           get { return this._navigationStack; }
       }

       /// <summary>
       /// ServerAdded pushes an "All" crumb when the first server arrives and the stack is still
       /// empty.
       /// </summary>
       CustomStack<BreadCrumbViewModel> _breadcrumbNavigationStack = new CustomStack<BreadCrumbViewModel>();
       public CustomStack<BreadCrumbViewModel> BreadcrumbNavigationStack
       {
           get { return this._breadcrumbNavigationStack; }
       }

       /// <summary>
       /// Also raises ScrollTriggerLetterVisibility, since that value is derived from this one.
       /// </summary>
       public string ScrollTriggerLetter
       {
           get { return this._scrollTriggerLetter;  }
           set
           {
               if (_scrollTriggerLetter != value)
               {
                   this._scrollTriggerLetter = value;
                   this.OnPropertyChanged("ScrollTriggerLetter");
                   this.OnPropertyChanged("ScrollTriggerLetterVisibility");
               }
           }
       }

       /// <summary>
       /// True for any non-empty letter; null and empty both count as hidden.
       /// </summary>
       public bool ScrollTriggerLetterVisibility
       {
           get { return !string.IsNullOrEmpty(this.ScrollTriggerLetter); }
       }

       public ErrorViewModel ErrorViewModel
       {
           get { return this._errorViewModel; }
           set { if (this._errorViewModel != value) { this._errorViewModel = value; this.OnPropertyChanged("ErrorViewModel");} }
       }

       public InformationErrorViewModel InformationErrorViewModel
       {
           get { return this._informationErrorViewModel; }
           set { if (this._informationErrorViewModel != value) { this._informationErrorViewModel = value; this.OnPropertyChanged("InformationErrorViewModel"); } }
       }

       public SettingsViewModel SettingsViewModel
       {
           get { return this._settingsViewModel; }
           set { if (this._settingsViewModel != value) { this._settingsViewModel = value; this.OnPropertyChanged("SettingsViewModel"); } }
       }

       Visibility _isDrag = Visibility.Hidden;
       public Visibility IsDrag
      {
         get { return this._isDrag; }
         set
         {
            if (this._isDrag != value)
            {
                this._isDrag = value;
                this.OnPropertyChanged("IsDrag");
            }
         }
       }

       private Visibility _noRenderers = Visibility.Hidden;
       /// <summary>
       /// Same gating as SearchVisible: shown only while the main view is visible. The setter
       /// always raises, with no equality check, and also raises ScanningRenderers so both
       /// indicators refresh together.
       /// </summary>
       public Visibility NoRenderers
       {
           get
           {
               if (this.MainViewVisibility == System.Windows.Visibility.Visible && this._noRenderers == System.Windows.Visibility.Visible)
                   return this._noRenderers;
               return System.Windows.Visibility.Hidden;
           }
           set
           {
               _noRenderers = value;
               this.OnPropertyChanged("NoRenderers");
               this.OnPropertyChanged("ScanningRenderers");
           }
       }

       private Visibility _noServers = Visibility.Hidden;
       /// <summary>
       /// Gated by MainViewVisibility like NoRenderers; always raises on set.
       /// </summary>
       public Visibility NoServers
       {
           get
           {
               if (this.MainViewVisibility == System.Windows.Visibility.Visible && this._noServers == System.Windows.Visibility.Visible)
               
                   return this._noServers;
               return System.Windows.Visibility.Hidden;
           }
           set
           {
               _noServers = value;
               this.OnPropertyChanged("NoServers");
           }
       }

       Visibility _scanningRenderers = Visibility.Hidden;
       /// <summary>
       /// Gated by MainViewVisibility; raises NoRenderers as well so the scanning and no-renderer
       /// indicators update as a pair.
       /// </summary>
       public Visibility ScanningRenderers
       {
           get
           {
               if (this.MainViewVisibility == System.Windows.Visibility.Visible && this._scanningRenderers == System.Windows.Visibility.Visible)
                   return this._scanningRenderers;
               return System.Windows.Visibility.Hidden;
           }
           set
           {
               _scanningRenderers = value;
               this.OnPropertyChanged("NoRenderers");
               this.OnPropertyChanged("ScanningRenderers");
           }
       }

       public string WarningNoDevicesText
       {
           get { return this._warningNoDevicesText; }
           set { if (this._warningNoDevicesText != value) { this._warningNoDevicesText = value; this.OnPropertyChanged("WarningNoDevicesText"); } }
       }

       public string VersionText
       {
           get { return string.Format("{0} {1}", ViewUtils.ResourceDictionaryUtil.Resources["VersionInfoText"], Assembly.GetExecutingAssembly().GetName().Version.ToString(4)); }
       }

       public bool BeginDrag { get; set; } 
       /// <summary>
       /// Work area height of the primary display plus 6.
       /// </summary>
       public double MaxHeight
       {
           get { return System.Windows.SystemParameters.WorkArea.Height + 6; }
       }

       /// <summary>
       /// Stored inverted: the property returns the negation of UserSettings.ShowSharingOptions.
       /// The setter writes !value only when the stored flag equals value, i.e. when the inverted
       /// value actually changes; with stored true the property reads false, and setting it to true
       /// stores false.
       /// </summary>
       public bool ShowSharingOptions
       {
           get { return !UserSettings.Instance.ShowSharingOptions; }
           set
           {
               if (UserSettings.Instance.ShowSharingOptions == value)
               {
                   UserSettings.Instance.ShowSharingOptions = !value;
               }
           }
       }

        private bool _showFolders;
        private LibraryAggregation libraryManager;

        /// <summary>
        /// Changing this does not rebuild Items; the choice between folder and item collections
        /// takes effect on the next Show*Library command.
        /// </summary>
        public bool ShowFoldersOn
       {
           get { return this._showFolders;}
           set { _showFolders = value; }
       }

      #endregion Properties

      #region Commands 
      ICommand _sharingCommand;
       /// <summary>
       /// Created lazily on first read and reused afterwards; the bool parameter is the requested
       /// sharing state passed to OnSharingCommand.
       /// </summary>
       public ICommand SharingCommand
       {
           get
           {
               if (this._sharingCommand == null)
                   this._sharingCommand = new ViewUtils.DelegateCommand<bool>(this.OnSharingCommand);

               return this._sharingCommand;
           }
       }

       ICommand _yesCommand;
       /// <summary>
       /// Answer "yes" on the sharing prompt: turn sharing on and enter the main view.
       /// </summary>
       public ICommand YesCommand
       {
           get
           {
               if (_yesCommand == null)
               {
                   _yesCommand = new ViewUtils.DelegateCommand(this.OnYesCommand);
               }

               return _yesCommand;
           }
       }

       ICommand _noCommand;
       /// <summary>
       /// Answer "no" on the sharing prompt: turn sharing off but still enter the main view.
       /// </summary>
       public ICommand NoCommand
       {
           get
           {
               if (_noCommand == null)
               {
                   _noCommand = new ViewUtils.DelegateCommand(this.OnNoCommand);
               }

               return _noCommand;
           }
       }

       ICommand settingsCommand;
       public ICommand SettingsCommand
       {
           get
           {
               if (settingsCommand == null)
               {
                   settingsCommand = new ViewUtils.DelegateCommand(OnSettings);
               }

               return settingsCommand;
           }
       }

       ICommand helpCommand;
       public ICommand HelpCommand
       {
           get
           {
               if (helpCommand == null)
               {
                   helpCommand = new ViewUtils.DelegateCommand(OnHelp);
               }

               return helpCommand;
           }
       }

       ICommand whatsThisCommand;
       public ICommand WhatsThisCommand
       {
           get
           {
               if (whatsThisCommand == null)
               {
                   whatsThisCommand = new ViewUtils.DelegateCommand(OnWhatsThis);
               }

               return whatsThisCommand;
           }
       }

       ICommand exitCommand;
       public ICommand ExitCommand
       {
           get
           {
               if (exitCommand == null)
               {
                   exitCommand = new ViewUtils.DelegateCommand(Exit);
               }

               return exitCommand;
           }
       }

       ICommand maximizeCommand;
       public ICommand MaximizeCommand
       {
           get
           {
               if (maximizeCommand == null)
               {
                   maximizeCommand = new ViewUtils.DelegateCommand(Maximize);                   
               }

               return maximizeCommand;
           }
       }

       ICommand minimizeCommand;

       public ICommand MinimizeCommand
       {
           get
           {
               if (minimizeCommand == null)
               {
                   minimizeCommand = new ViewUtils.DelegateCommand(Minimize);
               }

               return minimizeCommand;
           }
       }

       /// <summary>
       /// Each Show*LibraryCommand follows the same lazy pattern; the backing field is declared
       /// after the property.
       /// </summary>
       public ICommand ShowVideoLibraryCommand
       {
           get
           {
               if (this.showVideoLibraryCommand == null)
               {
                   this.showVideoLibraryCommand = new ViewUtils.DelegateCommand(this.ShowVideoLibrary);
               }

               return this.showVideoLibraryCommand;
           }

       }

       ICommand showVideoLibraryCommand;

       ICommand showMusicLibraryCommand;

       public ICommand ShowMusicLibraryCommand
       {
           get
           {
               if (this.showMusicLibraryCommand == null)
               {
                   this.showMusicLibraryCommand = new ViewUtils.DelegateCommand(this.ShowMusicLibrary);
               }

               return this.showMusicLibraryCommand;
           }

       }

       ICommand showPhotoLibraryCommand;

       public ICommand ShowPhotoLibraryCommand
       {
           get
           {
               if (this.showPhotoLibraryCommand == null)
               {
                   this.showPhotoLibraryCommand = new ViewUtils.DelegateCommand(this.ShowPhotoLibrary);
               }

               return this.showPhotoLibraryCommand;
           }

       }

       ICommand showAllLibraryCommand;

       public ICommand ShowAllLibraryCommand
       {
           get
           {
               if (this.showAllLibraryCommand == null)
               {
                   this.showAllLibraryCommand = new ViewUtils.DelegateCommand(this.ShowAllLibrary);
               }

               return this.showAllLibraryCommand;
           }

       }
       #endregion Commands

       #region Methods (29) 
       #region Private Commands

        /// <summary>
        /// Entry into normal operation once the main view is shown. It refreshes the sharing name
        /// and flag, saves user settings, registers this object with both managers so their
        /// callbacks arrive here, runs one discovery pass immediately and then starts a 60-second
        /// repeating discovery timer. Each of OnYesCommand, OnNoCommand and DisplaySharingOptions
        /// calls it.
        /// </summary>
        private void InitData()
        {
            SharingName = string.Format((string)ViewUtils.ResourceDictionaryUtil.Resources["SharingText"], SharingService.GetLibraryName());
            SharingEnabled = SharingService.GetSharing();
            // Persists user settings at this point, including the ShowSharingOptions flag the
            // prompt may have changed.
            UserSettings.Instance.SaveSettings();
            ServerManager.Observers.Add(this);
            RendererManager.Observers.Add(this);           
            RefreshDevices(null);
            _deviceScanningTimer = new Timer(RefreshDevices, null, 60000, 60000);
        }

        /// <summary>
        /// Runs both on the caller's thread from InitData and on a thread-pool thread from the
        /// timer; state is unused.
        /// </summary>
        private void RefreshDevices(object state)
        {
            ServerManager.FindServers();
            RendererManager.FindRenderers();
        }

        /// <summary>
        /// Called by the 500 ms timer and by SharingMonitor from non-UI threads. Off the UI thread
        /// it re-posts itself to the dispatcher at ApplicationIdle priority and returns, so the
        /// property updates below always run on the UI thread. When Application.Current is null the
        /// call does nothing.
        /// </summary>
        private void UpdateSharingStatus(object state)
        {
            if (Application.Current != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    SharingEnabled = SharingService.GetSharing();
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new TimerCallback(UpdateSharingStatus), DispatcherPriority.ApplicationIdle, new object[] { state });
                    return;
                }

                // Uses the freshly read flag: SharingText formats the name when sharing is on,
                // SharingText2 when it is off.
                if (SharingEnabled)
                {
                    SharingName = string.Format((string)ViewUtils.ResourceDictionaryUtil.Resources["SharingText"], SharingService.GetLibraryName());
                }
                else
                {
                    SharingName = string.Format((string)ViewUtils.ResourceDictionaryUtil.Resources["SharingText2"], SharingService.GetLibraryName());
                }
            }
            
        }

        /// <summary>
        /// Background thread so it never keeps the process alive. It opens an existing named global
        /// event with synchronize access only; if that event cannot be opened the handle is invalid
        /// and the thread ends. Otherwise it waits on the event and, at most once per second,
        /// pauses SHARING_TIMEOUT ms and then refreshes the sharing status.
        /// </summary>
        private void SharingMonitor()
        {
            Thread.CurrentThread.IsBackground = true;

            EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset);
            handle.SafeWaitHandle = new SafeWaitHandle(MediaController.ViewUtils.UnsafeNativeMethods.OpenEvent(MediaController.ViewUtils.OpenEventFlags.SYNCHRONIZE, false, @"Global\{41338BC6-5020-4FFA-B779-F659476105A1}"), false);
            if (handle.SafeWaitHandle.IsInvalid)
            {
                return;
            }

            // Starting at 0 lets the first signal pass the one-second check; the subtraction of
            // TickCount values stays correct across wraparound because int arithmetic is unchecked
            // here.
            int lastCheckTime = 0;
            while (true)
            {
                // Blocks until the event is signalled; a manual-reset event stays signalled until
                // reset, so this can return repeatedly and the elapsed-time check below limits how
                // often the status is refreshed.
                handle.WaitOne();

                if ((Environment.TickCount - lastCheckTime) > 1000)
                {
                    Thread.Sleep(SHARING_TIMEOUT);
                    UpdateSharingStatus(null);
                    lastCheckTime = Environment.TickCount;
                }

            }
        }

       private void OnSettings()
       {
           // Opens the system media settings through SharingService.
           this.SharingService.ShowMediaControlPanel();
       }

       private void OnHelp()
       {
           Helper.DisplayHelpFile();
       }

       /// <summary>
       /// Shows the same help file as OnHelp.
       /// </summary>
       private void OnWhatsThis()
       {
           Helper.DisplayHelpFile();
       }

       /// <summary>
       /// Applies the requested sharing state and then re-reads it, so SharingEnabled reflects what
       /// the service actually reports rather than the requested value. A SecurityException becomes
       /// a logged error shown through ErrorViewModel.
       /// </summary>
       private void OnSharingCommand(bool value)
       {
           try
           {
               this.SharingService.SetSharing(value);

               this.SharingEnabled = this.SharingService.GetSharing();
           }
           catch (SecurityException)
           {
               this.SetError(new ApplicationException("Permission Denied"));
           }
       }

       private void Exit()
       {
           Application.Current.Shutdown();
       }

       /// <summary>
       /// Toggles between maximized and normal; does nothing when there is no main window.
       /// </summary>
       private void Maximize()
       {
           var win = Application.Current.MainWindow;
           if (win != null)
           {
               if (win.WindowState == WindowState.Maximized)
               {
                   win.WindowState = WindowState.Normal;                   
               }
               else
               {
                   win.WindowState = WindowState.Maximized;                   
               }
           }
       }

       private void Minimize()
       {
           var win = Application.Current.MainWindow;
           if (win != null)
           {
               win.WindowState = WindowState.Minimized;
           }
       }

       /// <summary>
       /// Shows the main view and hides the prompt first, which also raises the device indicator
       /// properties, then turns sharing on only if it is off, so SetSharing is not called
       /// needlessly, and finally starts normal operation through InitData.
       /// </summary>
       private void OnYesCommand()
       {
           this.MainViewVisibility = System.Windows.Visibility.Visible;
           this.SharingViewVisibility = System.Windows.Visibility.Hidden;

           if (this.SharingService.GetSharing() != true)
           {
               this.SharingService.SetSharing(true);
           }

           InitData();
       }

       /// <summary>
       /// Mirror of OnYesCommand that turns sharing off if it is on; the main view is entered
       /// either way.
       /// </summary>
       private void OnNoCommand()
       {
           this.MainViewVisibility = System.Windows.Visibility.Visible;
           this.SharingViewVisibility = System.Windows.Visibility.Hidden;

           if (this.SharingService.GetSharing() != false)
           {
               this.SharingService.SetSharing(false);
           }
           InitData();
       }

       /// <summary>
       /// Skips the prompt and enters the main view only when the stored ShowSharingOptions flag is
       /// not true; otherwise nothing happens and the prompt stays visible waiting for Yes or No.
       /// </summary>
       private void DisplaySharingOptions()
       {
           if (UserSettings.Instance.ShowSharingOptions != true)
           {
               this.MainViewVisibility = System.Windows.Visibility.Visible;
               this.SharingViewVisibility = System.Windows.Visibility.Hidden;
               InitData();
           }
       }

       /// <summary>
       /// Each Show*Library method picks the folder or flat collection by _showFolders, makes
       /// search available and raises "Items" itself because the Items setter does not.
       /// </summary>
       private void ShowVideoLibrary()
       {
           if(this._showFolders)
               this.Items = this.VideoFolders;
           else
               this.Items = this.VideoItems;

           this.SearchVisible = System.Windows.Visibility.Visible;

           this.OnPropertyChanged("Items");
       }

       private void ShowMusicLibrary()
       {
           if (this._showFolders)
               this.Items = this.MusicFolders;
           else
               this.Items = this.MusicItems;

           this.SearchVisible = System.Windows.Visibility.Visible;

           this.OnPropertyChanged("Items");
       }

       private void ShowPhotoLibrary()
       {
           if (this._showFolders)
               this.Items = this.PhotoFolders;
           else
               this.Items = this.PhotoItems;

           this.SearchVisible = System.Windows.Visibility.Visible;

           this.OnPropertyChanged("Items");
       }

       private void ShowAllLibrary()
       {
           if (this._showFolders)
               this.Items = this.AllFolders;
           else
               this.Items = this.AllItems;

           this.SearchVisible = System.Windows.Visibility.Visible;

           this.OnPropertyChanged("Items");
       }
       #endregion Private Commands

      #region IServerManagerCallback Implementation 
       /// <summary>
       /// Servers are deduplicated by UniqueDeviceName. Only new ones are wrapped; the content
       /// selector, not this list, hands servers to the library aggregation. The list is re-sorted
       /// by name on every call.
       /// </summary>
       public void ServerAdded( MediaServer.Server server)
       {
           // Locks the collection itself, so concurrent ServerAdded calls cannot both pass the
           // duplicate check for the same device.
           lock (this.Servers)
           {
               if(this.Servers.Where(s => s.UniqueDeviceName.Equals(server.UniqueDeviceName)).Count() ==0)
               {
                   this.Servers.Add(new ServerViewModel(server));

                   if (this.BreadcrumbNavigationStack.List.Count == 0)
                       this.BreadcrumbNavigationStack.Push(new BreadCrumbViewModel() { Name = (string)ViewUtils.ResourceDictionaryUtil.Resources["AllText"] });
               }
               // Recomputed even when the server was a duplicate, so the indicator always matches
               // the list.
               if (this.Servers.Count > 0)
               {
                   NoServers = System.Windows.Visibility.Hidden;
               }
               else
               {
                   NoServers = System.Windows.Visibility.Visible;
               }
               
               // Sorting happens inside the lock so the list is never observed half-sorted by
               // another locked caller.
               this.Servers.Sort(s => s.Name);

           }
       }

       /// <summary>
       /// The Servers list is not changed here; only NoServers is recomputed from the current
       /// count.
       /// </summary>
       public void ServerRemoved(  MediaServer.Server server)
       {
           lock (this.Servers)
           {
           }

           if (this.Servers.Count > 0)
           {
               NoServers = System.Windows.Visibility.Hidden;
           }
           else
           {
               NoServers = System.Windows.Visibility.Visible;
           }
       }

       /// <summary>
       /// Only a renderer parked on hold by RendererRemoved is moved back into Renderers with
       /// IsOnHold cleared; a UniqueDeviceName not in the hold list leaves both lists unchanged.
       /// Any call ends the scanning indicator and shows NoRenderers only when Renderers is still
       /// empty.
       /// </summary>
       public void RendererAdded(Renderer renderer)
       {
           lock (this.Renderers)
           {
               var rendererOnHold = this._renderersOnHold.FirstOrDefault(r => r.UniqueDeviceName.Equals(renderer.UniqueDeviceName));
               if (rendererOnHold != null)
               {
                   this._renderersOnHold.Remove(rendererOnHold);

                   rendererOnHold.IsOnHold = false;
                   this._renderers.Add(rendererOnHold);               
               }
               if (this.Renderers.Count > 0)
               {
                   this.ScanningRenderers = System.Windows.Visibility.Hidden;
                   NoRenderers = System.Windows.Visibility.Hidden;
               }
               else
               {
                   ScanningRenderers = System.Windows.Visibility.Hidden;
                   NoRenderers = System.Windows.Visibility.Visible;
               }
           }
       }

       /// <summary>
       /// Moves the matching renderer view model to the hold list instead of discarding it, so
       /// RendererAdded can restore the same object. An unknown renderer leaves the lists
       /// unchanged; in every case the scanning indicator is hidden and NoRenderers follows the
       /// remaining count.
       /// </summary>
       public void RendererRemoved(Renderer renderer)
       {

           RendererViewModel rendererRemoved = null;
           lock (this.Renderers)
           {
               rendererRemoved = null;
               try
               {
                   // First throws when nothing matches; the empty catch leaves rendererRemoved
                   // null, which the check below handles.
                   rendererRemoved = this.Renderers.Where(r => r.UniqueDeviceName.Equals(renderer.UniqueDeviceName)).First();
               }
               catch
               {
               }
               if (rendererRemoved != null)
               {
                   this.Renderers.Remove(rendererRemoved);

                   rendererRemoved.IsOnHold = true;
                   this._renderersOnHold.Add(rendererRemoved);
               }

               if (this.Renderers.Count > 0)
               {
                   NoRenderers = System.Windows.Visibility.Hidden;
                   ScanningRenderers = System.Windows.Visibility.Hidden;
               }
               else
               {
                   ScanningRenderers = System.Windows.Visibility.Hidden;
                   NoRenderers = System.Windows.Visibility.Visible;
               }

           }
       }

       /// <summary>
       /// Lets the managers raise a change notification for any property name on this view model.
       /// </summary>
       public void Update(string property)
       {
           this.OnPropertyChanged(property);
       }
      #endregion IServerManagerCallback Implementation 

  

       /// <summary>
       /// Logs the exception at critical level, then replaces ErrorViewModel so bindings show the
       /// new error.
       /// </summary>
       public void SetError(Exception e)
       {
           FileLogger.Instance.Log(LogLevel.CRITICAL, e);
           this.ErrorViewModel = new ErrorViewModel(e);
       }

       /// <summary>
       /// Maps each known playback error to its resource text in a new InformationErrorViewModel;
       /// any other code falls back to ErrorText_Generic.
       /// </summary>
       public void SetError(StandardError eCode)
       {
           switch (eCode)
           {
               case StandardError.Play:
                   {
                       this.InformationErrorViewModel = new InformationErrorViewModel((string)ViewUtils.ResourceDictionaryUtil.Resources["ErrorText_Play"]);
                       break;
                   }
               case StandardError.Pause:
                   {
                       this.InformationErrorViewModel = new InformationErrorViewModel((string)ViewUtils.ResourceDictionaryUtil.Resources["ErrorText_Pause"]);
                       break;
                   }
               case StandardError.Stop:
                   {
                       this.InformationErrorViewModel = new InformationErrorViewModel((string)ViewUtils.ResourceDictionaryUtil.Resources["ErrorText_Stop"]);
                       break;
                   }
               case StandardError.Seek:
                   {
                       this.InformationErrorViewModel = new InformationErrorViewModel((string)ViewUtils.ResourceDictionaryUtil.Resources["ErrorText_Seek"]);
                       break;
                   }
               case StandardError.Volume:
                   {
                       this.InformationErrorViewModel = new InformationErrorViewModel((string)ViewUtils.ResourceDictionaryUtil.Resources["ErrorText_Volume"]);
                       break;
                   }
               case StandardError.FormatNotSupported:
                   {
                       this.InformationErrorViewModel = new InformationErrorViewModel((string)ViewUtils.ResourceDictionaryUtil.Resources["ErrorText_Format"]);
                       break;
                   }
               default:
                   {
                       this.InformationErrorViewModel = new InformationErrorViewModel((string)ViewUtils.ResourceDictionaryUtil.Resources["ErrorText_Generic"]);
                       break;
                   }
           }
       }

       public void StopAll()
       {
           foreach (var renderer in this.Renderers)
           {
           }
       }

       /// <summary>
       /// Filters the current library view by name. The first call with no active search saves
       /// Items in Temp; a non-empty text replaces Items with a new collection of entries whose
       /// name contains the text ignoring case, e.g. "bea" matches "The Beatles". Empty text
       /// restores the saved collection and clears Temp, so the next search starts from whatever
       /// view is shown then. Each filter step runs from Temp, not from the previous result.
       /// </summary>
       public void SearchItems(string text)
       {
           if (this.Temp == null)
               this.Temp = this.Items;
           // Before any library view is chosen there is nothing to filter.
           if (this.Temp == null)
               return;

           if (text != string.Empty)
           {
               // Invoke waits for the UI thread so Items and its notification are updated there
               // before the method returns.
               Application.Current.Dispatcher.Invoke(new Action(() =>
               {
                   this.Items =
                       new ViewUtils.SortableObservableCollection<LibraryContainerViewModel>(this.Temp.Where(lc => lc.Name.ToLowerInvariant().Contains(text.ToLowerInvariant())));
                   this.OnPropertyChanged("Items");
               }));
           }
           else
           {
               Application.Current.Dispatcher.Invoke(new Action(() =>
               {
                   this.Items = this.Temp;
                   this.OnPropertyChanged("Items");
               }));
               // Cleared outside the dispatcher call, after Items has already been restored.
               this.Temp = null;
           }
       }

       #region IDisposable Members 

    /** Public */
    /// <summary>
    /// Public implementation of Dispose pattern callable by consumers. 
    /// </summary>
    public void Dispose()
    {
      // Suppressing finalization skips the finalizer's Dispose(false) call, which would only set
      // the flag again.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Implementation of Dispose pattern. 
    /// </summary>
    /// <param name="disposing"></param>
    public void Dispose(bool disposing)
    {
        // Only the first call does work. Each timer is stopped with Change before Dispose so it
        // schedules no further callbacks, then the field is nulled; the sharing monitor thread is
        // not touched.
        if (!this.disposed)
        {
            if (disposing)
            {
                if (_scanningTimeout != null)
                {
                    _scanningTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                    _scanningTimeout.Dispose();
                    _scanningTimeout = null;
                }
                if (_sharingTimeout != null)
                {
                    _sharingTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                    _sharingTimeout.Dispose();
                    _sharingTimeout = null;
                }
                if (_deviceScanningTimer != null)
                {
                    _deviceScanningTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _deviceScanningTimer.Dispose();
                    _deviceScanningTimer = null;
                }
            }
        }

        // Set even on the finalizer path, where the timers are not released.
        this.disposed = true;
    }
    #endregion IDisposable Members

       public void RendererSearchComplete()
       {
           
       }

       public void ServerSearchComplete()
       {
           
       }
      #endregion Methods 

      #region Destructors & Constructors 
      /// <summary>
      /// The finalizer passes false, so timers are left alone and only the disposed flag is set.
      /// </summary>
      ~MainViewModel() { Dispose(false); }
      #endregion Destructors & Constructors 
   }
}
