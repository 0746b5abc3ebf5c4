/*
 * Turns a media-kind string into a small list icon loaded from the application's packed image
 * resources.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace MediaController.ViewUtils
{
    public class MediaConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage srcIcon = null;
            // Only FOLDER, MOVIE, MUSIC and PHOTO match, exactly and case-sensitively; the value
            // must be non-null because it is read through ToString.
            switch (value.ToString())
            {
                case "FOLDER":
                    srcIcon = new BitmapImage(new Uri("pack://application:,,,/EasyContentShare;component/Images/DeviceControl/ListIcon_Folder.png"));
                    break;
                case "MOVIE":
                    srcIcon = new BitmapImage(new Uri("pack://application:,,,/EasyContentShare;component/Images/DeviceControl/ListIcon_Movie.png"));
                    break;
                case "MUSIC":
                    srcIcon = new BitmapImage(new Uri("pack://application:,,,/EasyContentShare;component/Images/DeviceControl/ListIcon_Music.png"));
                    break;
                case "PHOTO":
                    srcIcon = new BitmapImage(new Uri("pack://application:,,,/EasyContentShare;component/Images/DeviceControl/ListIcon_Photo.png"));
                    break;
            }

            // Each call builds a new BitmapImage; any other string returns null, leaving the bound
            // image empty.
            return srcIcon;
        }

        /// <summary>
        /// Bindings must be one-way, since converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
