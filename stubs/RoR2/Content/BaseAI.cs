// Stand-in for the game (RoR2): a plain monster/ally AI driven by skill drivers on the master.
using System.Linq;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.CharacterAI
{
    // One rule of an AI: when its conditions hold, press its skill, aim and move as it says.
    public partial class AISkillDriver : MonoBehaviour
    {
        public enum TargetType
        {
            CurrentEnemy,
            NearestFriendlyInSkillRange,
            CurrentLeader,
            Custom
        }

        public enum AimType
        {
            None,
            AtMoveTarget,
            AtCurrentEnemy,
            AtCurrentLeader,
            MoveDirection
        }

        public enum MovementType
        {
            Stop,
            ChaseMoveTarget,
            StrafeMovetarget,
            FleeMoveTarget
        }

        public enum ButtonPressType
        {
            Hold,
            Abstain,
            TapContinuous
        }

        public string customName = "";
        public SkillSlot skillSlot = SkillSlot.None;
        public SkillDef requiredSkill;
        public bool requireSkillReady;
        public float minUserHealthFraction = float.NegativeInfinity;
        public float maxUserHealthFraction = float.PositiveInfinity;
        public float minTargetHealthFraction = float.NegativeInfinity;
        public float maxTargetHealthFraction = float.PositiveInfinity;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public bool selectionRequiresTargetLoS;
        public bool selectionRequiresOnGround;
        public int maxTimesSelected = -1;
        public TargetType moveTargetType = TargetType.CurrentEnemy;
        public MovementType movementType = MovementType.ChaseMoveTarget;
        public float moveInputScale = 1f;
        public AimType aimType = AimType.AtMoveTarget;
        public bool shouldSprint;
        public ButtonPressType buttonPressType = ButtonPressType.Hold;
        public int timesSelected;
    }

    // Each fixed step: the nearest living enemy body is the target; the first driver that fits is used.
    public partial class BaseAI : MonoBehaviour
    {
        public CharacterMaster master;
        public CharacterBody body;
        public AISkillDriver[] skillDrivers = new AISkillDriver[0];
        public CharacterBody currentEnemy;
        public AISkillDriver skillDriverEvaluation;

        private void Awake()
        {
            master = GetComponent<CharacterMaster>();
            skillDrivers = GetComponents<AISkillDriver>();
        }

        /// <summary>
        /// This stub picks the target and the driver on every fixed step and steers in a straight
        /// flat line toward, away from or around the enemy. The game's BaseAI re-evaluates its
        /// drivers on a timer and walks a navigation node graph.
        /// </summary>
        private void FixedUpdate()
        {
            body = master ? master.GetBody() : null;
            if (!body || !body.inputBank || (body.healthComponent && !body.healthComponent.alive))
            {
                return;
            }
            InputBankTest input = body.inputBank;
            currentEnemy = FindNearestEnemy();
            if (!currentEnemy)
            {
                skillDriverEvaluation = null;
                Press(input, SkillSlot.None, false);
                input.moveVector = Vector3.zero;
                return;
            }
            float distance = Vector3.Distance(body.footPosition, currentEnemy.footPosition);
            AISkillDriver previous = skillDriverEvaluation;
            skillDriverEvaluation = skillDrivers.FirstOrDefault(d => d && d.enabled && Fits(d, distance));
            if (skillDriverEvaluation && skillDriverEvaluation != previous)
            {
                skillDriverEvaluation.timesSelected++;
            }
            if (!skillDriverEvaluation)
            {
                Press(input, SkillSlot.None, false);
                input.moveVector = Vector3.zero;
                return;
            }
            AISkillDriver driver = skillDriverEvaluation;
            Vector3 toTarget = currentEnemy.corePosition - input.aimOrigin;
            Vector3 flat = new Vector3(toTarget.x, 0f, toTarget.z);
            flat = flat.sqrMagnitude > 1e-6f ? flat.normalized : Vector3.zero;
            switch (driver.aimType)
            {
                // AtMoveTarget and AtCurrentLeader also aim at the current enemy here, because
                // this stub ignores moveTargetType and tracks no leader. The game aims each type
                // at its own target.
                case AISkillDriver.AimType.AtMoveTarget:
                case AISkillDriver.AimType.AtCurrentEnemy:
                case AISkillDriver.AimType.AtCurrentLeader:
                    if (toTarget.sqrMagnitude > 1e-6f)
                    {
                        input.aimDirection = toTarget.normalized;
                    }
                    break;
                case AISkillDriver.AimType.MoveDirection:
                    if (input.moveVector.sqrMagnitude > 1e-6f)
                    {
                        input.aimDirection = input.moveVector.normalized;
                    }
                    break;
            }
            Vector3 move = Vector3.zero;
            switch (driver.movementType)
            {
                case AISkillDriver.MovementType.ChaseMoveTarget:
                    move = flat;
                    break;
                case AISkillDriver.MovementType.FleeMoveTarget:
                    move = -flat;
                    break;
                case AISkillDriver.MovementType.StrafeMovetarget:
                    move = Vector3.Cross(Vector3.up, flat);
                    break;
            }
            input.moveVector = move * driver.moveInputScale;
            input.sprint.PushState(driver.shouldSprint);
            bool press = driver.buttonPressType != AISkillDriver.ButtonPressType.Abstain;
            // A skill that needs a fresh press is tapped: pressed on one step, released on the next.
            GenericSkill drivenSkill = GetSkill(driver.skillSlot);
            if (driver.buttonPressType == AISkillDriver.ButtonPressType.TapContinuous || (press && drivenSkill && drivenSkill.mustKeyPress))
            {
                press = !GetButton(input, driver.skillSlot).down;
            }
            Press(input, driver.skillSlot, press);
        }

        private bool Fits(AISkillDriver driver, float distance)
        {
            if (distance < driver.minDistance || distance > driver.maxDistance)
            {
                return false;
            }
            if (driver.maxTimesSelected >= 0 && driver.timesSelected >= driver.maxTimesSelected)
            {
                return false;
            }
            if (body.healthComponent)
            {
                float fraction = body.healthComponent.combinedHealthFraction;
                if (fraction < driver.minUserHealthFraction || fraction > driver.maxUserHealthFraction)
                {
                    return false;
                }
            }
            if (currentEnemy.healthComponent)
            {
                float fraction = currentEnemy.healthComponent.combinedHealthFraction;
                if (fraction < driver.minTargetHealthFraction || fraction > driver.maxTargetHealthFraction)
                {
                    return false;
                }
            }
            if (driver.skillSlot != SkillSlot.None)
            {
                GenericSkill skill = GetSkill(driver.skillSlot);
                if (!skill)
                {
                    return false;
                }
                if (driver.requiredSkill && skill.skillDef != driver.requiredSkill)
                {
                    return false;
                }
                if (driver.requireSkillReady && !skill.IsReady())
                {
                    return false;
                }
            }
            if (driver.selectionRequiresOnGround && body.characterMotor && !body.characterMotor.isGrounded)
            {
                return false;
            }
            if (driver.selectionRequiresTargetLoS && Physics.Linecast(body.corePosition, currentEnemy.corePosition,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return false;
            }
            return true;
        }

        private CharacterBody FindNearestEnemy()
        {
            TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            CharacterBody best = null;
            float bestDistance = float.PositiveInfinity;
            foreach (CharacterBody other in CharacterBody.readOnlyInstancesList)
            {
                if (!other || other == body || !other.healthComponent || !other.healthComponent.alive)
                {
                    continue;
                }
                TeamIndex otherTeam = other.teamComponent ? other.teamComponent.teamIndex : TeamIndex.None;
                if (otherTeam == team || otherTeam == TeamIndex.Neutral || otherTeam == TeamIndex.None)
                {
                    continue;
                }
                float distance = (other.corePosition - body.corePosition).sqrMagnitude;
                if (distance < bestDistance)
                {
                    best = other;
                    bestDistance = distance;
                }
            }
            return best;
        }

        private GenericSkill GetSkill(SkillSlot slot)
        {
            SkillLocator locator = body.skillLocator;
            if (!locator)
            {
                return null;
            }
            switch (slot)
            {
                case SkillSlot.Primary: return locator.primary;
                case SkillSlot.Secondary: return locator.secondary;
                case SkillSlot.Utility: return locator.utility;
                case SkillSlot.Special: return locator.special;
                default: return null;
            }
        }

        private static InputBankTest.ButtonState GetButton(InputBankTest input, SkillSlot slot)
        {
            switch (slot)
            {
                case SkillSlot.Primary: return input.skill1;
                case SkillSlot.Secondary: return input.skill2;
                case SkillSlot.Utility: return input.skill3;
                case SkillSlot.Special: return input.skill4;
                default: return default(InputBankTest.ButtonState);
            }
        }

        private static void Press(InputBankTest input, SkillSlot slot, bool down)
        {
            input.skill1.PushState(down && slot == SkillSlot.Primary);
            input.skill2.PushState(down && slot == SkillSlot.Secondary);
            input.skill3.PushState(down && slot == SkillSlot.Utility);
            input.skill4.PushState(down && slot == SkillSlot.Special);
        }
    }
}
