/*
 * Declares an empty view model deriving from ViewModelBase; it adds no state or behavior beyond
 * its base class.
 */
using System.Windows;
using MediaController.Utils;
using System.Windows.Controls;
using System.Windows.Threading;
using MediaController.Properties;
using System.Net.Cache;
using MediaController.ViewUtils;

namespace MediaController.ViewModels
{
    public class LocalWMPViewModel : ViewModelBase
    {
        
        public LocalWMPViewModel()
        {
           
        }

    }
}
