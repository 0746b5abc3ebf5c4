/*
 * Defines an empty view model on ViewModelBase that adds no state or behavior of its own.
 */
using MediaController.Utils;
using System.Windows;

namespace MediaController.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        public SettingsViewModel()
        {

        }
    }
}
