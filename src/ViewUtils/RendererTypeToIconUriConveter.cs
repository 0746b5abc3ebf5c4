/*
 * Maps a RENDERERTYPE value to the pack URI of a DeviceIconSelect image from the settings image
 * folder, returning a Uri rather than a loaded image.
 */
using MediaController.Common;
using System;
using System.Globalization;
using System.Windows.Data;

namespace MediaController.ViewUtils
{
    public class RendererTypeToIconUriConveter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value passes through as null, before the unboxing cast that would otherwise
            // throw.
            if (value == null)
            {
                return null;
            }

            // The value must be a boxed RENDERERTYPE; another type, such as the type name as a
            // string, makes the cast throw InvalidCastException.
            var rendererType = (RENDERERTYPE)value;
            Uri retUri = null;
            switch (rendererType)
            {
                case RENDERERTYPE.UNKNOWN:
                    // Unknown devices get the edit icon rather than a device picture.
                    retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/Setting/DeviceIconSelect_Edit.png");
                    break;
                // LOCAL shares the netbook icon.
                case RENDERERTYPE.LOCAL:
                case RENDERERTYPE.NETBOOK:
                    retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/Setting/DeviceIconSelect_Netbook.png");
                    break;
                case RENDERERTYPE.TV:
                    retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/Setting/DeviceIconSelect_TV.png");
                    break;
                case RENDERERTYPE.DESKTOP:
                    retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/Setting/DeviceIconSelect_Computer.png");
                    break;
                case RENDERERTYPE.PHOTOFRAME:
                    retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/Setting/DeviceIconSelect_DigitalFrame.png");
                    break;
                case RENDERERTYPE.SPEAKER:
                    retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/Setting/DeviceIconSelect_HomeTheater.png");
                    break;
                case RENDERERTYPE.MOBILEPHONE:
                    retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/Setting/DeviceIconSelect_Mobile.png");
                    break;
                // QUAVILORCOMPUTER and QUAVILORTV reuse the computer and TV icons of DESKTOP and
                // TV.
                case RENDERERTYPE.QUAVILORCOMPUTER:
                    retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/Setting/DeviceIconSelect_Computer.png");
                    break;
                case RENDERERTYPE.QUAVILORTV:
                    retUri = new Uri("pack://application:,,,/EasyContentShare;component/Images/Setting/DeviceIconSelect_TV.png");
                    break;
                default:
                    // Any enum value not listed, including a cast number outside the defined
                    // members, throws instead of returning null.
                    throw new ArgumentOutOfRangeException();
            }
            return retUri;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back ignores the value and returns the converter parameter as given,
            // which may be null.
            return parameter;
        }
    }
}
