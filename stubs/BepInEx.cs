// Stand-in for the mod loader (BepInEx): plugin attributes, the plugin base class with its
// config file and log, and the loader's INI config format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    using BepInEx.Configuration;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        /// <summary>
        /// The version argument is dropped in this stub, while BepInEx keeps it as the attribute's
        /// Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        /// <summary>
        /// Both arguments are ignored here, while BepInEx records the dependency and uses it to
        /// order plugin loading and to enforce it.
        /// </summary>
        public BepInDependency(string guid, string version) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
    }

    public sealed class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string source) => this.source = source;
        public void LogInfo(object data) => Write("Info   ", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error  ", data);
        private void Write(string level, object data) => Console.WriteLine($"[{level}:{source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> written = new();
        private readonly List<ConfigEntryBase> entries = new();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line[1..^1];
                else if (!line.StartsWith("#") && line.Contains('='))
                    written[(section, line[..line.IndexOf('=')].Trim())] = line[(line.IndexOf('=') + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>A value written in the file wins over the default; binding a key again returns its entry.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description = null)
        {
            // A key already bound with another type gets a second entry here, while BepInEx casts
            // the existing entry, so that bind throws.
            if (entries.FirstOrDefault(e => e.Section == section && e.Key == key) is ConfigEntry<T> bound) return bound;
            var entry = new ConfigEntry<T>(section, key, defaultValue, description ?? new ConfigDescription(""));
            if (written.TryGetValue((section, key), out var text))
            {
                try { entry.Value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)); }
                // A value the file can't read (an unknown name, a word in a number field) leaves the default.
                catch (Exception e) when (e is FormatException or ArgumentException or OverflowException) { }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Only entries bound so far are written back, so a key in the file that nothing has bound
        /// yet is lost here; BepInEx keeps such orphaned entries and writes them out too.
        /// </summary>
        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var file = new StreamWriter(path);
            foreach (var group in entries.GroupBy(e => e.Section))
            {
                file.WriteLine($"[{group.Key}]");
                file.WriteLine();
                foreach (var e in group)
                {
                    file.WriteLine($"## {e.Description.Description}");
                    file.WriteLine($"# Default value: {ConfigEntryBase.Format(e.DefaultValue)}");
                    if (e.Description.AcceptableValues != null) file.WriteLine($"# Acceptable value range: {e.Description.AcceptableValues}");
                    file.WriteLine($"{e.Key} = {ConfigEntryBase.Format(e.BoxedValue)}");
                    file.WriteLine();
                }
            }
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected init; }
        public string Key { get; protected init; }
        public ConfigDescription Description { get; protected init; }
        public object DefaultValue { get; protected init; }
        internal abstract object BoxedValue { get; }

        internal static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
        {
            Section = section; Key = key; Description = description; DefaultValue = defaultValue;
            Value = defaultValue;
        }

        /// <summary>A value outside the acceptable range is clamped into it.</summary>
        public T Value
        {
            get => value;
            // A set neither saves the file nor raises a change event here, while BepInEx raises
            // SettingChanged and saves when SaveOnConfigSet is on.
            set => this.value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }

        internal override object BoxedValue => value;
    }

    public sealed class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        internal override object Clamp(object value) => ((T)value).CompareTo(MinValue) < 0 ? MinValue : ((T)value).CompareTo(MaxValue) > 0 ? MaxValue : value;
        public override string ToString() => $"From {ConfigEntryBase.Format(MinValue)} to {ConfigEntryBase.Format(MaxValue)}";
    }
}
