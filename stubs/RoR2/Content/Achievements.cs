// Stand-in for the game (RoR2): achievements registered by attribute, the local user and profile that earn them,
// the run with its difficulty and game endings, and the run report handed to run-end listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2.Achievements;
using UnityEngine;

namespace RoR2
{
    [AttributeUsage(AttributeTargets.Class)]
    public partial class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier;
        public readonly string unlockableRewardIdentifier;
        public readonly string prerequisiteAchievementIdentifier;
        public readonly uint lunarCoinReward;
        public readonly Type serverTrackerType;

        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier,
            string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType = null)
        {
            this.identifier = identifier;
            this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier;
            this.lunarCoinReward = lunarCoinReward;
            this.serverTrackerType = serverTrackerType;
        }
    }

    public partial class AchievementDef
    {
        public int index;
        public string identifier;
        public string unlockableRewardIdentifier;
        public string prerequisiteAchievementIdentifier;
        public string nameToken;
        public string descriptionToken;
        public uint lunarCoinReward;
        public Type type;
        public Type serverTrackerType;

        public Sprite achievementIcon
        {
            get
            {
                UnlockableDef unlockable = UnlockableCatalog.GetUnlockableDef(unlockableRewardIdentifier);
                return unlockable ? unlockable.achievementIcon : null;
            }
        }
    }

    // Finds every [RegisterAchievement] class in the loaded assemblies and installs it for the local user.
    public static partial class AchievementManager
    {
        private static AchievementDef[] achievementDefs = new AchievementDef[0];

        public static IEnumerable<AchievementDef> allAchievementDefs => achievementDefs;

        public static event Action onAchievementsRegistered;

        public static AchievementDef GetAchievementDef(string identifier) =>
            achievementDefs.FirstOrDefault(d => d.identifier == identifier);

        internal static void OnContentLoaded()
        {
            CollectAchievementDefs();
            foreach (LocalUser user in LocalUserManager.readOnlyLocalUsersList)
            {
                user.achievementManager.Reinstall();
            }
            onAchievementsRegistered?.Invoke();
        }

        public static void CollectAchievementDefs()
        {
            var defs = new List<AchievementDef>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    if (type.IsAbstract || !typeof(BaseAchievement).IsAssignableFrom(type))
                    {
                        continue;
                    }
                    var attribute = (RegisterAchievementAttribute)Attribute.GetCustomAttribute(type, typeof(RegisterAchievementAttribute));
                    if (attribute == null || defs.Any(d => d.identifier == attribute.identifier))
                    {
                        continue;
                    }
                    defs.Add(new AchievementDef
                    {
                        index = defs.Count,
                        identifier = attribute.identifier,
                        unlockableRewardIdentifier = attribute.unlockableRewardIdentifier,
                        prerequisiteAchievementIdentifier = attribute.prerequisiteAchievementIdentifier,
                        lunarCoinReward = attribute.lunarCoinReward,
                        nameToken = "ACHIEVEMENT_" + attribute.identifier.ToUpperInvariant() + "_NAME",
                        descriptionToken = "ACHIEVEMENT_" + attribute.identifier.ToUpperInvariant() + "_DESCRIPTION",
                        type = type,
                        serverTrackerType = attribute.serverTrackerType,
                    });
                }
            }
            achievementDefs = defs.ToArray();
            foreach (AchievementDef def in achievementDefs)
            {
                Debug.Log("[AchievementManager] Registered achievement " + def.identifier + " (reward: " +
                    (def.unlockableRewardIdentifier ?? "none") + ", " + def.lunarCoinReward + " lunar coins)");
            }
        }
    }

    // The achievements one local user is tracking.
    public partial class UserAchievementManager
    {
        public readonly LocalUser localUser;
        public readonly List<BaseAchievement> achievementsList = new List<BaseAchievement>();

        public UserAchievementManager(LocalUser localUser)
        {
            this.localUser = localUser;
        }

        public UserProfile userProfile => localUser.userProfile;

        // Uninstalls everything, then installs each achievement not earned yet whose prerequisite is earned.
        public void Reinstall()
        {
            foreach (BaseAchievement achievement in achievementsList.ToArray())
            {
                Uninstall(achievement);
            }
            foreach (AchievementDef def in AchievementManager.allAchievementDefs)
            {
                if (userProfile.HasAchievement(def.identifier))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(def.prerequisiteAchievementIdentifier) && !userProfile.HasAchievement(def.prerequisiteAchievementIdentifier))
                {
                    continue;
                }
                var achievement = (BaseAchievement)Activator.CreateInstance(def.type);
                achievement.achievementDef = def;
                achievement.owner = this;
                achievement.localUser = localUser;
                achievementsList.Add(achievement);
                achievement.OnInstall();
            }
        }

        public void Uninstall(BaseAchievement achievement)
        {
            if (achievementsList.Remove(achievement))
            {
                achievement.OnUninstall();
            }
        }

        public BaseAchievement GetAchievement(string identifier) =>
            achievementsList.FirstOrDefault(a => a.achievementDef.identifier == identifier);

        public void GrantAchievement(AchievementDef def)
        {
            if (userProfile.HasAchievement(def.identifier))
            {
                return;
            }
            userProfile.AddAchievement(def.identifier, true);
            Debug.Log("[AchievementManager] Achievement granted: " + def.identifier + " (" + Language.GetString(def.nameToken) + ")");
            BaseAchievement tracker = GetAchievement(def.identifier);
            if (tracker != null)
            {
                Uninstall(tracker);
            }
        }

        /// <summary>
        /// This stub's Update only rechecks each tracker's body requirement; the game's version
        /// also grants the achievements whose Grant was called since the last update.
        /// </summary>
        public void Update()
        {
            foreach (BaseAchievement achievement in achievementsList.ToArray())
            {
                achievement.UpdateBodyRequirement();
            }
        }
    }

    // What one player has earned: achievements, unlockables and lunar coins.
    public partial class UserProfile
    {
        public string name = "Player";
        public readonly List<string> achievementsList = new List<string>();
        public readonly List<UnlockableDef> unlockables = new List<UnlockableDef>();
        public readonly List<string> unlockableNames = new List<string>();
        public uint coins;

        public static event Action<UserProfile, UnlockableDef> onUnlockableGranted;

        public bool HasAchievement(string identifier) => achievementsList.Contains(identifier);

        public bool HasUnlockable(UnlockableDef unlockableDef) =>
            unlockableDef && unlockableNames.Contains(unlockableDef.cachedName);

        public bool HasUnlockable(string unlockableName) => unlockableNames.Contains(unlockableName);

        public void AddAchievement(string identifier, bool isExternal)
        {
            if (HasAchievement(identifier))
            {
                return;
            }
            achievementsList.Add(identifier);
            AchievementDef def = AchievementManager.GetAchievementDef(identifier);
            if (def == null)
            {
                return;
            }
            coins += def.lunarCoinReward;
            if (!string.IsNullOrEmpty(def.unlockableRewardIdentifier))
            {
                UnlockableDef unlockable = UnlockableCatalog.GetUnlockableDef(def.unlockableRewardIdentifier);
                if (unlockable)
                {
                    GrantUnlockable(unlockable);
                }
                else if (!unlockableNames.Contains(def.unlockableRewardIdentifier))
                {
                    unlockableNames.Add(def.unlockableRewardIdentifier);
                }
            }
        }

        public void GrantUnlockable(UnlockableDef unlockableDef)
        {
            if (!unlockableDef || HasUnlockable(unlockableDef))
            {
                return;
            }
            unlockables.Add(unlockableDef);
            unlockableNames.Add(unlockableDef.cachedName);
            Debug.Log("[UserProfile] Unlockable granted: " + unlockableDef.cachedName);
            onUnlockableGranted?.Invoke(this, unlockableDef);
        }

        public void Clear()
        {
            achievementsList.Clear();
            unlockables.Clear();
            unlockableNames.Clear();
            coins = 0;
        }
    }

    // The local player: profile, achievement tracking, and the master/body it currently controls.
    public partial class LocalUser
    {
        public int id;
        public UserProfile userProfile = new UserProfile();
        public readonly UserAchievementManager achievementManager;
        public CharacterMaster cachedMaster;
        public CharacterBody cachedBody { get; private set; }

        public event Action onBodyChanged;
        public event Action onMasterChanged;

        public LocalUser()
        {
            achievementManager = new UserAchievementManager(this);
        }

        public void SetMaster(CharacterMaster master)
        {
            if (cachedMaster == master)
            {
                return;
            }
            cachedMaster = master;
            onMasterChanged?.Invoke();
            RefreshBody();
        }

        // Picks up the body of the user's master (call after spawning or losing a body).
        public void RefreshBody()
        {
            CharacterBody body = cachedMaster ? cachedMaster.GetBody() : null;
            if (!body)
            {
                body = null;
            }
            if (!ReferenceEquals(cachedBody, body) || (cachedBody == null) != (body == null))
            {
                cachedBody = body;
                onBodyChanged?.Invoke();
                achievementManager.Update();
            }
        }
    }

    public static partial class LocalUserManager
    {
        /// <summary>
        /// This stub always holds exactly one local user, with id 0. In the game the list fills as
        /// users sign in, and GetFirstLocalUser gives null while it is empty.
        /// </summary>
        private static readonly List<LocalUser> localUsers = new List<LocalUser> { new LocalUser { id = 0 } };

        public static IReadOnlyList<LocalUser> readOnlyLocalUsersList => localUsers;

        public static LocalUser GetFirstLocalUser() => localUsers[0];

        // Stand-in only (tests): forget everything the local user earned and track every achievement again.
        public static void ResetProfile()
        {
            LocalUser user = localUsers[0];
            user.userProfile.Clear();
            user.achievementManager.Reinstall();
            user.RefreshBody();
        }
    }

    public enum DifficultyIndex
    {
        Invalid = -1,
        Easy = 0,
        Normal = 1,
        Hard = 2,
        /// <summary>
        /// This stub's difficulties stop at Hard, so Count is 3; the game's enum also lists the
        /// Eclipse difficulties before Count.
        /// </summary>
        Count = 3
    }

    public partial class DifficultyDef
    {
        public readonly float scalingValue;
        public readonly string nameToken;
        public readonly string descriptionToken;
        public readonly Color color;
        public readonly bool countsAsHardMode;

        public DifficultyDef(float scalingValue, string nameToken, string descriptionToken, Color color, bool countsAsHardMode)
        {
            this.scalingValue = scalingValue;
            this.nameToken = nameToken;
            this.descriptionToken = descriptionToken;
            this.color = color;
            this.countsAsHardMode = countsAsHardMode;
        }
    }

    public static partial class DifficultyCatalog
    {
        private static readonly DifficultyDef[] difficultyDefs =
        {
            new DifficultyDef(1f, "DIFFICULTY_EASY_NAME", "DIFFICULTY_EASY_DESCRIPTION", new Color(0.6f, 0.8f, 1f), false),
            new DifficultyDef(2f, "DIFFICULTY_NORMAL_NAME", "DIFFICULTY_NORMAL_DESCRIPTION", new Color(0.9f, 0.8f, 0.4f), false),
            new DifficultyDef(3f, "DIFFICULTY_HARD_NAME", "DIFFICULTY_HARD_DESCRIPTION", new Color(0.9f, 0.3f, 0.3f), true),
        };

        public static DifficultyDef GetDifficultyDef(DifficultyIndex difficultyIndex) =>
            (int)difficultyIndex >= 0 && (int)difficultyIndex < difficultyDefs.Length ? difficultyDefs[(int)difficultyIndex] : null;
    }

    public partial class GameEndingDef : ScriptableObject
    {
        public string cachedName;
        public bool isWin;
        public string endingTextToken;
    }

    public static partial class RoR2Content
    {
        public static partial class GameEndings
        {
            public static readonly GameEndingDef MainEnding = Make("MainEnding", true, "GAME_RESULT_WON");
            public static readonly GameEndingDef ObliterationEnding = Make("ObliterationEnding", false, "GAME_RESULT_UNKNOWN");
            public static readonly GameEndingDef StandardLoss = Make("StandardLoss", false, "GAME_RESULT_LOST");

            private static GameEndingDef Make(string name, bool isWin, string token)
            {
                var def = ScriptableObject.CreateInstance<GameEndingDef>();
                def.name = name;
                def.cachedName = name;
                def.isWin = isWin;
                def.endingTextToken = token;
                return def;
            }
        }
    }

    // The rules a run was started with (only the difficulty here).
    public partial class RuleBook
    {
        public DifficultyIndex difficulty = DifficultyIndex.Normal;
    }

    public partial class RunReport
    {
        public GameEndingDef gameEnding;
        public RuleBook ruleBook = new RuleBook();
        public float runStopwatchValue;
        public string[] playerBodyNames = new string[0];

        public static RunReport Generate(Run run, GameEndingDef gameEnding)
        {
            var report = new RunReport { gameEnding = gameEnding, runStopwatchValue = run ? run.time : 0f };
            report.ruleBook.difficulty = run ? run.selectedDifficulty : DifficultyIndex.Invalid;
            report.playerBodyNames = LocalUserManager.readOnlyLocalUsersList
                .Where(u => u.cachedBody).Select(u => u.cachedBody.name).ToArray();
            return report;
        }
    }

    // The current run: its difficulty, start and end. Ending it raises onClientGameOverGlobal.
    public partial class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }

        public static event Action<Run> onRunStartGlobal;
        public static event Action<Run> onRunDestroyGlobal;
        public static event Action<Run, RunReport> onClientGameOverGlobal;
        public static event Action<Run, GameEndingDef> onServerGameOver;

        public DifficultyIndex selectedDifficulty = DifficultyIndex.Normal;
        public RuleBook ruleBook = new RuleBook();
        public float startTime;
        public bool isGameOverServer { get; private set; }
        public GameEndingDef gameOverEnding { get; private set; }
        public RunReport runReport { get; private set; }

        public float time => Time.time - startTime;

        // Starts a new run (ends the previous one without a report).
        public static Run Begin(DifficultyIndex difficulty)
        {
            if (instance)
            {
                DestroyImmediate(instance.gameObject);
            }
            var run = new GameObject("Run").AddComponent<Run>();
            run.selectedDifficulty = difficulty;
            run.ruleBook.difficulty = difficulty;
            run.startTime = Time.time;
            instance = run;
            Debug.Log("[Run] Run started on " + Language.GetString(DifficultyCatalog.GetDifficultyDef(difficulty).nameToken));
            onRunStartGlobal?.Invoke(run);
            return run;
        }

        public void SetDifficulty(DifficultyIndex difficulty)
        {
            selectedDifficulty = difficulty;
            ruleBook.difficulty = difficulty;
        }

        // Ends the run with the given ending: the report goes to every game-over listener.
        public void BeginGameOver(GameEndingDef gameEndingDef)
        {
            if (isGameOverServer)
            {
                return;
            }
            isGameOverServer = true;
            gameOverEnding = gameEndingDef;
            foreach (LocalUser user in LocalUserManager.readOnlyLocalUsersList)
            {
                user.RefreshBody();
            }
            onServerGameOver?.Invoke(this, gameEndingDef);
            runReport = RunReport.Generate(this, gameEndingDef);
            Debug.Log("[Run] Game over: " + gameEndingDef.cachedName + " (" + (gameEndingDef.isWin ? "win" : "loss") + ") on " +
                Language.GetString(DifficultyCatalog.GetDifficultyDef(selectedDifficulty).nameToken));
            onClientGameOverGlobal?.Invoke(this, runReport);
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
            onRunDestroyGlobal?.Invoke(this);
        }
    }
}

