// Stand-in for UPNPAVTOOLKITlib, the interop of the UPnP AV toolkit: the device and DIDL-Lite object
// interfaces, the ContentDirectory of the home network's media server (UPnPStandIn.MediaFolder)
// and the DIDL-Lite parser. The renderer's services are in AVServices.cs. Only the members the
// program calls are declared.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using UPnPStandIn;

namespace UPNPAVTOOLKITlib
{
    public interface IUPnPDevice
    {
        string UniqueDeviceName { get; }
        string FriendlyName { get; }
        string ManufacturerName { get; }
        string ModelName { get; }
        string ModelNumber { get; }
    }

    /// <summary>
    /// A ContentDirectory object (a DIDL-Lite item or container).
    /// </summary>
    public interface IUPnPObject
    {
        string Id { get; }
        string ParentID { get; }
        string Title { get; }
        string Class { get; }

        /// <summary>
        /// The index-th value of a property named as in a Browse filter: "dc:title" (an element),
        /// "@refID" (an attribute of the object), "res@duration" (an attribute of the index-th res);
        /// null when there is no such value.
        /// </summary>
        string GetPropertyString(string name, int index);
    }

    public interface IEventSink2
    {
        void OnStateChangedLong(string pszStateVariableName, int nValue);
        void OnStateChangedLongWithChannel(string pszStateVariableName, string pszChannel, int nValue);
        void OnStateChangedString(string pszStateVariableName, string pszValue);
    }

    /// <summary>
    /// Named by the program only as a parameter type; the stand-in sends events to IEventSink2.
    /// </summary>
    public interface IUPnPEventSink
    {
    }

    /// <summary>
    /// Parses a DIDL-Lite document into its objects, in document order.
    /// </summary>
    public class UPnPObjectCollectionClass : IEnumerable
    {
        private List<IUPnPObject> objects = new List<IUPnPObject>();

        public void Init(string didl)
        {
            XElement root;
            try
            {
                root = XDocument.Parse(didl).Root;
            }
            catch (XmlException e)
            {
                throw Faults.InvalidArgument("Not a DIDL-Lite document: " + e.Message);
            }
            XNamespace ns = MediaFolder.DidlNamespace;
            objects = root.Elements().Where(e => e.Name == ns + "item" || e.Name == ns + "container").Select(e => (IUPnPObject)new DidlObject(e)).ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        private sealed class DidlObject : IUPnPObject
        {
            private readonly XElement element;

            public DidlObject(XElement element)
            {
                this.element = element;
            }

            public string Id
            {
                get { return GetPropertyString("@id", 0); }
            }

            public string ParentID
            {
                get { return GetPropertyString("@parentID", 0); }
            }

            public string Title
            {
                get { return GetPropertyString("dc:title", 0); }
            }

            public string Class
            {
                get { return GetPropertyString("upnp:class", 0); }
            }

            public string GetPropertyString(string name, int index)
            {
                int at = name.IndexOf('@');
                string elementName = at < 0 ? name : name.Substring(0, at);
                string attributeName = at < 0 ? null : name.Substring(at + 1);
                if (elementName == "")
                    return index == 0 ? Attribute(element, attributeName) : null;
                int colon = elementName.IndexOf(':');
                XNamespace ns = colon < 0 ? element.Name.Namespace : element.GetNamespaceOfPrefix(elementName.Substring(0, colon));
                if (ns == null)
                    return null;
                XElement property = element.Elements(ns + elementName.Substring(colon + 1)).ElementAtOrDefault(index);
                if (property == null)
                    return null;
                return attributeName == null ? property.Value : Attribute(property, attributeName);
            }

            /// <summary>
            /// Attribute names match without regard to case or prefix ("@ParentID" finds parentID).
            /// </summary>
            private static string Attribute(XElement owner, string name)
            {
                string localName = name.Substring(name.IndexOf(':') + 1);
                XAttribute attribute = owner.Attributes().FirstOrDefault(a => !a.IsNamespaceDeclaration && string.Equals(a.Name.LocalName, localName, StringComparison.OrdinalIgnoreCase));
                return attribute == null ? null : attribute.Value;
            }
        }
    }

    /// <summary>
    /// The ContentDirectory service of the media server: Browse and Search over the media folder.
    /// </summary>
    public class ContentDirectoryClass
    {
        private StandInDevice server;

        public void Init(IUPnPDevice device)
        {
            StandInDevice standIn = device as StandInDevice;
            if (standIn == null || standIn.DeviceType != HomeNetwork.ServerType)
                throw Faults.InvalidArgument("The device has no ContentDirectory service.");
            server = standIn;
        }

        public void Browse(string ObjectID, string BrowseFlag, string Filter, uint StartingIndex, uint RequestedCount, string SortCriteria, ref string Result, ref uint NumberReturned, ref uint TotalMatches, ref uint UpdateID)
        {
            MediaFolder.Entry entry = Find(ObjectID);
            List<MediaFolder.Entry> found;
            if (BrowseFlag == "BrowseMetadata")
                found = new List<MediaFolder.Entry> { entry };
            else if (BrowseFlag == "BrowseDirectChildren")
                found = MediaFolder.Children(Container(entry));
            else
                throw Faults.Device(402, "Invalid Args");
            Answer(found, Filter, StartingIndex, RequestedCount, ref Result, ref NumberReturned, ref TotalMatches, ref UpdateID);
        }

        public void Search(string ContainerID, string SearchCriteria, string Filter, uint StartingIndex, uint RequestedCount, string SortCriteria, ref string Result, ref uint NumberReturned, ref uint TotalMatches, ref uint UpdateID)
        {
            List<MediaFolder.Entry> found = MediaFolder.Search(Container(Find(ContainerID)), SearchCriteria);
            Answer(found, Filter, StartingIndex, RequestedCount, ref Result, ref NumberReturned, ref TotalMatches, ref UpdateID);
        }

        private MediaFolder.Entry Find(string objectId)
        {
            if (server == null)
                throw Faults.NotInitialised("ContentDirectory");
            MediaFolder.Entry entry = MediaFolder.Find(objectId);
            if (entry == null)
                throw Faults.Device(701, "No such object");
            return entry;
        }

        private static MediaFolder.Entry Container(MediaFolder.Entry entry)
        {
            if (!entry.IsContainer)
                throw Faults.Device(710, "No such container");
            return entry;
        }

        /// <summary>
        /// The page of the objects from the starting index, RequestedCount 0 meaning all. The
        /// folder is not watched, so its update id stays 0.
        /// </summary>
        private static void Answer(List<MediaFolder.Entry> found, string filter, uint start, uint count, ref string result, ref uint numberReturned, ref uint totalMatches, ref uint updateId)
        {
            List<MediaFolder.Entry> page = found.Skip((int)start).Take(count == 0 ? found.Count : (int)count).ToList();
            result = MediaFolder.ToDidl(page, filter);
            numberReturned = (uint)page.Count;
            totalMatches = (uint)found.Count;
            updateId = 0;
        }
    }
}
