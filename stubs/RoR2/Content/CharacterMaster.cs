// Stand-in for the game (RoR2): character masters (the persistent side of a character that spawns its body)
// and the player's master controller that feeds the body's input bank.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class CharacterMaster : MonoBehaviour
    {
        private static readonly List<CharacterMaster> instancesList = new List<CharacterMaster>();
        public static IReadOnlyList<CharacterMaster> readOnlyInstancesList => instancesList;

        public static event Action<CharacterMaster> onStartGlobal;
        public static event Action<CharacterBody> onBodySpawnedGlobal;

        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Neutral;
        public bool destroyOnBodyDeath = true;
        private GameObject bodyInstanceObject;

        public event Action<CharacterBody> onBodyStart;
        public event Action onBodyDeath;

        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();

        private void OnEnable()
        {
            instancesList.Add(this);
        }

        private void OnDisable()
        {
            instancesList.Remove(this);
        }

        private void Start()
        {
            onStartGlobal?.Invoke(this);
        }

        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;

        // Instantiates the body prefab at the pose, sets its team, links master and body, recalculates its stats.
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab)
            {
                throw new InvalidOperationException("Master " + name + " has no body prefab.");
            }
            if (bodyInstanceObject)
            {
                DestroyBody();
            }
            // This stub creates the body locally, with no server check and no network spawn,
            // unlike the game, whose SpawnBody works only on an active server and spawns the body
            // over the network.
            GameObject bodyObject = Instantiate(bodyPrefab, position, rotation);
            bodyObject.name = bodyPrefab.name;
            CharacterBody body = bodyObject.GetComponent<CharacterBody>();
            bodyInstanceObject = bodyObject;
            LinkBody(body);
            onBodyStart?.Invoke(body);
            onBodySpawnedGlobal?.Invoke(body);
            PlayerCharacterMasterController player = playerCharacterMasterController;
            if (player && player.localUser != null)
            {
                player.localUser.RefreshBody();
            }
            return body;
        }

        private void LinkBody(CharacterBody body)
        {
            body.master = this;
            body.isPlayerControlled = playerCharacterMasterController;
            if (body.teamComponent)
            {
                body.teamComponent.teamIndex = teamIndex;
            }
            body.RecalculateStats();
            if (body.healthComponent)
            {
                body.healthComponent.health = body.healthComponent.fullHealth;
            }
        }

        public void DestroyBody()
        {
            if (bodyInstanceObject)
            {
                DestroyImmediate(bodyInstanceObject);
            }
            bodyInstanceObject = null;
        }

        // Called by the host when this master's body has died.
        public void OnBodyDeath(CharacterBody body)
        {
            onBodyDeath?.Invoke();
            PlayerCharacterMasterController player = playerCharacterMasterController;
            if (player && player.localUser != null)
            {
                player.localUser.RefreshBody();
            }
        }

        private void FixedUpdate()
        {
            if (bodyInstanceObject == null || (object)bodyInstanceObject == null)
            {
                return;
            }
            CharacterBody body = GetBody();
            if (!bodyInstanceObject || (body && body.healthComponent && !body.healthComponent.alive))
            {
                bodyInstanceObject = null;
                OnBodyDeath(body);
                if (destroyOnBodyDeath && !playerCharacterMasterController && gameObject)
                {
                    Destroy(gameObject);
                }
            }
        }
    }

    // The local player's master: what the host's input says each fixed step goes into the body's input bank.
    public partial class PlayerCharacterMasterController : MonoBehaviour
    {
        private static readonly List<PlayerCharacterMasterController> instances = new List<PlayerCharacterMasterController>();
        public static IReadOnlyList<PlayerCharacterMasterController> instancesList => instances;

        public CharacterMaster master;
        public LocalUser localUser;

        // Input from the host (example program or tests).
        public Vector3? aimPoint;
        public Vector3 aimDirection = Vector3.forward;
        public Vector3 moveVector;
        public readonly bool[] skillButtons = new bool[4];
        public bool jumpButton;
        public bool sprintButton;

        private void Awake()
        {
            master = GetComponent<CharacterMaster>();
        }

        private void OnEnable()
        {
            instances.Add(this);
        }

        private void OnDisable()
        {
            instances.Remove(this);
        }

        public CharacterBody body => master ? master.GetBody() : null;

        public void SetAimPoint(Vector3 point)
        {
            aimPoint = point;
            UpdateAim();
        }

        public void SetAimDirection(Vector3 direction)
        {
            aimPoint = null;
            aimDirection = direction.normalized;
            UpdateAim();
        }

        public void SetSkillButton(SkillSlot slot, bool down)
        {
            if ((int)slot >= 0 && (int)slot < skillButtons.Length)
            {
                skillButtons[(int)slot] = down;
            }
        }

        private void UpdateAim()
        {
            CharacterBody current = body;
            if (aimPoint.HasValue && current && current.inputBank)
            {
                Vector3 toPoint = aimPoint.Value - current.inputBank.aimOrigin;
                if (toPoint.sqrMagnitude > 1e-6f)
                {
                    aimDirection = toPoint.normalized;
                }
            }
        }

        private void FixedUpdate()
        {
            CharacterBody current = body;
            if (!current || !current.inputBank)
            {
                return;
            }
            InputBankTest input = current.inputBank;
            UpdateAim();
            input.aimDirection = aimDirection;
            input.moveVector = moveVector;
            input.skill1.PushState(skillButtons[0]);
            input.skill2.PushState(skillButtons[1]);
            input.skill3.PushState(skillButtons[2]);
            input.skill4.PushState(skillButtons[3]);
            input.jump.PushState(jumpButton);
            input.sprint.PushState(sprintButton);
            if (localUser != null)
            {
                localUser.RefreshBody();
            }
        }
    }
}
