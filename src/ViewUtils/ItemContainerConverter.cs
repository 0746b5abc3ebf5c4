/*
 * Maps a content-kind string to an item Style taken from the application resources, for use as a
 * binding converter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MediaController.ViewUtils
{
	public class ItemContainerConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Style style = null;

			// The value is read through ToString, so it must be non-null; the two photo kinds get
			// the photo-date style and the seven movie, music and all kinds share one file-view
			// style, e.g. "PHOTODATE" gives ui_stlListViewItemPhotoDate.
			switch (value.ToString())
			{
				case "MOVIEFOLDER":
					style = Application.Current.Resources["FileView_ItemsPanelStyle"] as Style;
					break;
				case "MOVIEFILE":
					style = Application.Current.Resources["FileView_ItemsPanelStyle"] as Style;
					break;
				case "PHOTOFOLDER":
					style = Application.Current.Resources["ui_stlListViewItemPhotoDate"] as Style;
					break;
				case "PHOTODATE":
					style = Application.Current.Resources["ui_stlListViewItemPhotoDate"] as Style;
					break;
				case "MUSICFOLDER":
					style = Application.Current.Resources["FileView_ItemsPanelStyle"] as Style;
					break;
				case "MUSICFILE":
					style = Application.Current.Resources["FileView_ItemsPanelStyle"] as Style;
					break;
				case "MUSICALBUM":
					style = Application.Current.Resources["FileView_ItemsPanelStyle"] as Style;
					break;
				case "ALLFOLDER":
					style = Application.Current.Resources["FileView_ItemsPanelStyle"] as Style;
					break;
				case "ALLFILE":
					style = Application.Current.Resources["FileView_ItemsPanelStyle"] as Style;
					break;
			}
			// Any other string returns null, as does a key that is missing or holds something
			// other than a Style.
			return style;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
