using System;
using System.Collections.Generic;
using MediaController.Utils;
using UPNPAVTOOLKITlib;

namespace MediaController.Common
{
    /// <summary>
    /// A library item placed in a renderer's playlist, with its place in the list, its playback
    /// position and whether its server is there to serve it.
    /// </summary>
    public class PlayListItem
    {
        private readonly PlayListItemPosition currentPosition;

        /// <summary>
        /// The position starts at the item's duration as the library knows it, so the playlist can
        /// show it before the track plays.
        /// </summary>
        public PlayListItem(LibraryContainer lc, int listIndex)
        {
            LibraryContainer = lc;
            ListIndex = listIndex;
            currentPosition = new PlayListItemPosition(Helper.GetTimeSpan(lc.Duration), TimeSpan.Zero);
        }

        public LibraryContainer LibraryContainer { get; private set; }

        public int ListIndex { get; private set; }

        /// <summary>
        /// Set from the server's presence; Renderer refuses to play, pause or stop an item whose
        /// server is gone.
        /// </summary>
        public bool ServerAvailable { get; set; }

        public PlayListItemPosition CurrentPosition
        {
            get { return currentPosition; }
        }

        /// <summary>
        /// Every res entry of the item, in the server's order, as a new list on each call, since
        /// callers remove entries from it. An entry read back from the play history keeps no res
        /// entries, so its server is asked for them again.
        /// </summary>
        public List<Resolution> AllSupportedResolutions()
        {
            List<ResourceInfo> resources = LibraryContainer.Resources;
            if (resources.Count == 0)
            {
                string didl = "";
                uint numberReturned = 0, totalMatches = 0, updateId = 0;
                LibraryContainer.Server.GetContentDirectory().Browse(LibraryContainer.Id, "BrowseMetadata", "*", 0, 1, "",
                    ref didl, ref numberReturned, ref totalMatches, ref updateId);
                UPnPObjectCollectionClass objects = new UPnPObjectCollectionClass();
                objects.Init(Helper.SanitizeDIDLLiteString(didl));
                foreach (IUPnPObject obj in objects)
                {
                    resources = new LibraryContainer(LibraryContainer.Server, obj).Resources;
                    break;
                }
            }

            List<Resolution> resolutions = new List<Resolution>();
            foreach (ResourceInfo res in resources)
            {
                // A DLNA resolution attribute gives width by height, e.g. "640x480".
                System.Windows.Size size = System.Windows.Size.Empty;
                string[] dimensions = (res.Resolution ?? "").Split('x');
                double width, height;
                if (dimensions.Length == 2 && double.TryParse(dimensions[0], out width) && double.TryParse(dimensions[1], out height))
                {
                    size = new System.Windows.Size(width, height);
                }

                resolutions.Add(new Resolution(res.ProtocolInfo, new Uri(res.Url.Trim()), Helper.GetTimeSpan(res.Duration), size));
            }
            return resolutions;
        }
    }
}
