using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace MediaController.Utils
{
    /// <summary>
    /// The user's settings, one instance for the process, kept in UserSettings.xml in
    /// UserApplicationDirectory. The file is read on first use; without it the defaults set in the
    /// constructor apply. SaveSettings writes the file.
    /// </summary>
    public class UserSettings
    {
        private const string SettingsFileName = "UserSettings.xml";

        private static readonly UserSettings instance = Load();

        public static UserSettings Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Used by XmlSerializer, which fills in whatever the file holds over these defaults.
        /// </summary>
        public UserSettings()
        {
            LogLevel = "INFO";
            ExpirationDaysOfCache = 30;
            // Containers of these classes list again items that the storage folders already hold,
            // so the aggregation does not descend into them.
            ExcludingClassesFromAggregation = "object.container.album;object.container.genre;object.container.person;object.container.playlistContainer";
            ServerConfigList = new List<DeviceConfig>();
            RendererConfigList = new List<DeviceConfig>();
            SlideShowTimeout = 0;
            ShowSharingOptions = true;
            LastCenterDeviceID = string.Empty;
            InitialAggregationDelay = 5;
            LocalPlayerProtocolInfo = string.Empty;
        }

        /// <summary>
        /// The program's folder under the user's application data; it is created if missing.
        /// </summary>
        public string UserApplicationDirectory
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MediaController");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// A LogLevel name, read case-insensitively by FileLogger.
        /// </summary>
        public string LogLevel { get; set; }

        /// <summary>
        /// Days a library cache file is kept; 0 keeps it for ever.
        /// </summary>
        public int ExpirationDaysOfCache { get; set; }

        /// <summary>
        /// ';'-separated parts of UPnP class names; a container whose class contains one of them
        /// is not browsed. No part may be empty, since every class contains the empty string.
        /// </summary>
        public string ExcludingClassesFromAggregation { get; set; }

        public List<DeviceConfig> ServerConfigList { get; set; }

        public List<DeviceConfig> RendererConfigList { get; set; }

        /// <summary>
        /// Seconds per slide; 0 shows a slide until the user moves on.
        /// </summary>
        public int SlideShowTimeout { get; set; }

        public bool ShowSharingOptions { get; set; }

        public string LastCenterDeviceID { get; set; }

        /// <summary>
        /// Seconds to wait after the last device change before the first aggregation starts.
        /// </summary>
        public int InitialAggregationDelay { get; set; }

        /// <summary>
        /// Protocol info of the local player; empty plays each item's native resolution.
        /// </summary>
        public string LocalPlayerProtocolInfo { get; set; }

        internal static UserSettings Load()
        {
            UserSettings settings = new UserSettings();
            string path = Path.Combine(settings.UserApplicationDirectory, SettingsFileName);
            if (File.Exists(path))
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    settings = (UserSettings)new XmlSerializer(typeof(UserSettings)).Deserialize(stream);
                }
            }
            return settings;
        }

        public void SaveSettings()
        {
            string path = Path.Combine(UserApplicationDirectory, SettingsFileName);
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(UserSettings)).Serialize(stream, this);
            }
        }
    }
}
