/*
 * Maps a RENDERERTYPE value to the pack URI of its large device-control image; it is the Uri
 * counterpart of the string-keyed RendererConverter but picks different images for some types.
 */
using MediaController.Common;
using System;
using System.Globalization;
using System.Windows.Data;

namespace MediaController.ViewUtils
{
    public class RendererTypeToImgUriConveter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null passes through as null before the unboxing cast.
            if(value == null)
            {
                return null;
            }

            // Only a boxed RENDERERTYPE unboxes here; a string throws InvalidCastException.
            var rendererType = (RENDERERTYPE)value;
            Uri retUri = null;
            switch (rendererType)
            {
                case RENDERERTYPE.UNKNOWN: 
                    retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_Unknown.png");
                        break;
                // LOCAL falls through to the netbook image, whereas RendererConverter gives
                // "LOCAL" the unknown image.
                case RENDERERTYPE.LOCAL:
                case RENDERERTYPE.NETBOOK:
                        retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_Netbook.png");
                        break;
                case RENDERERTYPE.TV:
                        retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_TV.png");
                        break;
                case RENDERERTYPE.DESKTOP:
                        retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_Desktop.png");
                        break;
                case RENDERERTYPE.PHOTOFRAME:
                        retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_PhotoFrame.png");
                        break;
                // SPEAKER and MOBILEPHONE both get the TV image here, not the home theater and
                // mobile images that RendererConverter uses.
                case RENDERERTYPE.SPEAKER:
                        retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_TV.png");
                        break;
                case RENDERERTYPE.MOBILEPHONE:
                        retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_TV.png");
                        break;
                // QUAVILORCOMPUTER reuses the desktop image and QUAVILORTV the TV image.
                case RENDERERTYPE.QUAVILORCOMPUTER:
                        retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_Desktop.png");

                        break;
                case RENDERERTYPE.QUAVILORTV:
                        retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_TV.png");
                        break;
                default:
                    // Values outside the listed members throw ArgumentOutOfRangeException rather
                    // than falling back to the unknown image.
                    throw new ArgumentOutOfRangeException();
            }
            return retUri;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back returns the converter parameter unchanged, ignoring the value.
            return parameter;
        }
    }
}
