/*
 * Loads the mod's asset bundles from the AssetBundles folder next to the plug-in, and the game's
 * crosshair prefabs by name.
 */
using RoR2;
using System.IO;
using UnityEngine;

namespace SpartanMod.Modules
{
    public static class Asset
    {
        /// <summary>
        /// Returns null, with an error logged, when the bundle file is missing.
        /// </summary>
        public static AssetBundle LoadAssetBundle(string bundleName)
        {
            string path = Path.Combine(Path.GetDirectoryName(SpartanPlugin.instance.Info.Location), "AssetBundles", bundleName);
            if (!File.Exists(path))
            {
                Debug.LogError("[Spartan] Asset bundle missing: " + path);
                return null;
            }
            return AssetBundle.LoadFromFile(path);
        }

        /// <summary>
        /// For example "Standard" loads the game's "Prefabs/Crosshair/StandardCrosshair".
        /// </summary>
        public static GameObject LoadCrosshair(string crosshairName)
        {
            GameObject crosshair = LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
            if (!crosshair)
            {
                Debug.LogWarning("[Spartan] Crosshair not found: " + crosshairName);
            }
            return crosshair;
        }
    }
}
