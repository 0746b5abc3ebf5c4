/*
 * Binding validation rule that rejects a null, empty or non-string value with an error message;
 * any other string, whitespace included, passes.
 */
using System.Globalization;
using System.Windows.Controls;

namespace MediaController.ViewUtils
{
    internal class NameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var stringValue = value as string;
            if (string.IsNullOrEmpty(stringValue))
            {
                return new ValidationResult(false, "empty!!");
            }
            else
            {
                return new ValidationResult(true, null);
            }
        }
    }
}
