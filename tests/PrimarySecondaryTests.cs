// Spear Throw (primary) and Shield Bash (secondary), played through the mod as the example host runs it.
using System.Linq;
using R2API;
using RoR2;
using RoR2.Projectile;
using SpartanMod.Survivors.Spartan.Components;
using SpartanMod.Survivors.Spartan.SkillStates;
using UnityEngine;
using Xunit;

namespace SpartanMod.Tests
{
    /// <summary>
    /// Each test starts a new run; targets are dummies placed relative to the player at the origin,
    /// and timings are driven by 0.02 s steps.
    /// </summary>
    public class PrimarySecondaryTests
    {
        // A target that stays where it is put (no motor: no gravity, no knockback travel).
        static CharacterBody Still(float x, float y, float z)
        {
            CharacterBody body = Game.Dummy(x, y, z);
            body.characterMotor.enabled = false;
            return body;
        }

        /// <summary>
        /// Counts the active transforms named "Spear … shaft" in the model, which show the spears
        /// still in stock; including inactive children and then filtering on activeSelf counts only
        /// the shown ones.
        /// </summary>
        static int ShownModelSpears(CharacterBody body) => body.modelLocator.modelTransform.GetComponentsInChildren<Transform>(true)
            .Where(t => t.name.EndsWith(" shaft") && t.name.StartsWith("Spear ")).Count(t => t.gameObject.activeSelf);

        // Steps until the state machine's state is of type T (at most two seconds).
        static T WaitForState<T>(CharacterBody body) where T : class
        {
            // Tries 100 steps of 0.02 s. It returns null if the state never appears, so a caller
            // reading the result fails there instead of at an assertion.
            for (int i = 0; i < 100; i++)
            {
                if (Game.State(body, "Weapon") == typeof(T).Name)
                    return (T)(object)body.GetComponents<EntityStates.EntityStateMachine>().First(m => m.customName == "Weapon").state;
                Game.Wait(0.02f);
            }
            return null;
        }

        [Fact]
        public void SpearThrowHitsSticksShowsTheStockAndIsRemovedEightSecondsLater()
        {
            var player = Game.NewRun();
            // The enemy stands 10 m ahead and the aim is at its core, so the spear flies straight
            // into it.
            var enemy = Game.Dummy(0, 0, 10);
            Game.Host.Aim(enemy.corePosition);
            Game.Tap(SkillSlot.Primary);
            GameObject spear = null;
            ProjectileStickOnImpact stick = null;
            // Polls for up to one second, taking the last fired projectile each step, until its
            // stick component reports stuck.
            for (int i = 0; i < 50 && !(stick && stick.stuck); i++)
            {
                Game.Wait(0.02f);
                spear = ProjectileManager.instance.lastFired;
                stick = spear ? spear.GetComponent<ProjectileStickOnImpact>() : null;
            }
            // Records the impact time so the 8 s lifetime can be measured from the stick, not from
            // the throw.
            float stuckAt = Time.time;
            Assert.True(stick.stuck);
            Assert.Same(enemy, stick.stuckBody);
            // Damage is 3.5 × the player's damage.
            Assert.Equal(3.5f * player.damage, Game.Lost(enemy), 3);
            DamageInfo hit = enemy.healthComponent.lastDamageReport.damageInfo;
            // The source must be the primary slot, the spear object itself must be the inflictor,
            // and the player must be credited.
            Assert.Equal((DamageSource.Primary, spear, player.gameObject), (hit.damageType.damageSource, hit.inflictor, hit.attacker));
            Game.Wait(0.04f);
            // Frozen: no flight, kinematic, no live collider.
            Assert.False(spear.GetComponent<ProjectileSimple>().enabled);
            Assert.True(spear.GetComponent<Rigidbody>().isKinematic);
            Assert.DoesNotContain(spear.GetComponentsInChildren<Collider>(true), c => c.enabled);
            // One of three spears is out, so the stock and the shown model spears both read 2.
            Assert.Equal((2, 2), (player.skillLocator.primary.stock, ShownModelSpears(player)));
            // Waits until 7.8 s after the impact: the spear still exists. At 8.1 s it has been
            // destroyed, and the stock and the shown spears are back to 3.
            Game.Wait(7.8f - (Time.time - stuckAt));
            Assert.True(spear);
            Game.Wait(0.3f);
            Assert.False(spear);
            Assert.Equal((3, 3), (player.skillLocator.primary.stock, ShownModelSpears(player)));
        }

