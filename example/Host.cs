// The host's part (stand-in for the game's start-up and a player's input): loads the plug-in as the loader
// does, loads content, shows the character select screen, runs a run on flat ground and reads commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using EntityStates;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI;
using UnityEngine;

namespace SpartanExample
{
    public partial class Host
    {
        public const string SurvivorBodyName = "SpartanBody";
        private static Host instance;

        /// <summary>
        /// Receives the command echoes and results from Execute and RunScript. Start can replace it
        /// on any call, even after the host already exists.
        /// </summary>
        public TextWriter Output { get; set; } = Console.Out;
        public BaseUnityPlugin Plugin { get; private set; }
        public SurvivorDef Survivor { get; private set; }
        /// <summary>
        /// Starts empty, so CharacterSelectText lists no strips until Start replaces it with the
        /// strips rebuilt for the survivor.
        /// </summary>
        public List<CharacterSelectController.StripDisplayData> Strips { get; private set; } = new List<CharacterSelectController.StripDisplayData>();
        public Run Run => Run.instance;
        public CharacterMaster PlayerMaster { get; private set; }
        public PlayerCharacterMasterController PlayerController { get; private set; }
        /// <summary>
        /// Null before StartRun has made a master; otherwise it is whatever the master's GetBody
        /// returns.
        /// </summary>
        public CharacterBody Player => PlayerMaster ? PlayerMaster.GetBody() : null;
        public LocalUser LocalUser => LocalUserManager.GetFirstLocalUser();
        public GameObject Ground { get; private set; }

        // Loads the plug-in (once per process: from <example folder>/SpartanMod.dll unless a path is given),
        // loads all content and builds the character select strips for the Spartan.
        public static Host Start(string modPath = null, TextWriter output = null)
        {
            // Only the first call does the setup. Later calls can only swap the output writer, so
            // a different modPath passed later is ignored.
            if (instance == null)
            {
                var host = new Host();
                if (output != null)
                {
                    host.Output = output;
                }
                // AppContext.BaseDirectory is the folder of the running program, so by default the
                // plug-in is read from next to the executable.
                string path = modPath ?? Path.Combine(AppContext.BaseDirectory, "SpartanMod.dll");
                // The game is up before the loader starts plug-ins: its placeholder content exists first.
                GamePlaceholders.EnsureBuilt();
                host.Plugin = Chainloader.LoadPlugin(path);
                // Content is loaded after the plug-in, so the catalogs searched next can include
                // what the plug-in registered.
                ContentManager.LoadContent();
                // Gives null when no survivor's body prefab has this name. CharacterSelectText
                // then prints a line about the missing body instead of the screen.
                host.Survivor = SurvivorCatalog.allSurvivorDefs.FirstOrDefault(s => s.bodyPrefab && s.bodyPrefab.name == SurvivorBodyName);
                // The select screen is built only to compute the strips and is destroyed at once.
                // That way it is gone before the first ClearScene records which root objects
                // belong to start-up.
                var screen = new GameObject("CharacterSelect").AddComponent<CharacterSelectController>();
                host.Strips = screen.RebuildSkillStrips(host.Survivor);
                UnityEngine.Object.DestroyImmediate(screen.gameObject);
                // Stored only after every step succeeded. If a step throws, instance stays null
                // and the next Start runs the whole setup again.
                instance = host;
            }
            else if (output != null)
            {
                instance.Output = output;
            }
            return instance;
        }