namespace RoR2.Achievements
{
    // Base of every achievement: installed for a local user, tracks whether that user's body is the required one.
    public abstract partial class BaseAchievement
    {
        public LocalUser localUser;
        public UserAchievementManager owner;
        public AchievementDef achievementDef;
        public bool shouldGrant;
        public BodyIndex requiredBodyIndex = BodyIndex.None;
        private bool bodyRequirementMet;

        public UserProfile userProfile => localUser?.userProfile;

        public bool meetsBodyRequirement => requiredBodyIndex == BodyIndex.None ||
            (localUser != null && localUser.cachedBody && localUser.cachedBody.bodyIndex == requiredBodyIndex);

        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;

        public virtual void OnInstall()
        {
            requiredBodyIndex = LookUpRequiredBodyIndex();
            if (localUser != null)
            {
                localUser.onBodyChanged += UpdateBodyRequirement;
            }
            UpdateBodyRequirement();
        }

        public virtual void OnUninstall()
        {
            if (localUser != null)
            {
                localUser.onBodyChanged -= UpdateBodyRequirement;
            }
            if (bodyRequirementMet)
            {
                bodyRequirementMet = false;
                OnBodyRequirementBroken();
            }
        }

        public virtual void OnBodyRequirementMet()
        {
        }

        public virtual void OnBodyRequirementBroken()
        {
        }

        public void UpdateBodyRequirement()
        {
            bool met = requiredBodyIndex != BodyIndex.None && meetsBodyRequirement;
            if (met == bodyRequirementMet)
            {
                return;
            }
            bodyRequirementMet = met;
            if (met)
            {
                OnBodyRequirementMet();
            }
            else
            {
                OnBodyRequirementBroken();
            }
        }

        public void Grant()
        {
            if (shouldGrant)
            {
                return;
            }
            shouldGrant = true;
            // This stub grants at once. In the game, Grant only marks the achievement, and the
            // owning user manager grants it on its next update.
            owner?.GrantAchievement(achievementDef);
        }
    }
}
