using System.Windows;
using MediaController.Utils;
using System.Windows.Controls;
using System.Windows.Threading;
using MediaController.Views.Device.Content;
using MediaController.Properties;
using MediaController.Views.Device;
using System.Net.Cache;
using MediaController.ViewUtils;
using WMLSS = WMLSS2Lib;
using SSPWrapper;

namespace MediaController.ViewModels
{
    /// <summary>
    /// Empty view model; only the ViewModelBase behaviour is present.
    /// </summary>
    public class LocalWMPViewModel : ViewModelBase
    {
        
        public LocalWMPViewModel()
        {
           
        }

    }
}
