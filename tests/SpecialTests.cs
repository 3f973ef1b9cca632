// For Sparta! (special): leap, hover-aim, dive, and the shield arena it leaves, played as the example plays them.
using System;
using System.Linq;
using RoR2;
using RoR2.Projectile;
using SpartanMod.Survivors.Spartan;
using SpartanMod.Survivors.Spartan.Components;
using UnityEngine;
using Xunit;

namespace SpartanMod.Tests
{
    /// <summary>
    /// Drives the special through the Body state machine by reading its state name; times are
    /// measured in fixed-step seconds.
    /// </summary>
    public class SpecialTests
    {
        static string Body(CharacterBody body) => Game.State(body, "Body");

        // The area marker the aim state moves onto the chosen point (null while hidden).
        static GameObject Marker => GameObject.Find("HuntressArrowRainIndicator(Clone)");

        // Steps until the condition holds (at most 10 s); returns the seconds it took.
        static float Until(Func<bool> done)
        {
            // Advances one physics step at a time on fixedTime and returns the simulated seconds
            // taken. It gives up after 10 s, so callers check the state afterwards.
            float start = Time.fixedTime;
            while (!done() && Time.fixedTime - start < 10f)
            {
                Engine.Step();
            }
            return Time.fixedTime - start;
        }

        /// <summary>
        /// A base max health of 1000 keeps the target alive through the dive's 16× hit, so the
        /// damage it takes can be measured.
        /// </summary>
        static CharacterBody Tough(float x, float z, TeamIndex team = TeamIndex.Monster)
        {
            CharacterBody body = Game.Dummy(x, 0f, z, team);
            body.baseMaxHealth = 1000f;
            body.RecalculateStats();
            return body;
        }

        /// <summary>
        /// Taps the special toward the aim point and steps until the hover-aim state begins.
        /// </summary>
        static void Leap(CharacterBody player, Vector3 aim)
        {
            Game.Host.Aim(aim);
            Game.Tap(SkillSlot.Special);
            Until(() => Body(player) == "ForSpartaAim");
        }

        // The whole special with a primary tap to confirm; returns on the first recovery tick (one tick after impact).
        static void DiveTo(CharacterBody player, Vector3 point)
        {
            Leap(player, point);
            // A 0.2 s wait lets the marker settle on the aimed point before the confirm tap.
            Game.Wait(0.2f);
            Game.Tap(SkillSlot.Primary);
            Until(() => Body(player) == "ForSpartaRecovery");
        }

        static GameObject Block(Vector3 center, Vector3 size)
        {
            var block = new GameObject("Block") { layer = LayerIndex.world.intVal };
            block.transform.position = center;
            block.AddComponent<BoxCollider>().size = size;
            return block;
        }

        /// <summary>
        /// Gives the horizontal distance only, ignoring height.
        /// </summary>
        static float Flat(Vector3 a, Vector3 b) => Vector3.ProjectOnPlane(a - b, Vector3.up).magnitude;

