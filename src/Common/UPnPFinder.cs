using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using MediaController.Utils;

namespace MediaController.Common
{
    /// <summary>	
    /// Handle all of the UPnP required
    /// to initialize, discover, and handle 
    /// device and services instances.
    /// </summary>
    internal class UPnPFinder : IDisposable,
        UPNPLib.IUPnPDeviceFinderCallback, UPNPLib.IUPnPDeviceFinderAddCallbackWithInterface
    {
        /// <summary>
        /// The UPnP root device finder object.
        /// </summary>
        private UPNPLib.IUPnPDeviceFinder m_deviceFinder;

        /// <summary>
        /// The UPnP finter token value.
        /// </summary>
        private int m_lFind;

        /// <summary>
        /// Each Find call replaces these callbacks. The constructor fills them with no-op
        /// delegates, so a COM callback that arrives before any Find has a delegate to call.
        /// </summary>
        private UPnPDeviceRemoved deviceRemovedCallback;
        private UPnPDeviceAdded deviceAddedCallback;
        private UPnPSearchComplete searchCompleteCallback;

        public delegate void UPnPDeviceAdded(int lFindData, UPNPLib.UPnPDevice pDevice, ref Guid guidInterface);
        public delegate void UPnPDeviceRemoved(int lFindData, string bstrUDN);
        public delegate void UPnPSearchComplete(int lFindData);
        private ILog logger;
        private bool disposed;

        /// <summary>
        /// The search-complete callback is set before delegating. A call to the three-argument
        /// overload keeps whatever search-complete callback was set last.
        /// </summary>
        public void Find(string type, UPnPDeviceAdded deviceAdded, UPnPDeviceRemoved deviceRemoved, UPnPSearchComplete searchComplete)
        {
            searchCompleteCallback = searchComplete;
            Find(type, deviceAdded, deviceRemoved);
        }

        public void Find(String type, UPnPDeviceAdded deviceAdded, UPnPDeviceRemoved deviceRemoved)
        {
            deviceAddedCallback = deviceAdded;
            deviceRemovedCallback = deviceRemoved;
            // The device finder will allow us to search the network
            // for the types of device that we are interested in.

            try
            {
                // One finder is created on first use and shared by Find, FindSync and FindByUDN.
                // The header and address family are therefore set only once per finder instance.
                if (m_deviceFinder == null)
                {
                    m_deviceFinder = new UPNPLib.UPnPDeviceFinderClass();
                    UPNPLib.IUPnPHttpHeaderControl httpHeaderControl = (UPNPLib.IUPnPHttpHeaderControl)m_deviceFinder;
                    // Each header line passed here must end with CRLF.
                    httpHeaderControl.AddRequestHeaders("User-Agent: /ExampleVendor_EasyContentShare/1.00\r\n");

                    //IPv4 only 
                    ((UPNPLib.IUPnPAddressFamilyControl)m_deviceFinder).SetAddressFamily(1);
                }

                // Create an asychronous find request for the given Device type
                m_lFind = m_deviceFinder.CreateAsyncFind(type, 0, this);

                // Request that the find for the given device starts.
                // This will cause 'DeviceAdded' and 'DeviceRemoved' call backs.
                m_deviceFinder.StartAsyncFind(m_lFind);
            }
            catch (System.SystemException)
            {
                // This is most likely that we are not on the local machine.
                // In this instance, you could create a MediaServer on the local machine
                // and search for media on both Servers.
                if (m_deviceFinder != null)
                {
                    // The failed finder is released and cleared, so the next call builds a fresh
                    // one with its header and address family set again.
                    if (Marshal.IsComObject(m_deviceFinder)) Marshal.ReleaseComObject(m_deviceFinder);
                    m_deviceFinder = null;
                }
            }
        }
        public UPNPLib.UPnPDevices FindSync(string type)
        {
            try
            {
                if (m_deviceFinder == null)
                {
                    m_deviceFinder = new UPNPLib.UPnPDeviceFinderClass();
                    UPNPLib.IUPnPHttpHeaderControl httpHeaderControl = (UPNPLib.IUPnPHttpHeaderControl)m_deviceFinder;
                    httpHeaderControl.AddRequestHeaders("User-Agent: /ExampleVendor_EasyContentShare/1.00\r\n");

                    //IPv4 only 
                    ((UPNPLib.IUPnPAddressFamilyControl)m_deviceFinder).SetAddressFamily(1);
                }

                // FindByType blocks until the search finishes, so avoid calling this on the UI
                // thread.
                return m_deviceFinder.FindByType(type,0);
            }
            catch (System.SystemException)
            {
                // This is most likely that we are not on the local machine.
                // In this instance, you could create a MediaServer on the local machine
                // and search for media on both Servers.
                if (m_deviceFinder != null)
                {
                    if (Marshal.IsComObject(m_deviceFinder)) Marshal.ReleaseComObject(m_deviceFinder);
                    m_deviceFinder = null;
                }
                // Callers must handle null, which is how any SystemException during the search is
                // reported.
                return null;
            }
        }

        public UPNPLib.UPnPDevice FindByUDN(string udn)
        {
            try
            {
                if (m_deviceFinder == null)
                {
                    m_deviceFinder = new UPNPLib.UPnPDeviceFinderClass();
                    UPNPLib.IUPnPHttpHeaderControl httpHeaderControl = (UPNPLib.IUPnPHttpHeaderControl)m_deviceFinder;
                    httpHeaderControl.AddRequestHeaders("User-Agent: /ExampleVendor_EasyContentShare/1.00\r\n");

                    //IPv4 only 
                    ((UPNPLib.IUPnPAddressFamilyControl)m_deviceFinder).SetAddressFamily(1);
                }

                return m_deviceFinder.FindByUDN(udn);
            }
            catch (System.SystemException)
            {
                // This is most likely that we are not on the local machine.
                // In this instance, you could create a MediaServer on the local machine
                // and search for media on both Servers.
                if (m_deviceFinder != null)
                {
                    if (Marshal.IsComObject(m_deviceFinder)) Marshal.ReleaseComObject(m_deviceFinder);
                    m_deviceFinder = null;
                }
                return null;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // get rid of managed resources
                    if (m_deviceFinder != null && m_lFind != 0)
                    {
                        // Only the token from the most recent Find is cancelled; without a Find
                        // there is none.
                        m_deviceFinder.CancelAsyncFind(m_lFind);
                    }
                    // ProcessDeviceRemoved checks for null, so a removal already queued on the
                    // dispatcher does nothing after Dispose.
                    deviceAddedCallback = null;
                    deviceRemovedCallback = null;
                }

                // get rid of unmanaged resources
                if (m_deviceFinder != null)
                {
                    // The finalizer path skips the cancel but still releases the COM object.
                    if (Marshal.IsComObject(m_deviceFinder)) Marshal.ReleaseComObject(m_deviceFinder);
                }

                m_deviceFinder = null;
                disposed = true;
            }
        }

