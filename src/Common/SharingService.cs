/*
 * Reads and changes the Windows media library sharing settings through a COM interop assembly that
 * is loaded by reflection. Each method loads the assembly, creates a fresh service object, and
 * then reads or writes one or two of its members by name. Any failure is logged at CRITICAL and
 * swallowed, so callers get a fallback value instead of an exception. The sharing getter and
 * setter first require a private network. The setter also reads its change back through the getter
 * and opens the sharing control panel when the two values differ.
 */
using System;
using MediaController.Utils;
using System.Reflection;

namespace MediaController.Common
{
    class SharingService
    {
        /// <summary>
        /// Shared logger instance; it is the only place errors from this class surface, because no
        /// method rethrows.
        /// </summary>
        ILog logger = FileLogger.Instance;

        /// <summary>
        /// Opens the sharing control panel. SetSharing also calls it as its fallback when the
        /// setting cannot be applied directly.
        /// </summary>
        public void ShowMediaControlPanel()
        {
            try
            {

                Assembly asm = Assembly.Load("Interop.WMLSS");
                if (asm != null)
                {
                    Type wmplss = asm.GetType("WMLSS.WindowsMediaLibrarySharingServicesClass");
                    object service = asm.CreateInstance(wmplss.FullName);
                    // The argument array has one element, and that element is null.
                    wmplss.InvokeMember("showShareMediaCPL", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, service, new object[1]);
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.CRITICAL, "Failed to show media control panel.", ex);
            }
        }

        /// <summary>
        /// Writes the same value to both the home sharing state and the share-to-all-devices flag,
        /// then checks that the change took effect.
        /// </summary>
        public void SetSharing(bool value)
        {
            // On a non-private network nothing is written; the user is sent to the panel instead.
            if (!NetworkTypeHelper.IsNetworkPrivate())
            {
                ShowMediaControlPanel();
                return;
            }

            try
            {

                Assembly asm = Assembly.Load("Interop.WMLSS");
                if (asm != null)
                {
                    Type wmplss = asm.GetType("WMLSS.WindowsMediaLibrarySharingServicesClass");
                    object service = asm.CreateInstance(wmplss.FullName);
                    wmplss.InvokeMember(
                        "userHomeMediaSharingState", BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance, null, service, new object[] { value });

                    wmplss.InvokeMember(
                        "allowSharingToAllDevices", BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance, null, service, new object[] { value });
                }

            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.CRITICAL, "Failed to set media sharing.", ex);
            }

            // Because GetSharing returns false on any failure, a failed attempt to enable sharing
            // (value true) reads back false and opens the panel. A failed disable (value false)
            // also reads back false, compares equal and opens nothing.
            if (GetSharing() != value)
            {
                ShowMediaControlPanel();
            }
        }

        /// <summary>
        /// Returns false when the network is not private and when the read fails, so false does not
        /// prove that sharing is really off.
        /// </summary>
        public bool GetSharing()
        {
            if (!NetworkTypeHelper.IsNetworkPrivate())
            {
                return false;
            }

            try
            {
                new WMLSS.WindowsMediaLibrarySharingServicesClass();

                Assembly asm = Assembly.Load("Interop.WMLSS");
                if (asm != null)
                {
                    Type wmplss = asm.GetType("WMLSS.WindowsMediaLibrarySharingServicesClass");
                    object service = asm.CreateInstance(wmplss.FullName);
                    // If the property returns something other than a bool, the cast throws, the
                    // catch logs it, and the method returns false.
                    return (bool)wmplss.InvokeMember(
                        "userHomeMediaSharingState", BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance, null, service, null);

                }

            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.CRITICAL, "Failed to get current media sharing state.", ex);

            }

            return false;
        }


        public string GetLibraryName()
        {

            try
            {
                Assembly asm = Assembly.Load("Interop.WMLSS");
                if (asm != null)
                {
                    Type wmplss = asm.GetType("WMLSS.WindowsMediaLibrarySharingServicesClass");
                    object service = asm.CreateInstance(wmplss.FullName);
                    return (string)wmplss.InvokeMember(
                        "userHomeMediaSharingLibraryName", BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance, null, service, null);

                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.CRITICAL, "Failed to get current media library name.", ex);
            }
            // This fallback is returned whenever loading or reading fails. Callers cannot tell it
            // apart from a library that is actually named "Unknown".
            return "Unknown";
        }

        /// <summary>
        /// Unlike SetSharing, this does no network check and does not verify the write; a failure
        /// is only logged.
        /// </summary>
        public void SetLibraryName(string name)
        {
            try
            {
                Assembly asm = Assembly.Load("Interop.WMLSS");
                if (asm != null)
                {
                    Type wmplss = asm.GetType("WMLSS.WindowsMediaLibrarySharingServicesClass");
                    object service = asm.CreateInstance(wmplss.FullName);
                    wmplss.InvokeMember(
                        "userHomeMediaSharingLibraryName", BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance, null, service, new object[] { name });
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.CRITICAL, "Failed to set current media library name.", ex);
            }
        }
    }
}
