/*
 * A XAML markup extension that yields the string LocalizeResourceManager.GetString returns for its
 * key.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using MediaController.Utils;

namespace MediaController
{
    [MarkupExtensionReturnType(typeof(string))]
    public class ResourceString : MarkupExtension
    {
        private string key;
        public ResourceString(string key)
        {
            this.key = key;
        }

        /// <summary>
        /// The lookup runs on each evaluation; serviceProvider is never read, so the target does
        /// not affect the result.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return LocalizeResourceManager.GetString(key);
        }
    }
}
