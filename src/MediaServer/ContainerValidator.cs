/*
 * Picks a container validator to match a media server's model name, and lets subclasses check
 * container ids against a list read from a resource. The static constructor registers a default
 * validator under "*". It then scans this assembly for classes that carry
 * ContainerValidatorAttribute and registers one new instance under each ModelString. FromServer
 * looks the model name up in that table. The WMP subclass loads its container list from an XML
 * resource when it is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Resources;
using System.Xml;
using UPNPAVTOOLKITlib;

namespace MediaController.MediaServer
{
    public class ContainerValidator
    {
        /// <summary>
        /// Maps an exact model string to a shared validator instance. The table is filled once per
        /// AppDomain by the static constructor.
        /// </summary>
        static readonly Dictionary<String, ContainerValidator> RegisteredValidators;

        static ContainerValidator()
        {
            RegisteredValidators = new Dictionary<string, ContainerValidator>();
            //add the default validator for this value.
            RegisteredValidators.Add("*", new ContainerValidator());
            //find the additional subclassed validators marked as ContainerValidatorAttributes

            foreach (Type t in typeof(ContainerValidator).Assembly.GetTypes())
            {
                // A class with two attributes gets two separate instances. A ModelString used
                // twice, or "*" used again, makes Add throw inside the static constructor, which
                // then fails type initialisation.
                foreach (ContainerValidatorAttribute attr in t.GetCustomAttributes(typeof(ContainerValidatorAttribute), true))
                {
                    RegisteredValidators.Add(attr.ModelString, Activator.CreateInstance(t) as ContainerValidator);
                }
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive on ModelName. Any model without an entry gets the
        /// accept-all default.
        /// </summary>
        public static ContainerValidator FromServer(IUPnPDevice server)
        {
            if (RegisteredValidators.ContainsKey(server.ModelName))
                return RegisteredValidators[server.ModelName];
            return RegisteredValidators["*"];
        }

        /// <summary>
        /// The base validator accepts every id, and GetContainer returns an empty ContainerInfo.
        /// </summary>
        public virtual bool IsValid(string id)
        {
            return true;
        }

        public virtual ContainerInfo GetContainer(string id)
        {
            return new ContainerInfo();
        }
    }

    [ContainerValidator(ModelString = "Windows Media Player Sharing")]
    [ContainerValidator(ModelString = "Windows Media Connect")]
    class WmpContainerValidator : ContainerValidator
    {
        List<ContainerInfo> ValidContainers = new List<ContainerInfo>();
        public WmpContainerValidator()
        {
            LoadSettings();
        }

        /// <summary>
        /// Every Container element anywhere in the resource becomes one entry, built from its
        /// attributes. Other elements are ignored.
        /// </summary>
        void LoadSettings()
        {
            XmlReader rdr = null;
            try
            {
                StreamResourceInfo stream = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/Containers.xml"));
                // XmlResolver is set to null so that the reader does not fetch external resources
                // the document refers to.
                rdr = new XmlTextReader(stream.Stream) { XmlResolver = null };

                while (rdr.Read())
                {
                    if (rdr.NodeType == XmlNodeType.Element)
                    {
                        switch (rdr.Name)
                        {
                            case "Container":
                                ValidContainers.Add(new ContainerInfo
                                {
                                    ID = GetStringVal(rdr, "ID"),
                                    Name = GetStringVal(rdr, "Name"),
                                    IsAlbum = GetBoolVal(rdr, "IsAlbum"),
                                    IsTop = GetBoolVal(rdr, "IsTop"),
                                    SearchKey = GetStringVal(rdr, "SearchKey")
                                });
                                break;
                        }
                    }
                }
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                }
            }
        }

        private bool GetBoolVal(XmlReader reader, string attributeName)
        {
            bool val;
            // A missing attribute becomes an empty string, which fails to parse and gives false.
            // Only the texts accepted by Boolean.TryParse give true.
            if (Boolean.TryParse(GetStringVal(reader, attributeName), out val))
                return val;
            return false;
        }

        private string GetStringVal(XmlReader reader, string attributeName)
        {
            string val = reader.GetAttribute(attributeName);
            if (val == null)
                return string.Empty;
            return val;
        }

        public override bool IsValid(string id)
        {
            // Ids longer than four characters are accepted without a lookup. For example, "12345"
            // is valid, while "7" must be listed, compared ignoring case.
            if (id.Length > 4)
                return true;

            return ValidContainers.Exists(c => c.ID.Equals(id, StringComparison.OrdinalIgnoreCase));
        }

        public override ContainerInfo GetContainer(string id)
        {
            // SingleOrDefault throws if two loaded containers have the same ID ignoring case. An
            // unknown id gives a new empty ContainerInfo.
            ContainerInfo result =ValidContainers.SingleOrDefault(c => c.ID.Equals(id, StringComparison.OrdinalIgnoreCase));
            if (result == null)
                return new ContainerInfo();
            return result;
        }
    }

    /// <summary>
    /// AllowMultiple lets one validator register under several model strings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ContainerValidatorAttribute : Attribute
    {
        public string ModelString = "";
        public string ModelSubstring = "";
    }
}
