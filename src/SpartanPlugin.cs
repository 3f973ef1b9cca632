/*
 * The plug-in class the loader finds and starts. Awake stores the instance that the visual setup
 * reads its config and folder from, builds and registers the Spartan survivor once, and hands the
 * mod's content pack provider to the game's content manager.
 */
using BepInEx;
using RoR2.ContentManagement;
using SpartanMod.Modules;
using SpartanMod.Survivors.Spartan;

namespace SpartanMod
{
    [BepInDependency(PrefabApiGuid)]
    [BepInDependency(RecalculateStatsApiGuid)]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class SpartanPlugin : BaseUnityPlugin
    {
        public const string DEVELOPER_PREFIX = "INSANITY";
        public const string MODUID = "com." + DEVELOPER_PREFIX + ".SpartanMod";
        public const string MODNAME = "SpartanMod";
        public const string MODVERSION = "1.0.4";

        // The library parts the mod calls: prefab cloning and the stat hook.
        public const string PrefabApiGuid = "com.bepis.r2api.prefab";
        public const string RecalculateStatsApiGuid = "com.bepis.r2api.recalculatestats";

        public static SpartanPlugin instance;

        private static bool contentProviderAdded;

        private void Awake()
        {
            instance = this;

            // The survivor setup subscribes static hooks, so it must run only once per process.
            if (SpartanSurvivor.instance == null)
            {
                new SpartanSurvivor().Initialize();
            }

            if (!contentProviderAdded)
            {
                contentProviderAdded = true;
                ContentManager.collectContentPackProviders += addContentPackProvider => addContentPackProvider(new ContentPacks());
            }
        }
    }
}
