using System;
using System.Windows;
using NETWORKLIST;
using MediaController.Utils;
using MediaController.ViewUtils;

namespace MediaController.ViewModels
{
    /// <summary>
    /// The main window's view model. MainViewModel gives it the sharing prompt, the error displays
    /// and SetError; it adds the device and content selectors and the settings of the window.
    /// </summary>
    public class PeakMainViewModel : MainViewModel, IDisposable
    {
        private DeviceSelectorViewModel deviceSelectorViewModel;
        private ContentSelectorViewModel contentSelectorViewModel;
        private Visibility messageBoxVisibility = Visibility.Collapsed;

        /// <summary>
        /// Needs the main window to exist already: ContentSelectorViewModel subscribes to its
        /// DataContextChanged.
        /// </summary>
        public PeakMainViewModel()
        {
            deviceSelectorViewModel = new DeviceSelectorViewModel();
            contentSelectorViewModel = new ContentSelectorViewModel();
            base.SettingsViewModel = new PeakSettingsViewModel();
        }

        public DeviceSelectorViewModel DeviceSelectorViewModel
        {
            get { return deviceSelectorViewModel; }
        }

        public ContentSelectorViewModel ContentSelectorViewModel
        {
            get { return contentSelectorViewModel; }
        }

        /// <summary>
        /// The same object as MainViewModel.SettingsViewModel.
        /// </summary>
        public new PeakSettingsViewModel SettingsViewModel
        {
            get { return (PeakSettingsViewModel)base.SettingsViewModel; }
        }

        /// <summary>
        /// Visible while a message box is open; the main window shows an overlay meanwhile.
        /// </summary>
        public Visibility MessageBoxVisibility
        {
            get { return messageBoxVisibility; }
            set
            {
                if (messageBoxVisibility != value)
                {
                    messageBoxVisibility = value;
                    OnPropertyChanged("MessageBoxVisibility");
                }
            }
        }

        /// <summary>
        /// Warns when the Network List Manager reports no connected network.
        /// </summary>
        public void CheckNetworkConnectivity()
        {
            NetworkListManagerClass nlm = new NetworkListManagerClass();
            if (!nlm.IsConnected)
            {
                CommonMessageBox.Show(MsgBoxButtonType.OK, MsgBoxIconType.Warning, LocalizeResourceManager.GetString("STR_NOT_CONNECTED"));
            }
        }

        /// <summary>
        /// Disposes the selectors, then what MainViewModel holds.
        /// </summary>
        public new void Dispose()
        {
            deviceSelectorViewModel.Dispose();
            contentSelectorViewModel.Dispose();
            base.Dispose();
        }
    }
}