        [Fact]
        public void Leap_RisesStraightUpForHalfASecond_ProtectedAndUninterruptible()
        {
            CharacterBody player = Game.NewRun();
            Game.Host.Aim(new Vector3(0f, 0f, 20f));
            Game.Tap(SkillSlot.Special);
            Until(() => Body(player) == "ForSparta");
            float startY = player.transform.position.y;
            // Fall damage is ignored from the start of the leap.
            Assert.True((player.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0);
            Game.Wait(0.2f);
            // A one-second stun is applied mid-leap, and the velocity still reads exactly (0, 32,
            // 0), so the leap is not interrupted.
            player.GetComponent<SetStateOnHurt>().SetStun(1f);
            Assert.Equal(new Vector3(0f, 32f, 0f), player.characterMotor.velocity);
            // Adds the 0.2 s already waited to the stepping time; the leap should last about 0.46
            // s.
            float leap = 0.2f + Until(() => Body(player) != "ForSparta");
            Assert.Equal("ForSpartaAim", Body(player));
            Assert.InRange(leap, 0.44f, 0.48f);
            // Holding 32 m/s for 0.44 to 0.47 s gives 14.1 to 15.0 m of rise, with no horizontal
            // drift.
            Assert.InRange(player.transform.position.y - startY, 14f, 15f);
            Assert.Equal(0f, Flat(player.transform.position, Vector3.zero), 3);
        }

        [Fact]
        public void Aim_HoversMarksThePointShowsConfirm_AndDivesAfterFiveSeconds()
        {
            CharacterBody player = Game.NewRun();
            Leap(player, new Vector3(0f, 0f, 20f));
            Vector3 hover = player.transform.position;
            // After 4.5 s of aiming, the position, a zero velocity and a zero gravity scale show
            // the body is frozen in place.
            Game.Wait(4.5f);
            Assert.Equal("ForSpartaAim", Body(player));
            Assert.Equal(hover, player.transform.position);
            Assert.Equal(Vector3.zero, player.characterMotor.velocity);
            Assert.Equal(0f, player.characterMotor.gravityScale);
            Assert.True(Marker);
            // The marker sits on the aimed ground point, 0.05 m above it.
            Assert.Equal(0f, Vector3.Distance(new Vector3(0f, 0.05f, 20f), Marker.transform.position), 2);
            Assert.Same(SpartanSurvivor.spartaConfirmSkillDef, player.skillLocator.primary.skillDef);

            // About 4.52 s in aim have passed by now; the total should land near 5 s, when the
            // dive begins on its own.
            float aimed = 4.52f + Until(() => Body(player) != "ForSpartaAim");
            Assert.Equal("ForSpartaDive", Body(player));
            Assert.InRange(aimed, 4.98f, 5.06f);
            Assert.Equal(1f, player.characterMotor.gravityScale);
            Assert.False(Marker);
            Assert.Equal("SpartanSpearThrow", player.skillLocator.primary.skillDef.skillName);
        }

        [Fact]
        public void Aim_TakesOnlyWalkablePointsWithin80mBelowTheFeet_ElseReturnsToMainAtFiveSeconds()
        {
            CharacterBody player = Game.NewRun();
            Leap(player, new Vector3(0f, 0f, 10f));
            float feet = player.footPosition.y;
            // A wall face (not walkable), a ledge 0.1 m and one 0.4 m below the feet.
            Block(new Vector3(20f, 5f, 0f), new Vector3(1f, 10f, 20f));
            Block(new Vector3(0f, feet - 0.6f, -10f), new Vector3(4f, 1f, 4f));
            Block(new Vector3(-10f, feet - 0.9f, 0f), new Vector3(4f, 1f, 4f));
            bool Marks(float x, float y, float z)
            {
                Game.Host.Aim(new Vector3(x, y, z));
                Game.Wait(0.04f);
                return Marker;
            }
            // A point 79 m ahead is accepted, and one 81 m ahead is not.
            Assert.True(Marks(0f, 0f, 79f));
            Assert.False(Marks(0f, 0f, 81f));
            // This point is on the wall's vertical face, which is not walkable.
            Assert.False(Marks(19.5f, 3f, 0f));
            // The ledge 0.4 m below the feet is accepted; the one 0.1 m below is not.
            Assert.True(Marks(-10f, feet - 0.4f, 0f));
            Assert.False(Marks(0f, feet - 0.1f, -10f));
            // A point 40 m up, in the sky, marks nothing.
            Assert.False(Marks(0f, 40f, 10f));

            // Aimed at the sky: a confirm does nothing, and at 5 s the state gives up.
            Game.Tap(SkillSlot.Primary);
            Game.Wait(0.1f);
            Assert.Equal("ForSpartaAim", Body(player));
            Until(() => Body(player) != "ForSpartaAim");
            Assert.Equal("GenericCharacterMain", Body(player));
            Assert.Equal(1f, player.characterMotor.gravityScale);
            // After 3 s the body has fallen back to the ground and taken no damage.
            Game.Wait(3f);
            Assert.True(player.characterMotor.isGrounded);
            Assert.Equal(0f, Game.Lost(player));
        }

        [Fact]
        public void Confirm_NeedsAFreshPress_AndTheConfirmSkillStaysUntilPrimaryIsReleased()
        {
            CharacterBody player = Game.NewRun();
            GenericSkill primary = player.skillLocator.primary;
            Game.Host.Aim(new Vector3(0f, 0f, 10f));
            Game.Host.Press(SkillSlot.Special);
            Game.Wait(0.1f);
            // Primary is pressed while special is still held, so both are down when aiming starts.
            Game.Host.Press(SkillSlot.Primary);
            // Both buttons are still held when aiming begins: neither confirms.
            Until(() => Body(player) == "ForSpartaAim");
            Game.Wait(1f);
            Assert.Equal("ForSpartaAim", Body(player));

            // Releasing special and pressing it again gives the fresh press, and that confirms the
            // dive too.
            Game.Host.Release(SkillSlot.Special);
            Game.Wait(0.1f);
            Game.Host.Press(SkillSlot.Special);
            Game.Wait(0.04f);
            Assert.Equal("ForSpartaDive", Body(player));

            // Primary is still held after the skill ends: the confirm skill stays (and does nothing) until release.
            Until(() => Body(player) == "GenericCharacterMain");
            Game.Wait(0.5f);
            Assert.Same(SpartanSurvivor.spartaConfirmSkillDef, primary.skillDef);
            Game.Host.Release(SkillSlot.Primary);
            Game.Wait(0.04f);
            Assert.Equal("SpartanSpearThrow", primary.skillDef.skillName);
            // The confirm presses spent no spear, so the stock is still 3.
            Assert.Equal(3, primary.stock);
        }

        [Fact]
        public void Dive_LandsOnThePointOnce_BlastsKnocksBackSpawnsWaveAndArena_ThenRecovers()
        {
            CharacterBody player = Game.NewRun();
            // 5 m (both blasts), 13 m (the outer one only) and 18 m (none) from the landing point.
            CharacterBody inner = Tough(0f, 15f), outer = Tough(0f, 23f), beyond = Tough(0f, 28f);
            // The inner target is 5 m past the landing point and the outer one 13 m past it.
            DiveTo(player, new Vector3(0f, 0f, 10f));
            Vector3 landed = player.transform.position;
            Assert.True(player.characterMotor.isGrounded);
            Assert.Equal(0f, Flat(landed, new Vector3(0f, 0f, 10f)), 1);
            Assert.Equal(0f, Game.Lost(player));
            // The inner target takes both blasts, 16× in total; the outer one takes only the outer
            // blast, 4×, so the inner blast alone is 12×.
            Assert.Equal(16f * player.damage, Game.Lost(inner), 2);
            Assert.Equal(4f * player.damage, Game.Lost(outer), 2);
            Assert.Equal(0f, Game.Lost(beyond));
            // The inner target at z 15 is pushed further along +z and upward, away from the
            // landing point.
            Assert.True(inner.characterMotor.velocity.z > 5f && inner.characterMotor.velocity.y > 5f);

            SpartanSlamWaveVisual wave = UnityEngine.Object.FindObjectsOfType<SpartanSlamWaveVisual>().Single();
            // The wave holds 32 spear children.
            Assert.Equal(32, wave.transform.Cast<Transform>().Count(t => t.name.StartsWith("Shockwave Spear")));
            ShieldWallArena arena = UnityEngine.Object.FindObjectsOfType<ShieldWallArena>().Single();
            Assert.Equal(0f, Vector3.Distance(new Vector3(0f, 0f, 10f), arena.transform.position), 1);
            // The arena is made of 24 box walls, each 12 m horizontally from its centre.
            Assert.Equal(24, arena.GetComponentsInChildren<BoxCollider>().Length);
            Assert.All(arena.GetComponentsInChildren<BoxCollider>(), wall => Assert.Equal(12f, Flat(wall.transform.position, arena.transform.position), 1));

            float recovery = Until(() => Body(player) != "ForSpartaRecovery");
            Assert.Equal("GenericCharacterMain", Body(player));
            // Recovery lasts about 0.26 s, and the body does not move during it.
            Assert.InRange(recovery, 0.24f, 0.28f);
            Assert.Equal(0f, Vector3.Distance(landed, player.transform.position), 2);
            Game.Wait(0.5f);
            // Damage is unchanged 0.5 s later and only one arena exists, so the impact happened
            // only once.
            Assert.Equal(16f * player.damage, Game.Lost(inner), 2);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ShieldWallArena>());
            // The fall-damage immunity is cleared once the skill ends.
            Assert.True((player.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) == 0);
        }

