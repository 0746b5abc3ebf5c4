/*
 * Reads a named UPnP object property as text and parses it into a TimeSpan, returning
 * TimeSpan.Zero when parsing fails.
 */
using System;
using System.Windows;

namespace MediaController.Common
{
    static class ExtensionMethods
    {
        public static TimeSpan GetPropertyTimeSpan(this UPNPAVTOOLKITlib.IUPnPObject obj, string name, int index)
        {
            TimeSpan result = TimeSpan.Zero;
            TimeSpan.TryParse(obj.GetPropertyString(name, index), out result);
            return result;
        }
    }
}
