// Stand-in for the plug-in loader (BepInEx): loads a plug-in assembly by path and starts its plug-in class on a GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static partial class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static List<BaseUnityPlugin> Plugins { get; } = new List<BaseUnityPlugin>();
        public static GameObject ManagerObject { get; private set; }

        // Read by the BaseUnityPlugin constructor while AddComponent creates the plug-in.
        internal static PluginInfo currentLoadingInfo;

        // Loads the assembly at path, finds each BaseUnityPlugin subclass with [BepInPlugin] and creates it
        // (Awake runs at once). Returns the created plug-ins.
        public static List<BaseUnityPlugin> LoadPlugins(string path)
        {
            string fullPath = Path.GetFullPath(path);
            Assembly assembly = Assembly.LoadFrom(fullPath);
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            var created = new List<BaseUnityPlugin>();
            foreach (Type type in types.Where(t => !t.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(t)))
            {
                var metadata = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
                if (metadata == null)
                {
                    continue;
                }
                if (PluginInfos.TryGetValue(metadata.GUID, out PluginInfo loaded) && loaded.Instance)
                {
                    created.Add(loaded.Instance);
                    continue;
                }
                created.Add(StartPlugin(type, metadata, fullPath));
            }
            return created;
        }

        // Loads the plug-in assembly and returns its (first) plug-in instance.
        public static BaseUnityPlugin LoadPlugin(string path)
        {
            List<BaseUnityPlugin> plugins = LoadPlugins(path);
            if (plugins.Count == 0)
            {
                throw new InvalidOperationException("No BepInPlugin class in " + path);
            }
            return plugins[0];
        }

        // Creates a plug-in of a type already loaded (tests), as the loader does.
        public static BaseUnityPlugin StartPlugin(Type type, BepInPlugin metadata = null, string location = null)
        {
            metadata = metadata ?? (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
            var info = new PluginInfo { Metadata = metadata, Location = location ?? type.Assembly.Location };
            PluginInfos[metadata.GUID] = info;
            Console.Out.WriteLine("[Info   :   BepInEx] Loading [" + metadata.Name + " " + metadata.Version + "]");
            if (!ManagerObject)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            }
            currentLoadingInfo = info;
            try
            {
                var plugin = (BaseUnityPlugin)ManagerObject.AddComponent(type);
                Plugins.Add(plugin);
                return plugin;
            }
            finally
            {
                currentLoadingInfo = null;
            }
        }
    }
}
