/*
 * Holds one ResourceDictionary in a static property, so any code in the assembly can read or
 * replace it.
 */
using System.Windows;

namespace MediaController.ViewUtils
{
    internal class ResourceDictionaryUtil
    {
        private static ResourceDictionary _ResourceDictionary;

        public static ResourceDictionary Resources
        {
            get { return _ResourceDictionary; }
            set { _ResourceDictionary = value; }
        }
    }
}
