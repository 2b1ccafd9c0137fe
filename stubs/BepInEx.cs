// Stand-in for the BepInEx loader's assembly, which no registry serves: the plug-in attribute, the
// plug-in base class with its config file and logger, and the config and logging types the plug-in
// calls. The config does the real work: the file BepInEx/config/<GUID>.cfg under the current
// directory, as in a game folder, is read, written and reloaded.
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        internal readonly string section;
        internal readonly string key;
        internal readonly string description;

        protected ConfigEntryBase(string section, string key, string description)
        {
            this.section = section;
            this.key = key;
            this.description = description;
        }

        internal abstract string DefaultText { get; }
        internal abstract string ValueText { get; }
        internal abstract void Load(string text);

        protected static string ToText(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private readonly T defaultValue;
        private T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
            : base(section, key, description)
        {
            this.file = file;
            this.defaultValue = defaultValue;
            value = defaultValue;
        }

        /// <summary>
        /// Setting a new value saves the file and raises the file's SettingChanged.
        /// </summary>
        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                file.Save();
                file.OnSettingChanged();
            }
        }

        internal override string DefaultText => ToText(defaultValue);
        internal override string ValueText => ToText(value);

        internal override void Load(string text)
        {
            value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        // The values in the file as last read, by section and key.
        private Dictionary<(string, string), string> fileValues;

        public event EventHandler SettingChanged;

        public ConfigFile(string path)
        {
            this.path = path;
            fileValues = Read();
        }

        /// <summary>
        /// The entry holds the value in the file when its key is there, else the default; the file
        /// is then written with every entry bound so far.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null)
        {
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            entries.Add(entry);
            LoadFromFile(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Reads the file again into the entries whose keys are in it.
        /// </summary>
        public void Reload()
        {
            fileValues = Read();
            entries.ForEach(LoadFromFile);
        }

        private void LoadFromFile(ConfigEntryBase entry)
        {
            if (fileValues.TryGetValue((entry.section, entry.key), out string text))
            {
                entry.Load(text);
            }
        }

        private Dictionary<(string, string), string> Read()
        {
            Dictionary<(string, string), string> values = new Dictionary<(string, string), string>();
            string section = "";
            foreach (string rawLine in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string line = rawLine.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    values[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
            return values;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (StreamWriter writer = new StreamWriter(path))
            {
                string section = null;
                foreach (ConfigEntryBase entry in entries)
                {
                    if (entry.section != section)
                    {
                        section = entry.section;
                        writer.WriteLine($"[{section}]");
                        writer.WriteLine();
                    }
                    if (entry.description != null)
                    {
                        writer.WriteLine($"## {entry.description}");
                    }
                    writer.WriteLine($"# Default value: {entry.DefaultText}");
                    writer.WriteLine($"{entry.key} = {entry.ValueText}");
                    writer.WriteLine();
                }
            }
        }

        internal void OnSettingChanged()
        {
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel
    {
        Error,
        Warning,
        Info,
        Debug
    }

    /// <summary>
    /// Writes each line to the console with its level and the source's name.
    /// </summary>
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void Log(LogLevel level, object data)
        {
            Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
        }

        public void LogDebug(object data)
        {
            Log(LogLevel.Debug, data);
        }
    }
}
