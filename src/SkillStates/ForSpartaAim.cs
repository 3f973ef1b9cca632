/*
 * Lets the character hover in place while aiming at ground below, then starts a dive to that
 * point. On entry gravity is set to zero and velocity is cleared, and every fixed tick clears
 * velocity again on all peers. On the authority, each tick a world raycast along the aim picks a
 * landing point and moves a scaled ground marker onto it. A fresh press of the special or primary
 * button, or five seconds passing, hands the point to ForSpartaDive; with no valid point at five
 * seconds the state returns to main. OnExit restores gravity, destroys the marker and disposes the
 * camera aim request.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using EntityStates.Huntress;
using SpartanMod.Survivors.Spartan.Components;

namespace SpartanMod.Survivors.Spartan.SkillStates
{
    public class ForSpartaAim : BaseSkillState
    {
        /// <summary>
        /// Saved on entry and written back in OnExit, so the zero gravity lasts only while this
        /// state runs.
        /// </summary>
        private float originalGravityScale;
        private GameObject indicator;
        private Vector3 selectedTarget;
        private bool validTarget;
        /// <summary>
        /// Set once the button is seen up; only a press after that counts, so a button still held
        /// when the state began cannot confirm on the first tick.
        /// </summary>
        private bool releasedSpecial;
        private bool releasedPrimary;
        private SpartanMod.Survivors.Spartan.Components.SpartaPrimaryOverride primaryOverride;
        private RoR2.CameraTargetParams.AimRequest aimRequest;

        public override void OnEnter()
        {
            base.OnEnter();

            primaryOverride = GetComponent<SpartanMod.Survivors.Spartan.Components.SpartaPrimaryOverride>();
            if (primaryOverride)
            {
                primaryOverride.BeginAiming();
            }

            originalGravityScale = characterMotor.gravityScale;
            characterMotor.gravityScale = 0f;
            characterMotor.velocity = Vector3.zero;
            characterMotor.moveDirection = Vector3.zero;
            StartAimMode(6f, false);

            if (cameraTargetParams)
            {
                aimRequest = cameraTargetParams.RequestAimType(CameraTargetParams.AimType.Aura);
            }

            if (isAuthority && ArrowRain.areaIndicatorPrefab)
            {
                indicator = Object.Instantiate(ArrowRain.areaIndicatorPrefab);
                indicator.transform.localScale = Vector3.one * 10f;
                indicator.SetActive(false);
            }
        }

        private void UpdateTarget()
        {
            var ray = GetAimRay();
            // A point counts only if it is on world geometry with a normal y of at least 0.2, lies
            // within 80 units horizontally (6400 is 80 squared) and sits more than 0.25 below the
            // feet. A miss leaves selectedTarget at its last value, but validTarget guards every
            // use of it.
            validTarget = Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                && hit.normal.y >= 0.2f
                && Vector3.ProjectOnPlane(hit.point - characterBody.footPosition, Vector3.up).sqrMagnitude <= 6400f
                && hit.point.y < characterBody.footPosition.y - 0.25f;
            if (validTarget)
            {
                selectedTarget = hit.point;
                if (indicator)
                {
                    // Lifted 0.05 along the normal so the marker does not sink into the surface.
                    indicator.transform.position = hit.point + hit.normal * 0.05f;
                    indicator.transform.up = hit.normal;
                }
            }
            if (indicator)
            {
                indicator.SetActive(validTarget);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterMotor.velocity = Vector3.zero;
            characterMotor.moveDirection = Vector3.zero;
            if (!isAuthority)
            {
                return;
            }

            UpdateTarget();
            if (inputBank && !inputBank.skill4.down)
            {
                releasedSpecial = true;
            }
            if (inputBank && !inputBank.skill1.down)
            {
                releasedPrimary = true;
            }
            // The five-second test inside this condition makes the state dive on its own when time
            // runs out, as long as the current aim is valid.
            if ((inputBank && fixedAge >= 0.1f && ((releasedSpecial && inputBank.skill4.justPressed) || (releasedPrimary && inputBank.skill1.justPressed))) || fixedAge >= 5f)
            {
                if (validTarget)
                {
                    outer.SetNextState(new ForSpartaDive
                    {
                        landingTarget = selectedTarget
                    });
                    return;
                }
            }
            if (fixedAge >= 5f)
            {
                outer.SetNextStateToMain();
                return;
            }
        }

        public override void OnExit()
        {
            if (primaryOverride)
            {
                primaryOverride.EndAiming();
            }

            if (characterMotor)
            {
                characterMotor.gravityScale = originalGravityScale;
            }
            if (indicator)
            {
                Destroy(indicator);
            }
            aimRequest?.Dispose();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
