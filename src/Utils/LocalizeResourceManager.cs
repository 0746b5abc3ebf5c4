using System.Resources;
using MediaController.Properties;

namespace MediaController.Utils
{
    /// <summary>
    /// Looks strings up by key: first in the resources of the language assembly that App loaded,
    /// if any, then in the program's own English table (Properties/Resources.resx).
    /// </summary>
    public static class LocalizeResourceManager
    {
        /// <summary>
        /// Set by App when a language assembly loads; null until then.
        /// </summary>
        public static ResourceManager CurrentUIResource { get; set; }

        /// <summary>
        /// A key missing from the language assembly is answered from the program's table, and a
        /// key in neither gives null.
        /// </summary>
        public static string GetString(string key)
        {
            string value = null;
            if (CurrentUIResource != null)
            {
                value = CurrentUIResource.GetString(key);
            }
            return value ?? Resources.ResourceManager.GetString(key);
        }
    }
}
