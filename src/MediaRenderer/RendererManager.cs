using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Linq;

using UPNPLib;
using MediaController.Utils;
using MediaController.Formats;
using MediaController.Common;

namespace MediaController.MediaRenderer
{
    // This class manages Renderer instances
    // RendererManager adds and removes Renderers as it discovers them 
    public class RendererManager : IRendererManager
    {
        /// <summary>
        /// Set when a search starts and cleared by the search-complete callback.
        /// </summary>
        bool _isFinding;

        private IResolutionSelector resSelector = null;
        public IResolutionSelector ResolutionSelector { get { return resSelector; } }

        public RendererManager()
        {
            resSelector = new ResolutionSelector();
        }

        /// <summary>
        /// Renderers keyed by UDN; the UPnP callbacks and the public queries reach it from
        /// different threads, so every access takes a lock on it.
        /// </summary>
        Dictionary<string, Renderer> RendererMap = new Dictionary<string, Renderer>();

        List<IRendererManagerCallback> _CallbackObservers = new List<IRendererManagerCallback>();

        UPnPFinder rendererFinder = new UPnPFinder();

        ILog Logger = FileLogger.Instance;

        // Finds UPnP media renderers available on the network
        public void FindRenderers()
        {
            string upnpDeviceType = "urn:schemas-upnp-org:device:MediaRenderer:1";

            // The flag is set before Find, so a search that completes inside Find or on another
            // thread clears it.
            _isFinding = true;
            // find UPnP players
            this.rendererFinder.Find(upnpDeviceType, this.RendererAdded, this.RendererRemoved, this.RendererSearchComplete);
        }

        // Get a listing of media renderers available on the network
        // Use to populate list boxes
        public List<Renderer> GetActiveRenderers()
        {
            // A snapshot copy is returned so that callers can iterate it without holding the lock.
            List<Renderer> rendererList = new List<Renderer>();

            lock (RendererMap)
            {
                foreach (Renderer r in RendererMap.Values)
                    rendererList.Add(r);
            }

            return rendererList;
        }

        // Given a UDN for a renderer, retrieve it from the list
        // if it is active
        public Renderer GetRendererByName(string udn)
        {
            Renderer r;

            lock (RendererMap)
            {
                // An unknown or removed UDN gives null.
                RendererMap.TryGetValue(udn, out r);
            }

            return r;
        }

        // List of all the clients that want notification of when Renderers are added and removed
        public List<IRendererManagerCallback> Observers { get { return _CallbackObservers; } }

        // UPnP Callbacks

