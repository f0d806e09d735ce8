// Stand-in for BepInEx: the plugin base class, its attributes and the log source.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name;
        public Version Version;
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID; this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : new Version(0, 0);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID;
        public DependencyFlags Flags;
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public string ProcessName;
        public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
        public BaseUnityPlugin Instance;
        public override string ToString() => Metadata?.Name + " " + Metadata?.Version;
    }

    // Root folder for config files: "BepInEx" under the working folder unless the host moves it.
    public static class Paths
    {
        public static string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private PluginInfo info;
        private ConfigFile config;
        private ManualLogSource logger;

        /// <summary>
        /// A plugin class without a BepInPlugin attribute gets made-up metadata here: its type name
        /// and version 0.0. Real BepInEx throws instead of creating such a plugin.
        /// </summary>
        public PluginInfo Info => info ??= new PluginInfo
        {
            Metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))
                ?? new BepInPlugin(GetType().FullName, GetType().Name, "0.0"),
            Instance = this,
        };

        public ConfigFile Config => config ??= new ConfigFile(Path.Combine(Paths.ConfigPath, Info.Metadata.GUID + ".cfg"), true);

        protected ManualLogSource Logger => logger ??= new ManualLogSource(Info.Metadata.Name);
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Real BepInEx's LogLevel also has All, the union of the six levels; this stub has no such
    /// member.
    /// </summary>
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32 }

    // Writes "[Source] text" to the engine log (Debug.Record).
    public class ManualLogSource
    {
        public string SourceName;
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void Log(LogLevel level, object data)
        {
            LogType t = (level & (LogLevel.Fatal | LogLevel.Error)) != 0 ? LogType.Error
                : (level & LogLevel.Warning) != 0 ? LogType.Warning : LogType.Log;
            Debug.Record(t, "[" + SourceName + "] " + data);
        }
        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
