// Stands in for BepInEx's configuration: a .cfg file of bound entries, read on creation and rewritten on each change.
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
        private readonly string _path;
        private readonly Dictionary<(string, string), string> _fileValues = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path, bool saveOnInit)
        {
            _path = path;
            if (File.Exists(path))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    int eq = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2);
                    }
                    else if (eq > 0 && !line.StartsWith("#"))
                    {
                        _fileValues[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            if (saveOnInit)
            {
                Save();
            }
        }

        /// <summary>Adds an entry holding the file's value if it has one, else the default, and writes the file.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = _fileValues.TryGetValue((section, key), out string text) ? (T)FromText(text, typeof(T)) : defaultValue;
            var entry = new ConfigEntry<T>(this, section, key, description, value);
            // Binding the same section and key twice adds a second entry here. BepInEx returns the
            // existing entry instead.
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Writes every bound entry, grouped by section in bind order.</summary>
        internal void Save()
        {
            var text = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
            {
                text.AppendLine("[" + section.Key + "]").AppendLine();
                foreach (ConfigEntryBase entry in section)
                {
                    text.AppendLine("## " + entry.Description).AppendLine(entry.Key + " = " + ToText(entry.BoxedValue)).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text.ToString());
        }

        private static string ToText(object value) =>
            value is float f ? f.ToString(CultureInfo.InvariantCulture) : value.ToString();

        /// <summary>
        /// Only bool and float are parsed here, and every other type is read as a KeyboardShortcut.
        /// BepInEx's converters also handle strings, integers, enums and more.
        /// </summary>
        private static object FromText(string text, Type type) =>
            type == typeof(bool) ? bool.Parse(text)
            : type == typeof(float) ? float.Parse(text, CultureInfo.InvariantCulture)
            : KeyboardShortcut.Parse(text);
    }

    /// <summary>What the file needs of an entry, whatever its type.</summary>
    public abstract class ConfigEntryBase
    {
        internal string Section { get; }
        internal string Key { get; }
        internal string Description { get; }
        internal abstract object BoxedValue { get; }

        internal ConfigEntryBase(string section, string key, string description)
        {
            Section = section;
            Key = key;
            Description = description;
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, string description, T value)
            : base(section, key, description)
        {
            _file = file;
            _value = value;
        }

        /// <summary>The entry's value; setting it writes the file.</summary>
        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                _file.Save();
            }
        }

        internal override object BoxedValue => _value;
    }
}
