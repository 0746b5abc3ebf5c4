/*
 * Wraps one UPnP media server device from the AV toolkit COM library and turns its content
 * directory into sorted lists of LibraryContainer objects. The device COM object is held in
 * InternalDevice. GetContentDirectory builds a ContentDirectoryClass on that device once and
 * caches it, and the browse, search and first-item methods all go through that cache. Each query
 * pages through results, reads the DIDL-Lite XML into a UPnPObjectCollectionClass, keeps only
 * objects that ContainerValidator accepts for this device, and releases that page's COM
 * collection. Presence and access checks go to the IServerManager in ServerManager, which must be
 * assigned before IsValid, Validate or ReportRemoval are called.
 */
using System;
using System.Net;
using System.Collections.Generic;
using MediaController.Common;
using System.Runtime.InteropServices;
using UPNPAVTOOLKITlib;
using MediaController.Utils;

namespace MediaController.MediaServer {
    public class Server : IDisposable {
        /// <summary>
        /// Set once the device reference has been released, so later Dispose calls and the
        /// finalizer do nothing.
        /// </summary>
        private bool disposed = false;
        private IServerManager _serverManger = null;
        private ILog Logger = FileLogger.Instance;


        /// <summary>
        /// Cache filled by GetContentDirectory. Assigning it from outside replaces the directory
        /// that every query uses, and setting it to null makes the next query build a fresh one.
        /// </summary>
        public ContentDirectoryClass ContentDirectory {
            get;
            set;
        }

        public IServerManager ServerManager {
            get {
                return _serverManger;
            }
            set {
                _serverManger = value;
            }
        }

        internal IUPnPDevice InternalDevice {
            get;
            set;
        }

        public string UniqueDeviceName {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }

        public string Description {
            get;
            set;
        }

        public IPAddress NetworkInterfaceIPAddress {
            get;
            set;
        }

        public IPAddress DeviceIPAddress {
            get;
            set;
        }

        /// <summary>
        /// True when the device model name contains "wiselinkpro" or "allshare". The name is
        /// lowered first, so any capitalisation matches. InternalDevice and its ModelName must be
        /// non-null or this throws.
        /// </summary>
        public bool IsQuavilorTVDMS {
            get {
                if (InternalDevice.ModelName.ToLower().Contains("wiselinkpro") ||
                    InternalDevice.ModelName.ToLower().Contains("allshare"))
                    return true;
                return false;
            }
        }
        
        public Server() {
        }

