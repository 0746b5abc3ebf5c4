/*
 * Maps renderer devices to icon images using a table read once, in the static constructor, from an
 * embedded XML resource. The Renderers element can replace the default icon, and each Renderer
 * element adds name and number wildcard patterns with an icon URI. GetImage returns the icon of
 * the first entry whose name pattern and then number pattern match the device, or the default
 * image when none matches.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows;
using System.Windows.Media.Imaging;

namespace MediaController.Utils
{
    public class RendererIconMapping
    {
        static BitmapImage defaultImage;
        /// <summary>
        /// Kept in file order, which decides which entry wins when several match.
        /// </summary>
        static List<RendererIcon> Mappings;

        static RendererIconMapping()
        {
            Mappings = new List<RendererIcon>();
            LoadSettings();
        }
        static void LoadSettings()
        {
            XmlReader reader = null;
            // Set before parsing so a missing or malformed XML resource still leaves a default
            // image.
            defaultImage = new BitmapImage(new Uri("pack://application:,,,/Resources/TV_Icon.png"));
            try
            {
                System.Windows.Resources.StreamResourceInfo resource = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/RendererIconMapping.xml"));
                // A null XmlResolver stops the reader from resolving external entities or DTDs.
                reader = new XmlTextReader(resource.Stream) { XmlResolver = null };
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "Renderers":
                                // A missing defaultIcon attribute makes the Uri constructor throw;
                                // the catch logs it and parsing stops, keeping the entries already
                                // added.
                                defaultImage = new BitmapImage(new Uri(reader.GetAttribute("defaultIcon")));
                                break;
                            case "Renderer":
                                Mappings.Add(new RendererIcon
                                {
                                    ModelName = reader.GetAttribute("modelName"),
                                    ModelNumber = reader.GetAttribute("modelNumber"),
                                    Icon = reader.GetAttribute("icon")
                                });
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse error ends loading at that point; earlier entries stay in Mappings.
                FileLogger.Instance.Log(LogLevel.DEBUG, ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Name patterns filter first, then number patterns are tried in file order; the first
        /// match wins. A new BitmapImage is built on every call.
        /// </summary>
        public static BitmapImage GetImage(string modelName, string modelNumber)
        {
            var mappings = Mappings.FindAll(rm => MatchString(modelName, rm.ModelName));
            foreach (var mapping in mappings)
            {
                if (MatchString(modelNumber, mapping.ModelNumber))
                {
                    return new BitmapImage(new Uri(mapping.Icon));
                }
            }

            return defaultImage;
        }

        /// <summary>
        /// Turns a wildcard pattern into a case-insensitive regex, e.g. "LN??A*" becomes "LN..A.*".
        /// The regex is not anchored, so a pattern matches anywhere in the string.
        /// </summary>
        static bool MatchString(string s, string pattern)
        {
            // Backslashes are escaped first so the backslashes added before parentheses are not
            // doubled; other regex characters such as '.' keep their regex meaning.
            pattern = pattern.Replace(@"\", @"\\");
            pattern = pattern.Replace("(", @"\(");
            pattern = pattern.Replace(")", @"\)");
            pattern = pattern.Replace("*", @".*");
            pattern = pattern.Replace("?", @".");

            return System.Text.RegularExpressions.Regex.IsMatch(s, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }
    }
}
