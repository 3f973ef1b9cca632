// Stand-in for the game (RoR2): content packs, content pack providers and the content manager that fills the catalogs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    // A list of assets with names, as the game's content packs hold them.
    public partial class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> assets = new List<T>();
        private readonly Func<T, string> nameProvider;

        public NamedAssetCollection(Func<T, string> nameProvider)
        {
            this.nameProvider = nameProvider;
        }

        public int Length => assets.Count;
        public int Count => assets.Count;
        public T this[int index] => assets[index];

        public void Add(T[] newAssets)
        {
            foreach (T asset in newAssets)
            {
                Add(asset);
            }
        }

        public void Add(T asset)
        {
            if (asset == null)
            {
                throw new ArgumentNullException(nameof(asset), "Null asset added to a content pack.");
            }
            if (!assets.Contains(asset))
            {
                assets.Add(asset);
            }
        }

        public T Find(string name) => assets.FirstOrDefault(a => nameProvider(a) == name);

        public bool Contains(T asset) => assets.Contains(asset);

        public void CopyFrom(NamedAssetCollection<T> other)
        {
            assets.Clear();
            assets.AddRange(other.assets);
        }

        public T[] ToArray() => assets.ToArray();
        public IEnumerator<T> GetEnumerator() => assets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => assets.GetEnumerator();
    }

    public partial class ContentPack
    {
        private static string ObjectName<T>(T asset) where T : UnityEngine.Object => asset ? asset.name : "";

        /// <summary>
        /// This stub's pack holds only these collections; the game's ContentPack has many more,
        /// such as item, equipment and scene definitions.
        /// </summary>
        public string identifier;
        public NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>(ObjectName);
        public NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>(ObjectName);
        public NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>(ObjectName);
        public NamedAssetCollection<GameObject> gameModePrefabs = new NamedAssetCollection<GameObject>(ObjectName);
        public NamedAssetCollection<GameObject> networkedObjectPrefabs = new NamedAssetCollection<GameObject>(ObjectName);
        public NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>(ObjectName);
        public NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>(ObjectName);
        public NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>(ObjectName);
        public NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>(ObjectName);
        public NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>(ObjectName);
        public NamedAssetCollection<GameEndingDef> gameEndingDefs = new NamedAssetCollection<GameEndingDef>(ObjectName);
        public NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>(e => e.prefabName);
        public NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>(t => t.FullName);

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.bodyPrefabs.CopyFrom(src.bodyPrefabs);
            dest.masterPrefabs.CopyFrom(src.masterPrefabs);
            dest.projectilePrefabs.CopyFrom(src.projectilePrefabs);
            dest.gameModePrefabs.CopyFrom(src.gameModePrefabs);
            dest.networkedObjectPrefabs.CopyFrom(src.networkedObjectPrefabs);
            dest.skillDefs.CopyFrom(src.skillDefs);
            dest.skillFamilies.CopyFrom(src.skillFamilies);
            dest.buffDefs.CopyFrom(src.buffDefs);
            dest.unlockableDefs.CopyFrom(src.unlockableDefs);
            dest.survivorDefs.CopyFrom(src.survivorDefs);
            dest.gameEndingDefs.CopyFrom(src.gameEndingDefs);
            dest.effectDefs.CopyFrom(src.effectDefs);
            dest.entityStateTypes.CopyFrom(src.entityStateTypes);
        }
    }

    public partial struct LoadStaticContentAsyncArgs
    {
        public float progress;

        public void ReportProgress(float value) => progress = value;
    }

    public partial class GetContentPackAsyncArgs
    {
        public ContentPack output;
        public int retriesRemaining;
        public float progress;

        public void ReportProgress(float value) => progress = value;
    }

    public partial class FinalizeAsyncArgs
    {
        public float progress;

        public void ReportProgress(float value) => progress = value;
    }

    public partial interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public static partial class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);

        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;

        public static readonly List<ContentPack> allLoadedContentPacks = new List<ContentPack>();
        public static bool loaded { get; private set; }

        public static IEnumerable<GameObject> bodyPrefabs => allLoadedContentPacks.SelectMany(p => p.bodyPrefabs);
        public static IEnumerable<GameObject> masterPrefabs => allLoadedContentPacks.SelectMany(p => p.masterPrefabs);
        public static IEnumerable<GameObject> networkedObjectPrefabs => allLoadedContentPacks.SelectMany(p => p.networkedObjectPrefabs);
        public static IEnumerable<UnlockableDef> unlockableDefs => allLoadedContentPacks.SelectMany(p => p.unlockableDefs);
        public static IEnumerable<SurvivorDef> survivorDefs => allLoadedContentPacks.SelectMany(p => p.survivorDefs);
        public static IEnumerable<EffectDef> effectDefs => allLoadedContentPacks.SelectMany(p => p.effectDefs);
        public static IEnumerable<Type> entityStateTypes => allLoadedContentPacks.SelectMany(p => p.entityStateTypes);

        // Stand-in for the game's loading screen: the game's own content, then every provider's three
        // steps in turn (each IEnumerator drained), then the catalogs and the achievements. Runs once.
        public static void LoadContent()
        {
            // Loading here finishes inside one synchronous call, unlike the game, which spreads
            // the provider steps over frames while its loading screen shows progress.
            if (loaded)
            {
                return;
            }
            loaded = true;
            allLoadedContentPacks.Add(GamePlaceholders.BuildBaseContent());

            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(provider =>
            {
                if (provider != null && !providers.Contains(provider))
                {
                    providers.Add(provider);
                }
            });
            foreach (IContentPackProvider provider in providers)
            {
                Drain(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            }
            var outputs = new List<ContentPack>();
            foreach (IContentPackProvider provider in providers)
            {
                var args = new GetContentPackAsyncArgs { output = new ContentPack(), retriesRemaining = 0 };
                Drain(provider.GenerateContentPackAsync(args));
                args.output.identifier = args.output.identifier ?? provider.identifier;
                outputs.Add(args.output);
                allLoadedContentPacks.Add(args.output);
            }
            foreach (IContentPackProvider provider in providers)
            {
                Drain(provider.FinalizeAsync(new FinalizeAsyncArgs()));
            }

            BuildCatalogs();
            foreach (ContentPack pack in allLoadedContentPacks)
            {
                Debug.Log("[ContentManager] Loaded content pack " + pack.identifier + ": " + pack.bodyPrefabs.Count + " bodies, " +
                    pack.survivorDefs.Count + " survivors, " + pack.skillDefs.Count + " skills, " + pack.entityStateTypes.Count +
                    " entity states, " + pack.effectDefs.Count + " effects, " + pack.unlockableDefs.Count + " unlockables");
            }
            AchievementManager.OnContentLoaded();
            RoR2Application.onLoad?.Invoke();
        }

        /// <summary>
        /// Only these six catalogs are built, so the buff, skill and projectile entries gathered in
        /// the packs reach no catalog here, unlike the game, which fills those catalogs from the
        /// packs too.
        /// </summary>
        public static void BuildCatalogs()
        {
            BodyCatalog.SetBodyPrefabs(bodyPrefabs.ToArray());
            MasterCatalog.SetEntries(masterPrefabs.ToArray());
            UnlockableCatalog.SetUnlockableDefs(unlockableDefs.ToArray());
            SurvivorCatalog.SetSurvivorDefs(survivorDefs.ToArray());
            EffectCatalog.SetEntries(effectDefs.ToArray());
            EntityStateCatalog.SetStateTypes(entityStateTypes.ToArray());
        }

        // Runs a coroutine to its end, entering nested enumerators.
        public static void Drain(IEnumerator routine)
        {
            if (routine == null)
            {
                return;
            }
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                // Yielded values that are not enumerators, such as null or a wait instruction, are
                // passed over at once, unlike a Unity coroutine, which waits a frame or the given
                // time before resuming.
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                }
                else if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                }
            }
        }
    }
}

namespace RoR2
{
    public static partial class RoR2Application
    {
        // Raised once all content is loaded.
        public static Action onLoad;
    }
}
