using NETWORKLIST;

namespace MediaController.Utils
{
    /// <summary>
    /// Tells whether this PC is on a private network, the only kind on which media sharing is
    /// switched on.
    /// </summary>
    public static class NetworkTypeHelper
    {
        /// <summary>
        /// True when a connected network has the private category.
        /// </summary>
        public static bool IsNetworkPrivate()
        {
            NetworkListManagerClass nlm = new NetworkListManagerClass();
            foreach (INetwork network in nlm.GetNetworks(NLM_ENUM_NETWORK.NLM_ENUM_NETWORK_CONNECTED))
            {
                if (network.GetCategory() == NLM_NETWORK_CATEGORY.NLM_NETWORK_CATEGORY_PRIVATE)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