        [Fact]
        public void StuckSpearIsRemovedWhenItsHostDiesOrItComesLooseAndStaysInTheGroundUntilEightSeconds()
        {
            Game.NewRun();
            var enemy = Game.Dummy(0, 0, 6);
            Game.Host.Aim(enemy.corePosition);
            Game.Tap(SkillSlot.Primary);
            Game.Wait(0.4f);
            GameObject inEnemy = ProjectileManager.instance.lastFired;
            Assert.True(inEnemy.GetComponent<ProjectileStickOnImpact>().stuck);
            // Killing the host removes the stuck spear within 0.06 s, long before the 8 s timer.
            enemy.healthComponent.Suicide();
            Game.Wait(0.06f);
            Assert.False(inEnemy);

            // Aiming at the ground 4 m ahead makes the next spear stick with no body attached.
            Game.Host.Aim(new Vector3(0, 0, 4));
            Game.Tap(SkillSlot.Primary);
            Game.Wait(0.4f);
            GameObject inGround = ProjectileManager.instance.lastFired;
            var stick = inGround.GetComponent<ProjectileStickOnImpact>();
            Assert.True(stick.stuck);
            Assert.Null(stick.stuckBody);
            // The spear stuck at some point in the 0.4 s wait; 7.4 s later it is still there,
            // short of its 8 s limit.
            Game.Wait(7.4f);
            Assert.True(inGround);
            // Detach makes it come loose, and it is removed within two ticks instead of waiting
            // out the timer.
            stick.Detach();
            Game.Wait(0.04f);
            Assert.False(inGround);
        }

        [Fact]
        public void HoldingPrimaryThrowsWhileStockLastsAndBothCarriedSpearDisplaysFollowTheStock()
        {
            var player = Game.NewRun();
            // The config-off branch's component, on the same body, must follow the stock too.
            player.gameObject.AddComponent<CarriedSpears>();
            // A 0.1 s wait lets CarriedSpears build its three display objects before they are
            // counted.
            Game.Wait(0.1f);
            var carried = player.GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("CarriedSpear")).ToArray();
            Assert.Equal(3, carried.Length);
            Game.Host.Aim(new Vector3(0, 1, 50));
            // Each entry is a (stock, model spears, carried spears) triple, and only changes are
            // recorded, starting from the full state.
            var seen = new System.Collections.Generic.List<(int, int, int)> { (3, ShownModelSpears(player), carried.Count(t => t.gameObject.activeSelf)) };
            Game.Host.Press(SkillSlot.Primary);
            for (int i = 0; i < 60; i++)
            {
                Game.Wait(0.02f);
                var now = (player.skillLocator.primary.stock, ShownModelSpears(player), carried.Count(t => t.gameObject.activeSelf));
                if (!seen[seen.Count - 1].Equals(now)) seen.Add(now);
            }
            Game.Host.Release(SkillSlot.Primary);
            // Over 1.2 s of holding, each throw lowers all three counts together, with no step
            // where they disagree, and throwing stops at 0.
            Assert.Equal(new[] { (3, 3, 3), (2, 2, 2), (1, 1, 1), (0, 0, 0) }, seen);
            // Exactly three projectiles exist, so no throw was made at zero stock.
            Assert.Equal(3, InstanceTracker.GetInstancesList<ProjectileController>().Count);
            Assert.Equal("Idle", Game.State(player, "Weapon"));
        }

