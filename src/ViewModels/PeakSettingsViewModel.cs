using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;
using MediaController.ViewUtils;

namespace MediaController.ViewModels
{
    /// <summary>
    /// The settings view: whether it is open, the page it shows, and what its pages list. The
    /// renderers are those of the main window's PeakMainViewModel.
    /// </summary>
    public class PeakSettingsViewModel : SettingsViewModel
    {
        private SettingTab _currentTab = SettingTab.Summary;
        private Visibility _settingViewVisibility = Visibility.Collapsed;
        private RendererViewModel _selectedRenderer;
        private List<NetworkViewModel> _networks;

        private DelegateCommand<SettingTab?> showSettingCommand;
        private DelegateCommand closeSettingCommand;
        private DelegateCommand refreshCommand;

        private PeakMainViewModel MainViewModel
        {
            get { return Application.Current.MainWindow.DataContext as PeakMainViewModel; }
        }

        /// <summary>
        /// The page SettingMain shows; SettingMain also checks the side button of this page.
        /// </summary>
        public SettingTab CurrentTab
        {
            get { return _currentTab; }
            set
            {
                _currentTab = value;
                OnPropertyChanged("CurrentTab");
            }
        }

        public Visibility SettingViewVisibility
        {
            get { return _settingViewVisibility; }
            set
            {
                if (_settingViewVisibility != value)
                {
                    _settingViewVisibility = value;
                    OnPropertyChanged("SettingViewVisibility");
                }
            }
        }

        public SortableObservableCollection<RendererViewModel> Renderers
        {
            get { return MainViewModel.DeviceSelectorViewModel.Renderers; }
        }

        /// <summary>
        /// The renderer selected in the Players page's list.
        /// </summary>
        public RendererViewModel SelectedRenderer
        {
            get { return _selectedRenderer; }
            set
            {
                if (_selectedRenderer != value)
                {
                    _selectedRenderer = value;
                    OnPropertyChanged("SelectedRenderer");
                }
            }
        }

        /// <summary>
        /// This PC's network interfaces, loopback left out, as read the first time the Network page
        /// asks.
        /// </summary>
        public List<NetworkViewModel> Networks
        {
            get
            {
                if (_networks == null)
                {
                    _networks = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(ni => ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        .Select(ni => new NetworkViewModel(ni))
                        .ToList();
                }
                return _networks;
            }
        }

        /// <summary>
        /// Opens the settings view on the page given as the parameter, or on Summary without one.
        /// </summary>
        public ICommand ShowSettingCommand
        {
            get
            {
                if (showSettingCommand == null)
                {
                    showSettingCommand = new DelegateCommand<SettingTab?>(tab => ShowSetting(tab ?? SettingTab.Summary));
                }
                return showSettingCommand;
            }
        }

        public ICommand CloseSettingCommand
        {
            get
            {
                if (closeSettingCommand == null)
                {
                    closeSettingCommand = new DelegateCommand(() => SettingViewVisibility = Visibility.Collapsed);
                }
                return closeSettingCommand;
            }
        }

        /// <summary>
        /// Searches the renderers again, as the main window's refresh button does.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                if (refreshCommand == null)
                {
                    refreshCommand = new DelegateCommand(() => MainViewModel.DeviceSelectorViewModel.RefreshDevicesManually());
                }
                return refreshCommand;
            }
        }

        /// <summary>
        /// Selects the center renderer in the Players page's list at once, through SelectedRenderer.
        /// </summary>
        public void SelectCenterRenderer()
        {
            SelectedRenderer = MainViewModel.DeviceSelectorViewModel.CenterRenderer;
        }

        public void ShowAsLocalServerTab()
        {
            ShowSetting(SettingTab.LocalServer);
        }

        private void ShowSetting(SettingTab tab)
        {
            CurrentTab = tab;
            SettingViewVisibility = Visibility.Visible;
        }
    }
}
