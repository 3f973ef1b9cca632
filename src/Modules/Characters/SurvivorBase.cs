/*
 * Base of a playable survivor. InitializeCharacter builds the body prefab (a clone of the game's
 * survivor body carrying the bundle's model), the renderer infos and item displays of its model,
 * the character select display, and registers the body and its SurvivorDef. The state machines,
 * skills, skins and AI master are left to the subclass, which runs those steps itself afterwards.
 */
using RoR2;
using UnityEngine;

namespace SpartanMod.Modules.Characters
{
    public abstract class SurvivorBase<T> : CharacterBase<T> where T : SurvivorBase<T>, new()
    {
        public abstract string masterName { get; }
        public abstract string modelPrefabName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }

        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }
        public abstract GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter()
        {
            // bodyInfo and customRendererInfos build new objects on each read, so each is read once.
            BodyInfo info = bodyInfo;
            CustomRendererInfo[] rendererInfos = customRendererInfos;

            bodyPrefab = Prefabs.CreateBodyPrefab(bodyName, assetBundle.LoadAsset<GameObject>(modelPrefabName), info);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            prefabCharacterModel = bodyPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>();
            characterModelObject = prefabCharacterModel.gameObject;
            Prefabs.SetupCharacterModel(prefabCharacterModel, rendererInfos);
            itemDisplays.SetItemDisplays(prefabCharacterModel);

            displayPrefab = Prefabs.CreateDisplayPrefab(assetBundle.LoadAsset<GameObject>(displayPrefabName), displayPrefabName, rendererInfos);

            Content.AddCharacterBodyPrefab(bodyPrefab);
            InitializeSurvivor(info);
        }

        private void InitializeSurvivor(BodyInfo info)
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.cachedName = bodyName.Replace("Body", "");
            survivorDef.name = survivorDef.cachedName;
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = info.bodyColor;
            survivorDef.displayNameToken = survivorTokenPrefix + "NAME";
            survivorDef.descriptionToken = survivorTokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = survivorTokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = survivorTokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = info.sortPosition;
            survivorDef.unlockableDef = characterUnlockableDef;
            Content.AddSurvivorDef(survivorDef);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();
    }
}