        /// <summary>
        /// The throw's base length is 0.3 s and it scales at a fifth of the bonus, with a floor. At
        /// 2 this gives 0.3 / 1.2 = 0.25 s, and at 10 it gives 0.3 / 2.8 ≈ 0.107 s, which is
        /// floored to 0.18 s. The 1.5 s restock scales at double strength: 1.5 / 3 = 0.5 s and 1.5
        /// / 19 s.
        /// </summary>
        [Theory]
        [InlineData(2f, 0.25f, 0.5f)]
        [InlineData(10f, 0.18f, 1.5f / 19f)]
        public void AttackSpeedShortensTheThrowAtAFifthWithAFloorAndTheRestockAtDoubleStrength(float attackSpeed, float throwTime, float restock)
        {
            var player = Game.NewRun();
            // The hook adds only to the player, so its attack speed equals the row's value
            // exactly.
            RecalculateStatsAPI.StatHookEventHandler faster = (body, args) => { if (body == player) args.attackSpeedMultAdd += attackSpeed - 1f; };
            RecalculateStatsAPI.GetStatCoefficients += faster;
            try
            {
                player.RecalculateStats();
                Assert.Equal(attackSpeed, player.attackSpeed, 3);
                Game.Host.Press(SkillSlot.Primary);
                SpearThrow state = WaitForState<SpearThrow>(player);
                Game.Host.Release(SkillSlot.Primary);
                Assert.Equal(throwTime, state.duration, 3);
                // The spear leaves at 72% of the throw: 0.18 s of 0.25 s, or about 0.13 s of 0.18
                // s.
                Assert.Equal(throwTime * 0.72f, state.delayBeforeFiringProjectile, 3);
                GenericSkill primary = player.skillLocator.primary;
                float start = Time.time;
                while (primary.stock < 3 && Time.time - start < 3f) Game.Wait(0.02f);
                Assert.InRange(Time.time - start, restock - 0.05f, restock + 0.05f);
            }
            finally
            {
                RecalculateStatsAPI.GetStatCoefficients -= faster;
            }
        }

        [Fact]
        public void ShieldBashHitsOnlyTheEnemyInTheArcWithDamagePulverizeKnockbackBarrierAndItsEffects()
        {
            var player = Game.NewRun();
            // The inside target is 45° right of the aim and about 4.24 m away; the outside one is
            // 5 m behind.
            var inside = Game.Dummy(3, 0, 3);
            var outside = Game.Dummy(0, 0, -5);
            Game.Host.Aim(new Vector3(0, player.corePosition.y, 10));
            Game.Tap(SkillSlot.Secondary);
            Game.Wait(0.14f);
            Assert.Equal(3f * player.damage, Game.Lost(inside), 3);
            Assert.Equal(DamageSource.Secondary, inside.healthComponent.lastDamageReport.damageInfo.damageType.damageSource);
            Assert.True(inside.HasBuff(RoR2Content.Buffs.Pulverized));
            Assert.InRange(inside.GetBuffTimeLeft(RoR2Content.Buffs.Pulverized), 7.9f, 8f);
            // Pulverized takes the dummy's 0 armor down to -60.
            Assert.Equal(-60f, inside.armor);
            Assert.Equal(0f, Game.Lost(outside));
            Assert.False(outside.HasBuff(RoR2Content.Buffs.Pulverized));
            Assert.Equal(0f, outside.armor);
            // Knocked up and away from the user.
            Vector3 v = inside.characterMotor.velocity;
            // The inside target is at +x, +z from the player, so being pushed away means positive
            // x and z, plus an upward push.
            Assert.True(v.y > 5f && v.x > 5f && v.z > 5f);
            // 5% of 110 max health for one enemy, ×1.25 from Aegis, less at most two steps of decay.
            Assert.InRange(player.healthComponent.barrier, 6.875f - 0.12f, 6.875f);
            // There is exactly one swing visual; its effect data carries the player's core as
            // origin, a scale of 8 and a genericFloat of 0.44.
            var swing = Object.FindObjectsOfType<SpartanBashSwingVisual>().Single().GetComponent<EffectComponent>().effectData;
            Assert.Equal((player.corePosition, 8f), (swing.origin, swing.scale));
            Assert.Equal(0.44f, swing.genericFloat, 3);
            // One hit produces exactly one impact effect.
            Assert.Single(Object.FindObjectsOfType<EffectComponent>(), e => e.name.StartsWith("SpartanSwordHitImpact"));
            // A hit earns no refund: the single charge is back only after the full 5 s.
            Game.Wait(4.6f);
            Assert.Equal(0, player.skillLocator.secondary.stock);
            Game.Wait(0.4f);
            Assert.Equal(1, player.skillLocator.secondary.stock);
        }