        // The character select screen's text for the Spartan: name, subtitle, description and each strip.
        public string CharacterSelectText()
        {
            var text = new StringBuilder();
            text.AppendLine("=== Character select ===");
            if (!Survivor)
            {
                text.AppendLine("(no survivor with body " + SurvivorBodyName + ")");
                return text.ToString();
            }
            CharacterBody body = Survivor.bodyPrefab.GetComponent<CharacterBody>();
            // When the prefab has no CharacterBody, the subtitle is looked up with an empty token.
            text.AppendLine(Language.GetString(Survivor.displayNameToken) + " — " + Language.GetString(body ? body.subtitleNameToken : ""));
            text.AppendLine(Language.GetString(Survivor.descriptionToken));
            foreach (CharacterSelectController.StripDisplayData strip in Strips)
            {
                text.AppendLine();
                // A strip with no action name is labelled Passive, and a strip without an icon
                // shows "none".
                text.AppendLine("[" + (string.IsNullOrEmpty(strip.actionName) ? "Passive" : strip.actionName) + "] " + strip.titleString +
                    "  (icon: " + (strip.icon ? strip.icon.name : "none") + ")");
                text.AppendLine("  " + strip.descriptionString);
                if (!string.IsNullOrEmpty(strip.keywordString))
                {
                    // Carriage returns are removed so CRLF and LF text split the same way. The
                    // first keyword line follows "  keywords: " (twelve characters), and each
                    // later line is indented by twelve spaces to line up under it. Blank lines
                    // stay blank.
                    string[] lines = strip.keywordString.Replace("\r", "").Split('\n');
                    text.AppendLine("  keywords: " + lines[0]);
                    foreach (string line in lines.Skip(1))
                    {
                        text.AppendLine(line.Length == 0 ? "" : "            " + line);
                    }
                }
            }
            return text.ToString();
        }

        // A fresh scene: flat ground (top at y = 0), a run on the difficulty, the player's survivor at the origin.
        public CharacterBody StartRun(DifficultyIndex difficulty = DifficultyIndex.Normal, string bodyName = SurvivorBodyName)
        {
            // The first call only records the root objects that already exist and destroys
            // nothing. Each later call removes everything made since then, including the previous
            // ground and run.
            ClearScene();
            // The ground is made after ClearScene, so it is never among the recorded roots and is
            // destroyed by the next StartRun.
            Ground = GamePlaceholders.CreateGround();
            Run.Begin(difficulty);
            GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
            // An unknown body name throws after the scene was already cleared and a run begun, so
            // that run is left without a player.
            if (!bodyPrefab)
            {
                throw new InvalidOperationException("No body prefab named " + bodyName);
            }
            var masterObject = new GameObject("PlayerMaster");
            PlayerMaster = masterObject.AddComponent<CharacterMaster>();
            PlayerMaster.bodyPrefab = bodyPrefab;
            PlayerMaster.teamIndex = TeamIndex.Player;
            PlayerController = masterObject.AddComponent<PlayerCharacterMasterController>();
            // The controller and the local user are linked both ways, and RefreshBody below comes
            // after the body is spawned.
            PlayerController.localUser = LocalUser;
            LocalUser.SetMaster(PlayerMaster);
            // StandingPosition takes the body prefab and the origin and gives the point where that
            // body stands on the ground.
            CharacterBody player = PlayerMaster.SpawnBody(GamePlaceholders.StandingPosition(bodyPrefab, Vector3.zero), Quaternion.identity);
            PlayerController.SetAimDirection(Vector3.forward);
            LocalUser.RefreshBody();
            // Play until the spawn animation state is over and the player can act.
            EntityStateMachine bodyMachine = EntityStateMachine.FindByCustomName(player.gameObject, "Body");
            // Steps the engine at most 500 times. If the spawn state does not end by then, the
            // body is returned while still in it. When there is no machine named "Body", no steps
            // are taken.
            for (int i = 0; i < 500 && bodyMachine && !bodyMachine.IsInMainState(); i++)
            {
                Engine.Step();
            }
            return player;
        }

        // A new scene for a run: every active root object made since the first run started is destroyed (bodies,
        // masters, projectiles, effects, the previous run). Objects from start-up (the loader's object, the mod's
        // inactive prefab holders) stay, as objects kept between scenes do. Engine.Reset is not used: it would
        // also destroy those.
        public void ClearScene()
        {
            // The snapshot is taken once, on the first call, which returns without destroying
            // anything.
            if (persistentObjects == null)
            {
                persistentObjects = new HashSet<GameObject>(UnityEngine.Object.FindObjectsOfType<Transform>()
                    .Where(t => t.parent == null).Select(t => t.gameObject));
                return;
            }
            foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                // The root check skips an entry that became a destroyed object while the loop ran;
                // reading parent on such an entry would throw.
                if (root && root.parent == null && !persistentObjects.Contains(root.gameObject))
                {
                    UnityEngine.Object.DestroyImmediate(root.gameObject);
                }
            }
            Engine.FlushDestroyQueue();
        }

