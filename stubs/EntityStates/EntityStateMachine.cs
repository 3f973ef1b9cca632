// Stand-in for the game (RoR2): entity state machines, state types and interrupt priorities.
using System;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
    }

    [Serializable]
    public partial struct SerializableEntityStateType
    {
        public string _typeName;

        public SerializableEntityStateType(Type stateType)
        {
            _typeName = stateType != null ? stateType.AssemblyQualifiedName : "";
        }

        public SerializableEntityStateType(string typeName)
        {
            _typeName = typeName ?? "";
        }

        public string typeName
        {
            get => _typeName;
            set => _typeName = value;
        }

        public Type stateType
        {
            get
            {
                if (string.IsNullOrEmpty(_typeName)) return null;
                Type type = Type.GetType(_typeName);
                if (type == null)
                {
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        type = assembly.GetType(_typeName);
                        if (type != null) break;
                    }
                }
                return type != null && typeof(EntityState).IsAssignableFrom(type) ? type : null;
            }
            set => _typeName = value != null ? value.AssemblyQualifiedName : "";
        }
    }

    // Runs one EntityState at a time: SetNextState takes effect on the next FixedUpdate (OnExit of the old, OnEnter of the new).
    public partial class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public EntityState nextState;
        bool destroying;

        public EntityState state { get; private set; }

        public static EntityState InstantiateState(SerializableEntityStateType stateType)
        {
            Type type = stateType.stateType;
            return type != null ? (EntityState)Activator.CreateInstance(type) : null;
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (!gameObject) return null;
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
                if (string.Equals(machine.customName, customName, StringComparison.Ordinal)) return machine;
            return null;
        }

        protected virtual void Start()
        {
            if (state != null || nextState != null) return;
            EntityState initial = InstantiateState(initialStateType) ?? InstantiateState(mainStateType) ?? new Idle();
            SetState(initial);
        }

        protected virtual void FixedUpdate()
        {
            if (state == null && nextState == null) Start();
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        protected virtual void Update()
        {
            state?.Update();
        }

        protected virtual void OnDestroy()
        {
            destroying = true;
            if (state == null) return;
            try
            {
                state.OnExit();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            state = null;
        }

        public void SetNextState(EntityState newNextState)
        {
            if (newNextState == null) return;
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain()
        {
            SetNextState(InstantiateState(mainStateType) ?? new Idle());
        }

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState current = nextState ?? state;
            return current == null || current.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState() => nextState != null;

        public bool IsInMainState()
        {
            Type main = mainStateType.stateType;
            return state != null && main != null && state.GetType() == main;
        }

        // Switches now: OnExit of the current state, then OnEnter of the new one.
        public void SetState(EntityState newState)
        {
            // Unlike the game, which sends the new state to other peers through the machine's
            // network state machine, this stub keeps the switch local.
            if (newState == null || destroying) return;
            nextState = null;
            newState.outer = this;
            EntityState old = state;
            state = null;
            old?.OnExit();
            state = newState;
            newState.OnEnter();
        }
    }
}