        ~UPnPFinder()
        {
            Dispose(false);
        }

        #endregion

        #region UPNPLib.IUPnPDeviceFinderCallback Members
        /// <summary>
        /// The find callback for any device not filtered out by 
        /// the find criteria.
        /// Called when the Async find finds a device matching the
        /// search criteria given.
        /// </summary>
        /// <param name="lFindData">The find token created for
        /// this find operation.</param>
        /// <param name="pDevice">The UPnP device object that
        /// was discovered.</param>
        public void DeviceAdded(int lFindData, UPNPLib.UPnPDevice pDevice)
        {
        }

        private void ProcessDeviceAdded(int lFindData, UPNPLib.UPnPDevice pDevice, Guid pguidInterface)
        {
            if (Application.Current != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    // The Guid passed by ref is a local copy, so changes the callback makes never
                    // reach the COM caller.
                    deviceAddedCallback(lFindData, pDevice, ref pguidInterface);
                }
                else
                {
                    // The call is posted back through DeviceAddedWithInterface, so the second pass
                    // runs on the UI thread inside the same try/catch. For a device found off the
                    // UI thread, its debug line is logged twice.
                    Application.Current.Dispatcher.BeginInvoke(new UPnPDeviceAdded(this.DeviceAddedWithInterface), DispatcherPriority.Normal, new object[] { lFindData, pDevice, pguidInterface });
                }
            }
            else
            {
                // Without a WPF Application there is no dispatcher, so the device is logged and
                // dropped.
                logger.Log(LogLevel.CRITICAL, "Not a Wpf application ?. Discover failed.");
            }
        }

        /// <summary>
        /// The find callback for any device not filtered out by 
        /// the find criteria.
        /// Called when the Async find finds a device matching the
        /// search criteria given.
        /// </summary>
        /// <param name="lFindData">The find token created for
        /// this find operation.</param>
        /// <param name="pDevice">The UPnP device object that
        /// was discovered.</param>
        /// <param name="pguidInterface">The interface guid.</param>
        public void DeviceAddedWithInterface(int lFindData, UPNPLib.UPnPDevice pDevice, ref Guid pguidInterface)
        {
            logger.Log(LogLevel.DEBUG, "DeviceAdded: " + pDevice.FriendlyName);
            try
            {
                // Exceptions from the callback are logged here instead of propagating into the COM
                // caller.
                ProcessDeviceAdded(lFindData, pDevice, pguidInterface);
            }
            catch (Exception e)
            {
                logger.Log(LogLevel.CRITICAL, "Failed to process discovered device. Rougue device?", e);
            }
        }
        private void ProcessDeviceRemoved(int lFindData, string bstrUDN)
        {
            if (Application.Current != null)
            {
                try
                {
                    if (Application.Current.Dispatcher.CheckAccess())
                    {
                        if (deviceRemovedCallback != null)
                        {
                            deviceRemovedCallback(lFindData, bstrUDN);
                        }
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(new UPnPDeviceRemoved(this.DeviceRemoved), DispatcherPriority.Normal, new object[] { lFindData, bstrUDN });
                    }
                } catch(System.InvalidOperationException e)
                {
                    // A removal that fails on the UI thread is logged and dropped; posting it
                    // again would only fail again on the same thread.
                    logger.Log(LogLevel.CRITICAL, "Failed to process removed device.", e);
                }
            }
            else
            {
                logger.Log(LogLevel.CRITICAL, "Not a Wpf application ?. Discover failed.");
            }
        }
        /// <summary>
        /// The find callback for any device not filtered out by 
        /// the find criteria.
        /// Called when the Async find finds a device matching the
        /// search criteria given that the advertisement for earlier 
        /// dicovery or the device has expired.
        /// </summary>
        /// <param name="lFindData">The find token created for
        /// this find operation.</param>
        /// <param name="bstrUDN">The device UDN.</param>
        public void DeviceRemoved(int lFindData, string bstrUDN)
        {
            ProcessDeviceRemoved(lFindData, bstrUDN);
        }

        /// <summary>
        /// The find callback for search completion.
        /// </summary>
        /// <param name="lFindData">The find token created for
        /// this find operation.</param>
        public void SearchComplete(int lFindData)
        {
            logger.Log(LogLevel.DEBUG, "Search complete", lFindData);
            if (Application.Current != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    searchCompleteCallback(lFindData);
                }
                else
                {
                    // SearchComplete reposts itself onto the UI thread, so its debug log line
                    // appears once per thread.
                    Application.Current.Dispatcher.BeginInvoke(new UPnPSearchComplete(this.SearchComplete), DispatcherPriority.Normal, new object[] { lFindData });
                }
            }
            else
            {
                logger.Log(LogLevel.CRITICAL, "Not a Wpf application ?. Discover failed.");
            }

        }

        #endregion

        public UPnPFinder()
        {
            //Empty callback to make sure callback is never null.
            deviceRemovedCallback = new UPnPDeviceRemoved((lf, udn) => { });
            deviceAddedCallback = new UPnPDeviceAdded((int lf, UPNPLib.UPnPDevice pd, ref Guid gi) => { });
            searchCompleteCallback = new UPnPSearchComplete((lf) => { });
            logger = FileLogger.Instance;
        }
    }
}
