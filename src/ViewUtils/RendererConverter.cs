/*
 * Maps a device-type name to a large device-control image, always returning a BitmapImage, never
 * null.
 */
using MediaController.Common;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace MediaController.ViewUtils
{
    public class RendererConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Fallback image: any string not listed below, e.g. "LOCAL" or a QUAVILOR type, gets
            // the unknown-device picture.
            var imgName = "pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_Unknown.png";

            // Matching is on ToString, so a RENDERERTYPE value works as well as a string because
            // an enum prints its member name, e.g. TV gives "TV"; the value must be non-null.
            string devicetypeName = value.ToString();

            switch (devicetypeName)
            {
                case "UNKNOWN":
                    imgName = "pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_Unknown.png";
                    break;
                case "NETBOOK":
                    imgName = "pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_Netbook.png";
                    break;
                case "TV":
                    imgName = "pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_TV.png";
                    break;
                case "DESKTOP":
                    imgName = "pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_Desktop.png";
                    break;
                case "PHOTOFRAME":
                    imgName = "pack://application:,,,/EasyContentShare;component/Images/DeviceControl/BigIcon_PhotoFrame.png";
                    break;
                // Speaker and mobile phone use the Device_BigIcon images, unlike the BigIcon_
                // names of the other cases.
                case "SPEAKER":
                    imgName = "pack://application:,,,/EasyContentShare;component/Images/DeviceControl/Device_BigIcon_HomeTheater.png";
                    break;
                case "MOBILEPHONE":
                    imgName = "pack://application:,,,/EasyContentShare;component/Images/DeviceControl/Device_BigIcon_Mobile.png";
                    break;
            }
            // A new image is created on every conversion.
            return new BitmapImage(new Uri(imgName));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
