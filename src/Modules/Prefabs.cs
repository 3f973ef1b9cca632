/*
 * Builds the character prefabs: a body cloned from the game's survivor body with the bundle's
 * model in place of its own, the character select display, the renderer infos of a model, hitbox
 * groups, and the body's entity state machines (the main "Body" machine is also the machine the
 * death, hurt and network components drive).
 */
using EntityStates;
using R2API;
using RoR2;
using SpartanMod.Modules.Characters;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace SpartanMod.Modules
{
    public static class Prefabs
    {
        /// <summary>
        /// Clones the game's survivor body under bodyName, applies the body info, and puts a copy of
        /// the model prefab where the clone's own model was. Returns null when a source is missing.
        /// </summary>
        public static GameObject CreateBodyPrefab(string bodyName, GameObject modelPrefab, BodyInfo bodyInfo)
        {
            GameObject source = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/" + bodyInfo.bodyNameToClone + "Body");
            if (!source || !modelPrefab)
            {
                Debug.LogError("[Spartan] Cannot build " + bodyName + ": " + (!source ? "the body to clone" : "the model") + " is missing.");
                return null;
            }
            GameObject bodyPrefab = PrefabAPI.InstantiateClone(source, bodyName, true);

            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = bodyInfo.bodyNameToken;
            body.subtitleNameToken = bodyInfo.subtitleNameToken;
            body.portraitIcon = bodyInfo.characterPortrait;
            body.bodyColor = bodyInfo.bodyColor;
            body.defaultCrosshairPrefab = bodyInfo.crosshair;
            body.preferredPodPrefab = bodyInfo.podPrefab;
            body.baseMaxHealth = bodyInfo.maxHealth;
            body.baseRegen = bodyInfo.healthRegen;
            body.baseArmor = bodyInfo.armor;
            body.baseJumpCount = bodyInfo.jumpCount;

            SetupModel(bodyPrefab, modelPrefab);
            return bodyPrefab;
        }

        /// <summary>
        /// Replaces the cloned model: the new model takes the old one's place and hurtboxes, and the
        /// model locator, character model and direction point at it.
        /// </summary>
        private static void SetupModel(GameObject bodyPrefab, GameObject modelPrefab)
        {
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            Transform oldModel = modelLocator.modelTransform;
            Transform modelBase = oldModel ? oldModel.parent : bodyPrefab.transform;

            GameObject model = PrefabAPI.InstantiateClone(modelPrefab, modelPrefab.name, false);
            model.transform.SetParent(modelBase, false);
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;

            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            if (!characterModel)
            {
                characterModel = model.AddComponent<CharacterModel>();
            }
            characterModel.body = bodyPrefab.GetComponent<CharacterBody>();

            // The bundle model brings no hurtboxes, so the cloned body's move over to it.
            HealthComponent healthComponent = bodyPrefab.GetComponent<HealthComponent>();
            List<HurtBox> hurtBoxes = model.GetComponentsInChildren<HurtBox>(true).ToList();
            if (hurtBoxes.Count == 0 && oldModel)
            {
                foreach (HurtBox hurtBox in oldModel.GetComponentsInChildren<HurtBox>(true))
                {
                    hurtBox.transform.SetParent(model.transform, false);
                    hurtBoxes.Add(hurtBox);
                }
            }
            HurtBoxGroup hurtBoxGroup = model.GetComponent<HurtBoxGroup>();
            if (!hurtBoxGroup)
            {
                hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
            }
            for (int i = 0; i < hurtBoxes.Count; i++)
            {
                hurtBoxes[i].healthComponent = healthComponent;
                hurtBoxes[i].hurtBoxGroup = hurtBoxGroup;
                hurtBoxes[i].indexInGroup = (short)i;
            }
            hurtBoxGroup.hurtBoxes = hurtBoxes.ToArray();
            hurtBoxGroup.mainHurtBox = hurtBoxes.FirstOrDefault(h => h.isBullseye) ?? hurtBoxes.FirstOrDefault();
            hurtBoxGroup.bullseyeCount = hurtBoxes.Count(h => h.isBullseye);

            if (oldModel)
            {
                UnityEngine.Object.DestroyImmediate(oldModel.gameObject);
            }
            modelLocator.modelTransform = model.transform;
            modelLocator.modelBaseTransform = modelBase;

            CharacterDirection direction = bodyPrefab.GetComponent<CharacterDirection>();
            if (direction)
            {
                direction.targetTransform = modelBase;
            }
        }

        /// <summary>
        /// A copy of the bundle's display model with a CharacterModel on its root, for the
        /// character select screen.
        /// </summary>
        public static GameObject CreateDisplayPrefab(GameObject displayModelPrefab, string displayName, CustomRendererInfo[] rendererInfos)
        {
            if (!displayModelPrefab)
            {
                Debug.LogError("[Spartan] Display model missing: " + displayName);
                return null;
            }
            GameObject display = PrefabAPI.InstantiateClone(displayModelPrefab, displayName, false);
            CharacterModel characterModel = display.GetComponent<CharacterModel>();
            if (!characterModel)
            {
                characterModel = display.AddComponent<CharacterModel>();
            }
            SetupCharacterModel(characterModel, rendererInfos);
            return display;
        }

        /// <summary>
        /// Each entry names a ChildLocator child whose renderer joins the model's renderer infos,
        /// drawn with the entry's material when it has one.
        /// </summary>
        public static void SetupCharacterModel(CharacterModel characterModel, CustomRendererInfo[] customInfos)
        {
            ChildLocator childLocator = characterModel.GetComponent<ChildLocator>();
            var rendererInfos = new List<CharacterModel.RendererInfo>();
            foreach (CustomRendererInfo info in customInfos)
            {
                Transform child = childLocator ? childLocator.FindChild(info.childName) : null;
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (!renderer)
                {
                    Debug.LogWarning("[Spartan] No renderer for child " + info.childName + " on " + characterModel.name);
                    continue;
                }
                if (info.material)
                {
                    renderer.sharedMaterial = info.material;
                }
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = renderer.sharedMaterial,
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = info.ignoreOverlays
                });
            }
            characterModel.baseRendererInfos = rendererInfos.ToArray();
        }

        /// <summary>
        /// Adds a HitBox to each named ChildLocator child and groups them on the model under
        /// groupName, the name melee states look the group up by.
        /// </summary>
        public static HitBoxGroup SetupHitBoxGroup(GameObject modelObject, string groupName, params string[] childNames)
        {
            ChildLocator childLocator = modelObject.GetComponent<ChildLocator>();
            var hitBoxes = new List<HitBox>();
            foreach (string childName in childNames)
            {
                Transform child = childLocator ? childLocator.FindChild(childName) : null;
                if (!child)
                {
                    Debug.LogWarning("[Spartan] Hitbox child not found: " + childName);
                    continue;
                }
                HitBox hitBox = child.GetComponent<HitBox>();
                hitBoxes.Add(hitBox ? hitBox : child.gameObject.AddComponent<HitBox>());
            }
            HitBoxGroup group = modelObject.AddComponent<HitBoxGroup>();
            group.groupName = groupName;
            group.hitBoxes = hitBoxes.ToArray();
            return group;
        }

        /// <summary>
        /// Removes the cloned body's state machines and every reference to them.
        /// </summary>
        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
            {
                UnityEngine.Object.DestroyImmediate(machine);
            }
            NetworkStateMachine networkStateMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkStateMachine)
            {
                networkStateMachine.stateMachines = new EntityStateMachine[0];
            }
            // The main machine is set again by AddMainEntityStateMachine.
            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior)
            {
                deathBehavior.idleStateMachine = new EntityStateMachine[0];
            }
            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt)
            {
                setStateOnHurt.idleStateMachine = new EntityStateMachine[0];
            }
        }

        /// <summary>
        /// The main machine runs mainState and starts in initialState. Death and hurt states play
        /// on it, and the body's other machines go idle then.
        /// </summary>
        public static EntityStateMachine AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainState, Type initialState)
        {
            EntityStateMachine machine = AddEntityStateMachine(bodyPrefab, machineName, mainState, initialState);
            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior)
            {
                deathBehavior.deathStateMachine = machine;
            }
            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt)
            {
                setStateOnHurt.targetStateMachine = machine;
            }
            return machine;
        }

        /// <summary>
        /// A machine that idles until a skill sets its state.
        /// </summary>
        public static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName) =>
            AddEntityStateMachine(bodyPrefab, machineName, typeof(Idle), typeof(Idle));

        private static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainState, Type initialState)
        {
            EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            machine.mainStateType = new SerializableEntityStateType(mainState);
            machine.initialStateType = new SerializableEntityStateType(initialState);

            NetworkStateMachine networkStateMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkStateMachine)
            {
                networkStateMachine.stateMachines = networkStateMachine.stateMachines.Append(machine).ToArray();
            }
            // Idle machines are sent to idle when the body dies or is stunned.
            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (mainState == typeof(Idle) && deathBehavior)
            {
                deathBehavior.idleStateMachine = deathBehavior.idleStateMachine.Append(machine).ToArray();
            }
            if (mainState == typeof(Idle) && setStateOnHurt)
            {
                setStateOnHurt.idleStateMachine = setStateOnHurt.idleStateMachine.Append(machine).ToArray();
            }
            return machine;
        }
    }
}
