// Stand-in for the home network behind UPNPLib and UPNPAVTOOLKITlib: one media renderer and one
// media server, reachable on a loopback HTTP listener that serves their device descriptions and
// the server's media files. It sends nothing onto the network.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace UPnPStandIn
{
    internal static class HomeNetwork
    {
        public const string RendererType = "urn:schemas-upnp-org:device:MediaRenderer:1";
        public const string ServerType = "urn:schemas-upnp-org:device:MediaServer:1";

        private static readonly TcpListener listener = StartListener();

        public static readonly string BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";

        public static readonly StandInDevice Renderer = new StandInDevice(RendererType, "uuid:5f0c7b8e-2d41-4c7a-9a53-0e6d1b2c4a01",
            "Stand-in Media Renderer", "Stand-in Renderer", "Plays what it is sent, in step with real time",
            new[] { "urn:schemas-upnp-org:service:AVTransport:1", "urn:schemas-upnp-org:service:RenderingControl:1", "urn:schemas-upnp-org:service:ConnectionManager:1" });

        public static readonly StandInDevice Server = new StandInDevice(ServerType, "uuid:5f0c7b8e-2d41-4c7a-9a53-0e6d1b2c4a02",
            "Stand-in Media Server", "Stand-in Server", "Serves the folder named by " + MediaFolder.Variable,
            new[] { "urn:schemas-upnp-org:service:ContentDirectory:1" });

        public static readonly StandInDevice[] Devices = { Renderer, Server };

        private static TcpListener StartListener()
        {
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = tcp.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
            }) { IsBackground = true, Name = "Stand-in UPnP listener" }.Start();
            return tcp;
        }

        /// <summary>
        /// Answers one HTTP GET or HEAD: a device description, or a media file of the server
        /// (whole, or the one byte range asked for).
        /// </summary>
        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string[] request = (reader.ReadLine() ?? "").Split(' ');
                    string range = null;
                    for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                        if (line.StartsWith("Range:", StringComparison.OrdinalIgnoreCase))
                            range = line.Substring(6).Trim();
                    if (request.Length < 2 || (request[0] != "GET" && request[0] != "HEAD"))
                    {
                        Respond(stream, "405 Method Not Allowed", "text/plain", null, 0, 0, 0, true);
                        return;
                    }
                    bool head = request[0] == "HEAD";
                    string path = Uri.UnescapeDataString(request[1].TrimStart('/'));
                    StandInDevice device = Devices.FirstOrDefault(d => d.DocumentPath == path);
                    MediaFolder.Entry entry = path.StartsWith(MediaFolder.UrlPath) ? MediaFolder.Find(path.Substring(MediaFolder.UrlPath.Length)) : null;
                    if (device != null)
                    {
                        byte[] body = Encoding.UTF8.GetBytes(device.DescriptionDocument());
                        Respond(stream, "200 OK", "text/xml; charset=\"utf-8\"", new MemoryStream(body), 0, body.Length, body.Length, head);
                    }
                    else if (entry != null && !entry.IsContainer)
                    {
                        using (FileStream file = File.OpenRead(entry.Path))
                        {
                            long start, end;
                            bool partial = TryRange(range, file.Length, out start, out end);
                            Respond(stream, partial ? "206 Partial Content" : "200 OK", entry.Kind.Mime, file, start, end - start + 1, file.Length, head);
                        }
                    }
                    else
                    {
                        Respond(stream, "404 Not Found", "text/plain", null, 0, 0, 0, true);
                    }
                }
                catch (IOException)
                {
                    // The client went away, or the file could not be read.
                }
            }
        }

        /// <summary>
        /// The one byte range asked for ("bytes=first-last", "bytes=first-" or "bytes=-suffix");
        /// without one, or with one that does not fit the file, the whole file.
        /// </summary>
        private static bool TryRange(string range, long length, out long start, out long end)
        {
            start = 0;
            end = length - 1;
            Match match = Regex.Match(range ?? "", @"^bytes=(\d{0,18})-(\d{0,18})$");
            if (!match.Success || match.Groups[1].Value == "" && match.Groups[2].Value == "")
                return false;
            long first = match.Groups[1].Value == "" ? Math.Max(0, length - long.Parse(match.Groups[2].Value)) : long.Parse(match.Groups[1].Value);
            long last = match.Groups[1].Value == "" || match.Groups[2].Value == "" ? end : Math.Min(end, long.Parse(match.Groups[2].Value));
            if (first > last)
                return false;
            start = first;
            end = last;
            return true;
        }

        private static void Respond(Stream stream, string status, string contentType, Stream body, long start, long length, long total, bool headOnly)
        {
            StringBuilder header = new StringBuilder();
            header.Append("HTTP/1.1 ").Append(status).Append("\r\n");
            header.Append("Content-Type: ").Append(contentType).Append("\r\n");
            header.Append("Content-Length: ").Append(length).Append("\r\n");
            if (status.StartsWith("206"))
                header.Append("Content-Range: bytes ").Append(start).Append('-').Append(start + length - 1).Append('/').Append(total).Append("\r\n");
            header.Append("Accept-Ranges: bytes\r\nConnection: close\r\n\r\n");
            byte[] headerBytes = Encoding.ASCII.GetBytes(header.ToString());
            stream.Write(headerBytes, 0, headerBytes.Length);
            if (body == null || headOnly)
                return;
            body.Position = start;
            byte[] buffer = new byte[65536];
            for (long left = length; left > 0;)
            {
                int read = body.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                if (read <= 0)
                    break;
                stream.Write(buffer, 0, read);
                left -= read;
            }
        }
    }

    /// <summary>
    /// One device object of the stand-in network, usable through every device interface the
    /// program casts it to. The renderer carries its transport state, shared by every service
    /// object initialised on it; the server serves the media folder.
    /// </summary>
    internal sealed class StandInDevice : UPNPLib.UPnPDevice, UPNPAVTOOLKITlib.IUPnPDevice, UPNPLib.IUPnPDeviceDocumentAccess
    {
        private readonly string[] serviceTypes;

        public StandInDevice(string deviceType, string udn, string modelName, string friendlyName, string description, string[] serviceTypes)
        {
            DeviceType = deviceType;
            UniqueDeviceName = udn;
            ModelName = modelName;
            FriendlyName = friendlyName;
            Description = description;
            this.serviceTypes = serviceTypes;
            if (deviceType == HomeNetwork.RendererType)
                RendererState = new RendererState();
        }

        public string DeviceType { get; private set; }
        public string UniqueDeviceName { get; private set; }
        public string FriendlyName { get; private set; }
        /// <summary>
        /// Both are fixed values, whereas a UPnPDevice object of UPNPLib takes its manufacturer and
        /// model number from the device's description document.
        /// </summary>
        public string ManufacturerName { get { return "MediaController stand-in"; } }
        public string ModelName { get; private set; }
        public string ModelNumber { get { return "1"; } }
        public string Description { get; private set; }
        public RendererState RendererState { get; private set; }

        public UPNPLib.UPnPServices Services
        {
            // Each call builds new service objects from the type list, and each carries only its
            // type identifier; a UPnPService of UPNPLib also gives its service id and runs actions
            // on the device.
            get { return new ItemCollection(serviceTypes.Select(t => new Service(t))); }
        }

        public string DocumentPath
        {
            get { return UniqueDeviceName.Substring("uuid:".Length) + "/description.xml"; }
        }

        public string GetDocumentURL()
        {
            return HomeNetwork.BaseUrl + DocumentPath;
        }

        public string DescriptionDocument()
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\">");
            xml.Append("<specVersion><major>1</major><minor>0</minor></specVersion><device>");
            xml.AppendFormat("<deviceType>{0}</deviceType><friendlyName>{1}</friendlyName><manufacturer>{2}</manufacturer>",
                DeviceType, SecurityElement.Escape(FriendlyName), SecurityElement.Escape(ManufacturerName));
            xml.AppendFormat("<modelDescription>{0}</modelDescription><modelName>{1}</modelName><modelNumber>{2}</modelNumber><UDN>{3}</UDN><serviceList>",
                SecurityElement.Escape(Description), SecurityElement.Escape(ModelName), ModelNumber, UniqueDeviceName);
            // Each service element holds only serviceType and serviceId, without the SCPDURL,
            // controlURL and eventSubURL that UPnP device descriptions carry for each service. The
            // serviceId takes the fourth colon-separated field of the type, so
            // urn:schemas-upnp-org:service:AVTransport:1 gives urn:upnp-org:serviceId:AVTransport.
            foreach (string type in serviceTypes)
                xml.AppendFormat("<service><serviceType>{0}</serviceType><serviceId>urn:upnp-org:serviceId:{1}</serviceId></service>", type, type.Split(':')[3]);
            xml.Append("</serviceList></device></root>");
            return xml.ToString();
        }

        private sealed class Service : UPNPLib.UPnPService
        {
            public Service(string type)
            {
                ServiceTypeIdentifier = type;
            }

            public string ServiceTypeIdentifier { get; private set; }
        }
    }

    internal sealed class ItemCollection : UPNPLib.UPnPDevices, UPNPLib.UPnPServices
    {
        private readonly List<object> items;

        public ItemCollection(IEnumerable<object> items)
        {
            this.items = items.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>
    /// Failures as the COM objects report them: UPnP error codes of 600 and above are carried in
    /// the HRESULT as UPNP_E_ACTION_SPECIFIC_BASE + (code - 600).
    /// </summary>
    internal static class Faults
    {
        public static COMException InvalidArgument(string message)
        {
            return new COMException(message, unchecked((int)0x80070057));
        }

        public static COMException NotInitialised(string what)
        {
            return new COMException(what + " is not initialised.", unchecked((int)0x8000FFFF));
        }

        public static COMException Device(int code, string description)
        {
            int hresult = code == 401 ? unchecked((int)0x80040207) : code == 402 ? unchecked((int)0x80040208) : unchecked((int)0x80040300) + code - 600;
            return new COMException(description + " (UPnP error " + code + ")", hresult);
        }
    }
}
