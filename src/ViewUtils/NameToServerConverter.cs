/*
 * Resolves an alias whose part before the first backslash is a unique device name into the Name of
 * the matching server listed by the main window's content selector.
 */
using MediaController.ViewModels;
using MediaController.Views;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MediaController.ViewUtils
{
    public class NameToServerConverter : IValueConverter
    {
		private readonly char[] splitChar = new char[] { '\\', '/' };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			if (value == null)
				return null;

	        var aliasName = value as string;

	        var pos = aliasName.IndexOf('\\');
	        // With no backslash the alias is returned unchanged; e.g. "uuid:1\Music" looks up the
	        // server "uuid:1".
	        if (pos < 0)
				return aliasName;

	        var uniqueDeviceName = aliasName.Substring(0, pos);

			var peakMainWindow = Application.Current.MainWindow as PeakMain;
			var peakMainViewModel = peakMainWindow.DataContext as PeakMainViewModel;
			foreach (var server in peakMainViewModel.ContentSelectorViewModel.Servers)
	        {
		        if (server.UniqueDeviceName == uniqueDeviceName)
		        {
			        return server.Name;
		        }
	        }

	        // No server with that unique device name yields an empty string, not the alias.
	        return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
