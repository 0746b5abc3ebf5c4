/*
 * Chooses the items-panel template for a list from a content-kind string, looked up in the
 * application resources.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MediaController.ViewUtils
{
	public class ItemsPanelConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			ItemsPanelTemplate style = null;

			// The value must be non-null since it is read through ToString; PHOTOFOLDER and
			// PHOTODATE get PhotoDateMode_ItemsPanelStyle, and the movie, music and all kinds,
			// seven strings in all, share FileView_ItemsPanelStyle.
			switch (value.ToString())
			{
				case "MOVIEFOLDER":
					style = Application.Current.Resources["FileView_ItemsPanelStyle"] as ItemsPanelTemplate;
					break;
				case "MOVIEFILE":
					style = Application.Current.Resources["FileView_ItemsPanelStyle"] as ItemsPanelTemplate;
					break;
				case "PHOTOFOLDER":
				    style = Application.Current.Resources["PhotoDateMode_ItemsPanelStyle"] as ItemsPanelTemplate;
                    break;
				case "PHOTODATE":
					style = Application.Current.Resources["PhotoDateMode_ItemsPanelStyle"] as ItemsPanelTemplate;
					break;
				case "MUSICFOLDER":
					style = Application.Current.Resources["FileView_ItemsPanelStyle"] as ItemsPanelTemplate;
					break;
				case "MUSICFILE":
					style = Application.Current.Resources["FileView_ItemsPanelStyle"] as ItemsPanelTemplate;
					break;
				case "MUSICALBUM":
					style = Application.Current.Resources["FileView_ItemsPanelStyle"] as ItemsPanelTemplate;
					break;
				case "ALLFOLDER":
					style = Application.Current.Resources["FileView_ItemsPanelStyle"] as ItemsPanelTemplate;
					break;
				case "ALLFILE":
					style = Application.Current.Resources["FileView_ItemsPanelStyle"] as ItemsPanelTemplate;
					break;
			}
			// Unknown strings return null, and the as cast also gives null when the resource is
			// absent or is not an ItemsPanelTemplate.
			return style;
		}

		/// <summary>
		/// One-way only: converting back throws.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