        // A renderer has been discoverd.
        void RendererAdded(
            int lFindData,
            [MarshalAs(UnmanagedType.Interface)] UPnPDevice pDevice,
            ref Guid pIntf)
        {
            // The finder's device object is used through two interop interfaces: UPNPLib here and
            // the AV toolkit type for the renderer.
            IUPnPDevice upnpDevice = pDevice;

            try
            {   
                if (upnpDevice != null)
                {
                    bool valid = false;

                    // A device counts as a usable renderer only if it offers AVTransport,
                    // RenderingControl and ConnectionManager; a device with no services is
                    // rejected.
                    if (upnpDevice.Services.Count > 0)
                    {
                        bool av = false;
                        bool rc = false;
                        bool cm = false;

                        foreach (UPnPService s in upnpDevice.Services)
                        {
                            if (s.ServiceTypeIdentifier.Equals("urn:schemas-upnp-org:service:AVTransport:1"))
                            {
                                av = true;
                            }

                            if (s.ServiceTypeIdentifier.Equals("urn:schemas-upnp-org:service:RenderingControl:1"))
                            {
                                rc = true;
                            }

                            if (s.ServiceTypeIdentifier.Equals("urn:schemas-upnp-org:service:ConnectionManager:1"))
                            {
                                cm = true;
                            }
                        }

                        // A non-short-circuit AND of the three flags; all three services are
                        // required.
                        valid = (av & rc & cm);
                    }

                    // Add Renderer to available list 
                    if (valid)
                    {
                        Renderer renderer = null;
                        lock (RendererMap)
                        {
                            // A UDN that is already known is ignored, so repeated announcements
                            // produce neither a duplicate entry nor a second notification.
                            if (!RendererMap.ContainsKey(upnpDevice.UniqueDeviceName))
                            {
                                renderer = new Renderer();

                                renderer.RendererManager    = this;
                                renderer.InternalDevice     = (UPNPAVTOOLKITlib.IUPnPDevice)pDevice;
                                renderer.UniqueDeviceName   = upnpDevice.UniqueDeviceName;
                                renderer.Name               = upnpDevice.FriendlyName;
                                renderer.Description        = upnpDevice.ModelName;
                                renderer.Manufacturer       = upnpDevice.ManufacturerName;
                                renderer.ModelName          = upnpDevice.ModelName;
                                renderer.ModelNumber        = upnpDevice.ModelNumber;
                                renderer.NetworkInterfaceIPAddress = Helper.GetIPAddressForInterface(pIntf);
                                renderer.DeviceIPAddress    = Helper.GetDeviceIPAddress((UPNPAVTOOLKITlib.IUPnPDevice)pDevice);
                                renderer.Control            = new RendererControl(renderer);
                                RendererMap.Add(upnpDevice.UniqueDeviceName, renderer);
                            }
                            else
                                return;
                        }
                        // Observers are notified outside the lock so that their callbacks cannot
                        // deadlock against the map.
                        if (renderer != null)
                        {
                            Observers.ForEach(o => o.RendererAdded(renderer));
                        }
                        Logger.Log(LogLevel.INFO, "RendererAdded {0}, {1}", upnpDevice.UniqueDeviceName, upnpDevice.FriendlyName);
                    }
                }
            }
            catch (SystemException ex) 
            {
                Logger.Log(LogLevel.CRITICAL, ex);
            }
        }

        // A renderer has been removed.
        // bstrUDN is the Unique Device Name, the Name it was added with
        void RendererRemoved(
             int lFindData,
             [MarshalAs(UnmanagedType.BStr)] String bstrUDN)
        {
            Logger.Log(LogLevel.CRITICAL, "RendererRemoved {0}", bstrUDN);

            lock (RendererMap)
            {
                // Removal of an unknown UDN is a no-op, but observers are still notified below.
                RendererMap.Remove(bstrUDN);
            }

            // Observers receive a new placeholder that carries only the UDN, not the stored
            // Renderer, so they must match on UniqueDeviceName.
            Renderer theRenderer = new Renderer();

            theRenderer.UniqueDeviceName = bstrUDN;    // dummy holder object
            Observers.ForEach(o => o.RendererRemoved(theRenderer));
        }

        void RendererSearchComplete(
            int lFindData)
        {
            Logger.Log(LogLevel.DEBUG, "SearchComplete {0}", lFindData);
            Observers.ForEach(o => o.RendererSearchComplete());
            // The flag is cleared only after the observers have run.
            _isFinding = false;
        }

        // Called when the renderer gets a subscription timeout 
        public void ReportRendererRemoval(Renderer renderer)
        {
            // A subscription timeout is treated the same as a network removal; 0 stands in for the
            // find handle.
            RendererRemoved(0, renderer.UniqueDeviceName);
        }

        // Check to see if we have a device with this uniquename and is
        // accessible (ie. can be connected to)
        // 
        // Useful when populating lists of available devices
        public bool Present(string uniquename)
        {
            bool result = false;

            lock (RendererMap)
            {
                result = RendererMap.ContainsKey(uniquename);
            }

            return result;
        }

        // Checks if we have a device available that not only supplied
        // a UniqueDeviceName, but also if it is accessible (ie. can be connected to)
        public bool CheckAccess(string uniquename)
        {
            lock (RendererMap)
            {
                // Present takes the same lock again; Monitor locks are re-entrant, so this does
                // not deadlock.
                if (Present(uniquename))
                {
                    // return true if the device is accessible
                    return Helper.IsDeviceAccessible(RendererMap[uniquename].InternalDevice);
                }
            }

            return false;
        }

        public bool IsFinding()
        {
            return _isFinding;
        }
    }
}
