/*
 * Wraps a discovered media server for display, exposing its identity and a user-editable display
 * name. The constructor picks the name in three steps: the server's own name, then a localized
 * label for a local Windows Media Player server, then any name stored in UserSettings under the
 * same unique device name. Setting Name afterwards raises change notification and writes the name
 * back to UserSettings at once, so the stored entry always follows the last edit.
 */
using MediaController.MediaServer;
using MediaController.Utils;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace MediaController.ViewModels
{
    public class ServerViewModel : ViewModelBase
    {
        private MediaController.MediaServer.Server _server;
        private string _displayName = string.Empty;
        private Visibility _visibility = Visibility.Collapsed;
        /// <summary>
        /// Checked state starts true and lives only in memory; unlike Name it is never written to
        /// the settings.
        /// </summary>
        private bool bChecked = true;

        public MediaController.MediaServer.Server ItemData
        {
            get { return _server; }
        }
        public string UniqueDeviceName
        {
            get { return _server.UniqueDeviceName; }
        }
        public bool IsLocal
        {
            get { return _server.IsLocal(); }
        }
        public string Name
        {
            get { return _displayName; }
            set
            {
                if (value != _displayName)
                {
                    _displayName = value;

                    OnPropertyChanged("Name");

                    // Saves on every distinct change; the constructor assigns _displayName
                    // directly, so loading a name does not trigger a save.
                    SaveUserConfig();
                }
            }
        }
        public string OriginName
        {
            get
            {
                if(_server != null)
                {
                    return _server.Name;
                }
                return string.Empty;
            }
        }
        public string Description
        {
            get { return _server.Description; }
        }
        public string Detail
        {
            get { return string.Empty; }
        }
        public Visibility ItemSelected
        {
            get { return _visibility; }
            set 
            {
                if (_visibility != value)
                {
                    _visibility = value;

                    OnPropertyChanged("ItemSelected");
                }
            }
        }
        public bool IsChecked
        {
            get
            {
                return bChecked;
            }
            set
            {
                if (value == bChecked)
                {
                    return;
                }
                bChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Fixed values: a server is always shown as a container and never as a playable media
        /// item.
        /// </summary>
        public Visibility IsMediaItem
        {
            get 
            {
                return Visibility.Collapsed;
            }
        }

        public Visibility IsContainerItem
        {
            get 
            {
                return Visibility.Visible;
            }
        }

        public BitmapImage Icon
        {
            get { return null; }
        }

        public ServerViewModel(Server server)
        {
            _server = server;

            _displayName = _server.Name;

            // Case-insensitive match via ToLower, e.g. a local server with model name "Windows
            // Media Player" gets the localized local-server label instead of its reported name.
            if (_server.IsLocal() && server.InternalDevice.ModelName.ToLower().Contains("windows media player"))
            {
                _displayName = LocalizeResourceManager.GetString("STR_SETTING_LOCAL_SERVER");
            }

            // Runs last so that a stored display name overrides both the reported and the
            // localized name.
            LoadUserConfig();
        }

        private void LoadUserConfig()
        {
            // Matches by exact, case-sensitive unique device name; with no entry the name chosen
            // above stays.
            var deviceConfig = UserSettings.Instance.ServerConfigList.FirstOrDefault(dc => dc.UniqueDeviceName.Equals(_server.UniqueDeviceName));
            if (deviceConfig != null)
            {
                _displayName = deviceConfig.DisplayName;
            }
        }

        private void SaveUserConfig()
        {
            var deviceConfig = UserSettings.Instance.ServerConfigList.FirstOrDefault(dc => dc.UniqueDeviceName.Equals(_server.UniqueDeviceName));
            if (deviceConfig == null)
            {
                deviceConfig = new DeviceConfig();

                UserSettings.Instance.ServerConfigList.Add(deviceConfig);
            }
            // Each save rewrites the whole entry: Type is cleared and IsMarked and
            // IsCenterRenderer are reset to false, whatever they held before.
            deviceConfig.UniqueDeviceName = _server.UniqueDeviceName;
            deviceConfig.DisplayName = _displayName;
            deviceConfig.Type = string.Empty;
            deviceConfig.IsMarked = false;
            deviceConfig.IsCenterRenderer = false;

            UserSettings.Instance.SaveSettings();
        }
    }
}
