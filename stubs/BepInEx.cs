// Stand-in for the BepInEx mod loader, which can't be had here: the plug-in attribute and base
// class, the log source and the config file, with only what src/ calls.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID, Name;

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;

        public ManualLogSource(string source) => this.source = source;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    // Reads "Key = value" from its section of the file; a key that is not there is written with
    // its default and description, so that the user can edit it.
    public class ConfigFile
    {
        private readonly string path;

        public ConfigFile(string path) => this.path = path;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string text = File.Exists(path) ? File.ReadAllText(path) : "";
            string current = "";
            foreach (var line in text.Split('\n'))
            {
                string trimmed = line.Trim();
                int eq = trimmed.IndexOf('=');
                if (trimmed.StartsWith("[")) current = trimmed.Trim('[', ']');
                else if (current == section && eq > 0 && trimmed[..eq].Trim() == key)
                    return new ConfigEntry<T>((T)Convert.ChangeType(trimmed[(eq + 1)..].Trim(), typeof(T), CultureInfo.InvariantCulture));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string header = current == section ? "" : $"[{section}]\n\n";
            File.AppendAllText(path, $"{header}# {description}\n{key} = {Convert.ToString(defaultValue, CultureInfo.InvariantCulture)}\n\n");
            return new ConfigEntry<T>(defaultValue);
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }

        public ConfigEntry(T value) => Value = value;
    }
}
