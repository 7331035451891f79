// Stand-in for BepInEx, the plug-in loader (not the loader itself). The Chainloader loads the
// DLLs of a plug-ins folder and adds each [BepInPlugin] class to a new GameObject, with its Info
// and Logger set before Awake. Log sources write "[Level: Source] message" lines to standard
// output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// This stub drops the version argument, while the BepInEx attribute keeps it as a Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = Chainloader.PluginInfos[metadata.GUID];
            Logger = Logging.Logger.CreateLogSource(metadata.Name);
        }

        public PluginInfo Info { get; }

        protected ManualLogSource Logger { get; }
    }

    public static class Paths
    {
        public static string PluginPath { get; internal set; }
    }

    public static class Utility
    {
        public static bool IsNullOrWhiteSpace(this string self) => self == null || self.Trim().Length == 0;
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Only four levels exist in this stub; BepInEx's LogLevel also has None, Fatal, Message and
    /// All.
    /// </summary>
    [Flags]
    public enum LogLevel
    {
        Error = 2,
        Warning = 4,
        Info = 16,
        Debug = 32
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void Log(LogLevel level, object data) => System.Console.WriteLine($"[{level}: {SourceName}] {data}");

        public void LogDebug(object data) => Log(LogLevel.Debug, data);

        public void LogInfo(object data) => Log(LogLevel.Info, data);

        public void LogWarning(object data) => Log(LogLevel.Warning, data);

        public void LogError(object data) => Log(LogLevel.Error, data);
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

        public static void Start(string pluginPath)
        {
            Paths.PluginPath = Path.GetFullPath(pluginPath);
            foreach (var file in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (var type in types.Where(t => t != null && typeof(BaseUnityPlugin).IsAssignableFrom(t)))
                {
                    var metadata = type.GetCustomAttribute<BepInPlugin>();
                    if (metadata == null)
                        continue;
                    PluginInfos[metadata.GUID] = new PluginInfo { Location = file };
                    new GameObject(metadata.Name).AddComponent(type);
                }
            }
        }
    }
}
