// Stand-in for the plug-in loader (BepInEx): the plug-in base class, its attributes, plug-in info and the log source.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public partial class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var parsed) ? parsed : new Version(0, 0);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public string MinimumVersion { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion)
        {
            this.DependencyGUID = DependencyGUID;
            MinimumVersion = MinimumDependencyVersion;
            Flags = DependencyFlags.HardDependency;
        }
    }

    public partial class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }

        public override string ToString() => Metadata == null ? "?" : Metadata.Name + " " + Metadata.Version;
    }

    // Folders the loader uses; all under <current directory>/BepInEx.
    public static partial class Paths
    {
        /// <summary>
        /// This stub roots the folder at the process's current directory; BepInEx roots it at the
        /// game's own folder.
        /// </summary>
        public static string BepInExRootPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }

    public abstract partial class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        public ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            // The loader sets the info of the plug-in it is creating; otherwise it comes from the class itself.
            PluginInfo info = Bootstrap.Chainloader.currentLoadingInfo;
            BepInPlugin metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            if (metadata == null)
            {
                throw new InvalidOperationException("Plug-in class " + GetType().FullName + " has no BepInPlugin attribute.");
            }
            if (info == null || info.Metadata == null || info.Metadata.GUID != metadata.GUID)
            {
                info = new PluginInfo { Metadata = metadata, Location = GetType().Assembly.Location };
            }
            info.Instance = this;
            Info = info;
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true, metadata);
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = 63
    }

    // Log sources print to the console as "[Level :Source] message".
    public partial class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void Log(LogLevel level, object data)
        {
            string line = "[" + level + " :" + SourceName + "] " + data;
            Logger.Written?.Invoke(line);
            Console.Out.WriteLine(line);
        }

        /// <summary>
        /// Only Error and Warning have shortcuts in this stub; BepInEx also has LogFatal,
        /// LogMessage, LogInfo and LogDebug.
        /// </summary>
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
    }

    public static partial class Logger
    {
        // Stand-in only: every formatted log line, for tests.
        public static Action<string> Written;

        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}
