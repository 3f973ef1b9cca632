/*
 * Collects everything the mod registers with the game: bodies, masters, projectiles, survivors,
 * unlockables, skills, skill families, entity states, buffs and effects. The
 * lists fill during setup; ContentPacks, the provider the plug-in hands to the content manager,
 * copies them into the mod's content pack when the game loads its content.
 */
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SpartanMod.Modules
{
    /// <summary>
    /// Shared static state: the Add methods fill these lists during setup and ContentPacks reads
    /// them once, in LoadStaticContentAsync, so anything added after that call never reaches the
    /// pack.
    /// </summary>
    public static class Content
    {
        /// <summary>
        /// readonly fixes only the list reference; the contents stay mutable and grow through
        /// AddOnce in insertion order, which is also the order they are copied into the pack.
        /// </summary>
        internal static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static readonly List<GameObject> masterPrefabs = new List<GameObject>();
        internal static readonly List<GameObject> projectilePrefabs = new List<GameObject>();
        internal static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static readonly List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        internal static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        /// <summary>
        /// Holds state classes as Type objects, not instances; they are copied into the pack's
        /// entityStateTypes.
        /// </summary>
        internal static readonly List<Type> entityStates = new List<Type>();
        internal static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        internal static readonly List<EffectDef> effectDefs = new List<EffectDef>();

        /// <summary>
        /// Every Add method goes through AddOnce, so a null argument is dropped and adding the same
        /// object twice keeps one entry.
        /// </summary>
        public static void AddCharacterBodyPrefab(GameObject bodyPrefab) => AddOnce(bodyPrefabs, bodyPrefab);
        public static void AddMasterPrefab(GameObject masterPrefab) => AddOnce(masterPrefabs, masterPrefab);
        public static void AddProjectilePrefab(GameObject projectilePrefab) => AddOnce(projectilePrefabs, projectilePrefab);
        public static void AddSurvivorDef(SurvivorDef survivorDef) => AddOnce(survivorDefs, survivorDef);
        public static void AddUnlockableDef(UnlockableDef unlockableDef) => AddOnce(unlockableDefs, unlockableDef);
        public static void AddSkillDef(SkillDef skillDef) => AddOnce(skillDefs, skillDef);
        public static void AddSkillFamily(SkillFamily skillFamily) => AddOnce(skillFamilies, skillFamily);
        public static void AddEntityState(Type entityState) => AddOnce(entityStates, entityState);
        public static void AddBuffDef(BuffDef buffDef) => AddOnce(buffDefs, buffDef);
        public static void AddEffectDef(EffectDef effectDef) => AddOnce(effectDefs, effectDef);

        /// <summary>
        /// The identifier becomes the unlockable's name, which the achievement's unlockable
        /// identifier must match.
        /// </summary>
        public static UnlockableDef CreateAndAddUnlockbleDef(string identifier, string nameToken, Sprite achievementIcon)
        {
            UnlockableDef unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            // A second call with the same identifier still builds a new instance, and AddOnce
            // keeps both because it compares the objects, not their names.
            unlockableDef.cachedName = identifier;
            unlockableDef.nameToken = nameToken;
            unlockableDef.achievementIcon = achievementIcon;
            AddUnlockableDef(unlockableDef);
            // Returned so callers can pass it on, for example to Skins.CreateSkinDef to gate a
            // skin.
            return unlockableDef;
        }

        /// <summary>
        /// Wraps an effect prefab so EffectManager can spawn it by its index.
        /// </summary>
        public static EffectDef CreateAndAddEffectDef(GameObject effectPrefab)
        {
            EffectDef effectDef = new EffectDef(effectPrefab);
            AddEffectDef(effectDef);
            return effectDef;
        }

        /// <summary>
        /// Duplicates are judged by List.Contains, that is by the item's Equals, and the check
        /// scans the whole list, so each add costs time linear in the list's length.
        /// </summary>
        private static void AddOnce<T>(List<T> list, T item)
        {
            if (item != null && !list.Contains(item))
            {
                list.Add(item);
            }
        }
    }

    /// <summary>
    /// The mod's content pack provider: the lists above become the pack the game loads.
    /// </summary>
    internal class ContentPacks : IContentPackProvider
    {
        /// <summary>
        /// One pack per provider instance: LoadStaticContentAsync fills it and
        /// GenerateContentPackAsync copies it out, so the load step must run before the generate
        /// step.
        /// </summary>
        private readonly ContentPack contentPack = new ContentPack();

        public string identifier => SpartanPlugin.MODUID;

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.identifier = identifier;
            // Each list is copied with ToArray, so later changes to Content's lists do not alter
            // the pack; an empty list adds an empty array.
            contentPack.bodyPrefabs.Add(Content.bodyPrefabs.ToArray());
            contentPack.masterPrefabs.Add(Content.masterPrefabs.ToArray());
            contentPack.projectilePrefabs.Add(Content.projectilePrefabs.ToArray());
            contentPack.survivorDefs.Add(Content.survivorDefs.ToArray());
            contentPack.unlockableDefs.Add(Content.unlockableDefs.ToArray());
            contentPack.skillDefs.Add(Content.skillDefs.ToArray());
            contentPack.skillFamilies.Add(Content.skillFamilies.ToArray());
            contentPack.entityStateTypes.Add(Content.entityStates.ToArray());
            contentPack.buffDefs.Add(Content.buffDefs.ToArray());
            contentPack.effectDefs.Add(Content.effectDefs.ToArray());
            // All work here is synchronous, so full progress is reported at once and yield break
            // ends the coroutine on its first step.
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copies the filled pack into the output the content manager supplies; run before
            // LoadStaticContentAsync it would copy a pack with nothing added.
            ContentPack.Copy(contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            // Nothing is left to finalize; this step only reports completion.
            args.ReportProgress(1f);
            yield break;
        }
    }
}
