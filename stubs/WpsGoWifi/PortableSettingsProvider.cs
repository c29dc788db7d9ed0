// Stands in for Bluegrams.Application's PortableSettingsProvider (not on the package mirror): a
// settings provider that keeps the settings in the file SettingsFileName in SettingsDirectory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Bluegrams.Application
{
    /// <summary>
    /// Settings are kept as one flat list of name-keyed strings in a single XML file. ApplyProvider
    /// attaches one shared provider to each given settings class and reloads it. A missing file
    /// reads as empty, so every setting takes its default. Each save reads the file again, merges
    /// the changed values and rewrites it whole, so settings classes that share a property name
    /// share one entry.
    /// </summary>
    public abstract class PortableSettingsProviderBase : SettingsProvider
    {
        public static string SettingsDirectory { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
    }

    public class PortableSettingsProvider : PortableSettingsProviderBase
    {
        public static string SettingsFileName { get; set; } = "portable.config";

        private static string FilePath => Path.Combine(SettingsDirectory ?? AppDomain.CurrentDomain.BaseDirectory, SettingsFileName);

        public override string ApplicationName { get; set; } = "";

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name ?? nameof(PortableSettingsProvider), config);
        }

        /// <summary>
        /// Hands the provider to each settings object and its settings, then reloads them from
        /// the file.
        /// </summary>
        public static void ApplyProvider(params ApplicationSettingsBase[] settingsList)
        {
            var provider = new PortableSettingsProvider();
            provider.Initialize(null, null);
            foreach (ApplicationSettingsBase settings in settingsList)
            {
                settings.Providers.Add(provider);
                foreach (SettingsProperty property in settings.Properties)
                    property.Provider = provider;
                settings.Reload();
            }
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            Dictionary<string, string> saved = Load();
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                if (saved.TryGetValue(property.Name, out string text))
                    value.SerializedValue = text;
                value.IsDirty = false;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            Dictionary<string, string> saved = Load();
            foreach (SettingsPropertyValue value in collection)
            {
                if (value.SerializedValue is string text)
                    saved[value.Name] = text;
                else
                    saved.Remove(value.Name);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            new XElement("settings", saved.Select(p => new XElement("setting", new XAttribute("name", p.Key), p.Value)))
                .Save(FilePath);
        }

        private static Dictionary<string, string> Load()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, string>();
            return XElement.Load(FilePath).Elements("setting")
                .ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
        }
    }
}
