/*
 * Turns a Visibility into a length for a Width or Height binding: Collapsed gives 0, while Visible
 * and Hidden give NaN, which WPF treats as automatic size.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MediaController.ViewUtils
{
    public class VisibilityToSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var visibility = (Visibility)value;
            if (visibility == Visibility.Collapsed)
            {
                return 0d;
            }

            return double.NaN;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back always yields 0.
            return 0;
        }
    }
}
