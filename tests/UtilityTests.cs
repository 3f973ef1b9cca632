// The utility: Shield Advance picks Shield Slam or Shield Charge by the aim, played through the host.
using System.Collections.Generic;
using System.Linq;
using RoR2;
using SpartanMod.Survivors.Spartan;
using SpartanMod.Survivors.Spartan.Components;
using UnityEngine;
using Xunit;

namespace SpartanMod.Tests
{
    /// <summary>
    /// Xunit facts play the utility skill through the shared Game host and check what it leaves
    /// behind. They read the Body state machine's state name, the player's position, velocity,
    /// sprint flag and stock, the damage each dummy lost, the clip overriding the Roll slot, and
    /// how many effect objects exist by clone name. Helpers make sturdier dummies, aim by a
    /// downward angle and step time in 0.02 s increments while a state lasts. Every fact starts a
    /// fresh run with Game.NewRun. The asset fact restores the two static effect fields in finally,
    /// so later facts see them again.
    /// </summary>
    public class UtilityTests
    {
        // Damage stat 12 at level 1; dash speed 3 x 10.15 (sprint is forced) = 30.45.
        const float Damage = 12f;

        static CharacterBody Tough(float x, float y, float z)
        {
            // The base health is raised, then the stats are recalculated so fullHealth takes it
            // up, then health is refilled to it. Without the last step the dummy would keep its
            // old health. The 100000 total lets several hits be summed without the dummy dying.
            CharacterBody body = Game.Dummy(x, y, z);
            body.baseMaxHealth = 100000f;
            body.RecalculateStats();
            body.healthComponent.health = body.healthComponent.fullHealth;
            return body;
        }

        /// <summary>
        /// The vector (0, -sin d, cos d) is unit length and faces +z. At 30 degrees it is (0, -0.5,
        /// 0.866). A negative angle aims upward, so -40 aims 40 degrees up.
        /// </summary>
        static void AimDown(float degrees) =>
            Game.Host.PlayerController.SetAimDirection(new Vector3(0f, -Mathf.Sin(degrees * Mathf.Deg2Rad), Mathf.Cos(degrees * Mathf.Deg2Rad)));

        // Steps until the Body machine leaves the state (or the time runs out); returns the seconds waited.
        static float StepWhile(string state, float limit)
        {
            float waited = 0f;
            // The limit is checked once per step, and waited is a sum of the steps rather than a
            // clock reading.
            while (Game.State(Game.Player, "Body") == state && waited < limit)
            {
                Game.Wait(0.02f);
                waited += 0.02f;
            }
            return waited;
        }

        /// <summary>
        /// Takes the first Animator under the model transform.
        /// </summary>
        static Animator Animator(CharacterBody body) => body.modelLocator.modelTransform.GetComponentInChildren<Animator>();

        // The clip the model's animator plays in the Roll slot.
        static string Roll(CharacterBody body)
        {
            // GetOverrides fills pairs of original clip and override clip. First throws if there
            // is no Roll slot. An empty override reports "Roll" through Unity's bool conversion on
            // the clip.
            var pairs = new List<KeyValuePair<AnimationClip, AnimationClip>>();
            ((AnimatorOverrideController)Animator(body).runtimeAnimatorController).GetOverrides(pairs);
            AnimationClip clip = pairs.First(p => p.Key.name == "Roll").Value;
            return clip ? clip.name : "Roll";
        }

        /// <summary>
        /// FindObjectsOfType skips inactive objects, so only active transforms with exactly this
        /// name are counted.
        /// </summary>
        static int Count(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == name);