        public Server(IUPnPDevice device) : this() {
            this.InternalDevice = device;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the device's COM wrapper only if it is a runtime-callable wrapper, then clears
        /// InternalDevice, so a query made after disposal works against a null device.
        /// </summary>
        public void Dispose(bool disposing) {
            if (!this.disposed) {
                if (this.InternalDevice != null && Marshal.IsComObject(this.InternalDevice))
                    Marshal.ReleaseComObject(this.InternalDevice);

                this.InternalDevice = null;
                disposed = true;
            }
        }

        /// <summary>
        /// If Dispose was never called, the finalizer runs the same release path.
        /// </summary>
        ~Server() {
            Dispose(false);
        }

        /// <summary>
        /// Builds the directory lazily on the first query and reuses it afterwards. There is no
        /// lock here, so two threads making a first query at the same time may each build one, and
        /// the last assignment is kept.
        /// </summary>
        public ContentDirectoryClass GetContentDirectory()
        {

            if (ContentDirectory != null) return ContentDirectory;

            ContentDirectoryClass contentDirectory = new ContentDirectoryClass();
            contentDirectory.Init(this.InternalDevice);

            return this.ContentDirectory = contentDirectory;
        }

        /// <summary>
        /// Lists the children of the root object "0" ten at a time, keeps those that
        /// ContainerValidator accepts and sorts them by title. On failure it returns an empty or
        /// partial list rather than throwing.
        /// </summary>
        [STAThread]
        public List<LibraryContainer> GetContainers() {
            List<LibraryContainer> containers = new List<LibraryContainer>();
            ContentDirectoryClass cd = null;
            try {
                cd = this.GetContentDirectory();
                string lastResultDIDL = "";
                uint numberReturned = 0, totalMatches = 0, updateId = 0;
                uint startingIndex = 0;

                // Paging ends only when a page comes back empty or Browse throws. With 23
                // children, for example, the calls start at 0, 10 and 20, and a fourth call at 23
                // returns zero and ends the loop.
                while (true) {
                    string browseFilter = "upnp:class EQU \"object.container\"";

                    try {
                        // Locking on this instance stops Browse calls from different threads on
                        // the same server from running together on the shared directory object.
                        lock (this) {
                            cd.Browse("0", "BrowseDirectChildren", browseFilter, startingIndex, 10, "", ref lastResultDIDL, ref numberReturned, ref totalMatches, ref updateId);
                        }
                    } catch (System.Runtime.InteropServices.COMException ex) {
                        this.Logger.Log(LogLevel.CRITICAL, "GetContainers", ex);
                        // A COM failure on a later page keeps the pages already read, which are
                        // still sorted and returned.
                        break;
                    }

                    if (numberReturned == 0)
                        break;

                    startingIndex += numberReturned;
                    UPnPObjectCollectionClass objects = new UPnPObjectCollectionClass();
                    // Some servers use the dlna: prefix without declaring it. The declaration is
                    // inserted right after the upnp namespace attribute so the XML can be parsed.
                    // This only takes effect when the upnp declaration is written exactly as in
                    // the search string.
                    if ((lastResultDIDL).Contains("dlna:dlnaManaged") && !(lastResultDIDL).Contains("xmlns:dlna=")) {
                        lastResultDIDL = lastResultDIDL.Replace("xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\"", "xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\" xmlns:dlna=\"urn:schemas-upnp-org:metadata-1-5/dlna/\"");
                    }
                    objects.Init(Helper.SanitizeDIDLLiteString(lastResultDIDL));
                    foreach (IUPnPObject obj in objects) {
                        if (ContainerValidator.FromServer(this.InternalDevice).IsValid(obj.Id)) {
                            containers.Add(new LibraryContainer(this, obj));
                        }
                    }

                    // Each page's collection is released here rather than left for garbage
                    // collection.
                    if (Marshal.IsComObject(objects)) Marshal.ReleaseComObject(objects);
                }

                containers.Sort(this.SortContainerByName);
            } catch (SystemException ex) {
                this.Logger.Log(LogLevel.CRITICAL, "GetContainers", ex);
            }

            return containers;
        }

        /// <summary>
        /// Lists the direct children of lc 200 per page and requests only the listed properties. A
        /// non-container gets an empty list without contacting the server.
        /// </summary>
        [STAThread]
        public List<LibraryContainer> GetContainers(LibraryContainer lc) {
            List<LibraryContainer> containers = new List<LibraryContainer>();

            if (!lc.IsContainer)
                return containers;

            int sizeOfDIDLResult = 0;
            ContentDirectoryClass cd = null;

            try {
                cd = this.GetContentDirectory();

                string lastResultDIDL = "";
                uint numberReturned = 0, totalMatches = 0, updateId = 0;
                uint startingIndex = 0;

                while (true) {
                    string browseFilter = "@id,@ParentID,@refID,dc:title,upnp:album," +
                        "upnp:artist,upnp:genre,upnp:class,res@duration,res@size,upnp:albumArtURI";

                    try {
                        lock (this) {
                            cd.Browse(lc.Id, "BrowseDirectChildren", browseFilter, startingIndex, 200, "", ref lastResultDIDL, ref numberReturned, ref totalMatches, ref updateId);
                        }
                    } catch (System.Runtime.InteropServices.COMException ex) {
                        // Here a COM failure is logged at INFO rather than CRITICAL, then it ends
                        // paging as in the root overload.
                        Logger.Log(LogLevel.INFO, "GetContainers", ex);
                        break;
                    }
                    if (numberReturned == 0)
                        break;

                    startingIndex += numberReturned;
                    sizeOfDIDLResult += lastResultDIDL.Length;
                    UPnPObjectCollectionClass objects = new UPnPObjectCollectionClass();
                    if ((lastResultDIDL).Contains("dlna:dlnaManaged") && !(lastResultDIDL).Contains("xmlns:dlna=")) {
                        lastResultDIDL = lastResultDIDL.Replace("xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\"", "xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\" xmlns:dlna=\"urn:schemas-upnp-org:metadata-1-5/dlna/\"");
                    }
                    objects.Init(Helper.SanitizeDIDLLiteString(lastResultDIDL));
                    foreach (IUPnPObject obj in objects) {
                        ContainerValidator.FromServer(this.InternalDevice).GetContainer(obj.Id);
                        if (ContainerValidator.FromServer(this.InternalDevice).IsValid(obj.Id))
                            containers.Add(new LibraryContainer(this, obj));
                    }
                    if (Marshal.IsComObject(objects)) Marshal.ReleaseComObject(objects);
                }
                containers.Sort(this.SortContainerByName);
            } catch (System.SystemException ex) {
                Logger.Log(LogLevel.CRITICAL, "GetContainers", ex);
            }

            return containers;
        }

        /// <summary>
        /// Fetches only the first child of lc and returns it when ContainerValidator accepts it. It
        /// returns null for a non-container, an empty or rejected first child, or any error.
        /// </summary>
        [STAThread]
        public LibraryContainer GetContainerFirstItem(LibraryContainer lc) {
            if (lc.IsContainer) {
                ContentDirectoryClass cd = null;
                try {
                    cd = this.GetContentDirectory();

                    string lastResultDIDL = "";
                    uint numberReturned = 0, totalMatches = 0, updateId = 0;

                    try {
                        string browseFilter = "@id,@ParentID,@refID,dc:title,upnp:album," +
                        "upnp:artist,upnp:genre,upnp:class,res@duration,res@size,upnp:albumArtURI";

                        lock (this) {
                            cd.Browse(lc.Id, "BrowseDirectChildren", browseFilter, 0, 1, "", ref lastResultDIDL, ref numberReturned, ref totalMatches, ref updateId);
                        }
                    } catch (System.Runtime.InteropServices.COMException ex) {
                        // Execution continues after this, so the collection is initialised from
                        // whatever DIDL text is still held, which is the empty string when the
                        // call failed.
                        Logger.Log(LogLevel.CRITICAL, "GetContainerFirstItem", ex);
                    }

                    UPnPObjectCollectionClass objects = new UPnPObjectCollectionClass();
                    objects.Init(Helper.SanitizeDIDLLiteString(lastResultDIDL));
                    foreach (IUPnPObject obj in objects) {
                        if (ContainerValidator.FromServer(this.InternalDevice).IsValid(obj.Id)) {
                            LibraryContainer first = new LibraryContainer(this, obj);
                            // The collection is released before returning because the early return
                            // skips the release below.
                            if (Marshal.IsComObject(objects)) Marshal.ReleaseComObject(objects);
                            return first;
                        }
                    }
                    if (Marshal.IsComObject(objects)) Marshal.ReleaseComObject(objects);

                } catch (SystemException ex) {
                    Logger.Log(LogLevel.CRITICAL, "GetContainerFirstItem", ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Uses string.CompareTo, which is culture-sensitive. A null Title on the first argument
        /// would throw during Sort.
        /// </summary>
        int SortContainerByName(LibraryContainer a, LibraryContainer b) {
            return a.Title.CompareTo(b.Title);
        }

        /// <summary>
        /// Backslashes are escaped before quotes so the backslashes added for quotes are not
        /// doubled: a"b\c becomes a\"b\\c. Null passes through, and string.Format then writes it as
        /// an empty string between the quotes.
        /// </summary>
        private static string EscapeSearchText(string searchText) {
            if (searchText == null)
                return null;
            return searchText.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Searches under lc with a contains match on the title, album or artist, chosen by the
        /// container's SearchKey. Results come 200 at a time, and the accepted ones are returned
        /// sorted by title.
        /// </summary>
        [STAThread]
        public List<LibraryContainer> GetContainers(LibraryContainer lc, string searchText) {
            List<LibraryContainer> containers = new List<LibraryContainer>();
            if (!lc.IsContainer)
                return containers;

            ContentDirectoryClass cd = null;

            try {
                cd = this.GetContentDirectory();
                string lastResultDIDL = "";
                string escapedText = EscapeSearchText(searchText);
                string searchCriteria = string.Format("dc:title contains \"{0}\"", escapedText);
                ContainerInfo cInfo = ContainerValidator.FromServer(this.InternalDevice).GetContainer(lc.Id);
                // Any SearchKey other than "Album" or "Artist" keeps the title criterion.
                switch (cInfo.SearchKey) {
                    case "Album":
                        searchCriteria = string.Format("upnp:album contains \"{0}\"", escapedText);
                        break;
                    case "Artist":
                        searchCriteria = string.Format("upnp:artist contains \"{0}\"", escapedText);
                        break;
                }

                uint numberReturned = 0, totalMatches = 0, updateId = 0;
                uint startingIndex = 0;
                while (true) {
                    // totalMatches is 0 until the first reply, so the first call always runs. With
                    // 450 matches the calls start at 0, 200 and 400, and then a startingIndex of
                    // 450 stops the loop.
                    if (totalMatches != 0 && startingIndex >= totalMatches)
                        break;
                    try {
                        // The "*" filter asks the server for all properties of each match.
                        cd.Search(lc == null ? "0" : lc.Id, searchCriteria, "*", startingIndex, 200, "", ref lastResultDIDL, ref numberReturned, ref totalMatches, ref updateId);
                    } catch (COMException ex) {
                        Logger.Log(LogLevel.CRITICAL, "GetContainers", ex);
                        break;
                    }
                    if (numberReturned == 0)
                        break;
                    startingIndex += numberReturned;
                    UPnPObjectCollectionClass objects = new UPnPObjectCollectionClass();
                    objects.Init(Helper.SanitizeDIDLLiteString(lastResultDIDL));
                    foreach (IUPnPObject obj in objects) {
                        if (ContainerValidator.FromServer(this.InternalDevice).IsValid(obj.Id))
                            containers.Add(new LibraryContainer(this, obj));
                    }
                    if (Marshal.IsComObject(objects)) Marshal.ReleaseComObject(objects);
                }
                containers.Sort(this.SortContainerByName);
            } catch (System.SystemException ex) {
                Logger.Log(LogLevel.CRITICAL, "GetContainers", ex);
            }

            return containers;
        }

        /// <summary>
        /// Only checks that the manager still knows this UniqueDeviceName. Unlike Validate, it
        /// neither checks access nor reports removal.
        /// </summary>
        public bool IsValid() {
            return ServerManager.Present(this.UniqueDeviceName);
        }

        /// <summary>
        /// Returns true only when the device is present and accessible. A present but inaccessible
        /// device is reported as removed before false is returned, while an absent one returns
        /// false with no report.
        /// </summary>
        public bool Validate() {
            if (ServerManager.Present(this.UniqueDeviceName)) {
                if (ServerManager.CheckAccess(this.UniqueDeviceName))
                    return true;
                else {
                    ReportRemoval();
                    return false;
                }
            }
            else {
                return false;
            }
        }

        public void ReportRemoval() {
            ServerManager.ReportServerRemoval(this);
        }

        /// <summary>
        /// True when DeviceIPAddress is a loopback address or equals one of the addresses the local
        /// host name resolves to. A null DeviceIPAddress makes IsLoopback throw; that, or a DNS
        /// failure, is logged and gives false.
        /// </summary>
        public bool IsLocal() {
            try {
                if (IPAddress.IsLoopback(this.DeviceIPAddress))
                    return true;

                IPAddress[] addresses = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
                foreach (IPAddress address in addresses) {
                    if (address.Equals(this.DeviceIPAddress))
                        return true;
                }
            } catch (Exception ex) {
                Logger.Log(LogLevel.CRITICAL, "Failed to resolve IsLocal", ex);
                return false;
            }

            return false;
        }
    }
}
