// Stand-in for BepInEx, the mod loader: plug-in attributes, the config file, the logger and the
// chainloader's plug-in list. Written from this plug-in's callers; not BepInEx's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
    }

    public static class Paths
    {
        /// <summary>Where the config files go; the host sets it.</summary>
        public static string ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = Bootstrap.Chainloader.PluginInfos.TryGetValue(metadata.GUID, out var info) ? info : new PluginInfo { Metadata = metadata, Location = GetType().Assembly.Location };
            Info.Instance = this;
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
            Logger = new Logging.ManualLogSource(metadata.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        /// <summary>Every line logged through any source, newest last.</summary>
        public static readonly List<string> lines = new List<string>();
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        /// <summary>
        /// Log lines go to standard error and to a shared static list, unlike BepInEx, which passes
        /// them to its registered log listeners. Only LogError exists here.
        /// </summary>
        private void Log(string level, object data) { lines.Add($"[{level}:{SourceName}] {data}"); Console.Error.WriteLine(lines.Last()); }
        public void LogError(object data) => Log("Error", data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public string Description { get; internal set; }
        public abstract object BoxedValue { get; set; }
        public abstract object DefaultValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private T value;
        internal ConfigEntry(ConfigFile file, T defaultValue) { this.file = file; value = defaultValue; Default = defaultValue; }
        public T Default { get; }
        public override object DefaultValue => Default;
        /// <summary>
        /// Saves on every set, even of an unchanged value, and raises no SettingChanged event.
        /// BepInEx acts only on a changed value and raises that event.
        /// </summary>
        public T Value { get => value; set { this.value = value; file.Save(); } }
        public override object BoxedValue { get => value; set => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture); }
    }

    /// <summary>A "[Section]" / "Key = Value" file: values found in it win over defaults; each bind writes the file back.</summary>
    public class ConfigFile
    {
        public string ConfigFilePath { get; }
        private readonly Dictionary<(string, string), string> read = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        /// <summary>
        /// The saveOnInit flag is ignored and nothing is written here. BepInEx writes a new file at
        /// once when none exists and saveOnInit is true; in this stub the file first appears on the
        /// first Bind.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                    read[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = (ConfigEntry<T>)entries.FirstOrDefault(e => e.Section == section && e.Key == key);
            if (entry == null)
            {
                entry = new ConfigEntry<T>(this, defaultValue) { Section = section, Key = key, Description = description };
                // A value the file can't give as T leaves the default, as the loader does.
                if (read.TryGetValue((section, key), out string text))
                    try { entry.BoxedValue = typeof(T) == typeof(bool) ? bool.Parse(text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                    catch (Exception e) when (e is FormatException || e is OverflowException) { }
                entries.Add(entry);
            }
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var lines = new List<string>();
            foreach (var group in entries.GroupBy(e => e.Section))
            {
                lines.Add("[" + group.Key + "]");
                lines.Add("");
                foreach (var e in group)
                {
                    if (!string.IsNullOrEmpty(e.Description)) lines.Add("## " + e.Description);
                    lines.Add("# Setting type: " + e.DefaultValue.GetType().Name);
                    lines.Add("# Default value: " + Convert.ToString(e.DefaultValue, CultureInfo.InvariantCulture));
                    lines.Add(e.Key + " = " + Convert.ToString(e.BoxedValue, CultureInfo.InvariantCulture));
                    lines.Add("");
                }
            }
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}