        [Fact]
        public void ShieldChargeBracesDashesHitsOnceThrowsAsideAndRestocks()
        {
            CharacterBody player = Game.NewRun();
            CharacterBody enemy = Game.Dummy(0, 0, 5);
            // Aiming at a point 20 m ahead and 1 m up is close to level, so the utility picks the
            // charge.
            Game.Host.Aim(new Vector3(0, 1, 20));
            GenericSkill utility = player.skillLocator.utility;
            Assert.Equal(2, utility.stock);
            // Kept so the check after the dash can prove the original controller is back.
            RuntimeAnimatorController controller = Animator(player).runtimeAnimatorController;
            Game.Tap(SkillSlot.Utility);
            Game.Wait(0.1f);
            Assert.Equal("ShieldCharge", Game.State(player, "Body"));
            Assert.Equal("Spartan_ChargeBrace", Roll(player));
            Assert.True(player.isSprinting);
            // After 0.1 s the body is still at z 0: the brace phase holds it in place before the
            // dash.
            Assert.Equal(0f, player.transform.position.z, 3);
            Game.Wait(0.1f);
            Assert.Equal(30.45f, player.characterMotor.velocity.z, 2);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ShieldAttackVisual>());
            Assert.Equal("Spartan_ChargeDash", Roll(player));
            StepWhile("ShieldCharge", 1f);
            Assert.Same(controller, Animator(player).runtimeAnimatorController);
            // Traced with the formula below: 30.45 / 21 = 1.45, and 4 + 2 x 0.45 = 4.9, so the hit
            // is 12 x 4.9 = 58.8.
            Assert.Equal(Damage * 4.9f, Game.Lost(enemy), 2);
            // Dashing along +z, the charge's right is +x.
            Assert.True(enemy.transform.position.x > 2f, "thrown to the charge's right");
            Assert.True(player.transform.position.z > 14f);
            Assert.False(player.isSprinting);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<ShieldAttackVisual>());
            // One of the two charges is spent, and after 7 more seconds it is back.
            Assert.Equal(1, utility.stock);
            Game.Wait(7f);
            Assert.Equal(2, utility.stock);
        }

        [Fact]
        public void ShieldSlamHopsSteersLandsWithBlastWaveEffectsAndRecovery()
        {
            CharacterBody player = Game.NewRun();
            CharacterBody near = Game.Dummy(0, 0, 6);
            CharacterBody ahead = Tough(1, 0, 10);
            // Aiming at ground 1 m ahead is steeply down, so the utility picks the slam.
            Game.Host.Aim(new Vector3(0, 0, 1));
            Game.Tap(SkillSlot.Utility);
            Game.Wait(0.02f);
            // Re-aiming during the hop to ground 4 m ahead steers the landing, which is checked to
            // fall between 3 and 4.5.
            Game.Host.Aim(new Vector3(0, 0, 4));
            Game.Wait(0.2f);
            Assert.Equal("ShieldSlam", Game.State(player, "Body"));
            Assert.True(player.footPosition.y > 1f, "hopped");
            StepWhile("ShieldSlam", 2f);
            Assert.Equal("ShieldSlamRecovery", Game.State(player, "Body"));
            // Recovery starts with the motor's velocity cleared to zero.
            Assert.Equal(Vector3.zero, player.characterMotor.velocity);
            Assert.True(player.transform.position.z > 3f && player.transform.position.z < 4.5f, "steered to the aimed ground");
            // The near dummy takes only the landing blast: 12 x 6 = 72.
            Assert.Equal(Damage * 6f, Game.Lost(near), 2);
            Assert.Equal(1, Count("SpartanLandingImpact(Clone)"));
            Assert.Equal(1, Count("SpartanSlamWaveEffect(Clone)"));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ShieldAttackVisual>());
            // Another 0.12 s finishes recovery.
            Game.Wait(0.12f);
            Assert.Equal("GenericCharacterMain", Game.State(player, "Body"));
            Game.Wait(0.4f);
            float coefficient = Game.Lost(ahead) / Damage;
            // The dummy ahead is hit afterwards, and its coefficient is allowed any value from 3.2
            // to 5, that is 38.4 to 60 damage.
            Assert.InRange(coefficient, 3.2f, 5f);
            Assert.Equal("StunState", Game.State(ahead, "Body"));
            Assert.True(ahead.transform.position.z > 10.5f, "pushed forward");
            // The slam does the player no harm.
            Assert.Equal(player.healthComponent.fullHealth, player.healthComponent.health);
        }

        [Fact]
        public void AimMoreThanThirtyDegreesDownSlamsOtherwiseCharges()
        {
            // The cases bracket the 30 degree line at 28 and 32, test near straight down at 89,
            // and test upward aim at -40.
            foreach (var (degrees, expected) in new[] { (28f, "ShieldCharge"), (32f, "ShieldSlam"), (89f, "ShieldSlam"), (-40f, "ShieldCharge") })
            {
                Game.NewRun();
                AimDown(degrees);
                Game.Tap(SkillSlot.Utility);
                Game.Wait(0.06f);
                Assert.Equal(expected, Game.State(Game.Player, "Body"));
            }
        }

        [Fact]
        public void ChargeDamageRisesWithDashSpeedUpToTenTimes()
        {
            // base move speed -> dash speed (x1.45 sprint x3) -> coefficient 4 + 2 (speed/21 - 1), at most 10
            foreach (var (baseSpeed, coefficient) in new[] { (14f, 7.8f), (40f, 10f) })
            {
                CharacterBody player = Game.NewRun();
                // 14 x 1.45 x 3 = 60.9; 60.9 / 21 = 2.9; 4 + 2 x 1.9 = 7.8. At 40 the dash is 174,
                // and 4 + 2 x (174 / 21 - 1) is about 18.6, which the cap holds to 10.
                player.baseMoveSpeed = baseSpeed;
                player.RecalculateStats();
                CharacterBody enemy = Tough(0, 0, 6);
                AimDown(0f);
                Game.Tap(SkillSlot.Utility);
                Game.Wait(0.1f);
                StepWhile("ShieldCharge", 1f);
                Assert.Equal(Damage * coefficient, Game.Lost(enemy), 1);
            }
        }

        [Fact]
        public void ChargeNeverFallsInTheAirAndPassesThroughAHeavyEnemyUntilItEnds()
        {
            CharacterBody player = Game.NewRun();
            // The body starts 10 m up, so an airborne charge would show any fall.
            player.characterMotor.Motor.SetPosition(new Vector3(0, 10, 0));
            AimDown(0f);
            Game.Tap(SkillSlot.Utility);
            Game.Wait(0.04f);
            float start = player.transform.position.y, lowest = start;
            while (Game.State(player, "Body") == "ShieldCharge")
            {
                // The vertical velocity must never turn negative at any step of the dash.
                Assert.True(player.characterMotor.velocity.y >= 0f);
                Game.Wait(0.02f);
                lowest = Mathf.Min(lowest, player.transform.position.y);
            }
            Assert.True(start - lowest < 0.2f, "fell " + (start - lowest));

            // A body too heavy to be thrown stands in the path: the dash goes on through it.
            player = Game.NewRun();
            // Offset 0.4 m so it stands in the dash line. The huge mass makes it too heavy to
            // throw.
            CharacterBody heavy = Game.Dummy(0.4f, 0, 5);
            heavy.characterMotor.mass = 1e6f;
            Rigidbody heavyBody = heavy.GetComponent<Rigidbody>();
            AimDown(0f);
            Game.Tap(SkillSlot.Utility);
            Game.Wait(0.3f);
            // Mid-dash the heavy body's rigidbody is on the motor's ignore list, which lets the
            // dash go through it.
            Assert.Contains(heavyBody, player.characterMotor.ignoredRigidbodies);
            StepWhile("ShieldCharge", 1f);
            Assert.True(player.transform.position.z > 12f, "dashed through, at z " + player.transform.position.z);
            Game.Wait(1f);
            // Once the dash is over the rigidbody is off the list again; a null list counts as
            // empty.
            Assert.DoesNotContain(heavyBody, player.characterMotor.ignoredRigidbodies ?? new Rigidbody[0]);
        }

        [Fact]
        public void SlamLandingOnABodyAtFullSpeedImpactsOnThatStepOnceWithoutFallDamage()
        {
            // Over the edge of the ground, aiming into the void: no landing target, a full 80 descent onto an
            // enemy standing on a small platform. The hull lands on its head, not on world geometry.
            CharacterBody player = Game.NewRun();
            // A 4 by 4 box on the world layer whose top is at y 0, far from the normal ground at x
            // 1100.
            var platform = new GameObject("Platform") { layer = LayerIndex.world.intVal };
            platform.transform.position = new Vector3(1100, -0.5f, 0);
            platform.AddComponent<BoxCollider>().size = new Vector3(4, 1, 4);
            CharacterBody under = Tough(1100, 0, 0);
            player.characterMotor.Motor.SetPosition(new Vector3(1100, 40, 0));
            // (1, -1, 0) aims 45 degrees down, past the slam threshold.
            Game.Host.PlayerController.SetAimDirection(new Vector3(1, -1, 0));
            Game.Tap(SkillSlot.Utility);
            Game.Wait(0.3f);
            while (!player.characterMotor.isGrounded && Game.State(player, "Body") == "ShieldSlam") Game.Wait(0.02f);
            // On the landing step only the blast has hit: 12 x 6 = 72.
            Assert.Equal(Damage * 6f, Game.Lost(under), 2);
            Assert.Equal(player.healthComponent.fullHealth, player.healthComponent.health);
            Game.Wait(1f);
            // The blast once and the wave at its cap (a 40 m fall gives more than 10x).
            Assert.Equal(Damage * 16f, Game.Lost(under), 2);
            Assert.Equal("GenericCharacterMain", Game.State(player, "Body"));
            Assert.Equal(1, Count("SpartanLandingImpact(Clone)"));
        }

        [Fact]
        public void SlamThatNeverLandsReturnsToMainAfterEightSeconds()
        {
            CharacterBody player = Game.NewRun();
            // 60 m above the void with the aim straight down, so the slam never finds ground.
            player.characterMotor.Motor.SetPosition(new Vector3(1100, 60, 0));
            AimDown(90f);
            Game.Tap(SkillSlot.Utility);
            Game.Wait(0.04f);
            Assert.Equal("ShieldSlam", Game.State(player, "Body"));
            float time = StepWhile("ShieldSlam", 9f);
            // Eight seconds, give or take two steps.
            Assert.InRange(time, 7.96f, 8.04f);
            Assert.Equal("GenericCharacterMain", Game.State(player, "Body"));
        }

        [Fact]
        public void SlamWithoutWaveAndLandingAssetsSpawnsThePlainImpactEffect()
        {
            // The real effect prefabs are saved here so finally can put them back.
            GameObject wave = SpartanAssets.slamWaveEffect, landing = SpartanAssets.landingImpactEffect;
            try
            {
                // With both fields null, the slam has to use its plain impact effect for the
                // landing and the wave.
                SpartanAssets.slamWaveEffect = null;
                SpartanAssets.landingImpactEffect = null;
                CharacterBody player = Game.NewRun();
                CharacterBody ahead = Tough(0, 0, 6);
                AimDown(60f);
                Game.Tap(SkillSlot.Utility);
                Game.Wait(0.06f);
                StepWhile("ShieldSlam", 2f);
                Game.Wait(0.4f);
                // The landing impact plus one marker per 2 m segment the wave's 12 m front enters (0 to 6).
                Assert.Equal(8, Count("SpartanClearImpact(Clone)"));
                Assert.True(Game.Lost(ahead) > 0f);
                Assert.Equal(0, Count("SpartanSlamWaveEffect(Clone)") + Count("SpartanLandingImpact(Clone)"));
            }
            finally
            {
                SpartanAssets.slamWaveEffect = wave;
                SpartanAssets.landingImpactEffect = landing;
            }
        }
    }
}
