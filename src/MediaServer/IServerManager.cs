using System;
using System.Collections.Generic;

namespace MediaController.MediaServer
{
    public interface IServerManager
    {
        /// <summary>
        /// Call ALL-Search
        /// </summary>
        void FindServers();

        /// <summary>
        /// Get Active Server
        /// </summary>
        /// <returns></returns>
        List<Server> GetActiveServers();
        /// <summary>
        /// Get Server by name
        /// </summary>
        /// <param name="uniqueDeviceName"></param>
        /// <returns></returns>
        Server GetServerByName(String uniqueDeviceName);

        /// <summary>
        /// Observer
        /// </summary>
        List<IServerManagerCallback> Observers
        {
            // Callers register IServerManagerCallback instances here to receive server added,
            // removed and search-complete notifications.
            get;
        }

        /// <summary>
        /// Check if Server is still alive by udn
        /// </summary>
        /// <param name="uniquename"></param>
        /// <returns></returns>
        bool Present(String uniquename);

        /// <summary>
        /// Check TCP Connection and UI State
        /// </summary>
        /// <param name="uniquename"></param>
        /// <returns></returns>
        bool CheckAccess(String uniquename);

        /// <summary>
        /// Exclude Server when call Removelistener...
        /// </summary>
        /// <param name="server"></param>
        void ReportServerRemoval(Server server);
        /// <summary>
        /// Find Server by UDN
        /// </summary>
        /// <param name="udn"></param>
        /// <returns></returns>
        Server FindByUDN(String udn);
        /// <summary>
        /// Counterpart of ReportServerRemoval, used to bring a server into the manager's active
        /// set.
        /// </summary>
        void ReportServerAdd(Server server);
    }
}
