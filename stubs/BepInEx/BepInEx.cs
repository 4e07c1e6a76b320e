// Stand-in for the mod loader (BepInEx): plugin base, attributes, logging, config files, loading a plugin dll.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name;
        /// <summary>
        /// Version is dropped here; BepInEx keeps it as the plugin's version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The GUID is discarded here, so nothing checks that the dependency exists or loads it
        /// first, as BepInEx's chainloader does.
        /// </summary>
        public BepInDependency(string DependencyGUID) { }
    }
    public static class Paths
    {
        public static string BepInExRootPath = Path.Combine(AppContext.BaseDirectory, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
        protected BaseUnityPlugin()
        {
            var m = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(m.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, m.GUID + ".cfg"), true);
        }
    }
}
namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Stand-in-only host call: loads the dll, adds its plugin to a new live GameObject (Awake runs).
        public static BaseUnityPlugin LoadPlugin(string dllPath)
        {
            var t = Assembly.LoadFrom(Path.GetFullPath(dllPath)).GetTypes().First(x => typeof(BaseUnityPlugin).IsAssignableFrom(x) && x.GetCustomAttribute<BepInPlugin>() != null);
            return (BaseUnityPlugin)new UnityEngine.GameObject(t.GetCustomAttribute<BepInPlugin>().GUID).AddComponent(t);
        }
    }
}
namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName;
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        void W(string level, object data) => Console.Out.WriteLine($"[{level,-7}: {SourceName}] {data}");
        public void LogError(object data) => W("Error", data);
        public void LogWarning(object data) => W("Warning", data);
        public void LogDebug(object data) => W("Debug", data);
    }
}
namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section, Key;
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
    }
    public class ConfigDescription
    {
        public string Description;
        public ConfigDescription(string description) => Description = description;
    }
    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile; public ConfigDefinition Definition; public ConfigDescription Description;
        internal object Default;
        internal abstract Type SettingType { get; }
        internal abstract object Boxed { get; }
        internal static string Str(object v) => v is bool b ? (b ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture);
        internal static object Parse(string s, Type t) => t.IsEnum ? Enum.Parse(t, s, true) : Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
    }
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal override Type SettingType => typeof(T);
        internal override object Boxed => Value;
        /// <summary>
        /// The setter is internal here, so plugin code cannot assign Value; in BepInEx it is public
        /// and raises SettingChanged.
        /// </summary>
        public T Value { get; internal set; }
    }
    public class ConfigFile
    {
        public string ConfigFilePath;
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        readonly Dictionary<(string, string), string> read = new Dictionary<(string, string), string>();
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) { if (saveOnInit) Save(); return; }
            string sec = "";
            foreach (var l in File.ReadAllLines(ConfigFilePath).Select(x => x.Trim()))
            {
                if (l.StartsWith("[") && l.EndsWith("]")) sec = l.Substring(1, l.Length - 2);
                else if (!l.StartsWith("#") && l.IndexOf('=') is int i && i > 0) read[(sec, l.Substring(0, i).Trim())] = l.Substring(i + 1).Trim();
            }
        }
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) => Bind(section, key, defaultValue, new ConfigDescription(description));
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // A key already bound with another type gets a second, duplicate entry here, where
            // BepInEx casts the existing entry and throws.
            if (entries.FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key) is ConfigEntry<T> old) return old;
            var e = new ConfigEntry<T> { ConfigFile = this, Definition = new ConfigDefinition(section, key), Description = configDescription, Default = defaultValue };
            var v = defaultValue;
            // A stored value that fails to parse silently falls back to the default here; BepInEx
            // logs a warning when it ignores such a value.
            if (read.TryGetValue((section, key), out var s)) try { v = (T)ConfigEntryBase.Parse(s, typeof(T)); } catch (Exception) { }
            e.Value = v;
            entries.Add(e);
            Save();
            return e;
        }
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            var w = new System.Text.StringBuilder();
            var bound = entries.Select(e => (e.Definition.Section, e.Definition.Key)).ToList();
            var all = entries.Select(e => (e.Definition.Section, e.Definition.Key, (ConfigEntryBase)e, (string)null))
                .Concat(read.Where(r => !bound.Contains(r.Key)).Select(r => (r.Key.Item1, r.Key.Item2, (ConfigEntryBase)null, r.Value)));
            foreach (var g in all.GroupBy(x => x.Item1).OrderBy(g => g.Key))
            {
                w.Append($"[{g.Key}]\n\n");
                foreach (var (_, key, e, raw) in g)
                {
                    if (e != null)
                    {
                        if (!string.IsNullOrEmpty(e.Description?.Description)) w.Append("## " + e.Description.Description.Replace("\n", "\n## ") + "\n");
                        w.Append($"# Setting type: {e.SettingType.Name}\n# Default value: {ConfigEntryBase.Str(e.Default)}\n");
                    }
                    w.Append($"{key} = {(e != null ? ConfigEntryBase.Str(e.Boxed) : raw)}\n\n");
                }
            }
            File.WriteAllText(ConfigFilePath, w.ToString());
        }
    }
}