        /// <summary>
        /// Null until the first ClearScene. After that it is never refreshed, so roots made later
        /// are always treated as scene objects.
        /// </summary>
        private HashSet<GameObject> persistentObjects;

        // Spawns a master (default: the placeholder monster) whose body stands at the point.
        public CharacterMaster SpawnMaster(string masterName, TeamIndex team, Vector3 point)
        {
            GameObject prefab = MasterCatalog.FindMasterPrefab(masterName);
            if (!prefab)
            {
                throw new InvalidOperationException("No master prefab named " + masterName);
            }
            // The prefab's own master settings are kept; only the name and team are set here.
            CharacterMaster master = UnityEngine.Object.Instantiate(prefab).GetComponent<CharacterMaster>();
            // Unity adds "(Clone)" to instantiated names, so the prefab name is put back for the
            // status and spawn messages.
            master.name = prefab.name;
            master.teamIndex = team;
            master.SpawnBody(GamePlaceholders.StandingPosition(master.bodyPrefab, point), Quaternion.identity);
            return master;
        }

        // Spawns a body with a master but no AI (a target that stands still).
        public CharacterBody SpawnBody(string bodyName, TeamIndex team, Vector3 point)
        {
            GameObject prefab = BodyCatalog.FindBodyPrefab(bodyName);
            if (!prefab)
            {
                throw new InvalidOperationException("No body prefab named " + bodyName);
            }
            // Only a bare CharacterMaster is added on a new object. No AI is attached, so the body
            // stands where it spawned.
            var master = new GameObject(bodyName + "Master").AddComponent<CharacterMaster>();
            master.bodyPrefab = prefab;
            master.teamIndex = team;
            return master.SpawnBody(GamePlaceholders.StandingPosition(prefab, point), Quaternion.identity);
        }

        // Forgets every achievement, unlockable and coin the local user earned (tests).
        public void ResetProfile() => LocalUserManager.ResetProfile();

        public void SetDifficulty(DifficultyIndex difficulty)
        {
            // Does nothing when no run exists; Execute still reports the difficulty it was given.
            if (Run)
            {
                Run.SetDifficulty(difficulty);
            }
        }

        public void Aim(Vector3 point) => PlayerController.SetAimPoint(point);

        public void Press(SkillSlot slot) => PlayerController.SetSkillButton(slot, true);

        public void Release(SkillSlot slot) => PlayerController.SetSkillButton(slot, false);

        /// <summary>
        /// Moves the engine forward by the given seconds; held skill buttons stay pressed
        /// meanwhile.
        /// </summary>
        public void Wait(float seconds) => Engine.Advance(seconds);

        // Ends the run with the ending; returns what the local user has earned.
        public string EndRun(GameEndingDef ending)
        {
            if (!Run)
            {
                return "No run." + Environment.NewLine;
            }
            // A second end is refused, and the ending that already happened is reported instead.
            if (Run.isGameOverServer)
            {
                return "The run has already ended (" + Run.gameOverEnding.cachedName + ")." + Environment.NewLine;
            }
            Run.BeginGameOver(ending);
            // The profile is read after BeginGameOver, so the text shows what it holds once that
            // call returns.
            UserProfile profile = LocalUser.userProfile;
            var text = new StringBuilder();
            text.AppendLine("Run ended: " + ending.cachedName + " on " + DifficultyName(Run.selectedDifficulty));
            text.AppendLine("Achievements: " + (profile.achievementsList.Count == 0 ? "none" : string.Join(", ",
                profile.achievementsList.Select(a => a + " (" + Language.GetString(AchievementManager.GetAchievementDef(a)?.nameToken) + ")"))));
            text.AppendLine("Unlockables: " + (profile.unlockableNames.Count == 0 ? "none" : string.Join(", ", profile.unlockableNames)));
            text.AppendLine("Lunar coins: " + profile.coins);
            return text.ToString();
        }

