// Stand-in for the BepInEx mod loader: plug-in attributes and base class, the chainloader that
// adds plug-ins in dependency order, .cfg config files and log sources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency(string DependencyGUID, BepInDependency.DependencyFlags Flags = BepInDependency.DependencyFlags.HardDependency) : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; } = DependencyGUID;
        public DependencyFlags Flags { get; } = Flags;
    }

    public static class Paths
    {
        // HOST: the game folder that holds BepInEx/.
        public static string GameRootPath = Directory.GetCurrentDirectory();
        public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        // HOST: loads the plug-ins of these assemblies, each after the plug-ins it depends on, on a
        // GameObject of its own that a new scene keeps.
        public static void Load(params Assembly[] assemblies)
        {
            var waiting = assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && !t.IsAbstract).ToList();
            var guids = waiting.Select(t => t.GetCustomAttribute<BepInPlugin>().GUID).ToHashSet();
            while (waiting.Count > 0)
            {
                // A dependency that is not among the given assemblies counts as met here, hard or
                // soft, so the plug-in loads anyway; BepInEx skips a plug-in whose hard dependency
                // is missing.
                Type next = waiting.First(t => t.GetCustomAttributes<BepInDependency>().All(d => PluginInfos.ContainsKey(d.DependencyGUID) || !guids.Contains(d.DependencyGUID)));
                waiting.Remove(next);
                var metadata = next.GetCustomAttribute<BepInPlugin>();
                var info = PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata };
                var holder = new GameObject(metadata.Name);
                UnityEngine.Object.DontDestroyOnLoad(holder);
                info.Instance = (BaseUnityPlugin)holder.AddComponent(next);
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only stores it; in BepInEx it also raises SettingChanged and, by
        /// default, saves the file.
        /// </summary>
        public T Value { get; set; }
    }

    // A .cfg file: [Section], "## description" and "Key = value" lines. A bound key takes its value
    // from the file when the file holds it; the file is written back with every bound entry.
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> read = new Dictionary<(string, string), string>();
        readonly List<(string section, string key, string description, Func<string> value)> entries = new();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && line.Contains('=')) read[(section, line[..line.IndexOf('=')].Trim())] = line[(line.IndexOf('=') + 1)..].Trim();
            }
        }

        /// <summary>
        /// Binding the same section and key again adds a second entry that is written twice;
        /// BepInEx returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (read.TryGetValue((section, key), out string text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            entries.Add((section, key, description, () => Convert.ToString(entry.Value, CultureInfo.InvariantCulture)));
            Save();
            return entry;
        }

        /// <summary>
        /// Keys read from the file but never bound are dropped when the file is rewritten; BepInEx
        /// writes such orphaned entries back.
        /// </summary>
        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = new List<string>();
            foreach (var group in entries.GroupBy(e => e.section))
            {
                lines.Add($"[{group.Key}]");
                foreach (var e in group)
                {
                    lines.Add("");
                    lines.AddRange(e.description.Split('\n').Select(d => "## " + d.Trim()));
                    lines.Add($"{e.key} = {e.value()}");
                }
                lines.Add("");
            }
            File.WriteAllLines(path, lines);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        void Log(string level, object data)
        {
            string line = $"[{level,-7}:{SourceName}] {data}";
            Console.WriteLine(line);
            Logger.Logged?.Invoke(line);
        }
    }

    public static class Logger
    {
        // HOST: every line written to the log.
        public static Action<string> Logged;
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}
