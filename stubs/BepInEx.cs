/*
 * Stand-in for the BepInEx mod loader: the plugin attribute and base class, the settings file and
 * the log. A plugin reads its own [BepInPlugin] when it is made; its settings live in
 * BepInEx/config/<GUID>.cfg under the working directory, as "Key = value" lines under [Section].
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            // If the plugin class has no [BepInPlugin], this stub fails below with a
            // NullReferenceException, whereas BepInEx throws an InvalidOperationException that
            // names the missing attribute.
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Metadata = metadata };
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"));
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string, string), string> _fileValues = new();
        private readonly List<(string Section, string Key, string Description, Func<object> Value)> _bound = new();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;

            var section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                var eq = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && eq > 0) _fileValues[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }
        }

        // Takes the value from the file where it holds one, else the default, then writes the file
        // with every setting bound so far.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Each call makes a new entry, even for a section and key bound before, whereas
            // BepInEx returns the entry already bound for them.
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (_fileValues.TryGetValue((section, key), out var text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);

            _bound.Add((section, key, description, () => entry.Value));
            Save();
            return entry;
        }

        private void Save()
        {
            var text = new StringBuilder();
            string section = null;
            foreach (var setting in _bound)
            {
                if (setting.Section != section) text.Append($"[{section = setting.Section}]\n\n");
                var value = Convert.ToString(setting.Value(), CultureInfo.InvariantCulture);
                text.Append($"## {setting.Description}\n{setting.Key} = {value}\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text.ToString());
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName) => _sourceName = sourceName;

        /// <summary>
        /// These write straight to the console, whereas BepInEx passes log events to its registered
        /// listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info   : {_sourceName}] {data}");
        public void LogError(object data) => Console.WriteLine($"[Error  : {_sourceName}] {data}");
    }
}
