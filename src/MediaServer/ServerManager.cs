/*
 * Tracks UPnP media servers found on the network in a map keyed by unique device name and forwards
 * add, remove and search-complete events to registered observers. FindServers starts a search
 * whose callbacks fill and prune the map. ReportServerAdd and ReportServerRemoval let other code
 * add or drop entries through the same notification paths. Map access is guarded by locking the
 * dictionary, while observer callbacks run outside that lock. FindByUDN looks up a single device
 * with a separate finder and returns a Server without storing it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UPNPAVTOOLKITlib;
using UPNPLib;
using MediaController.Common;
using MediaController.Utils;

namespace MediaController.MediaServer
{
    public class ServerManager : IServerManager
    {
        FileLogger Logger = FileLogger.Instance;
        /// <summary>
        /// Keyed by UniqueDeviceName; every read or write locks this dictionary.
        /// </summary>
        Dictionary<string, Server> ServerMap = new Dictionary<string, Server>();

        UPnPFinder serverFinder = new UPnPFinder();

        List<IServerManagerCallback> _CallbackObservers = new List<IServerManagerCallback>();
        /// <summary>
        /// Callers add and remove observers on the returned list directly, and the list is iterated
        /// without a lock when events fire.
        /// </summary>
        public List<IServerManagerCallback> Observers
        {
            get
            {
                return _CallbackObservers;
            }
        }


        #region IServerManager Members
        /// <summary>
        /// Explicit call from outside
        /// </summary>
        public void FindServers()
        {
            Logger.Log(LogLevel.DEBUG, "DataProvider.GetServers");
            string deviceType = "urn:schemas-upnp-org:device:MediaServer:1";

            // Searches for MediaServer:1 devices, with ServerAdded, ServerRemoved and
            // ServerSearchComplete as the callbacks.
            serverFinder.Find(deviceType, ServerAdded, ServerRemoved, ServerSearchComplete);
        }
        /// <summary>
        /// Looks up by unique device name. A missing key throws inside the try and yields null.
        /// </summary>
        public Server GetServerByName(string udn)
        {
            lock (ServerMap)
            {
                try
                {
                    return ServerMap[udn];
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers can iterate it while the map changes.
        /// </summary>
        public List<Server> GetActiveServers()
        {
            var list = new List<Server>();
            lock (ServerMap)
            {
                foreach (var s in ServerMap.Values)
                {
                    list.Add(s);
                }
            }
            return list;
        }

        public bool Present(string uniquename)
        {
            bool isPresent = false;
            lock (ServerMap)
            {
                isPresent = ServerMap.ContainsKey(uniquename);
            }

            return isPresent;
        }

        /// <summary>
        /// Calling Present while already holding the lock works because Monitor locks are
        /// re-entrant. An absent server returns false without any accessibility check.
        /// </summary>
        public bool CheckAccess(string uniquename)
        {
            lock (ServerMap)
            {
                if (Present(uniquename))
                {
                    return Helper.IsDeviceAccessible(ServerMap[uniquename].InternalDevice);
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Goes through the same path as a removal reported by the search: it drops the entry and
        /// notifies observers.
        /// </summary>
        public void ReportServerRemoval(Server server)
        {
            ServerRemoved(0, server.UniqueDeviceName);
        }
        #region UPnP Search Event Handler

        /// <summary>
        /// Ignores devices already in the map and devices whose model name contains a fixed
        /// filtered substring. Only a newly created server is announced, after the lock is
        /// released.
        /// </summary>
        private void ServerAdded(int lFindData, UPNPLib.UPnPDevice pDevice, ref Guid pIntf)
        {
            UPNPLib.IUPnPDevice device = pDevice;
            if (device == null)
                return;
            Server server = null;
            lock (ServerMap)
            {
                if (!ServerMap.ContainsKey(device.UniqueDeviceName))
                {
                    // hide the server which is provided by itself.
                    if (device.ModelName.ToLower().Contains("vaio media plus"))
                    {
                        return;
                    }
                    server = new Server
                    {
                        ServerManager = this,
                        InternalDevice = (UPNPAVTOOLKITlib.IUPnPDevice)pDevice,
                        UniqueDeviceName = device.UniqueDeviceName,
                        Name = Helper.FormatFriendlyName(device.FriendlyName),
                        Description = device.Description,
                        NetworkInterfaceIPAddress = Helper.GetIPAddressForInterface(pIntf),
                        DeviceIPAddress = Helper.GetDeviceIPAddress((UPNPAVTOOLKITlib.IUPnPDevice)pDevice)
                    };
                    ServerMap.Add(device.UniqueDeviceName, server);
                }else
                {
                    return;
                }
                
            }
            if(server != null)
            {
                // Observers are called outside the lock, so they run without holding the map.
                Observers.ForEach(o => o.ServerAdded(server));
            }
              if(device !=null)  Logger.Log(LogLevel.INFO, "ServerAdded {0}, {1}", device.UniqueDeviceName, device.FriendlyName);
        }

        /// <summary>
        /// Observers receive a fresh Server that carries only the device name and the manager, not
        /// the removed entry. This also happens when the name was never in the map.
        /// </summary>
        private void ServerRemoved(int lFindData, string bstrUDN)
        {
            Logger.Log(LogLevel.INFO, "ServerRemoved {0}", bstrUDN);
            lock (ServerMap)
            {
                ServerMap.Remove(bstrUDN);
            }
            var theServer = new Server();
            theServer.ServerManager = this;
            theServer.UniqueDeviceName = bstrUDN;
            if (theServer != null)
            {
                Observers.ForEach(o => o.ServerRemoved(theServer));
            }
        }

        private void ServerSearchComplete(int lFindData)
        {
            Logger.Log(LogLevel.DEBUG, "SearchComplete {0}", lFindData);
            Observers.ForEach(o => o.ServerSearchComplete());
        }
        #endregion

        /// <summary>
        /// The result is not added to the map and has no ServerManager or NetworkInterfaceIPAddress
        /// set.
        /// </summary>
        public Server FindByUDN(string udn)
        {
            UPnPFinder finder = new UPnPFinder();
            
            UPNPLib.UPnPDevice dev = finder.FindByUDN(udn);
            if (dev == null)
                return null;
            Server server = new Server
            {
                InternalDevice = (UPNPAVTOOLKITlib.IUPnPDevice)dev,
                UniqueDeviceName = dev.UniqueDeviceName,
                Name = Helper.FormatFriendlyName(dev.FriendlyName),
                Description = dev.Description,
                DeviceIPAddress = Helper.GetDeviceIPAddress((UPNPAVTOOLKITlib.IUPnPDevice)dev)
            };

            return server;
        }

        /// <summary>
        /// A null server is ignored. If the UniqueDeviceName is already in the map, Dictionary.Add
        /// throws, so no observer is notified.
        /// </summary>
        public void ReportServerAdd(Server server)
        {
            if(server != null)
            {
                lock (ServerMap)
                {
                    ServerMap.Add(server.UniqueDeviceName, server);
                }
                Observers.ForEach(o => o.ServerAdded(server));
                Logger.Log(LogLevel.INFO, "Server Added manullay {0}, {1}", server.UniqueDeviceName, server.Name);
            }
        }
    }
}
