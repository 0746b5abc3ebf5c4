/*
 * Holds one media-server library entry as plain, serializable copies of its properties. The first
 * constructor reads a UPnP object: it copies the fields, collects every res entry and works out
 * bit flags from upnp:class. The Is* properties read and write those flags. Metadata turns the
 * stored values back into DIDL-Lite. Server, the UPnP object and the children are not serialized;
 * Server can be found again through a manager by device name, and Children browses that server the
 * first time it is read, so Server has to resolve first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MediaController.MediaServer;
using MediaController.Utils;
using UPNPAVTOOLKITlib;

namespace MediaController.Common
{
    /// <summary>
    /// One library entry (item or container) of a media server. It is cached with BinaryFormatter,
    /// so the server, the server manager and the UPnP object are left out; LibraryAggregation puts
    /// Server back after loading.
    /// </summary>
    [Serializable]
    public class LibraryContainer
    {
        /// <summary>
        /// LibraryObjectType bits worked out by KindOf in the first constructor and changed
        /// afterwards only through the Is* setters.
        /// </summary>
        private LibraryObjectType kind;
        /// <summary>
        /// Kept as the server sent it so that Metadata can write it back as upnp:class.
        /// </summary>
        private string upnpClass;
        /// <summary>
        /// Decides the RootContainer flag and becomes the parentID attribute in Metadata.
        /// </summary>
        private string parentId;

        /// <summary>
        /// After BinaryFormatter loads an entry, this field and the three below are null, so Server
        /// stays null until it is assigned or resolved through the manager.
        /// </summary>
        [NonSerialized]
        private Server server;
        /// <summary>
        /// Set only by the play-history constructor; it lets the Server getter look the server up
        /// later.
        /// </summary>
        [NonSerialized]
        private IServerManager manager;
        [NonSerialized]
        private IUPnPObject internalObject;
        /// <summary>
        /// Null means the children have not been browsed yet; Children fills it the first time it
        /// is read.
        /// </summary>
        [NonSerialized]
        private List<LibraryContainer> children;

        /// <summary>
        /// An entry of the server's ContentDirectory: the kind flags come from upnp:class, the
        /// rest from the object's properties.
        /// </summary>
        public LibraryContainer(Server server, IUPnPObject obj)
        {
            this.server = server;
            // Copied here so that UniqueTag and the manager lookup keep working once the server
            // reference is dropped on serialization.
            UniqueDeviceName = server.UniqueDeviceName;
            InternalObject = obj;

            Id = obj.Id;
            parentId = obj.ParentID;
            Title = obj.Title;
            upnpClass = obj.Class;
            // Id, parentId and upnpClass have to be assigned first, because KindOf reads the last
            // two.
            kind = KindOf(upnpClass, parentId);

            Album = obj.GetPropertyString("upnp:album", 0);
            Artist = obj.GetPropertyString("upnp:artist", 0);
            Genre = obj.GetPropertyString("upnp:genre", 0);
            ArtUri = obj.GetPropertyString("upnp:albumArtURI", 0);
            // Index 0 is the first res entry, so these item-level values describe only that
            // resource.
            Duration = obj.GetPropertyString("res@duration", 0);
            Size = obj.GetPropertyString("res@size", 0);

            // Photos are grouped by day, so a date with a time keeps only its "yyyy-MM-dd" part.
            string date = obj.GetPropertyString("dc:date", 0);
            // A null value, or one of ten characters or fewer such as a bare yyyy-MM-dd, is stored
            // unchanged.
            Date = (date != null && date.Length > 10) ? Helper.GetDateY_M_D(date) : date;

            Resources = new List<ResourceInfo>();
            // Reads res entries by rising index and stops at the first index with no res URL. Each
            // attribute is read at the same index so it stays with its URL, and an attribute the
            // server left out stays null.
            for (int index = 0; obj.GetPropertyString("res", index) != null; index++)
            {
                Resources.Add(new ResourceInfo
                {
                    Url = obj.GetPropertyString("res", index),
                    ProtocolInfo = obj.GetPropertyString("res@protocolInfo", index),
                    Duration = obj.GetPropertyString("res@duration", index),
                    Size = obj.GetPropertyString("res@size", index),
                    Resolution = obj.GetPropertyString("res@resolution", index)
                });
            }
        }

        /// <summary>
        /// A play-history entry: the caller fills in the stored values, and Server is found through
        /// the manager by UniqueDeviceName once that server is known.
        /// </summary>
        public LibraryContainer(IServerManager manager)
        {
            // Nothing else is set, so kind is None and upnpClass and parentId are null until the
            // caller fills in the other properties.
            this.manager = manager;
            // Left empty; PlayListItem.AllSupportedResolutions takes an empty list as its cue to
            // browse the server again.
            Resources = new List<ResourceInfo>();
        }

        /// <summary>
        /// Uses substring tests, so subclasses also match. For example,
        /// "object.container.album.musicAlbum" with parent "0" gives Container plus
        /// MusicAlbumContainer, and "object.container.playlistContainer" gives Container plus
        /// PlaylistItem. upnpClass must not be null.
        /// </summary>
        private static LibraryObjectType KindOf(string upnpClass, string parentId)
        {
            LibraryObjectType result = LibraryObjectType.None;
            if (upnpClass.Contains("object.item.audioItem"))
                result |= LibraryObjectType.AudioItem;
            if (upnpClass.Contains("object.item.videoItem"))
                result |= LibraryObjectType.VideoItem;
            if (upnpClass.Contains("object.item.imageItem"))
                result |= LibraryObjectType.ImageItem;
            if (upnpClass.Contains("object.item.playlistItem") || upnpClass.Contains("object.container.playlistContainer"))
                result |= LibraryObjectType.PlaylistItem;
            if (upnpClass.Contains("object.container"))
            {
                result |= LibraryObjectType.Container;
                if (upnpClass.Contains("object.container.album.musicAlbum"))
                    result |= LibraryObjectType.MusicAlbumContainer;
                if (upnpClass.Contains("object.container.album.photoAlbum"))
                    result |= LibraryObjectType.PhotoAlbumContainer;
                if (upnpClass.Contains("object.container.storageFolder"))
                    result |= LibraryObjectType.FolderContainer;
                // Only a container directly under the ContentDirectory root, whose parent id is
                // "-1", is marked as top level.
                if (parentId == "-1")
                    result |= LibraryObjectType.RootContainer;
            }
            return result;
        }

        /// <summary>
        /// True only when every bit of flag is set in kind.
        /// </summary>
        private bool Is(LibraryObjectType flag)
        {
            return (kind & flag) == flag;
        }

        /// <summary>
        /// Sets or clears just the bits of flag and leaves all other bits as they were.
        /// </summary>
        private void Set(LibraryObjectType flag, bool value)
        {
            if (value)
                kind |= flag;
            else
                kind &= ~flag;
        }

        public string Id { get; set; }
        public string UniqueDeviceName { get; set; }
        public string Title { get; set; }
        public string Album { get; private set; }
        public string Artist { get; private set; }
        public string Genre { get; private set; }
        public string Date { get; private set; }
        public string ArtUri { get; private set; }
        /// <summary>
        /// As the server writes it ("H:MM:SS[.fff]"), or null.
        /// </summary>
        public string Duration { get; set; }
        /// <summary>
        /// Bytes as a number string, or null.
        /// </summary>
        public string Size { get; set; }
        public string StoragePath { get; set; }
        public string LibraryPath { get; set; }
        /// <summary>
        /// The res entries of the item, in document order.
        /// </summary>
        public List<ResourceInfo> Resources { get; private set; }

        /// <summary>
        /// The same entry on the same server has the same tag.
        /// </summary>
        public string UniqueTag
        {
            // For example, device "uuid:1234" and Id "64$0" give "uuid:1234/64$0".
            get { return UniqueDeviceName + "/" + Id; }
        }

        public Server Server
        {
            get
            {
                // If the manager does not yet know the server, server stays null and the lookup
                // runs again on the next read; once it is found, it is cached.
                if (server == null && manager != null)
                    server = manager.GetServerByName(UniqueDeviceName);
                return server;
            }
            set { server = value; }
        }

        public IUPnPObject InternalObject
        {
            get { return internalObject; }
            set { internalObject = value; }
        }

        public bool IsContainer
        {
            get { return Is(LibraryObjectType.Container); }
            set { Set(LibraryObjectType.Container, value); }
        }

        public bool IsMusicAlbum
        {
            get { return Is(LibraryObjectType.MusicAlbumContainer); }
            set { Set(LibraryObjectType.MusicAlbumContainer, value); }
        }

        public bool IsPhotoAlbum
        {
            get { return Is(LibraryObjectType.PhotoAlbumContainer); }
            set { Set(LibraryObjectType.PhotoAlbumContainer, value); }
        }

        public bool IsFolder
        {
            get { return Is(LibraryObjectType.FolderContainer); }
            set { Set(LibraryObjectType.FolderContainer, value); }
        }

        /// <summary>
        /// Has no setter, so only KindOf sets this flag; a play-history entry always reads false.
        /// </summary>
        public bool IsTopLevel
        {
            get { return Is(LibraryObjectType.RootContainer); }
        }

        public bool IsMusicPlayList
        {
            get { return Is(LibraryObjectType.PlaylistItem); }
        }

        public bool IsMusicItem
        {
            get { return Is(LibraryObjectType.AudioItem); }
            set { Set(LibraryObjectType.AudioItem, value); }
        }

        public bool IsVideoItem
        {
            get { return Is(LibraryObjectType.VideoItem); }
            set { Set(LibraryObjectType.VideoItem, value); }
        }

        public bool IsPhotoItem
        {
            get { return Is(LibraryObjectType.ImageItem); }
            set { Set(LibraryObjectType.ImageItem, value); }
        }

        /// <summary>
        /// DIDL-Lite describing this entry.
        /// </summary>
        public string Metadata
        {
            get
            {
                XNamespace didl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
                XNamespace dc = "http://purl.org/dc/elements/1.1/";
                XNamespace upnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";
                // Null fields are written as empty strings, so the attributes and the title and
                // class elements are always present.
                XElement entry = new XElement(didl + (IsContainer ? "container" : "item"),
                    new XAttribute("id", Id ?? ""), new XAttribute("parentID", parentId ?? ""), new XAttribute("restricted", "1"),
                    new XElement(dc + "title", Title ?? ""),
                    new XElement(upnp + "class", upnpClass ?? ""),
                    Resources.Select(r => new XElement(didl + "res",
                        r.ProtocolInfo == null ? null : new XAttribute("protocolInfo", r.ProtocolInfo),
                        r.Size == null ? null : new XAttribute("size", r.Size),
                        r.Duration == null ? null : new XAttribute("duration", r.Duration),
                        r.Url)));
                // Declaring the dc and upnp prefixes on the root keeps them off the child
                // elements, and DisableFormatting gives a single line with no indentation.
                return new XElement(didl + "DIDL-Lite", new XAttribute(XNamespace.Xmlns + "dc", dc), new XAttribute(XNamespace.Xmlns + "upnp", upnp), entry)
                    .ToString(SaveOptions.DisableFormatting);
            }
        }

        /// <summary>
        /// The child entries, browsed from the server on first use.
        /// </summary>
        public List<LibraryContainer> Children
        {
            get
            {
                // The first read needs Server to resolve to a server; after that, the same list is
                // returned until Refresh runs.
                if (children == null)
                    children = Server.GetContainers(this);
                return children;
            }
        }

        /// <summary>
        /// Browses the children again.
        /// </summary>
        public void Refresh()
        {
            // Browses again every time it is called, whether or not Children has been read before.
            children = Server.GetContainers(this);
        }
    }
}
