/*
 * Builds display data for one network adapter or one Network List Manager network, for binding in
 * a WPF view. The adapter constructor asks the Network List Manager COM API for a connected
 * network that has a connection on the adapter's GUID. It then picks the adapter's IPv4 address
 * and composes a localized status text. The four SubIP properties split that stored address into
 * octets, and the Setting command opens the system network settings.
 */
using MediaController.Utils;
using MediaController.ViewUtils;
using System;
using System.Diagnostics;
using System.Windows.Input;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows;
using NETWORKLIST;
using System.Runtime.InteropServices.ComTypes;

namespace MediaController.ViewModels
{
    public class NetworkViewModel : ViewModelBase
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }

        /// <summary>
        /// Set only by the NetworkInterface constructor, and only to an IPv4 address; it stays null
        /// when no connected network matches or the adapter has no IPv4 address.
        /// </summary>
        private IPAddress ipAddress = null;

        public bool IsWorking = false;
        public bool IsDHCP = false;

        public string SubIP1
        {
            get
            {
                if (ipAddress != null)
                {
                    return Convert.ToString(ipAddress.GetAddressBytes()[0]);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string SubIP2
        {
            get
            {
                if (ipAddress != null)
                {
                    return Convert.ToString(ipAddress.GetAddressBytes()[1]);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string SubIP3
        {
            get
            {
                if (ipAddress != null)
                {
                    return Convert.ToString(ipAddress.GetAddressBytes()[2]);
                }
                else
                {
                    return string.Empty;
                }
            }
        }


        public string SubIP4
        {
            get
            {
                if (ipAddress != null)
                {
                    return Convert.ToString(ipAddress.GetAddressBytes()[3]);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        private DelegateCommand settingCommand = null;

        /// <summary>
        /// Created on first read, after which the same command instance is returned to every later
        /// caller.
        /// </summary>
        public ICommand Setting
        {
            get
            {
                if (settingCommand == null)
                {
                    settingCommand = new DelegateCommand(this.OnSetting);
                }
                return settingCommand;
            }
        }

        public NetworkViewModel(NetworkInterface ni)
        {
            this.Type = ni.NetworkInterfaceType.ToString();
            this.Name = ni.Name;

            // Only adapters attached to a network the Network List Manager reports as connected
            // are found; any other adapter is shown as not connected, and ipAddress stays unset.
            INetworkConnection connection = GetCurConnection(ni.Id);
            if (connection == null)
            {
                this.Status = LocalizeResourceManager.GetString("STR_NOT_CONNECTED");
                return;
            }

            // If the adapter has several IPv4 addresses, each overwrites the previous one, so the
            // last one listed is kept; IPv6 addresses are passed over.
            foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
            {
                if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipAddress = ip.Address;
                    uint ipAddr = BitConverter.ToUInt32(ip.Address.GetAddressBytes(), 0);
                    uint ipMask = BitConverter.ToUInt32(ip.IPv4Mask.GetAddressBytes(), 0);
                }
            }

            // The connection was found among connected networks, yet its IsConnected flag is still
            // checked; when it is false the status falls back to the not-connected text.
            if (connection.IsConnected == true)
            {
                string strConnected = 
                    LocalizeResourceManager.GetString("STR_CONNECTED");

                if (ipAddress != null)
                {
                    this.Status = strConnected + " ( " + ipAddress + " )";
                }
                else
                {
                    this.Status = strConnected;
                }
            }
            else
            {
                this.Status = LocalizeResourceManager.GetString("STR_NOT_CONNECTED");
            }
        }

        /// <summary>
        /// Of the display properties only Name is assigned here, so Type and Status stay null and
        /// the SubIP properties return empty strings.
        /// </summary>
        public NetworkViewModel(INetwork ni)
        {
            this.Name = ni.GetName();

            string category = ni.GetCategory().ToString();
            string connectivity = ni.GetConnectivity().ToString();
            string domainType = ni.GetDomainType().ToString();
            Guid id = ni.GetNetworkId();
            string networkId = id.ToString();

            foreach (INetworkConnection c in ni.GetNetworkConnections())
            {
                Guid adapterId = c.GetAdapterId();

                string name = adapterId.ToString();

                string connectionId = c.GetConnectionId().ToString();
                connectivity = c.GetConnectivity().ToString();
                domainType = c.GetDomainType().ToString();
            }
        }

        /// <summary>
        /// Creates a new NetworkListManagerClass on each call and walks only networks enumerated as
        /// connected, returning the first connection whose adapter GUID matches, or null if none
        /// does.
        /// </summary>
        private INetworkConnection GetCurConnection(string strAdapterID)
        {
            NetworkListManagerClass nlm = new NetworkListManagerClass();

            NLM_CONNECTIVITY nlm_con = nlm.GetConnectivity();

            IEnumNetworks networkEnum = nlm.GetNetworks(NLM_ENUM_NETWORK.NLM_ENUM_NETWORK_CONNECTED);
            // The Guid constructor throws FormatException when the adapter Id is not in a GUID
            // format.
            Guid adapterId = new Guid(strAdapterID);

            foreach (INetwork network in networkEnum)
            {
                foreach (INetworkConnection c in network.GetNetworkConnections())
                {
                    if (adapterId == c.GetAdapterId())
                    {
                        return c;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Opens the system's network settings (the Network and Sharing Center).
        /// </summary>
        private void OnSetting()
        {
            // The /name switch makes control.exe open a Control Panel item by its canonical name.
            Process.Start("control.exe", "/name Microsoft.NetworkAndSharingCenter");
        }
    }
}
