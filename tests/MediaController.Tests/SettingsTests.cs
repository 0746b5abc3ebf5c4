using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using MediaController.Common;
using MediaController.Utils;
using MediaController.ViewModels;
using NETWORKLIST;
using Xunit;

namespace MediaController.Tests
{
    // A test here makes the stand-in network public, which every test of the process would see,
    // so these tests run alone. They need this PC to have a connected network.
    [CollectionDefinition("NetworkCategory", DisableParallelization = true)]
    public class NetworkCategoryCollection
    {
    }

    [Collection("NetworkCategory")]
    public class SettingsTests
    {
        private const string NetworkCategoryVariable = "MEDIACONTROLLER_NETWORK_CATEGORY";

        [Fact]
        public void NetworkBuiltFromAConnectedInterfaceReportsItConnectedWithItsAddress()
        {
            INetwork network = new NetworkListManagerClass().GetNetworks(NLM_ENUM_NETWORK.NLM_ENUM_NETWORK_CONNECTED).Cast<INetwork>().First();
            INetworkConnection connection = network.GetNetworkConnections().Cast<INetworkConnection>().Single();
            NetworkInterface ni = NetworkInterface.GetAllNetworkInterfaces().First(n => n.Name == network.GetName());
            IPAddress address = ni.GetIPProperties().UnicastAddresses.Select(a => a.Address).Last(a => a.AddressFamily == AddressFamily.InterNetwork);

            NetworkViewModel model = new NetworkViewModel(new WindowsAdapter(ni, connection.GetAdapterId()));

            Assert.Equal(ni.Name, model.Name);
            Assert.Equal(LocalizeResourceManager.GetString("STR_CONNECTED") + " ( " + address + " )", model.Status);
        }

        [Fact]
        public void SharingIsTurnedOnAndOffAndReadBack()
        {
            SharingService sharing = new SharingService();

            sharing.SetSharing(true);
            Assert.True(sharing.GetSharing());

            sharing.SetSharing(false);
            Assert.False(sharing.GetSharing());
        }

        [Fact]
        public void OnANetworkThatIsNotPrivateSharingReadsOffAndIsNotSwitched()
        {
            SharingService sharing = new SharingService();
            sharing.SetSharing(true);

            Environment.SetEnvironmentVariable(NetworkCategoryVariable, "PUBLIC");
            try
            {
                Assert.False(sharing.GetSharing());
                // Opens the sharing control panel instead.
                sharing.SetSharing(false);
            }
            finally
            {
                Environment.SetEnvironmentVariable(NetworkCategoryVariable, null);
            }

            Assert.True(sharing.GetSharing());
        }

        // On Windows an adapter's id is the GUID that the Network List Manager gives as its
        // connection's adapter id; Mono gives the interface's name ("eth0"), which NetworkViewModel
        // cannot read as a GUID. This shows a real interface with the id Windows would give it.
        private class WindowsAdapter : NetworkInterface
        {
            private readonly NetworkInterface ni;
            private readonly Guid id;

            public WindowsAdapter(NetworkInterface ni, Guid id)
            {
                this.ni = ni;
                this.id = id;
            }

            public override string Id
            {
                get { return id.ToString("B").ToUpperInvariant(); }
            }

            public override string Name
            {
                get { return ni.Name; }
            }

            public override NetworkInterfaceType NetworkInterfaceType
            {
                get { return ni.NetworkInterfaceType; }
            }

            public override IPInterfaceProperties GetIPProperties()
            {
                return ni.GetIPProperties();
            }
        }
    }
}
