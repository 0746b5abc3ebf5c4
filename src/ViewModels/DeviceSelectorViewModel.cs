/*
 * Keeps the list of renderer view models in step with renderer discovery: the constructor creates
 * a RendererManager, which reports back through the IRendererManagerCallback methods, and those
 * add, re-initialize or drop entries matched by UniqueDeviceName. Pinned entries from user
 * settings are loaded before each search and stay listed after removal with no renderer attached.
 * Every discovery event restarts a one-shot delay timer. When it finally elapses, the dispatcher
 * either finishes a manual refresh on the content selector or recenters the view and starts the
 * server search. The callbacks and LoadPinnedRenderers change Renderers under a lock on the
 * collection itself.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using MediaController.Common;
using MediaController.MediaRenderer;
using MediaController.Utils;
using MediaController.ViewUtils;
using MediaController.Views;


#endregion

namespace MediaController.ViewModels
{
    public class DeviceSelectorViewModel : ViewModelBase, IDisposable, IRendererManagerCallback
    {
        private bool disposed;
        /// <summary>
        /// Set once the delay timer has been stopped. After that, BegiInitialContentUpdateTimer
        /// rearms the timer only while bRefreshManully is set.
        /// </summary>
        private bool initialContentAggregationCompleted;
        /// <summary>
        /// Created lazily on first use and reused afterwards. It is one-shot, so each Start gives
        /// at most one Elapsed.
        /// </summary>
        private Timer initialContentAggregationDelayTimer;
        private IRendererManager rendererManager;

        private SortableObservableCollection<RendererViewModel> renderers = new SortableObservableCollection<RendererViewModel>();
        private RendererViewModel _CenterRenderer;

        /// <summary>
        /// Set by RefreshDevicesManually and cleared when the timer elapses. It chooses which
        /// branch the elapsed handler runs.
        /// </summary>
        private bool bRefreshManully;
		

		public DeviceSelectorViewModel()
		{

			initialContentAggregationCompleted = false;
			rendererManager = new RendererManager();
			rendererManager.Observers.Add(this);

            LibraryAggregation.Instance.OneAggregationUpdated += new EventHandler(LibraryAggregation_OneAggregationUpdated);
		}

        /// <summary>
        /// Lets each renderer refresh its playlist status whenever the library aggregation reports
        /// an update. It holds the collection lock so the callbacks that also lock it cannot change
        /// the list during the loop.
        /// </summary>
        void LibraryAggregation_OneAggregationUpdated(object sender, EventArgs e)
        {
            lock (Renderers)
            {
                foreach (RendererViewModel render in Renderers)
                {
                    render.UpdatePlayListStatus();
                }
            }
        }


        private void BegiInitialContentUpdateTimer()
        {
            // After the first completed delay, automatic discovery events no longer rearm the
            // timer; only a pending manual refresh does.
            if (initialContentAggregationCompleted && initialContentAggregationCompleted && bRefreshManully == false)
            {
                StopInitialContentUpdateTimer();
                return;
            }

            if (initialContentAggregationDelayTimer == null)
            {
                initialContentAggregationDelayTimer = new Timer();
                // The setting is in seconds, so a value of 5 gives an Interval of 5000 ms.
                initialContentAggregationDelayTimer.Interval = UserSettings.Instance.InitialAggregationDelay * 1000;
                initialContentAggregationDelayTimer.Enabled = false;
                initialContentAggregationDelayTimer.AutoReset = false;
                initialContentAggregationDelayTimer.Elapsed += InitialContentAggregationTimer_Elapsed;
            }
            // Stopping before starting restarts the countdown, so a burst of add or remove events
            // yields one Elapsed, a full delay after the last event.
            initialContentAggregationDelayTimer.Stop();
            initialContentAggregationDelayTimer.Start();
        }

        private void StopInitialContentUpdateTimer()
        {
            if (initialContentAggregationDelayTimer != null)
            {
                // Completion is marked only if a timer exists; with no timer this does nothing.
                initialContentAggregationCompleted = true;
                initialContentAggregationDelayTimer.Stop();
            }
        }

		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread pool thread, so the UI work is marshalled
		/// through the dispatcher with a blocking Invoke.
		/// </summary>
		private void InitialContentAggregationTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			StopInitialContentUpdateTimer();

			// A manual refresh that was requested while a search was running is finished here by
			// refreshing the content selector's devices instead of starting a server search.
			if(bRefreshManully == true)
			{
				bRefreshManully = false;

                Application.Current.Dispatcher.Invoke(delegate
                {
                    MainViewModel.ContentSelectorViewModel.RefreshDevices();
                }
                );
			}
			else
			{
                Application.Current.Dispatcher.Invoke(delegate
                {
                    // Update Position                    
                    (Application.Current.MainWindow as PeakMain).uc_DeviceSelector.TranslateToCenterRenderer();

                    MainViewModel.ContentSelectorViewModel.StartFindServers();
                }
                );
			}
		}
     
        #region Property

        public PeakMainViewModel MainViewModel
		{
			get { return Application.Current.MainWindow.DataContext as PeakMainViewModel; }
		}

		public IRendererManager RendererManager
		{
			get { return rendererManager; }
		}
		
		public SortableObservableCollection<RendererViewModel> Renderers
		{
			get { return renderers; }
		}

        public RendererViewModel CenterRenderer
        {
            get { return _CenterRenderer; }

            set
            {
                _CenterRenderer = value;
                OnPropertyChanged("CenterRenderer");
            }
        }
        #endregion

        #region RendererManager

        public void RefreshDevicesManually()
        {
            bRefreshManully = true;

            // While a search is running, only the flag is set, and the pending timer acts on it
            // when it elapses.
            if(rendererManager.IsFinding() == true)
                return;

            RefreshDevices();
        }

        public void RefreshDevices()
        {
            // Repeats until no non-local entry is found. Entries without a Renderer are removed
            // and disposed here, while live ones are reported to the manager for removal.
            while(true)
            {
                RendererViewModel renderer = Renderers.FirstOrDefault(e => e.RenderType != RENDERERTYPE.LOCAL);
                if(renderer == null)
                    break;

                if(renderer.RenderType != RENDERERTYPE.LOCAL)
                {
                    if(renderer.Renderer == null)
                    {
                        lock (Renderers)
                        {
                            Renderers.Remove(renderer);
                        }
                        renderer.Dispose();
                    }
                    else
                    {
                        RendererManager.ReportRendererRemoval(renderer.Renderer);
                    }
                }
            }

            // The local entry is kept, so StartFindRenderer does not add a second one.
            StartFindRenderer();
        }

		public void StartFindRenderer()
		{
            (Application.Current.MainWindow as PeakMain).osdMain.ShowOSD("Looking for Renderers", 5);
			// The local player is listed once, first; RefreshDevices keeps it and calls this again.
			if (Renderers.FirstOrDefault(r => r.RenderType == RENDERERTYPE.LOCAL) == null)
				Renderers.Add(new RendererViewModel());
			// Pinned entries are added before discovery starts, so RendererAdded can match them by
			// UniqueDeviceName and initialize them in place.
			LoadPinnedRenderers();

            RendererManager.FindRenderers();
           
			BegiInitialContentUpdateTimer();
		}

		public Renderer GetRendererByName(String UDN)
		{
			return rendererManager.GetRendererByName(UDN);
		}

		public void LoadPinnedRenderers()
		{
			lock (Renderers)
			{
				foreach (DeviceConfig config in UserSettings.Instance.RendererConfigList)
				{
					if (config.IsMarked)
						Renderers.Add(new RendererViewModel(config.UniqueDeviceName));
				}
			}
		}

        public void RendererAdded(Renderer renderer)
        {
            lock (Renderers)
            {
                // Looking up by UniqueDeviceName lets a pinned or earlier entry be reused. That
                // entry is removed and added again after Init, so it ends up at the end of the
                // list.
                RendererViewModel rendererViewModel = Renderers.FirstOrDefault(r => r.UniqueDeviceName.Equals(renderer.UniqueDeviceName));
                if (rendererViewModel == null)
                {
                    Renderers.Add(new RendererViewModel(renderer));
                }
                else
                {
                    Renderers.Remove(rendererViewModel);
                    rendererViewModel.Init(renderer);
                    Renderers.Add(rendererViewModel);
                }

                BegiInitialContentUpdateTimer();
            }
        }

        public void RendererRemoved(Renderer renderer)
        {
            lock (Renderers)
            {
                RendererViewModel rendererViewModel = Renderers.FirstOrDefault(r => r.UniqueDeviceName.Equals(renderer.UniqueDeviceName));

                if (rendererViewModel != null)
                {
                    // History is saved before the entry is either reset or disposed.
                    rendererViewModel.SavePlayHistory();

                    // A pinned entry stays listed after Init(null), so RendererAdded can match it
                    // again when the device reappears.
                    if (rendererViewModel.IsPinned)
                    {
                        Renderers.Remove(rendererViewModel);
                        rendererViewModel.Init(null);
                        Renderers.Add(rendererViewModel);
                    }
                    else
                    {
                        Renderers.Remove(rendererViewModel);
                        rendererViewModel.Dispose();
                    }
                }

                BegiInitialContentUpdateTimer();
            }
        }

        public void RendererSearchComplete()
        {
            // The completion message is shown only when no OSD message is visible, so it does not
            // replace one still on screen.
            if (!(Application.Current.MainWindow as PeakMain).osdMain.IsVisible)
            {
                (Application.Current.MainWindow as PeakMain).osdMain.ShowOSD("Renderer Search Completed");
            }

            (Application.Current.MainWindow as PeakMain).uc_DeviceSelector.TranslateToCenterRenderer();


            BegiInitialContentUpdateTimer();
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Renderers are disposed only on the disposing path. The finalizer passes false, and the
        /// disposed flag makes any repeat call do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    foreach (RendererViewModel renderer in Renderers)
                    {
                        renderer.Dispose();
                    }
                }

                // Indicate that the instance has been disposed.
                disposed = true;
            }
        }

        ~DeviceSelectorViewModel()
        {
            Dispose(false);
        }
    }
}