        [Fact]
        public void AMissedBashRefundsHalfARechargeOnce()
        {
            var player = Game.NewRun();
            Game.Tap(SkillSlot.Secondary);
            Game.Wait(0.14f);
            GenericSkill secondary = player.skillLocator.secondary;
            Assert.Equal(0, secondary.stock);
            // A bash with no targets leaves the stopwatch at half of the 5 s recharge plus the
            // 0.14 s since, so between 2.5 and 2.75.
            Assert.InRange(secondary.rechargeStopwatch, 2.5f, 2.75f);
            // About 2.34 s later the stopwatch is near 4.84, still short of 5. After 0.3 s more it
            // crosses 5 and the charge returns.
            Game.Wait(2.2f);
            Assert.Equal(0, secondary.stock);
            Game.Wait(0.3f);
            Assert.Equal(1, secondary.stock);
        }

        [Fact]
        public void RefundQueueRefundsOnlyTheHeadInOrderOnceAndOnlyBelowMax()
        {
            var player = Game.NewRun();
            GenericSkill secondary = player.skillLocator.secondary;
            var queue = player.GetComponent<BashRechargeQueue>();
            // Two bonus stocks give the slot three charges, and deducting three empties it, so
            // returned charges and refunds can be counted from zero.
            secondary.bonusStockFromBody = 2;
            secondary.DeductStock(3);
            // Tickets are queued in order of use, so the first is the head.
            var tickets = new[] { queue.BeginBash(), queue.BeginBash(), queue.BeginBash() };
            // The second use missed, but the first (a hit) is still at the head: nothing yet.
            queue.Resolve(tickets[1], true);
            queue.Resolve(tickets[0], false);
            Assert.Equal(0f, secondary.rechargeStopwatch);
            // A returned charge retires the first; the second, now the head, earns its half charge.
            secondary.RunRecharge(5f);
            Assert.Equal((1, true, true), (secondary.stock, tickets[0].retired, tickets[1].refunded));
            Assert.Equal(2.5f, secondary.rechargeStopwatch, 3);
            // Once only: a later miss behind it, or a repeated or retired resolution, adds nothing.
            queue.Resolve(tickets[2], true);
            queue.Resolve(tickets[1], true);
            queue.Resolve(tickets[0], true);
            Assert.Equal(2.5f, secondary.rechargeStopwatch, 3);
            // The next charge retires the second and the third's miss is refunded in its turn.
            secondary.RunRecharge(2.5f);
            Assert.Equal((2, true), (secondary.stock, tickets[2].refunded));
            Assert.Equal(2.5f, secondary.rechargeStopwatch, 3);
            // With the slot full, a miss earns nothing.
            secondary.RunRecharge(2.5f);
            // The slot is full at 3 here, so this miss is below no maximum and is not refunded.
            var late = queue.BeginBash();
            queue.Resolve(late, true);
            Assert.Equal((3, false), (secondary.stock, late.refunded));
        }

