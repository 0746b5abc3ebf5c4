using System;
using System.Collections.Generic;
using MediaController.Formats;

namespace MediaController.MediaRenderer
{
    /// <summary>
    /// Interface Class about Renderer management
    /// </summary>
    public interface IRendererManager
    {

        /// <summary>
        /// Call AllSearch
        /// </summary>
        void FindRenderers();

        /// <summary>
        /// Get List of Avctive Renderers
        /// </summary>
        /// <returns></returns>
        List<Renderer> GetActiveRenderers();
        /// <summary>
        /// Get Renderer by Renderer name
        /// </summary>
        /// <param name="uniqueDeviceName"></param>
        /// <returns></returns>
        Renderer GetRendererByName(string uniqueDeviceName);

        /// <summary>
        /// Observers
        /// </summary>
        List<IRendererManagerCallback> Observers
        {
            // The manager owns this list; callers add or remove IRendererManagerCallback instances
            // here to receive added, removed and search-complete notifications.
            get;
        }

        /// <summary>
        /// Exclude Renderer when call Removelistener...
        /// </summary>
        /// <param name="renderer"></param>
        void ReportRendererRemoval(Renderer renderer);
        /// <summary>
        /// Check if a renderer 's alive. Param "uniquename" is udn.
        /// </summary>
        /// <param name="uniquename"></param>
        /// <returns></returns>
        bool Present(String uniquename);
        /// <summary>
        /// Check TCP and UI state
        /// </summary>
        /// <param name="uniquename"></param>
        /// <returns></returns>
        bool CheckAccess(String uniquename);

        /// <summary>
        /// Reports whether a renderer search started by FindRenderers is still in progress.
        /// </summary>
        bool IsFinding();
        /// <summary>
        /// Exposes the resolution selector shared by callers of this manager.
        /// </summary>
        IResolutionSelector ResolutionSelector{ get;}
    }
}
