// Stand-in for the plug-in loader (BepInEx): a plug-in's settings file (.cfg), read on Bind and written with every entry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public partial class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public bool Equals(ConfigDefinition other) => other != null && other.Section == Section && other.Key == Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public partial class ConfigDescription
    {
        public string Description { get; }

        /// <summary>
        /// acceptableValues and tags are ignored in this stub, so no setting is ever clamped to a
        /// range or list; BepInEx keeps them and clamps values set on the entry.
        /// </summary>
        public ConfigDescription(string description, object acceptableValues = null, params object[] tags)
        {
            Description = description ?? "";
        }

        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public abstract partial class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = type;
            DefaultValue = defaultValue;
            Description = description ?? ConfigDescription.Empty;
        }

        public string GetSerializedValue() => TomlTypeConverter.ToText(BoxedValue);

        public void SetSerializedValue(string text)
        {
            try
            {
                BoxedValue = TomlTypeConverter.FromText(text, SettingType);
            }
            catch (Exception)
            {
                // Unreadable values keep the current value, as the loader does.
            }
        }
    }

    public sealed partial class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description)
        {
            value = defaultValue;
        }

        /// <summary>
        /// Unlike BepInEx, this setter applies no acceptable-value clamp, and it raises only the
        /// entry's event, not a file-level SettingChanged.
        /// </summary>
        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                if (ConfigFile.SaveOnConfigSet)
                {
                    ConfigFile.Save();
                }
            }
        }

        public new T DefaultValue => (T)base.DefaultValue;

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public partial class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        // Values read from the file for keys not bound yet.
        private readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();
        private readonly BepInPlugin owner;

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public int Count => entries.Count;
        public IEnumerable<ConfigDefinition> Keys => entries.Keys;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null)
        {
        }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath))
            {
                Reload();
            }
            else if (saveOnInit)
            {
                Save();
            }
        }

        public ConfigEntryBase this[ConfigDefinition key] => entries[key];
        public ConfigEntryBase this[string section, string key] => entries[new ConfigDefinition(section, key)];

        public bool ContainsKey(ConfigDefinition key) => entries.ContainsKey(key);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription configDescription = null)
        {
            // A second Bind for the same section and key returns the first entry, keeping its
            // default and description; a different type throws.
            if (entries.TryGetValue(definition, out ConfigEntryBase existing))
            {
                if (!(existing is ConfigEntry<T> typed))
                {
                    throw new ArgumentException("Setting " + definition + " is already bound with type " + existing.SettingType.Name);
                }
                return typed;
            }
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            entries[definition] = entry;
            // Saving is turned off while an orphaned file value is applied, so binding writes the
            // file once, at the end.
            bool save = SaveOnConfigSet;
            SaveOnConfigSet = false;
            if (orphans.TryGetValue(definition, out string text))
            {
                entry.SetSerializedValue(text);
                orphans.Remove(definition);
            }
            SaveOnConfigSet = save;
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry)
        {
            entries.TryGetValue(new ConfigDefinition(section, key), out ConfigEntryBase found);
            entry = found as ConfigEntry<T>;
            return entry != null;
        }

        // Reads "[Section]" headers and "Key = Value" lines; "#" starts a comment line.
        public void Reload()
        {
            orphans.Clear();
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int split = line.IndexOf('=');
                if (split < 0)
                {
                    continue;
                }
                var definition = new ConfigDefinition(section, line.Substring(0, split).Trim());
                string value = line.Substring(split + 1).Trim();
                if (entries.TryGetValue(definition, out ConfigEntryBase entry))
                {
                    entry.SetSerializedValue(value);
                }
                else
                {
                    orphans[definition] = value;
                }
            }
        }

        // Writes every bound entry (description, type, default, value) and keeps unknown keys.
        public void Save()
        {
            string directory = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            var text = new StringBuilder();
            if (owner != null)
            {
                text.AppendLine("## Settings file was created by plugin " + owner.Name + " v" + owner.Version);
                text.AppendLine("## Plugin GUID: " + owner.GUID);
                text.AppendLine();
            }
            // Bound entries and orphans are merged, then grouped by section, with sections and
            // keys sorted ordinally; orphans are written as bare key-value lines.
            var all = entries.Keys.Select(k => (k, (ConfigEntryBase)entries[k], (string)null))
                .Concat(orphans.Select(o => (o.Key, (ConfigEntryBase)null, o.Value)))
                .GroupBy(e => e.Item1.Section).OrderBy(g => g.Key, StringComparer.Ordinal);
            foreach (var group in all)
            {
                text.AppendLine("[" + group.Key + "]");
                text.AppendLine();
                foreach (var (definition, entry, orphanValue) in group.OrderBy(e => e.Item1.Key, StringComparer.Ordinal))
                {
                    if (entry != null)
                    {
                        if (!string.IsNullOrEmpty(entry.Description.Description))
                        {
                            text.AppendLine("## " + entry.Description.Description.Replace("\n", "\n## "));
                        }
                        text.AppendLine("# Setting type: " + entry.SettingType.Name);
                        text.AppendLine("# Default value: " + TomlTypeConverter.ToText(entry.DefaultValue));
                        text.AppendLine(definition.Key + " = " + entry.GetSerializedValue());
                    }
                    else
                    {
                        text.AppendLine(definition.Key + " = " + orphanValue);
                    }
                    text.AppendLine();
                }
            }
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }

    // Text form of setting values: invariant culture, lower-case booleans.
    public static partial class TomlTypeConverter
    {
        public static string ToText(object value)
        {
            switch (value)
            {
                case null: return "";
                case bool b: return b ? "true" : "false";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        public static object FromText(string text, Type type)
        {
            if (type == typeof(string))
            {
                // Strings are taken exactly as written here; BepInEx unescapes backslash sequences
                // when reading and escapes them when writing.
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(text);
            }
            // Other types fall back to Convert.ChangeType in this stub; BepInEx uses registered
            // converters and throws for a type that has none.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
