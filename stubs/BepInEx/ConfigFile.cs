// Stand-in for the config file and its entries (BepInEx mod loader), written for the mods in this repo: their settings, read from and written to <GUID>.cfg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        readonly Dictionary<ConfigDefinition, string> stored = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (var raw in File.ReadAllLines(configPath))
                {
                    var line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (line.Length > 0 && !line.StartsWith("#") && line.Contains('='))
                    {
                        int i = line.IndexOf('=');
                        stored[new ConfigDefinition(section, line.Substring(0, i).Trim())] = line.Substring(i + 1).Trim();
                    }
                }
            }
            // Saves whenever saveOnInit is true, which rewrites an existing file with only its
            // stored keys and no descriptions; BepInEx saves on init only when the file does not
            // exist yet.
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var def = new ConfigDefinition(section, key);
            if (entries.TryGetValue(def, out var old)) return (ConfigEntry<T>)old;
            var entry = new ConfigEntry<T>(this, def, defaultValue, configDescription ?? new ConfigDescription(""));
            if (stored.Remove(def, out var text))
            {
                // A stored value that fails to parse is dropped without a word and the default is
                // kept; BepInEx also keeps the default but logs a warning.
                try { entry.Init((T)Parse(typeof(T), text)); } catch (Exception) { }
            }
            entries[def] = entry;
            Save();
            return entry;
        }

        public void Save()
        {
            var items = entries.Values.Select(e => (e.Definition, e.Description.Description, Text: Format(e.BoxedValue), Default: Format(e.DefaultValue)))
                .Concat(stored.Select(s => (Definition: s.Key, Description: "", Text: s.Value, Default: (string)null)));
            var sb = new StringBuilder();
            foreach (var group in items.GroupBy(i => i.Definition.Section))
            {
                sb.Append('[').Append(group.Key).AppendLine("]").AppendLine();
                foreach (var i in group)
                {
                    if (i.Description.Length > 0) sb.Append("## ").AppendLine(i.Description.Replace("\n", "\n## "));
                    // Only the description and default are written here, while BepInEx also writes
                    // a setting type line and the acceptable values or range.
                    if (i.Default != null) sb.Append("# Default value: ").AppendLine(i.Default);
                    sb.Append(i.Definition.Key).Append(" = ").AppendLine(i.Text).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        static string Format(object value) => value switch
        {
            bool b => b ? "true" : "false",
            IFormattable f and not Enum => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };

        static object Parse(Type t, string text)
        {
            if (t == typeof(string)) return text;
            if (t == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
            if (t.IsEnum) return Enum.Parse(t, text, true);
            return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Any section or key is accepted here, but BepInEx throws ArgumentException when either holds
    /// characters such as '=', '[' or ']'.
    /// </summary>
    public sealed record ConfigDefinition(string Section, string Key);

    public class ConfigDescription
    {
        /// <summary>
        /// The tags argument is dropped, unlike BepInEx, which keeps it in a Tags property.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = type;
            DefaultValue = defaultValue;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected object Clamp(object value) => Description.AcceptableValues == null ? value : Description.AcceptableValues.Clamp(value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) => Init(defaultValue);

        internal void Init(T v) => value = (T)Clamp(v);

        public event EventHandler SettingChanged;

        public T Value
        {
            get => value;
            set
            {
                var v = (T)Clamp(value);
                if (Equals(v, this.value)) return;
                this.value = v;
                ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }
}
