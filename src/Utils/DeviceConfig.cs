/*
 * A plain holder of settable per-device properties, with no logic or validation of its own.
 */
namespace MediaController.Utils
{
    public class DeviceConfig
    {
        public string UniqueDeviceName { get; set; }

        public string DisplayName { get; set; }

        public string Type { get; set; }

        public bool IsMarked { get; set; }

        public bool IsCenterRenderer { get; set; }

        public int SlideShowTimeout { get; set; }
    }
}
