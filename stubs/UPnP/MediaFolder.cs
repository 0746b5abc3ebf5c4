// Stand-in for the content of the home network's media server (UPNPAVTOOLKITlib.ContentDirectoryClass):
// the media files of the folder named by MEDIACONTROLLER_MEDIA_FOLDER, as ContentDirectory objects
// and DIDL-Lite. Root "0" is the folder, a container per sub-folder, an item per media file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace UPnPStandIn
{
    internal static class MediaFolder
    {
        public const string Variable = "MEDIACONTROLLER_MEDIA_FOLDER";
        public const string RootId = "0";
        public const string UrlPath = "media/";
        public const string DidlNamespace = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
        private const string DcNamespace = "http://purl.org/dc/elements/1.1/";
        private const string UpnpNamespace = "urn:schemas-upnp-org:metadata-1-0/upnp/";

        internal sealed class MediaKind
        {
            public MediaKind(string mime, string upnpClass)
            {
                Mime = mime;
                UpnpClass = upnpClass;
            }

            public string Mime { get; private set; }
            public string UpnpClass { get; private set; }
        }

        private const string Video = "object.item.videoItem", Audio = "object.item.audioItem.musicTrack", Photo = "object.item.imageItem.photo";

        public static readonly Dictionary<string, MediaKind> Kinds = new Dictionary<string, MediaKind>(StringComparer.OrdinalIgnoreCase)
        {
            { ".mp4", new MediaKind("video/mp4", Video) }, { ".m4v", new MediaKind("video/mp4", Video) },
            { ".mov", new MediaKind("video/quicktime", Video) }, { ".mkv", new MediaKind("video/x-matroska", Video) },
            { ".avi", new MediaKind("video/avi", Video) }, { ".wmv", new MediaKind("video/x-ms-wmv", Video) },
            { ".mpg", new MediaKind("video/mpeg", Video) }, { ".mpeg", new MediaKind("video/mpeg", Video) },
            { ".ts", new MediaKind("video/vnd.dlna.mpeg-tts", Video) },
            { ".mp3", new MediaKind("audio/mpeg", Audio) }, { ".m4a", new MediaKind("audio/mp4", Audio) },
            { ".aac", new MediaKind("audio/vnd.dlna.adts", Audio) }, { ".wav", new MediaKind("audio/wav", Audio) },
            { ".wma", new MediaKind("audio/x-ms-wma", Audio) }, { ".flac", new MediaKind("audio/flac", Audio) },
            { ".ogg", new MediaKind("audio/ogg", Audio) },
            { ".jpg", new MediaKind("image/jpeg", Photo) }, { ".jpeg", new MediaKind("image/jpeg", Photo) },
            { ".png", new MediaKind("image/png", Photo) }, { ".gif", new MediaKind("image/gif", Photo) },
            { ".bmp", new MediaKind("image/bmp", Photo) },
        };

        /// <summary>
        /// A ContentDirectory object: the folder itself (id "0"), a sub-folder or a media file. Ids
        /// are "0" followed by the path under the folder, so "0/Music/song.mp3" has parent "0/Music".
        /// </summary>
        internal sealed class Entry
        {
            public string Id { get; set; }
            public string Path { get; set; }
            public MediaKind Kind { get; set; }

            public bool IsContainer
            {
                get { return Kind == null; }
            }

            public string ParentId
            {
                get { return Id == RootId ? "-1" : Id.Substring(0, Id.LastIndexOf('/')); }
            }

            public string Title
            {
                get { return Id == RootId ? "Root" : IsContainer ? System.IO.Path.GetFileName(Path) : System.IO.Path.GetFileNameWithoutExtension(Path); }
            }

            public string UpnpClass
            {
                get { return IsContainer ? (Id == RootId ? "object.container" : "object.container.storageFolder") : Kind.UpnpClass; }
            }

            public string Url
            {
                get { return HomeNetwork.BaseUrl + UrlPath + string.Join("/", Id.Split('/').Select(Uri.EscapeDataString)); }
            }
        }

        /// <summary>
        /// The folder named by the environment variable, or null when it is unset or missing.
        /// </summary>
        private static string Root
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(Variable);
                return string.IsNullOrEmpty(folder) || !Directory.Exists(folder) ? null : Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
            }
        }

        /// <summary>
        /// The object with this id, or null when there is none.
        /// </summary>
        public static Entry Find(string id)
        {
            string root = Root;
            if (id == RootId)
                return new Entry { Id = RootId, Path = root };
            if (root == null || id == null || !id.StartsWith(RootId + "/"))
                return null;
            string path = Path.GetFullPath(Path.Combine(root, id.Substring(2).Replace('/', Path.DirectorySeparatorChar)));
            if (!path.StartsWith(root + Path.DirectorySeparatorChar))
                return null;
            if (Directory.Exists(path))
                return new Entry { Id = id, Path = path };
            MediaKind kind;
            if (File.Exists(path) && Kinds.TryGetValue(Path.GetExtension(path), out kind))
                return new Entry { Id = id, Path = path, Kind = kind };
            return null;
        }

        /// <summary>
        /// Sub-folders first, then media files, each by name; files of other kinds are left out.
        /// </summary>
        public static List<Entry> Children(Entry container)
        {
            List<Entry> children = new List<Entry>();
            if (container.Path == null)
                return children;
            foreach (string folder in Directory.GetDirectories(container.Path).OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
                children.Add(new Entry { Id = container.Id + "/" + Path.GetFileName(folder), Path = folder });
            foreach (string file in Directory.GetFiles(container.Path).OrderBy(p => p, StringComparer.OrdinalIgnoreCase))
            {
                MediaKind kind;
                if (Kinds.TryGetValue(Path.GetExtension(file), out kind))
                    children.Add(new Entry { Id = container.Id + "/" + Path.GetFileName(file), Path = file, Kind = kind });
            }
            return children;
        }

        /// <summary>
        /// The objects under the container whose property contains the text, for criteria of the
        /// form <c>dc:title contains "text"</c> (with \" and \\ escapes). Only dc:title and
        /// upnp:class have values here, so other properties match nothing.
        /// </summary>
        public static List<Entry> Search(Entry container, string criteria)
        {
            Match match = Regex.Match(criteria ?? "", @"^\s*(\S+)\s+contains\s+""((?:[^""\\]|\\.)*)""\s*$");
            if (!match.Success)
                throw Faults.Device(708, "Unsupported or invalid search criteria");
            string property = match.Groups[1].Value;
            string text = Regex.Replace(match.Groups[2].Value, @"\\(.)", "$1");
            List<Entry> found = new List<Entry>();
            foreach (Entry child in Children(container))
            {
                string value = property == "dc:title" ? child.Title : property == "upnp:class" ? child.UpnpClass : null;
                if (value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    found.Add(child);
                if (child.IsContainer)
                    found.AddRange(Search(child, criteria));
            }
            return found;
        }

        /// <summary>
        /// DIDL-Lite for the objects. Besides the required id, parentID, restricted, dc:title and
        /// upnp:class, it holds what the filter ("*" or a comma-separated list) names: dc:date and
        /// res, whose protocolInfo always comes with it and whose size and duration are named
        /// "res@size" and "res@duration". Naming either of those brings res in.
        /// </summary>
        public static string ToDidl(IEnumerable<Entry> entries, string filter)
        {
            string[] names = (filter ?? "").Split(',').Select(n => n.Trim()).ToArray();
            Func<string, bool> wants = name => filter == "*" || names.Contains(name);
            bool wantsRes = wants("res") || names.Any(n => n.StartsWith("res@"));

            StringBuilder didl = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(didl, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("DIDL-Lite", DidlNamespace);
                writer.WriteAttributeString("xmlns", "dc", null, DcNamespace);
                writer.WriteAttributeString("xmlns", "upnp", null, UpnpNamespace);
                foreach (Entry entry in entries)
                {
                    writer.WriteStartElement(entry.IsContainer ? "container" : "item", DidlNamespace);
                    writer.WriteAttributeString("id", entry.Id);
                    writer.WriteAttributeString("parentID", entry.ParentId);
                    writer.WriteAttributeString("restricted", "1");
                    writer.WriteElementString("dc", "title", DcNamespace, entry.Title);
                    writer.WriteElementString("upnp", "class", UpnpNamespace, entry.UpnpClass);
                    if (!entry.IsContainer)
                    {
                        FileInfo file = new FileInfo(entry.Path);
                        if (wants("dc:date"))
                            writer.WriteElementString("dc", "date", DcNamespace, file.LastWriteTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                        if (wantsRes)
                        {
                            writer.WriteStartElement("res", DidlNamespace);
                            writer.WriteAttributeString("protocolInfo", "http-get:*:" + entry.Kind.Mime + ":*");
                            if (wants("res@size"))
                                writer.WriteAttributeString("size", file.Length.ToString(CultureInfo.InvariantCulture));
                            TimeSpan? duration = wants("res@duration") ? MediaDuration.Read(entry.Path) : null;
                            if (duration.HasValue)
                                writer.WriteAttributeString("duration", string.Format(CultureInfo.InvariantCulture, "{0}:{1:D2}:{2:D2}.{3:D3}",
                                    (int)duration.Value.TotalHours, duration.Value.Minutes, duration.Value.Seconds, duration.Value.Milliseconds));
                            writer.WriteString(entry.Url);
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return didl.ToString();
        }
    }
}
