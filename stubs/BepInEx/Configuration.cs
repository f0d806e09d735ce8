// Stand-in for BepInEx.Configuration: ConfigFile/ConfigEntry<T> stored in an INI-like .cfg file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition o) => o != null && o.Section == Section && o.Key == Key;
        public override bool Equals(object o) => Equals(o as ConfigDefinition);
        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    /// <summary>
    /// Unlike BepInEx's ConfigDescription, this one holds no acceptable-value range or tags, so
    /// values are never clamped. It also turns a null description into an empty string, where
    /// BepInEx throws.
    /// </summary>
    public class ConfigDescription
    {
        public string Description { get; }
        public ConfigDescription(string description) { Description = description ?? ""; }
        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public class SettingChangedEventArgs : EventArgs
    {
        public ConfigEntryBase ChangedSetting { get; }
        public SettingChangedEventArgs(ConfigEntryBase changed) { ChangedSetting = changed; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile file, ConfigDefinition def, Type type, object defaultValue, ConfigDescription desc)
        { ConfigFile = file; Definition = def; SettingType = type; DefaultValue = defaultValue; Description = desc ?? ConfigDescription.Empty; }

        public string GetSerializedValue() => ConfigFile.Serialize(BoxedValue);
        public void SetSerializedValue(string text)
        {
            // BepInEx logs a warning when a saved value cannot be parsed; this stub drops the text
            // silently.
            try { BoxedValue = ConfigFile.Deserialize(text, SettingType); }
            catch (Exception) { /* unreadable saved value: keep the current one */ }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, ConfigDefinition def, T defaultValue, ConfigDescription desc)
            : base(file, def, typeof(T), defaultValue, desc) { value = defaultValue; }

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
        public override string ToString() => Definition + " = " + Value;
    }

    public class ConfigFile
    {
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly List<ConfigDefinition> order = new List<ConfigDefinition>();
        // Values found in the file for keys not bound (yet).
        private readonly Dictionary<ConfigDefinition, string> orphans = new Dictionary<ConfigDefinition, string>();

        /// <summary>
        /// BepInEx throws ArgumentNullException for a null path. This stub accepts it, and Reload
        /// and Save then do nothing.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            // A null path keeps the file in memory only.
            ConfigFilePath = configPath == null ? null : Path.GetFullPath(configPath);
            if (ConfigFilePath != null && File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public IEnumerable<ConfigDefinition> Keys => order;
        public int Count => entries.Count;
        public ConfigEntryBase this[ConfigDefinition key] => entries[key];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
            => Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(ConfigDefinition def, T defaultValue, ConfigDescription description = null)
        {
            if (entries.TryGetValue(def, out var existing))
            {
                if (existing is ConfigEntry<T> same) return same;
                throw new ArgumentException($"{def} is already bound as {existing.SettingType.Name}");
            }
            var entry = new ConfigEntry<T>(this, def, defaultValue, description);
            entries[def] = entry;
            order.Add(def);
            if (orphans.TryGetValue(def, out string saved))
            {
                orphans.Remove(def);
                bool keep = SaveOnConfigSet; SaveOnConfigSet = false;
                entry.SetSerializedValue(saved);
                SaveOnConfigSet = keep;
            }
            Save();
            return entry;
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
            if (SaveOnConfigSet) Save();
        }

        public void Reload()
        {
            if (ConfigFilePath == null || !File.Exists(ConfigFilePath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                string text = line.Substring(eq + 1).Trim();
                if (entries.TryGetValue(def, out var e))
                {
                    bool keep = SaveOnConfigSet; SaveOnConfigSet = false;
                    e.SetSerializedValue(text);
                    SaveOnConfigSet = keep;
                }
                else orphans[def] = text;
            }
        }

        public void Save()
        {
            if (ConfigFilePath == null) return;
            var sb = new StringBuilder();
            var all = order.Select(d => (def: d, text: entries[d].GetSerializedValue(), e: entries[d]))
                .Concat(orphans.Select(kv => (def: kv.Key, text: kv.Value, e: (ConfigEntryBase)null)));
            foreach (var group in all.GroupBy(x => x.def.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(group.Key).Append("]\n\n");
                foreach (var x in group)
                {
                    if (x.e != null)
                    {
                        foreach (string l in x.e.Description.Description.Split('\n'))
                            if (l.Trim().Length > 0) sb.Append("## ").Append(l.Trim()).Append('\n');
                        sb.Append("# Setting type: ").Append(x.e.SettingType.Name).Append('\n');
                        sb.Append("# Default value: ").Append(Serialize(x.e.DefaultValue)).Append('\n');
                    }
                    sb.Append(x.def.Key).Append(" = ").Append(x.text).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        internal static string Serialize(object v)
        {
            switch (v)
            {
                case null: return "";
                case bool b: return b ? "true" : "false";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }

        internal static object Deserialize(string text, Type type)
        {
            text = text.Trim();
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return bool.Parse(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            // Any other type goes through Convert.ChangeType here. BepInEx instead uses its own
            // TomlTypeConverter, which throws for any type it has no converter for.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
