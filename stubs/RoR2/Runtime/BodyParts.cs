// Stand-in for the game (RoR2): body parts — input bank, model locator, character model, hurtboxes, hitboxes, camera params, death/stun behaviours.
using System.Collections.Generic;
using EntityStates;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public partial class InputBankTest : MonoBehaviour
    {
        public partial struct ButtonState
        {
            public bool down;
            public bool wasDown;

            public bool justPressed => down && !wasDown;

            // One frame of input: call once per frame with the button's state.
            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public ButtonState skill1;
        public ButtonState skill2;
        public ButtonState skill3;
        public ButtonState skill4;
        public ButtonState jump;
        public ButtonState sprint;
        public Vector3 moveVector;
        Vector3 _aimDirection;
        CharacterBody _body;

        public Vector3 aimDirection
        {
            get => _aimDirection.sqrMagnitude > 1e-8f ? _aimDirection : transform.forward;
            set => _aimDirection = value.normalized;
        }

        // Follows the body's aim origin (its core position unless an aim origin transform is set).
        public Vector3 aimOrigin
        {
            get
            {
                if (!_body) _body = GetComponent<CharacterBody>();
                return _body ? _body.aimOrigin : transform.position;
            }
        }

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public partial class ModelLocator : MonoBehaviour
    {
        public Transform _modelTransform;
        public Transform modelBaseTransform;

        public Transform modelTransform
        {
            get => _modelTransform;
            set => _modelTransform = value;
        }
    }

    public partial class CharacterModel : MonoBehaviour
    {
        public enum VisibilityLevel
        {
            Invisible,
            Cloaked,
            Revealed,
            Visible
        }

        public partial struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public ItemDisplayRuleSet itemDisplayRuleSet;
        SkinnedMeshRenderer _mainSkinnedMeshRenderer;
        /// <summary>
        /// Visibility is stored but never read in this stub, so setting Invisible or Cloaked leaves
        /// the renderers as they are, unlike the game, where those levels hide the model or switch
        /// it to the cloak material.
        /// </summary>
        public VisibilityLevel visibility = VisibilityLevel.Visible;
        static readonly MaterialPropertyBlock propertyStorage = new MaterialPropertyBlock();

        public SkinnedMeshRenderer mainSkinnedMeshRenderer
        {
            get => _mainSkinnedMeshRenderer;
            set => _mainSkinnedMeshRenderer = value;
        }

        protected virtual void Start()
        {
            if (!body) body = GetComponentInParent<CharacterBody>();
        }

        protected virtual void LateUpdate()
        {
            UpdateMaterials();
        }

        public void UpdateMaterials()
        {
            On.RoR2.CharacterModel.Call_UpdateMaterials(this, self => self.UpdateMaterialsOriginal());
        }

        void UpdateMaterialsOriginal()
        {
            if (baseRendererInfos == null) return;
            // Damage flash over 0.15 s, heal flash over 0.35 s, written as _FlashColor in each renderer's property block.
            HealthComponent health = body ? body.healthComponent : null;
            Color flash = Color.clear;
            if (health)
            {
                float damageFlash = Mathf.Clamp01(1f - health.timeSinceLastHit / 0.15f);
                float healFlash = Mathf.Sqrt(Mathf.Clamp01(1f - health.timeSinceLastHeal / 0.35f));
                flash = healFlash > damageFlash ? new Color(0f, healFlash, 0f, 1f) : new Color(damageFlash, damageFlash, damageFlash, 1f);
            }
            int flashId = Shader.PropertyToID("_FlashColor");
            foreach (RendererInfo info in baseRendererInfos)
            {
                if (!info.renderer) continue;
                UpdateRendererMaterials(info.renderer, info.defaultMaterial, info.ignoreOverlays);
                propertyStorage.Clear();
                info.renderer.GetPropertyBlock(propertyStorage);
                propertyStorage.SetColor(flashId, flash);
                info.renderer.SetPropertyBlock(propertyStorage);
            }
        }

        /// <summary>
        /// The ignoreOverlays argument is ignored in this stub, and no overlay materials are ever
        /// added; in the game, this flag keeps buff and item overlays off that renderer.
        /// </summary>
        public void UpdateRendererMaterials(Renderer renderer, Material defaultMaterial, bool ignoreOverlays)
        {
            if (renderer && defaultMaterial && renderer.sharedMaterial != defaultMaterial) renderer.sharedMaterial = defaultMaterial;
        }
    }

    public partial class HurtBox : MonoBehaviour
    {
        public enum DamageModifier
        {
            Normal,
            SniperTarget,
            Weak,
            Barrier
        }

        static readonly List<HurtBox> instances = new List<HurtBox>();
        public static IReadOnlyList<HurtBox> readOnlyInstancesList => instances;

        public HealthComponent _healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye;
        public DamageModifier damageModifier;
        public short indexInGroup = -1;

        public HealthComponent healthComponent
        {
            get
            {
                if (!_healthComponent) _healthComponent = GetComponentInParent<HealthComponent>();
                return _healthComponent;
            }
            set => _healthComponent = value;
        }

        public Collider collider => GetComponent<Collider>();

        public TeamIndex teamIndex
        {
            get
            {
                HealthComponent health = healthComponent;
                return health && health.body && health.body.teamComponent ? health.body.teamComponent.teamIndex : TeamIndex.None;
            }
        }

        protected virtual void OnEnable() => instances.Add(this);

        protected virtual void OnDisable() => instances.Remove(this);
    }

    public partial class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    public partial class HitBox : MonoBehaviour
    {
    }

    public partial class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    public partial class CameraTargetParams : MonoBehaviour
    {
        public enum AimType
        {
            Standard,
            FirstPerson,
            Aura,
            Sprinting,
            OverTheShoulder
        }

        public partial class AimRequest : System.IDisposable
        {
            public AimType aimType;
            public bool disposed;

            public void Dispose()
            {
                disposed = true;
            }
        }

        /// <summary>
        /// In this stub the returned request has no effect on the camera, and Dispose only sets a
        /// flag; in the game, the requested aim type drives the camera until the request is
        /// disposed.
        /// </summary>
        public AimRequest RequestAimType(AimType aimType) => new AimRequest { aimType = aimType };
    }

    // Dies by sending the death machine to its death state (if any) and removing the body at the end of the frame.
    public partial class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        /// <summary>
        /// This stub never touches the idle machines, while the game's OnDeath also sends each of
        /// them to Idle.
        /// </summary>
        public void OnDeath()
        {
            if (deathStateMachine && deathState.stateType != null)
                deathStateMachine.SetState(EntityStateMachine.InstantiateState(deathState));
            Destroy(gameObject);
        }
    }

    // Stuns: the target machine is sent to StunState, the idle machines to Idle.
    public partial class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeStunned = true;

        public void SetStun(float duration)
        {
            if (!canBeStunned) return;
            EntityStateMachine target = targetStateMachine ? targetStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (!target) return;
            if (target.SetInterruptState(new StunState { stunDuration = duration }, InterruptPriority.Stun) && idleStateMachine != null)
            {
                foreach (EntityStateMachine machine in idleStateMachine)
                    if (machine) machine.SetNextState(new Idle());
            }
        }
    }

    public partial class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }
}

// In the game's global namespace.
public partial class ChildLocator : MonoBehaviour
{
    [System.Serializable]
    public partial struct NameTransformPair
    {
        public string name;
        public Transform transform;
    }

    public NameTransformPair[] transformPairs = new NameTransformPair[0];

    public int Count => transformPairs.Length;

    public int FindChildIndex(string childName)
    {
        for (int i = 0; i < transformPairs.Length; i++)
            if (transformPairs[i].name == childName) return i;
        return -1;
    }

    public int FindChildIndex(Transform childTransform)
    {
        for (int i = 0; i < transformPairs.Length; i++)
            if (transformPairs[i].transform == childTransform) return i;
        return -1;
    }

    public Transform FindChild(string childName) => FindChild(FindChildIndex(childName));

    public Transform FindChild(int childIndex) => childIndex >= 0 && childIndex < transformPairs.Length ? transformPairs[childIndex].transform : null;

    public T FindChildComponent<T>(string childName) where T : Component
    {
        Transform child = FindChild(childName);
        return child ? child.GetComponent<T>() : null;
    }
}
