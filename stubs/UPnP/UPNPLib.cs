// Stand-in for UPNPLib, the interop of the Windows UPnP control-point API (upnp.dll).
// The device finder finds the two devices of the stand-in home network (UPnPStandIn.HomeNetwork)
// instead of searching the network; only the members the program calls are declared.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using UPnPStandIn;

namespace UPNPLib
{
    public interface IUPnPDevice
    {
        string UniqueDeviceName { get; }
        string FriendlyName { get; }
        string ManufacturerName { get; }
        string ModelName { get; }
        string ModelNumber { get; }
        string Description { get; }
        UPnPServices Services { get; }
    }

    public interface UPnPDevice : IUPnPDevice
    {
    }

    public interface UPnPDevices : IEnumerable
    {
    }

    public interface UPnPServices : IEnumerable
    {
        int Count { get; }
    }

    public interface UPnPService
    {
        string ServiceTypeIdentifier { get; }
    }

    public interface IUPnPDeviceDocumentAccess
    {
        string GetDocumentURL();
    }

    public interface IUPnPDeviceFinderCallback
    {
        void DeviceAdded(int lFindData, UPnPDevice pDevice);
        void DeviceRemoved(int lFindData, string bstrUDN);
        void SearchComplete(int lFindData);
    }

    public interface IUPnPDeviceFinderAddCallbackWithInterface
    {
        void DeviceAddedWithInterface(int lFindData, UPnPDevice pDevice, ref Guid pguidInterface);
    }

    public interface IUPnPDeviceFinder
    {
        int CreateAsyncFind(string bstrTypeURI, int dwFlags, object punkDeviceFinderCallback);
        void StartAsyncFind(int lFindData);
        void CancelAsyncFind(int lFindData);
        UPnPDevices FindByType(string bstrTypeURI, int dwFlags);
        UPnPDevice FindByUDN(string bstrUDN);
    }

    public interface IUPnPHttpHeaderControl
    {
        void AddRequestHeaders(string bstrHttpHeaders);
    }

    public interface IUPnPAddressFamilyControl
    {
        void SetAddressFamily(int dwFlags);
    }

    /// <summary>
    /// Finds the devices of the stand-in network. Asynchronous finds report on a pool thread, as the
    /// real finder reports on its own threads: DeviceAddedWithInterface (or DeviceAdded) for each
    /// device of the type, then SearchComplete.
    /// </summary>
    public class UPnPDeviceFinderClass : IUPnPDeviceFinder, IUPnPHttpHeaderControl, IUPnPAddressFamilyControl
    {
        private const int AddressFamilyIPv4 = 1;
        private static int lastFindData;
        private readonly Dictionary<int, (string Type, IUPnPDeviceFinderCallback Callback)> finds = new Dictionary<int, (string, IUPnPDeviceFinderCallback)>();
        private int addressFamily = 3;

        public int CreateAsyncFind(string bstrTypeURI, int dwFlags, object punkDeviceFinderCallback)
        {
            IUPnPDeviceFinderCallback callback = punkDeviceFinderCallback as IUPnPDeviceFinderCallback;
            if (callback == null)
                throw Faults.InvalidArgument("The callback does not implement IUPnPDeviceFinderCallback.");
            int lFindData = Interlocked.Increment(ref lastFindData);
            lock (finds)
                finds.Add(lFindData, (bstrTypeURI, callback));
            return lFindData;
        }

        public void StartAsyncFind(int lFindData)
        {
            (string Type, IUPnPDeviceFinderCallback Callback) find;
            lock (finds)
                if (!finds.TryGetValue(lFindData, out find))
                    throw Faults.InvalidArgument("Unknown find " + lFindData + ".");
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Guid loopback = LoopbackInterface();
                foreach (StandInDevice device in Find(find.Type))
                {
                    if (!IsActive(lFindData))
                        return;
                    if (find.Callback is IUPnPDeviceFinderAddCallbackWithInterface withInterface)
                        Report(() => withInterface.DeviceAddedWithInterface(lFindData, device, ref loopback));
                    else
                        Report(() => find.Callback.DeviceAdded(lFindData, device));
                }
                if (IsActive(lFindData))
                    Report(() => find.Callback.SearchComplete(lFindData));
            });
        }

        public void CancelAsyncFind(int lFindData)
        {
            lock (finds)
                finds.Remove(lFindData);
        }

        public UPnPDevices FindByType(string bstrTypeURI, int dwFlags)
        {
            return new ItemCollection(Find(bstrTypeURI));
        }

        public UPnPDevice FindByUDN(string bstrUDN)
        {
            return Find("ssdp:all").FirstOrDefault(d => d.UniqueDeviceName == bstrUDN);
        }

        /// <summary>
        /// The headers would go with the search requests; the stand-in network sends none.
        /// </summary>
        public void AddRequestHeaders(string bstrHttpHeaders)
        {
            if (bstrHttpHeaders == null || !bstrHttpHeaders.EndsWith("\r\n"))
                throw Faults.InvalidArgument("Each header line must end with CRLF.");
        }

        public void SetAddressFamily(int dwFlags)
        {
            if (dwFlags < 1 || dwFlags > 3)
                throw Faults.InvalidArgument("Address family must be 1 (IPv4), 2 (IPv6) or 3 (both).");
            addressFamily = dwFlags;
        }

        /// <summary>
        /// The devices answer on 127.0.0.1, so an IPv6-only finder finds none.
        /// </summary>
        private IEnumerable<StandInDevice> Find(string type)
        {
            if ((addressFamily & AddressFamilyIPv4) == 0)
                return Enumerable.Empty<StandInDevice>();
            return HomeNetwork.Devices.Where(d => type == "ssdp:all" || type == "upnp:rootdevice" || type == d.DeviceType);
        }

        /// <summary>
        /// A callback that fails only returns an error to the finder, which goes on.
        /// </summary>
        private static void Report(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception)
            {
            }
        }

        private bool IsActive(int lFindData)
        {
            lock (finds)
                return finds.ContainsKey(lFindData);
        }

        /// <summary>
        /// The interface the devices were found on: the loopback adapter's id (a GUID on Windows).
        /// </summary>
        private static Guid LoopbackInterface()
        {
            NetworkInterface loopback = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
            Guid id;
            return loopback != null && Guid.TryParse(loopback.Id, out id) ? id : Guid.Empty;
        }
    }
}