        [Fact]
        public void BashArcReachBandAndWallEdges()
        {
            var player = Game.NewRun();
            Vector3 core = player.corePosition;
            float Deg(float d) => d * Mathf.Deg2Rad;
            // Feet at core - 0.91 put a target's centre level with the core; its hurtbox radius is 0.5.
            CharacterBody At(float degrees, float distance, float up = 0f) =>
                Still(Mathf.Sin(Deg(degrees)) * distance, core.y - 0.91f + up, Mathf.Cos(Deg(degrees)) * distance);
            // Arc ±100°, reach 8 m to the hurtbox's nearest point, band ±3 m to the hurtbox's extent (half height 0.91).
            var hit = new[] { At(95f, 4f), At(-95f, 4f), At(10f, 8.4f), At(30f, 4f, 3.85f) };
            // Each miss fails one rule. 105° is outside ±100°, and 180° is behind. At 8.6 m the
            // hurtbox's near side is 8.1 m away, beyond the 8 m reach, while at 8.4 m it is 7.9 m.
            // At 4.0 m up the hurtbox's lower edge is 3.09 m above the core, outside the band,
            // while at 3.85 m it is 2.94 m.
            var missed = new[] { At(105f, 6f), At(-105f, 6f), At(180f, 2f), At(-10f, 8.6f), At(60f, 4f, 4.0f) };
            // The ally is 2.1 m ahead, well inside the arc; it must be skipped because it is on
            // the player's team.
            var ally = Game.Dummy(1.5f, 0, 1.5f, TeamIndex.Player);
            // A wall of world geometry between the user and one target in the arc.
            var wall = new GameObject("Wall") { layer = LayerIndex.world.intVal };
            wall.transform.position = new Vector3(-2.5f, core.y, 2.5f);
            wall.transform.rotation = Quaternion.Euler(0, -45f, 0);
            wall.AddComponent<BoxCollider>().size = new Vector3(3f, 4f, 0.2f);
            // This target is about 5.7 m away at -45°, inside both reach and arc, so only the wall
            // keeps it from being hit.
            var behindWall = Still(-4f, 0f, 4f);
            Game.Host.Aim(core + Vector3.forward * 10f);
            Game.Tap(SkillSlot.Secondary);
            Game.Wait(0.14f);
            foreach (var body in hit) Assert.True(Game.Lost(body) > 0f, body.transform.position + " should be hit");
            foreach (var body in missed.Append(ally).Append(behindWall)) Assert.True(Game.Lost(body) == 0f, body.transform.position + " should be missed");
        }

        [Fact]
        public void BashBarrierIsFivePercentPerEnemyCappedAtFifteenAndKnockbackIsCappedForHeavyTargets()
        {
            var player = Game.NewRun();
            // Four dummies stand at x = -3, -1, 1 and 3, all 3 m ahead.
            var targets = Enumerable.Range(0, 4).Select(i => Game.Dummy(-3 + 2 * i, 0, 3)).ToArray();
            targets[0].characterMotor.mass = 5000f;
            Game.Host.Aim(player.corePosition + Vector3.forward * 10f);
            Game.Tap(SkillSlot.Secondary);
            Game.Wait(0.14f);
            Assert.All(targets, t => Assert.True(Game.Lost(t) > 0f));
            // Four enemies would give 20%, but the cap is 15%: 110 × 0.15 × 1.25 = 20.625, less up
            // to two ticks of decay.
            Assert.InRange(player.healthComponent.barrier, 20.625f - 0.12f, 20.625f);
            // (12 out, 7 up) × mass, at most 24000.
            Assert.Equal(24000f, targets[0].healthComponent.lastDamageReport.damageInfo.force.magnitude, 0);
            // For the normal dummy, with mass 100, the force is 100 × √193 ≈ 1389. For the 5000
            // mass dummy it would be about 69,460, so it is cut to 24000.
            Assert.Equal(100f * Mathf.Sqrt(12f * 12f + 7f * 7f), targets[1].healthComponent.lastDamageReport.damageInfo.force.magnitude, 0);
        }
    }
}