        public static string DifficultyName(DifficultyIndex difficulty)
        {
            DifficultyDef def = DifficultyCatalog.GetDifficultyDef(difficulty);
            // Falls back to the enum name when the catalog has no def, for example an index no
            // difficulty was registered for.
            return def == null ? difficulty.ToString() : Language.GetString(def.nameToken);
        }

        // One line per living body: team, position, health, barrier, armor, buffs, skills, state machines.
        public string Status()
        {
            var text = new StringBuilder();
            text.AppendLine("t=" + F(Time.time) + "s, difficulty " + (Run ? DifficultyName(Run.selectedDifficulty) : "-"));
            // ToArray iterates over a copy, and the body check skips entries already destroyed.
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList.ToArray())
            {
                if (!body)
                {
                    continue;
                }
                HealthComponent health = body.healthComponent;
                var parts = new List<string>
                {
                    body.name + (body == Player ? " (player)" : ""),
                    "team " + (body.teamComponent ? body.teamComponent.teamIndex.ToString() : "?"),
                    "pos " + V(body.transform.position),
                    health ? "hp " + F(health.health) + "/" + F(health.fullHealth) + (health.alive ? "" : " DEAD") : "hp ?",
                    health ? "barrier " + F(health.barrier) : "barrier ?",
                    "armor " + F(body.armor),
                };
                // The stack count appears only above one, and time left only when positive. Two
                // stacks with 3.456 s left give "name x2 3.46s".
                var buffs = body.buffCounts.Select(b => b.Key.name + (b.Value > 1 ? " x" + b.Value : "") +
                    (body.GetBuffTimeLeft(b.Key) > 0f ? " " + F(body.GetBuffTimeLeft(b.Key)) + "s" : "")).ToList();
                parts.Add("buffs [" + string.Join(", ", buffs) + "]");
                SkillLocator skills = body.skillLocator;
                if (skills)
                {
                    // Empty slots are dropped by the Where, so a body with only a primary lists
                    // just that one.
                    var slots = new[] { ("primary", skills.primary), ("secondary", skills.secondary), ("utility", skills.utility), ("special", skills.special) };
                    parts.Add("skills [" + string.Join(", ", slots.Where(s => s.Item2).Select(s => s.Item1 + " " +
                        (s.Item2.skillDef ? s.Item2.skillDef.skillName : "?") + " " + s.Item2.stock + "/" + s.Item2.maxStock)) + "]");
                }
                parts.Add("states [" + string.Join(", ", body.GetComponents<EntityStateMachine>().Select(m => m.customName + ":" +
                    (m.state != null ? m.state.GetType().Name : "none"))) + "]");
                text.AppendLine(string.Join("; ", parts));
            }
            // Projectiles in flight or stuck (e.g. thrown spears).
            foreach (RoR2.Projectile.ProjectileController projectile in InstanceTracker.GetInstancesList<RoR2.Projectile.ProjectileController>().ToArray())
            {
                var stick = projectile ? projectile.GetComponent<RoR2.Projectile.ProjectileStickOnImpact>() : null;
                // A stuck projectile names the body it is in, or failing that the victim object's
                // name.
                if (projectile) text.AppendLine(projectile.name + "; owner " + (projectile.owner ? projectile.owner.name : "-") + "; pos " + V(projectile.transform.position) +
                    "; " + (stick && stick.stuck ? "stuck in " + (stick.stuckBody ? stick.stuckBody.name : stick.victim.name) : "flying"));
            }
            return text.ToString();
        }

        // Runs one command line; returns false for an unknown command or bad arguments.
        public bool Execute(string line)
        {
            line = line.Trim();
            // Blank lines and lines starting with # count as success and print nothing.
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return true;
            }
            // Splits on spaces and tabs. Runs of them give no empty words, so words[0] always
            // exists here.
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string command = words[0].ToLowerInvariant();
            try
            {
                switch (command)
                {
                    case "difficulty":
                        DifficultyIndex difficulty = ParseDifficulty(words[1]);
                        SetDifficulty(difficulty);
                        Output.WriteLine("Difficulty: " + DifficultyName(difficulty));
                        return true;
                    case "enemy":
                    case "ally":
                        // enemy and ally take x y z, then an optional master name as the fifth
                        // word.
                        string masterName = words.Length > 4 ? words[4] : GamePlaceholders.MonsterMasterName;
                        TeamIndex team = command == "enemy" ? TeamIndex.Monster : TeamIndex.Player;
                        CharacterMaster master = SpawnMaster(masterName, team, ParseVector(words, 1));
                        Output.WriteLine("Spawned " + master.GetBody().name + " (" + team + ") at " + V(master.GetBody().transform.position));
                        return true;
                    case "aim":
                        Aim(ParseVector(words, 1));
                        return true;
                    case "press":
                        Press(ParseSlot(words[1]));
                        return true;
                    case "release":
                        Release(ParseSlot(words[1]));
                        return true;
                    case "wait":
                        Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                        return true;
                    case "status":
                        Output.Write(Status());
                        return true;
                    case "end":
                        Output.Write(EndRun(ParseEnding(words[1])));
                        return true;
                    default:
                        Output.WriteLine("Unknown command: " + line);
                        return false;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is InvalidOperationException)
            {
                Output.WriteLine("Bad command '" + line + "': " + e.Message);
                return false;
            }
        }

        public void RunScript(TextReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Echoes only lines with a command. Execute's result is ignored, so a bad line
                // does not stop the script.
                if (!line.TrimStart().StartsWith("#") && line.Trim().Length > 0)
                {
                    Output.WriteLine("> " + line.Trim());
                }
                // The untrimmed line is passed on, and Execute trims it itself.
                Execute(line);
            }
        }

        public static DifficultyIndex ParseDifficulty(string word)
        {
            switch (word.ToLowerInvariant())
            {
                // Each difficulty accepts both its game name and a plain one, case-insensitively.
                case "drizzle": case "easy": return DifficultyIndex.Easy;
                case "rainstorm": case "normal": return DifficultyIndex.Normal;
                case "monsoon": case "hard": return DifficultyIndex.Hard;
                default: throw new FormatException("difficulty must be drizzle, rainstorm or monsoon");
            }
        }

        public static SkillSlot ParseSlot(string word)
        {
            switch (word.ToLowerInvariant())
            {
                case "primary": return SkillSlot.Primary;
                case "secondary": return SkillSlot.Secondary;
                case "utility": return SkillSlot.Utility;
                case "special": return SkillSlot.Special;
                default: throw new FormatException("slot must be primary, secondary, utility or special");
            }
        }

        public static GameEndingDef ParseEnding(string word)
        {
            switch (word.ToLowerInvariant())
            {
                case "win": return RoR2Content.GameEndings.MainEnding;
                case "lose": return RoR2Content.GameEndings.StandardLoss;
                case "obliterate": return RoR2Content.GameEndings.ObliterationEnding;
                default: throw new FormatException("ending must be win, lose or obliterate");
            }
        }

        /// <summary>
        /// Reads words start to start+2. Fewer words throw IndexOutOfRangeException and bad numbers
        /// throw FormatException, both of which Execute reports.
        /// </summary>
        private static Vector3 ParseVector(string[] words, int start) => new Vector3(
            float.Parse(words[start], CultureInfo.InvariantCulture),
            float.Parse(words[start + 1], CultureInfo.InvariantCulture),
            float.Parse(words[start + 2], CultureInfo.InvariantCulture));

        /// <summary>
        /// Rounds to at most two decimals without trailing zeros, so 3.456 prints 3.46 and 2 prints
        /// 2.
        /// </summary>
        private static string F(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

        private static string V(Vector3 v) => "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";
    }
}
