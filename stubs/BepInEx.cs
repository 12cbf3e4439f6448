// Stand-in for the BepInEx plug-in loader, IL2CPP flavour: the attributes, BasePlugin with the Log
// and Config the loader gives it, log sources, config files, and the chainloader that loads the
// plug-ins.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public string ProcessName { get; }

        public BepInProcess(string ProcessName)
        {
            this.ProcessName = ProcessName;
        }
    }

    public static class Paths
    {
        public static string ConfigPath { get; internal set; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// This stub has only these three levels with these values. BepInEx's LogLevel is a flags enum
    /// that also has None, Fatal, Warning, Info and All.
    /// </summary>
    public enum LogLevel { Error, Message, Debug }

    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        /// <summary>Only a source registered in Logger.Sources reaches the console.</summary>
        public void Log(LogLevel level, object data)
        {
            if (Logger.Sources.Contains(this)) Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        }

        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
    }

    public static class Logger
    {
        public static readonly List<ManualLogSource> Sources = new();
    }
}

namespace BepInEx.Configuration
{
    public record ConfigDefinition(string Section, string Key);

    public class ConfigDescription
    {
        public string Description { get; }

        public ConfigDescription(string description)
        {
            Description = description;
        }
    }

    public class ConfigEntry<T>
    {
        /// <summary>
        /// Value has no setter in this stub. In BepInEx a plug-in can set Value, and setting it
        /// saves the file.
        /// </summary>
        public T Value { get; }

        internal ConfigEntry(T value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// A config file on disk: an entry found in the file is read from it, a missing one is written
    /// to it with its default value and description.
    /// </summary>
    public class ConfigFile
    {
        private readonly List<(ConfigDefinition Definition, string Description, string Value)> m_Entries = new();

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;

            string section = null;
            foreach (var line in File.ReadAllLines(configPath).Select(l => l.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']')) section = line[1..^1];
                else if (!line.StartsWith('#') && equals > 0)
                    m_Entries.Add((new ConfigDefinition(section, line[..equals].Trim()), null, line[(equals + 1)..].Trim()));
            }
        }

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));
            int index = m_Entries.FindIndex(e => e.Definition == configDefinition);
            var value = index < 0 ? converter.ConvertToInvariantString(defaultValue) : m_Entries[index].Value;
            var entry = (configDefinition, configDescription?.Description, value);
            if (index < 0) m_Entries.Add(entry);
            else m_Entries[index] = entry;
            Save();
            return new ConfigEntry<T>((T)converter.ConvertFromInvariantString(value));
        }

        private void Save()
        {
            // BepInEx also writes a header and each setting's type and default value as comment
            // lines. This stub writes only the description.
            var text = new StringBuilder();
            foreach (var section in m_Entries.GroupBy(e => e.Definition.Section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (var entry in section)
                {
                    if (entry.Description != null) text.AppendLine("## " + entry.Description);
                    text.AppendLine($"{entry.Definition.Key} = {entry.Value}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}

namespace BepInEx.IL2CPP
{
    public abstract class BasePlugin
    {
        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        /// <summary>The log source is named after the plug-in, the config file after its GUID.</summary>
        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            Logger.Sources.Add(Log);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public abstract void Load();
    }

    public static class IL2CPPChainloader
    {
        /// <summary>
        /// Loads each [BepInPlugin] class of the plug-in assemblies, with the config folder
        /// BepInEx/config under the game folder, and calls its Load.
        /// </summary>
        public static List<BasePlugin> LoadPlugins(string gameFolder, params Assembly[] pluginAssemblies)
        {
            Paths.ConfigPath = Path.Combine(gameFolder, "BepInEx", "config");
            var plugins = new List<BasePlugin>();
            // Plug-ins are loaded in assembly and type order, with no BepInProcess or dependency
            // checks. BepInEx, by contrast, skips a plug-in whose process names don't match and
            // orders plug-ins by their dependencies.
            foreach (var type in pluginAssemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(BasePlugin)) && t.IsDefined(typeof(BepInPlugin))))
            {
                var plugin = (BasePlugin)Activator.CreateInstance(type);
                plugin.Load();
                plugins.Add(plugin);
            }
            return plugins;
        }
    }
}
