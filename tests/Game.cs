// Test helpers: the plug-in is loaded once per process through the example's host, as the example starts it;
// each test starts a fresh run on flat ground with the player's Spartan at the origin.
using System.IO;
using System.Linq;
using RoR2;
using SpartanExample;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpartanMod.Tests
{
    internal static class Game
    {
        public static Host Host => Host.Start(output: TextWriter.Null);

        public static CharacterBody NewRun(DifficultyIndex difficulty = DifficultyIndex.Normal)
        {
            Host.ResetProfile();
            return Host.StartRun(difficulty);
        }

        public static CharacterBody Player => Host.Player;

        // A monster-team body with no AI, standing at the point.
        public static CharacterBody Dummy(float x, float y, float z, TeamIndex team = TeamIndex.Monster) =>
            Host.SpawnBody("LemurianBody", team, new Vector3(x, y, z));

        public static void Wait(float seconds) => Host.Wait(seconds);

        public static void Tap(SkillSlot slot)
        {
            Host.Press(slot);
            Host.Wait(0.02f);
            Host.Release(slot);
        }

        public static string State(CharacterBody body, string machine) =>
            body.GetComponents<EntityStates.EntityStateMachine>().First(m => m.customName == machine).state?.GetType().Name;

        public static float Lost(CharacterBody body) => body.healthComponent.fullHealth - body.healthComponent.health;
    }
}
