// Stand-in for the Network List Manager COM interop (namespace NETWORKLIST): the interfaces and
// enumerations the program uses, with the members it calls and the interop's values.
using System;
using System.Collections;

namespace NETWORKLIST
{
    public interface IEnumNetworks : IEnumerable
    {
    }

    public interface IEnumNetworkConnections : IEnumerable
    {
    }

    public interface INetwork
    {
        string GetName();
        NLM_NETWORK_CATEGORY GetCategory();
        NLM_CONNECTIVITY GetConnectivity();
        NLM_DOMAIN_TYPE GetDomainType();
        Guid GetNetworkId();
        IEnumNetworkConnections GetNetworkConnections();
    }

    public interface INetworkConnection
    {
        bool IsConnected { get; }
        Guid GetAdapterId();
        Guid GetConnectionId();
        NLM_CONNECTIVITY GetConnectivity();
        NLM_DOMAIN_TYPE GetDomainType();
    }

    public enum NLM_ENUM_NETWORK
    {
        NLM_ENUM_NETWORK_CONNECTED = 1
    }

    [Flags]
    public enum NLM_CONNECTIVITY
    {
        NLM_CONNECTIVITY_DISCONNECTED = 0,
        NLM_CONNECTIVITY_IPV4_LOCALNETWORK = 0x20
    }

    public enum NLM_NETWORK_CATEGORY
    {
        NLM_NETWORK_CATEGORY_PUBLIC = 0,
        NLM_NETWORK_CATEGORY_PRIVATE = 1
    }

    public enum NLM_DOMAIN_TYPE
    {
        NLM_DOMAIN_TYPE_NON_DOMAIN_NETWORK = 0
    }
}
