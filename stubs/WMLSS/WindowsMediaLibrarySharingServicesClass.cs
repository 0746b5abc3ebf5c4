// Stand-in for the Windows media library sharing services COM interop (Interop.WMLSS, namespace
// WMLSS). Its state lives in memory, shared by every instance, for as long as the process runs.
using System;

namespace WMLSS
{
    public class WindowsMediaLibrarySharingServicesClass
    {
        private static bool sharingState;
        private static bool sharingToAllDevices;
        private static string libraryName = Environment.UserName;

        /// <summary>
        /// There is no sharing control panel behind the stand-in, so this does nothing.
        /// </summary>
        public void showShareMediaCPL(string device)
        {
        }

        public bool userHomeMediaSharingState
        {
            get { return sharingState; }
            set { sharingState = value; }
        }

        public bool allowSharingToAllDevices
        {
            get { return sharingToAllDevices; }
            set { sharingToAllDevices = value; }
        }

        public string userHomeMediaSharingLibraryName
        {
            get { return libraryName; }
            set { libraryName = value; }
        }
    }
}