        [Fact]
        public void Dive_GivesBarrierOf15PercentToAlliesWithin16m_WithAegisForTheUser()
        {
            CharacterBody player = Game.NewRun();
            // The near ally is 8 m from the landing point and the far one 17 m.
            CharacterBody near = Game.Dummy(0f, 0f, 18f, TeamIndex.Player), far = Game.Dummy(0f, 0f, 27f, TeamIndex.Player);
            CharacterBody foe = Tough(6f, 10f);
            DiveTo(player, new Vector3(0f, 0f, 10f));
            // One tick of decay has passed since the impact.
            Assert.InRange(player.healthComponent.barrier, 110f * 0.15f * 1.25f - 0.2f, 110f * 0.15f * 1.25f);
            Assert.InRange(near.healthComponent.barrier, 80f * 0.15f - 0.2f, 80f * 0.15f);
            Assert.Equal(0f, far.healthComponent.barrier);
            // The foe is well within 16 m, but enemies get no barrier.
            Assert.Equal(0f, foe.healthComponent.barrier);
        }

        [Fact]
        public void Arena_StopsWalkingEnemiesAndTheirShots_LetsAlliesThrough_GoneAfterEightSeconds()
        {
            CharacterBody player = Game.NewRun();
            CharacterBody ally = Game.Dummy(0f, 0f, 15f, TeamIndex.Player);
            var center = new Vector3(0f, 0f, 10f);
            DiveTo(player, center);
            // DiveTo returns one tick after impact, so the arena's spawn time is taken one 0.02 s
            // tick earlier.
            float spawned = Time.fixedTime - 0.02f;
            ShieldWallArena arena = UnityEngine.Object.FindObjectsOfType<ShieldWallArena>().Single();
            // The enemy spawns 22 m from the centre and walks toward the arena.
            CharacterBody enemy = Game.Host.SpawnMaster(GamePlaceholders.MonsterMasterName, TeamIndex.Monster, new Vector3(0f, 0f, 32f)).GetBody();
            Game.Wait(3f);
            // It is stopped between 12 and 13 m, at the wall radius.
            Assert.InRange(Flat(enemy.transform.position, center), 12f, 13f);
            Assert.Equal(0f, Game.Lost(ally));

            // A spear fired by the outside enemy at the ally inside is removed within 0.2 s and
            // deals no damage.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = SpartanAssets.spearProjectilePrefab,
                owner = enemy.gameObject,
                position = enemy.corePosition,
                rotation = Quaternion.LookRotation(ally.corePosition - enemy.corePosition),
                damage = 30f
            });
            GameObject spear = ProjectileManager.instance.lastFired;
            Game.Wait(0.2f);
            Assert.False(spear);
            Assert.Equal(0f, Game.Lost(ally));

