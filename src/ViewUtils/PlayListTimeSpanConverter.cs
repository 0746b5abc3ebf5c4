using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace MediaController.ViewUtils
{
    public class PlayListTimeSpanConverter : IValueConverter
    {
        /// <summary>
        /// Matches a time with a fractional part, e.g. "00:03:25.1230000", and captures the part
        /// before the dot.
        /// </summary>
        private static Regex expression = new Regex(@"\A(\d{1,2}:\d{1,2}:\d{1,2})[.]\d+\z", RegexOptions.Compiled);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan duration = (TimeSpan)value;
            // TimeSpan.MinValue stands for an unknown duration and is shown as zero.
            if (duration == TimeSpan.MinValue)
            {
                return "00:00:00";
            }

            // The standard form (for example "00:03:25.1230000"); FormatResult then drops the
            // fraction. (Since .NET 4 a custom format such as "mm:ss" with an unescaped colon
            // throws FormatException.)
            return FormatResult(duration.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        private string FormatResult(string value)
        {
            var match = expression.Match(value);
            if (match.Success)
            {
                return match.Result("$1");
            }
            // Values without a fraction, or with days or more than two-digit parts, pass through
            // unchanged.
            return value;
        }
    }
}
