// Stand-in for the mod loader (BepInEx): the plug-in attributes, plug-in base class and config
// files, the loader that starts plug-ins, and R2API's compatibility attribute.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    /// <summary>
    /// ConfigPath here defaults to "config" under the working directory and can be set. In BepInEx
    /// it is the BepInEx/config folder under the game root and has no public setter.
    /// </summary>
    public static class Paths
    {
        /// <summary>Where plug-in config files live; by default "config" under the current directory.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private ConfigFile config;

        /// <summary>This plug-in's file, &lt;config folder&gt;/&lt;GUID&gt;.cfg.</summary>
        protected ConfigFile Config
        {
            get
            {
                if (config != null) return config;
                var info = GetType().GetCustomAttribute<BepInPlugin>() ?? throw new InvalidOperationException(GetType() + " has no BepInPlugin attribute");
                return config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public string Section { get; }
        public string Key { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description) { Description = description; }
        public string Description { get; }
    }

    public sealed class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        private readonly ConfigDescription description;
        private T value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        { this.file = file; Definition = definition; DefaultValue = defaultValue; this.description = description; }

        public ConfigDefinition Definition { get; }
        public T DefaultValue { get; }
        /// <summary>Setting it writes the new value to the file.</summary>
        public T Value
        {
            get => value;
            set { this.value = value; file.Write(Definition, ConfigFile.Format(value), description); }
        }
        internal void Load(T v) => value = v;
    }

    /// <summary>A plain `[Section]` / `Key = Value` file; lines it does not own are kept as they are.</summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), object> entries = new Dictionary<(string, string), object>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            if (saveOnInit && !File.Exists(configPath)) WriteLines(new List<string>());
        }

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            var id = (configDefinition.Section, configDefinition.Key);
            if (entries.TryGetValue(id, out var known)) return (ConfigEntry<T>)known;
            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            entries[id] = entry;
            var lines = ReadLines();
            int at = FindKey(lines, configDefinition);
            // A missing entry gets the default written; one that does not parse reads as the default.
            if (at < 0) Write(configDefinition, Format(defaultValue), configDescription);
            entry.Load(at >= 0 && TryParse(ValueOf(lines[at]), out T value) ? value : defaultValue);
            return entry;
        }

        internal static string Format<T>(T value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        private static bool TryParse<T>(string text, out T value)
        {
            value = default;
            try
            {
                if (typeof(T).IsEnum) value = (T)Enum.Parse(typeof(T), text, true);
                else value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException) { return false; }
        }

        /// <summary>Sets the key's line, adding the section and key when missing.</summary>
        internal void Write(ConfigDefinition definition, string value, ConfigDescription description)
        {
            var lines = ReadLines();
            string line = definition.Key + " = " + value;
            int at = FindKey(lines, definition);
            if (at >= 0) lines[at] = line;
            else
            {
                var add = new List<string>();
                // A new key gets only its "## description" line and the key line. BepInEx also
                // writes "# Setting type" and "# Default value" comment lines above each entry.
                if (!string.IsNullOrEmpty(description?.Description)) add.Add("## " + description.Description);
                add.Add(line);
                int section = lines.FindIndex(l => l.Trim() == "[" + definition.Section + "]");
                if (section < 0)
                {
                    if (lines.Count > 0 && lines[lines.Count - 1].Trim() != "") lines.Add("");
                    lines.Add("[" + definition.Section + "]");
                    lines.AddRange(add);
                }
                else
                {
                    int end = section + 1;
                    while (end < lines.Count && !lines[end].Trim().StartsWith("[")) end++;
                    while (end > section + 1 && lines[end - 1].Trim() == "") end--;
                    lines.InsertRange(end, add);
                }
            }
            WriteLines(lines);
        }

        private List<string> ReadLines() => File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();

        private void WriteLines(List<string> lines)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllLines(path, lines);
        }

        /// <summary>Index of the `Key = Value` line inside the definition's section, or -1.</summary>
        private static int FindKey(List<string> lines, ConfigDefinition definition)
        {
            string section = null;
            for (int i = 0; i < lines.Count; i++)
            {
                var t = lines[i].Trim();
                if (t.StartsWith("[") && t.EndsWith("]")) { section = t.Substring(1, t.Length - 2).Trim(); continue; }
                if (t.StartsWith("#") || section != definition.Section) continue;
                int eq = t.IndexOf('=');
                if (eq > 0 && t.Substring(0, eq).Trim() == definition.Key) return i;
            }
            return -1;
        }

        private static string ValueOf(string line) => line.Substring(line.IndexOf('=') + 1).Trim();
    }
}

namespace Host
{
    public static class Loader
    {
        /// <summary>As the mod loader does: each plug-in type goes on a new live GameObject, so its Awake runs.</summary>
        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
        {
            var plugins = new List<BaseUnityPlugin>();
            // Every concrete BaseUnityPlugin type in the assembly is loaded in GetTypes order,
            // even one with no BepInPlugin attribute, which is then named by its full type name.
            // BepInDependency is never checked. BepInEx's chainloader loads only types that carry
            // BepInPlugin, and it orders and filters them by their dependencies.
            foreach (var type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var info = type.GetCustomAttribute<BepInPlugin>();
                var go = new GameObject(info?.GUID ?? type.FullName);
                plugins.Add((BaseUnityPlugin)go.AddComponent(type));
            }
            return plugins;
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public sealed class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness versionStrictness = VersionStrictness.EveryoneNeedSameModVersion)
        { CompatibilityLevel = compatibility; VersionStrictness = versionStrictness; }
        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }
    }
}

// Namespaces that the plug-in names in `using` lines but takes no types from.
namespace R2API.Networking { public static class NetworkingPlaceholder { } }
namespace R2API.Networking.Interfaces { public static class InterfacesPlaceholder { } }
namespace R2API.ContentManagement { public static class ContentManagementPlaceholder { } }
