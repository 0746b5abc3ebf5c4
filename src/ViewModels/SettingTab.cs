using System;

namespace MediaController.ViewModels
{
	/// <summary>
	/// Index of Setting Tab
	/// </summary>
    public enum SettingTab
    {
        /// <summary>
        /// Values are explicit because they match the tab index, so order here must track the tab
        /// order.
        /// </summary>
        Summary = 0, 
        Player = 1, 
        LocalServer = 2, 
        RemoteServer = 3, 
        Network = 4
    }
}