            // The player walks out through its own wall.
            Game.Host.PlayerController.moveVector = Vector3.right;
            Game.Wait(2.5f);
            Game.Host.PlayerController.moveVector = Vector3.zero;
            Assert.True(Flat(player.transform.position, center) > 13f);

            // Gone after 8 s: the shots land and the enemy walks in.
            Until(() => !arena);
            // The arena lasts 8 s, give or take a couple of ticks.
            Assert.InRange(Time.fixedTime - spawned, 7.98f, 8.04f);
            Game.Wait(2f);
            Assert.True(Game.Lost(ally) > 0f);
            Assert.True(Flat(enemy.transform.position, center) < 11f);
        }

        [Fact]
        public void Arena_CancelsOnlyHitsThatCrossItsWallFromOutsideToAnAllyInside()
        {
            CharacterBody player = Game.NewRun();
            // Spawns the arena directly at the origin for the player team, without a dive.
            ShieldWallArena.Spawn(Vector3.zero, TeamIndex.Player);
            CharacterBody inside = Game.Dummy(0f, 0f, 5f, TeamIndex.Player), outside = Game.Dummy(0f, 0f, -20f, TeamIndex.Player);
            CharacterBody foeOut = Game.Dummy(0f, 0f, 20f), foeIn = Game.Dummy(5f, 0f, 0f);
            // A bare object on the monster team, 30 m above the outside foe; its hit on the inside
            // ally is not cancelled.
            var overhead = new GameObject("Overhead");
            overhead.transform.position = new Vector3(0f, 30f, 20f);
            overhead.AddComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
            Game.Wait(0.04f);
            // Deals 10 direct damage positioned at the target's core and returns how much health
            // it cost.
            float Hit(GameObject from, CharacterBody to)
            {
                float before = Game.Lost(to);
                to.healthComponent.TakeDamage(new DamageInfo { attacker = from, damage = 10f, position = to.corePosition });
                return Game.Lost(to) - before;
            }
            // Only the first case goes from an outside foe to an ally inside. A foe inside, a
            // target outside, the overhead source and a hit on an enemy all do the full 10.
            Assert.Equal(0f, Hit(foeOut.gameObject, inside));
            Assert.Equal(10f, Hit(foeIn.gameObject, inside), 3);
            Assert.Equal(10f, Hit(foeOut.gameObject, outside), 3);
            Assert.Equal(10f, Hit(overhead, inside), 3);
            Assert.Equal(10f, Hit(outside.gameObject, foeIn), 3);

            float Shoot(Vector3 origin)
            {
                float before = Game.Lost(inside);
                new BulletAttack { owner = foeIn.gameObject, origin = origin, aimVector = inside.corePosition - origin, damage = 10f, falloffModel = BulletAttack.FalloffModel.None }.Fire();
                return Game.Lost(inside) - before;
            }
            // A bullet whose origin is outside is cancelled even though its owner stands inside.
            Assert.Equal(0f, Shoot(new Vector3(20f, 0.91f, 5f)));
            // The same owner firing from its own position inside is not cancelled.
            Assert.Equal(10f, Shoot(foeIn.corePosition), 3);

            // A projectile fired from inside to inside is not removed and deals its 10 damage.
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = SpartanAssets.spearProjectilePrefab,
                owner = foeIn.gameObject,
                position = foeIn.corePosition,
                rotation = Quaternion.LookRotation(inside.corePosition - foeIn.corePosition),
                damage = 10f
            });
            float lost = Game.Lost(inside);
            Game.Wait(0.2f);
            Assert.Equal(10f, Game.Lost(inside) - lost, 3);
        }
    }
}
