// A plain stand-in for Risk of Rain 2, written from CheepSave's calls. It is not the game: a small
// content set of its own, and runs, lobbies, players, bodies and allies in plain form, enough for the
// plug-in's code to run. Nothing is drawn or networked; NetworkServer.active and
// RoR2Application.isInSinglePlayer say what the host plays.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using RoR2.UI;
using RoR2.UI.MainMenu;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum SurvivorIndex { None = -1 }
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum KeyItemIndex { None = -1 }
    public enum ArtifactIndex { None = -1 }
    public enum GameModeIndex { Invalid = -1 }
    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard }
    public enum TeamIndex { None = -1, Neutral, Player, Monster }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier }
    public enum SceneType { Invalid, Menu, Stage, Intermission, TimedIntermission }

    internal static class Art
    {
        public static Texture2D Blank(string name) => new Texture2D(4, 4) { name = name };
        public static AssetReferenceT<Sprite> Ref(string name) => new AssetReferenceT<Sprite>(name);
    }

    public class SceneDef : ScriptableObject
    {
        public string cachedName;
        public SceneType sceneType;
        public string nameToken;
        public Texture previewTexture;
    }

    public static class SceneCatalog
    {
        internal static readonly SceneDef[] scenes =
        {
            Scene("golemplains", SceneType.Stage, "Titanic Plains"),
            Scene("blackbeach", SceneType.Stage, "Distant Roost"),
            Scene("goolake", SceneType.Stage, "Abandoned Aqueduct"),
            Scene("bazaar", SceneType.Intermission, "Hidden Realm: Bazaar Between Time"),
        };

        private static SceneDef Scene(string name, SceneType type, string title) => new SceneDef
        {
            name = name, cachedName = name, sceneType = type, previewTexture = Art.Blank(name),
            nameToken = Language.Add("MAP_" + name.ToUpperInvariant() + "_TITLE", title)
        };

        public static SceneDef GetSceneDefFromSceneName(string sceneName) => scenes.FirstOrDefault(s => s.cachedName == sceneName);
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
    }

    public static class BodyCatalog
    {
        private static int count;
        private static readonly List<GameObject> prefabs = new List<GameObject>
        {
            Body("CommandoBody", "Commando"), Body("HuntressBody", "Huntress"), Body("Drone1Body", "Gunner Drone"),
        };

        private static GameObject Body(string name, string title)
        {
            GameObject go = GameObject.Asset(name);
            CharacterBody body = go.AddComponent<CharacterBody>();
            body.bodyIndex = (BodyIndex)count++;
            body.baseNameToken = Language.Add(name.ToUpperInvariant() + "_NAME", title);
            body.portraitIcon = Art.Blank(name);
            return go;
        }

        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)prefabs.FindIndex(p => p.name == bodyName);
        public static BodyIndex FindBodyIndex(GameObject bodyObject) => bodyObject && bodyObject.GetComponent<CharacterBody>() is CharacterBody b ? b.bodyIndex : BodyIndex.None;
        public static GameObject GetBodyPrefab(BodyIndex i) => i >= 0 && (int)i < prefabs.Count ? prefabs[(int)i] : null;
        public static string GetBodyName(BodyIndex i) => GetBodyPrefab(i)?.name;
        public static CharacterBody GetBodyPrefabBodyComponent(BodyIndex i) => GetBodyPrefab(i)?.GetComponent<CharacterBody>();
    }

    public static class SurvivorCatalog
    {
        private static readonly SurvivorDef[] survivors =
        {
            new SurvivorDef { name = "Commando", bodyPrefab = BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex("CommandoBody")) },
            new SurvivorDef { name = "Huntress", bodyPrefab = BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex("HuntressBody")) },
        };

        public static SurvivorDef GetSurvivorDef(SurvivorIndex i) => i >= 0 && (int)i < survivors.Length ? survivors[(int)i] : null;
        public static SurvivorIndex GetSurvivorIndexFromBodyIndex(BodyIndex b) =>
            (SurvivorIndex)Array.FindIndex(survivors, s => BodyCatalog.FindBodyIndex(s.bodyPrefab) == b);
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex;
        public ItemTier tier;
        public bool hidden;
        public string nameToken;
        public Sprite pickupIconSprite;
        public AssetReferenceT<Sprite> pickupIconSpriteReference;
    }

    public class ItemTierDef : ScriptableObject
    {
        public Texture bgIconTexture;
    }

    public static class ItemCatalog
    {
        private static int count;
        private static readonly List<ItemDef> items = new List<ItemDef>
        {
            Item("Syringe", ItemTier.Tier1, "Soldier's Syringe"), Item("Hoof", ItemTier.Tier1, "Paul's Goat Hoof"),
            Item("Crowbar", ItemTier.Tier1, "Crowbar"), Item("Feather", ItemTier.Tier2, "Hopoo Feather"),
            Item("Behemoth", ItemTier.Tier3, "Brilliant Behemoth"), Item("LunarDagger", ItemTier.Lunar, "Shaped Glass"),
            Item("HealthDecay", ItemTier.NoTier, "Health Decay", true), Item("DrizzlePlayerHelper", ItemTier.NoTier, "Drizzle Helper", true),
        };

        private static ItemDef Item(string name, ItemTier tier, string title, bool hidden = false) => new ItemDef
        {
            name = name, itemIndex = (ItemIndex)count++, tier = tier, hidden = hidden,
            nameToken = Language.Add("ITEM_" + name.ToUpperInvariant() + "_NAME", title), pickupIconSpriteReference = Art.Ref(name)
        };

        public static int itemCount => items.Count;
        public static ItemDef GetItemDef(ItemIndex i) => i >= 0 && (int)i < items.Count ? items[(int)i] : null;
        public static ItemIndex FindItemIndex(string itemName) => (ItemIndex)items.FindIndex(d => d.name == itemName);
    }

    public static class ItemTierCatalog
    {
        private static readonly ItemTierDef[] tiers = Enumerable.Range(0, (int)ItemTier.NoTier)
            .Select(i => new ItemTierDef { name = (ItemTier)i + "Def", bgIconTexture = Art.Blank((ItemTier)i + "BG") }).ToArray();

        public static ItemTierDef GetItemTierDef(ItemTier tier) => tier < ItemTier.NoTier ? tiers[(int)tier] : null;
    }

    public class EquipmentDef : ScriptableObject
    {
        public bool isLunar;
        public string nameToken;
        public Sprite pickupIconSprite;
        public AssetReferenceT<Sprite> pickupIconSpriteReference;
    }

    public static class EquipmentCatalog
    {
        private static readonly EquipmentDef[] equipment =
        {
            Equipment("CommandMissile", "Disposable Missile Launcher", false), Equipment("Fruit", "Foreign Fruit", false),
            Equipment("Meteor", "Glowing Meteorite", true),
        };

        private static EquipmentDef Equipment(string name, string title, bool lunar) => new EquipmentDef
        {
            name = name, isLunar = lunar, pickupIconSpriteReference = Art.Ref(name),
            nameToken = Language.Add("EQUIPMENT_" + name.ToUpperInvariant() + "_NAME", title)
        };

        public static EquipmentDef GetEquipmentDef(EquipmentIndex i) => i >= 0 && (int)i < equipment.Length ? equipment[(int)i] : null;
        public static EquipmentIndex FindEquipmentIndex(string equipmentName) => (EquipmentIndex)Array.FindIndex(equipment, d => d.name == equipmentName);
    }

    public class KeyItemDef : ScriptableObject { }

    public static class KeyItemCatalog
    {
        private static readonly KeyItemDef[] keys = { new KeyItemDef { name = "TeleporterKey" } };
        public static KeyItemDef GetKeyItemDef(KeyItemIndex i) => i >= 0 && (int)i < keys.Length ? keys[(int)i] : null;
        public static KeyItemIndex FindKeyItemIndex(string keyName) => (KeyItemIndex)Array.FindIndex(keys, k => k.name == keyName);
    }

    public static class MasterCatalog
    {
        public struct MasterIndex
        {
            private readonly int i;
            public MasterIndex(int i) { this.i = i; }
            public static readonly MasterIndex none = new MasterIndex(-1);
            public static bool operator ==(MasterIndex a, MasterIndex b) => a.i == b.i;
            public static bool operator !=(MasterIndex a, MasterIndex b) => a.i != b.i;
            public override bool Equals(object o) => o is MasterIndex m && m.i == i;
            public override int GetHashCode() => i;
            internal int value => i;
        }

        private static readonly GameObject[] masters = { Master("Drone1Master", "Drone1Body", 0), Master("Drone2Master", "Drone1Body", 1) };

        private static GameObject Master(string name, string body, int index)
        {
            GameObject go = GameObject.Asset(name);
            CharacterMaster m = go.AddComponent<CharacterMaster>();
            m.bodyPrefab = BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex(body));
            m.masterIndex = new MasterIndex(index);
            return go;
        }

        public static MasterIndex FindMasterIndex(string masterName) => new MasterIndex(Array.FindIndex(masters, m => m.name == masterName));
        public static MasterIndex FindMasterIndex(GameObject masterObject) => masterObject && masterObject.GetComponent<CharacterMaster>() is CharacterMaster m ? m.masterIndex : MasterIndex.none;
        public static GameObject GetMasterPrefab(MasterIndex i) => i.value >= 0 && i.value < masters.Length ? masters[i.value] : null;
        public static string GetMasterName(MasterIndex i) => GetMasterPrefab(i)?.name;
    }

    public class DifficultyDef
    {
        public string nameToken;
        public Color color;
        public float scalingValue;
        private Sprite icon;
        public Sprite GetIconSprite() => icon ? icon : icon = Sprite.Create(Art.Blank(nameToken), new Rect(0, 0, 4, 4), Vector2.zero, 100, 0, SpriteMeshType.FullRect, new Vector4());
    }

    public static class DifficultyCatalog
    {
        private static readonly DifficultyDef[] defs =
        {
            new DifficultyDef { nameToken = Language.Add("DIFFICULTY_EASY_NAME", "Drizzle"), scalingValue = 1, color = new Color(0.6f, 0.8f, 0.9f) },
            new DifficultyDef { nameToken = Language.Add("DIFFICULTY_NORMAL_NAME", "Rainstorm"), scalingValue = 2, color = new Color(0.9f, 0.8f, 0.5f) },
            new DifficultyDef { nameToken = Language.Add("DIFFICULTY_HARD_NAME", "Monsoon"), scalingValue = 3, color = new Color(0.8f, 0.3f, 0.3f) },
        };

        public static DifficultyDef GetDifficultyDef(DifficultyIndex i) => i >= 0 && (int)i < defs.Length ? defs[(int)i] : null;
    }

    public class ArtifactDef : ScriptableObject
    {
        public string nameToken;
        public Sprite smallIconSelectedSprite;
        public AssetReferenceT<Sprite> smallIconSelectedReference;
    }

    public static class ArtifactCatalog
    {
        internal static readonly ArtifactDef[] artifacts =
        {
            new ArtifactDef { name = "Command", nameToken = Language.Add("ARTIFACT_COMMAND_NAME", "Artifact of Command"), smallIconSelectedReference = Art.Ref("Command") },
            new ArtifactDef { name = "Sacrifice", nameToken = Language.Add("ARTIFACT_SACRIFICE_NAME", "Artifact of Sacrifice"), smallIconSelectedReference = Art.Ref("Sacrifice") },
        };

        public static ArtifactDef GetArtifactDef(ArtifactIndex i) => i >= 0 && (int)i < artifacts.Length ? artifacts[(int)i] : null;
    }

    public class RuleDef
    {
        public string globalName;
        public int globalIndex;
        public readonly List<RuleChoiceDef> choices = new List<RuleChoiceDef>();
        public int defaultChoiceIndex;
    }

    public class RuleChoiceDef
    {
        public string globalName;
        public int globalIndex;
        public RuleDef ruleDef;
        public DifficultyIndex difficultyIndex = DifficultyIndex.Invalid;
        public ArtifactIndex artifactIndex = ArtifactIndex.None;
    }

    // Rules: the difficulty, then an Off/On rule for each artifact.
    public static class RuleCatalog
    {
        private static readonly List<RuleDef> rules = new List<RuleDef>();
        private static readonly List<RuleChoiceDef> choices = new List<RuleChoiceDef>();

        static RuleCatalog()
        {
            RuleDef difficulty = Rule("Difficulty", 1);
            foreach (DifficultyIndex d in new[] { DifficultyIndex.Easy, DifficultyIndex.Normal, DifficultyIndex.Hard })
                Choice(difficulty, d.ToString()).difficultyIndex = d;
            foreach (ArtifactDef a in ArtifactCatalog.artifacts)
            {
                RuleDef rule = Rule("Artifacts." + a.name, 0);
                Choice(rule, "Off");
                Choice(rule, "On").artifactIndex = (ArtifactIndex)Array.IndexOf(ArtifactCatalog.artifacts, a);
            }
        }

        private static RuleDef Rule(string name, int defaultChoice)
        {
            RuleDef r = new RuleDef { globalName = name, globalIndex = rules.Count, defaultChoiceIndex = defaultChoice };
            rules.Add(r);
            return r;
        }

        private static RuleChoiceDef Choice(RuleDef rule, string local)
        {
            RuleChoiceDef c = new RuleChoiceDef { globalName = rule.globalName + "." + local, globalIndex = choices.Count, ruleDef = rule };
            rule.choices.Add(c);
            choices.Add(c);
            return c;
        }

        public static int ruleCount => rules.Count;
        internal static RuleDef GetRuleDef(int i) => rules[i];
        internal static RuleChoiceDef GetChoiceDef(int i) => i >= 0 && i < choices.Count ? choices[i] : null;
        public static RuleChoiceDef FindChoiceDef(string globalName) => choices.Find(c => c.globalName == globalName);
    }

    public class RuleBook
    {
        private readonly RuleChoiceDef[] values = new RuleChoiceDef[RuleCatalog.ruleCount];

        public RuleBook()
        {
            for (int i = 0; i < values.Length; i++) { RuleDef r = RuleCatalog.GetRuleDef(i); values[i] = r.choices[r.defaultChoiceIndex]; }
        }

        public RuleChoiceDef GetRuleChoice(int ruleIndex) => values[ruleIndex];
        public void ApplyChoice(RuleChoiceDef choice) => values[choice.ruleDef.globalIndex] = choice;
        public void Copy(RuleBook src) => Array.Copy(src.values, values, values.Length);
    }

    public class GameEndingDef : ScriptableObject
    {
        public bool isWin;
        public string cachedName;
    }

    public static class RoR2Content
    {
        public static class Items
        {
            public static ItemDef HealthDecay => ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex("HealthDecay"));
        }

        public static class GameEndings
        {
            public static readonly GameEndingDef StandardLoss = new GameEndingDef { name = "StandardLoss", cachedName = "StandardLoss" };
            public static readonly GameEndingDef MainEnding = new GameEndingDef { name = "MainEnding", cachedName = "MainEnding", isWin = true };
        }
    }

    public static class GameModeCatalog
    {
        private static readonly Run[] modes = { Mode<Run>("ClassicRun", "Classic"), Mode<EclipseRun>("EclipseRun", "Eclipse") };

        private static Run Mode<T>(string name, string title) where T : Run
        {
            T run = GameObject.Asset(name).AddComponent<T>();
            run.nameToken = Language.Add("GAMEMODE_" + name.ToUpperInvariant() + "_NAME", title);
            return run;
        }

        public static string GetGameModeName(GameModeIndex i) => GetGameModePrefabComponent(i)?.name;
        public static GameModeIndex FindGameModeIndex(string name) => (GameModeIndex)Array.FindIndex(modes, m => m.name == name);
        public static Run FindGameModePrefabComponent(string name) => GetGameModePrefabComponent(FindGameModeIndex(name));
        public static Run GetGameModePrefabComponent(GameModeIndex i) => i >= 0 && (int)i < modes.Length ? modes[(int)i] : null;
    }

    public class Language
    {
        private static readonly Dictionary<string, string> english = new Dictionary<string, string> { ["INPUT_GAMEPAD_UNBOUND"] = "Unbound" };
        private static Language current = new Language("en");

        // The content's names come in as its catalogs are made.
        static Language()
        {
            foreach (Type t in new[] { typeof(SceneCatalog), typeof(BodyCatalog), typeof(ItemCatalog), typeof(EquipmentCatalog),
                typeof(DifficultyCatalog), typeof(ArtifactCatalog), typeof(GameModeCatalog) })
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
        }

        internal static string Add(string token, string text) { english[token] = text; return token; }

        public readonly string name;
        private Language(string name) { this.name = name; }

        public static string currentLanguageName => current.name;
        /// <summary>
        /// Any name is taken, and every language here still gives the English text; the game loads
        /// each language's own strings.
        /// </summary>
        public static void SetCurrentLanguage(string languageName) => current = new Language(languageName);   // the host's choice
        public static string GetString(string token) => current.GetLocalizedStringByToken(token);

        // The stand-in's content has English names only; an unknown token comes back as it is.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetLocalizedStringByToken(string token) => english.TryGetValue(token, out string s) ? s : token;
    }

    public static class Chat
    {
        private static readonly List<string> log = new List<string>();
        public static readonly ReadOnlyCollection<string> readOnlyLog = log.AsReadOnly();
        /// <summary>
        /// Messages pile up without limit here; the game's chat keeps only the newest ones, up to a
        /// cap set by a console variable, and tells its listeners when the log changes.
        /// </summary>
        public static void AddMessage(string message) => log.Add(message);
    }

    public static class Util
    {
        // No sound here.
        public static uint PlaySound(string soundString, GameObject gameObject) => 0;
    }

    public class RoR2Application : MonoBehaviour
    {
        private static RoR2Application single;
        public static RoR2Application instance => single ? single : single = new GameObject("RoR2Application").AddComponent<RoR2Application>();
        public static bool isInSinglePlayer { get; set; }   // set by the host, or by the console's host command
    }

    // Runs "a; b" lines: transition_command "...", gamemode <name>, host <0 solo | 1 multiplayer>.
    public class Console : MonoBehaviour
    {
        private static Console single;
        public static Console instance => single ? single : single = new GameObject("Console").AddComponent<Console>();
        public readonly List<string> submitted = new List<string>();

        /// <summary>
        /// recordSubmit is ignored here; the game uses it to echo the line and add it to the
        /// console's history.
        /// </summary>
        public void SubmitCmd(NetworkUser sender, string cmd, bool recordSubmit = false)
        {
            submitted.Add(cmd);
            Execute(cmd);
        }

        private static void Execute(string line)
        {
            List<string> words = new List<string>();
            string word = "";
            bool quoted = false;
            foreach (char ch in line + ";")
            {
                if (ch == '"') { quoted = !quoted; continue; }
                if (!quoted && (ch == ' ' || ch == ';'))
                {
                    if (word.Length > 0) words.Add(word);
                    word = "";
                    if (ch == ';' && words.Count > 0) { Command(words); words = new List<string>(); }
                    continue;
                }
                word += ch;
            }
        }

        private static void Command(List<string> w)
        {
            string arg = w.Count > 1 ? w[1] : "";
            switch (w[0])
            {
                case "transition_command": Execute(arg); break;
                case "gamemode": PreGameController.gameModeSetting = GameModeCatalog.FindGameModeIndex(arg); break;
                case "host": PreGameController.OpenLobby(arg == "0"); break;
                // An unknown command throws here, whereas the game's console only logs that the
                // command is not recognised.
                default: throw new ArgumentException("Unknown console command " + w[0]);
            }
        }
    }

    public class ConsoleFunctions : MonoBehaviour
    {
        public void SubmitCmd(string cmd) => Console.instance.SubmitCmd(null, cmd);
    }

    public class DelayedEvent : MonoBehaviour
    {
        /// <summary>
        /// Nothing is ever invoked here; the game's DelayedEvent runs its UnityEvent once the timer
        /// has elapsed.
        /// </summary>
        public void CallDelayed(float timer) { }   // the title screen's fade: nothing to show here
    }

    public struct NetworkUserId
    {
        public ulong value;
        public string strValue;
        public byte subId;
    }

    public class NetworkUser : NetworkBehaviour
    {
        private static readonly List<NetworkUser> list = new List<NetworkUser>();
        public static readonly ReadOnlyCollection<NetworkUser> readOnlyInstancesList = list.AsReadOnly();

        public NetworkUserId id;
        public string userName = "";
        public BodyIndex bodyIndexPreference = BodyIndex.None;

        private void Awake() => list.Add(this);
        private void OnDestroy() => list.Remove(this);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetBodyPreference(BodyIndex newBodyIndexPreference) { bodyIndexPreference = newBodyIndexPreference; }
    }

    public class PreGameController : NetworkBehaviour
    {
        public static PreGameController instance { get; private set; }
        internal static GameModeIndex gameModeSetting;

        public GameModeIndex gameModeIndex;
        public ulong runSeed;
        private readonly RuleBook ruleBook = new RuleBook();
        public RuleBook readOnlyRuleBook => ruleBook;

        private void Awake()
        {
            instance = this;
            gameModeIndex = gameModeSetting;
            runSeed = (ulong)DateTime.UtcNow.Ticks;
        }

        private void OnDestroy() { if (instance == this) instance = null; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDisable() { }

        public bool ApplyChoice(int choiceIndex)
        {
            RuleChoiceDef c = RuleCatalog.GetChoiceDef(choiceIndex);
            if (c == null || ruleBook.GetRuleChoice(c.ruleDef.globalIndex) == c) return false;
            ruleBook.ApplyChoice(c);
            return true;
        }

        public void RecalculateModifierAvailability() { }   // every choice is always available here

        // The title menu gives way to a lobby; the local player joins it.
        internal static void OpenLobby(bool singlePlayer)
        {
            RoR2Application.isInSinglePlayer = singlePlayer;
            NetworkServer.active = true;
            if (MainMenuController.instance) Destroy(MainMenuController.instance.gameObject);
            if (NetworkUser.readOnlyInstancesList.Count == 0)
            {
                NetworkUser local = new GameObject("NetworkUser").AddComponent<NetworkUser>();
                local.id = new NetworkUserId { value = 76561198000000001 };
                local.userName = "Player";
            }
            new GameObject("PreGameController").AddComponent<PreGameController>();
            new GameObject("CharacterSelect", typeof(RectTransform)).AddComponent<CharacterSelectController>();
        }

        // Host: the lobby's start button. The run takes the lobby's mode, rules and seed; the lobby closes.
        public Run StartRun()
        {
            Run prefab = GameModeCatalog.GetGameModePrefabComponent(gameModeIndex);
            Run run = (Run)new GameObject(prefab.name).AddComponent(prefab.GetType());
            run.gameModeIndex = gameModeIndex;
            run.nameToken = prefab.nameToken;
            run.seed = runSeed;
            run.SetRuleBook(ruleBook);
            Destroy(gameObject);
            foreach (CharacterSelectController c in FindObjectsOfType<CharacterSelectController>()) Destroy(c.gameObject);
            return run;
        }
    }

    public class Xoroshiro128Plus
    {
        private ulong state0, state1;

        public Xoroshiro128Plus(ulong seed)
        {
            state0 = SplitMix(ref seed);
            state1 = SplitMix(ref seed);
        }

        private static ulong SplitMix(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EB;
            return z ^ (z >> 31);
        }

        public ulong nextUlong
        {
            get
            {
                ulong s0 = state0, s1 = state1, result = s0 + s1;
                s1 ^= s0;
                state0 = (s0 << 55 | s0 >> 9) ^ s1 ^ (s1 << 14);
                state1 = s1 << 36 | s1 >> 28;
                return result;
            }
        }

        public int RangeInt(int minInclusive, int maxExclusive) => minInclusive + (int)(nextUlong % (ulong)(maxExclusive - minInclusive));
    }

    public class Run : NetworkBehaviour
    {
        public static Run instance { get; private set; }
        public static event Action<Run, PlayerCharacterMasterController> onPlayerFirstCreatedServer;
        public static event Action<Run> onRunDestroyGlobal;
        public static event Action<Run, GameEndingDef> onServerGameOver;

        public string nameToken;
        public GameModeIndex gameModeIndex;
        public ulong seed;
        public SceneDef nextStageScene;
        public int shopPortalCount;
        public float difficultyCoefficient = 1f;
        public Xoroshiro128Plus runRNG, loopRngGenerator, nextStageRng, rerollStageRng, stageRngGenerator, stageRng,
            bossRewardRng, treasureRng, spawnRng, randomSurvivorOnRespawnRng;

        private readonly HashSet<string> eventFlags = new HashSet<string>();
        private readonly RuleBook ruleBookBuffer = new RuleBook();
        private int _stageClearCount, _loopClearCount, _stageClearCountAtLoopStart;
        private float runStopwatch;

        public RuleBook ruleBook => ruleBookBuffer;
        public int stageClearCount => _stageClearCount;
        public int NetworkstageClearCount { get => _stageClearCount; set => _stageClearCount = value; }
        public int loopClearCount => _loopClearCount;
        public int Network_loopClearCount { get => _loopClearCount; set => _loopClearCount = value; }
        public int NetworkstageClearCountAtLoopStart { get => _stageClearCountAtLoopStart; set => _stageClearCountAtLoopStart = value; }

        public void SetRuleBook(RuleBook src) => ruleBookBuffer.Copy(src);
        public float GetRunStopwatch() => runStopwatch;
        public void SetRunStopwatch(float t) => runStopwatch = t;
        public bool GetEventFlag(string name) => eventFlags.Contains(name);
        public void SetEventFlag(string name) => eventFlags.Add(name);

        public void RecalculateDifficultyCoefficent()
        {
            float scaling = 2;
            for (int i = 0; i < RuleCatalog.ruleCount; i++)
                if (DifficultyCatalog.GetDifficultyDef(ruleBook.GetRuleChoice(i).difficultyIndex) is DifficultyDef d) scaling = d.scalingValue;
            // This matches the game's coefficient for a single player only. The game also
            // multiplies in a factor for the number of players, both in the base term and in the
            // time term.
            difficultyCoefficient = (1 + 0.0506f * scaling * runStopwatch / 60f) * (float)Math.Pow(1.15, stageClearCount);
        }

        private void Awake() => instance = this;

        private void OnDestroy()
        {
            if (instance == this) instance = null;
            onRunDestroyGlobal?.Invoke(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Start()
        {
            if (!NetworkServer.active) return;
            runRNG = new Xoroshiro128Plus(seed);
            loopRngGenerator = new Xoroshiro128Plus(runRNG.nextUlong);
            nextStageRng = new Xoroshiro128Plus(runRNG.nextUlong);
            rerollStageRng = new Xoroshiro128Plus(runRNG.nextUlong);
            stageRngGenerator = new Xoroshiro128Plus(runRNG.nextUlong);
            stageRng = new Xoroshiro128Plus(stageRngGenerator.nextUlong);
            bossRewardRng = new Xoroshiro128Plus(stageRng.nextUlong);
            treasureRng = new Xoroshiro128Plus(stageRng.nextUlong);
            spawnRng = new Xoroshiro128Plus(stageRng.nextUlong);
            randomSurvivorOnRespawnRng = new Xoroshiro128Plus(runRNG.nextUlong);
            eventFlags.Add("NoFirstStageCleared");
            gameObject.AddComponent<TeamManager>();
            PickNextStageScene();
            OnLoopBeginServer();
            foreach (NetworkUser user in NetworkUser.readOnlyInstancesList)
            {
                GameObject go = new GameObject("PlayerMaster");
                CharacterMaster master = go.AddComponent<CharacterMaster>();
                go.AddComponent<Inventory>();
                PlayerCharacterMasterController pc = go.AddComponent<PlayerCharacterMasterController>();
                pc.networkUser = user;
                master.bodyPrefab = BodyCatalog.GetBodyPrefab(user.bodyIndexPreference) ?? BodyCatalog.GetBodyPrefab(0);
                onPlayerFirstCreatedServer?.Invoke(this, pc);
            }
            ServerGiveRebirthItems();
            Stage.Begin(nextStageScene);
        }

        // A stage scene, drawn with nextStageRng.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PickNextStageScene()
        {
            SceneDef[] stages = SceneCatalog.scenes.Where(s => s.sceneType == SceneType.Stage).ToArray();
            nextStageScene = stages[nextStageRng.RangeInt(0, stages.Length)];
        }

        // A new loop begins: it says so in the chat.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnLoopBeginServer()
        {
            _stageClearCountAtLoopStart = stageClearCount;
            Chat.AddMessage("The loop begins anew.");
        }

        // Each player gets the item a past run left at the rebirth shrine: a common one, drawn with runRNG.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ServerGiveRebirthItems()
        {
            foreach (PlayerCharacterMasterController pc in PlayerCharacterMasterController.instances)
                pc.master.inventory.GiveItemPermanent((ItemIndex)runRNG.RangeInt(0, 3), 1);
        }

        // Host: the teleporter is done. A cleared stage counts; after five stages a loop ends.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AdvanceStage(SceneDef nextScene)
        {
            if (Stage.instance && Stage.instance.sceneDef.sceneType == SceneType.Stage)
            {
                _stageClearCount++;
                if (stageClearCount - _stageClearCountAtLoopStart >= 5) { _loopClearCount++; OnLoopBeginServer(); }
            }
            Stage.Begin(nextScene);
        }

        // Host: the team died, or won.
        public void BeginGameOver(GameEndingDef gameEndingDef) => onServerGameOver?.Invoke(this, gameEndingDef);

        /// <summary>
        /// The clock runs on unscaled time in every stage, bazaar included, so it keeps counting
        /// while paused. In the game the run timer stops when the game is paused and in hidden
        /// realms such as the bazaar.
        /// </summary>
        private void Update() { if (Stage.instance) runStopwatch += Time.unscaledDeltaTime; }
    }

    public class EclipseRun : Run { }

    // The stage being played. On its first frame every master gets its body; a player's is the one picked.
    public class Stage : MonoBehaviour
    {
        public static Stage instance { get; private set; }
        public SceneDef sceneDef;

        internal static void Begin(SceneDef scene)
        {
            if (instance) Destroy(instance.gameObject);
            foreach (CharacterBody b in FindObjectsOfType<CharacterBody>()) Destroy(b.gameObject);
            new GameObject(scene.cachedName).AddComponent<Stage>().sceneDef = scene;
        }

        private void Awake() => instance = this;
        private void OnDestroy() { if (instance == this) instance = null; }

        private void Start()
        {
            foreach (CharacterMaster m in FindObjectsOfType<CharacterMaster>())
            {
                NetworkUser user = m.playerCharacterMasterController ? m.playerCharacterMasterController.networkUser : null;
                if (user && BodyCatalog.GetBodyPrefab(user.bodyIndexPreference) is GameObject picked) m.bodyPrefab = picked;
                if (m.bodyPrefab) m.SpawnBody(new Vector3(), Quaternion.identity);
            }
        }
    }

    public class TeamManager : NetworkBehaviour
    {
        public static TeamManager instance { get; private set; }
        private readonly ulong[] experience = new ulong[3];

        private void Awake() => instance = this;
        private void OnDestroy() { if (instance == this) instance = null; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Start() { }

        public ulong GetTeamExperience(TeamIndex team) => experience[(int)team];
        public void GiveTeamExperience(TeamIndex team, ulong amount) => experience[(int)team] += amount;

        public uint GetTeamLevel(TeamIndex team)
        {
            uint level = 1;
            while (level < 99 && experience[(int)team] >= 20 * (Math.Pow(1.55, level) - 1) / 0.55) level++;
            return level;
        }
    }

    public class PlayerCharacterMasterController : MonoBehaviour
    {
        private static readonly List<PlayerCharacterMasterController> list = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = list.AsReadOnly();

        public NetworkUser networkUser;
        public CharacterMaster master => GetComponent<CharacterMaster>();
        public string GetDisplayName() => networkUser ? networkUser.userName : "";

        private void Awake() => list.Add(this);
        private void OnDestroy() => list.Remove(this);
    }

    public class CharacterMaster : NetworkBehaviour
    {
        public GameObject bodyPrefab;
        public uint money, voidCoins;
        internal MasterCatalog.MasterIndex masterIndex = MasterCatalog.MasterIndex.none;
        private CharacterBody body;

        public Inventory inventory => GetComponent<Inventory>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
        public CharacterBody GetBody() => body ? body : null;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            CharacterBody prefab = bodyPrefab.GetComponent<CharacterBody>();
            body = new GameObject(bodyPrefab.name).AddComponent<CharacterBody>();
            body.bodyIndex = prefab.bodyIndex;
            body.baseNameToken = prefab.baseNameToken;
            body.portraitIcon = prefab.portraitIcon;
            body.master = this;
            body.footPosition = position;
            return body;
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        public static event Action<CharacterBody> onBodyStartGlobal;
        public BodyIndex bodyIndex;
        public string baseNameToken;
        public Texture portraitIcon;
        public CharacterMaster master;
        public Vector3 footPosition;

        private void Start() => onBodyStartGlobal?.Invoke(this);
    }

    public struct EquipmentState
    {
        public EquipmentIndex equipmentIndex;
        public EquipmentState(EquipmentIndex index) { equipmentIndex = index; }
    }

    public class Inventory : NetworkBehaviour
    {
        private readonly int[] permanent = new int[ItemCatalog.itemCount], temp = new int[ItemCatalog.itemCount];
        private readonly List<List<EquipmentState>> equipment = new List<List<EquipmentState>> { new List<EquipmentState>() };
        public byte activeEquipmentSlot { get; private set; }
        public uint infusionBonus { get; private set; }
        public KeyItemIndex keyItemIndex { get; private set; } = KeyItemIndex.None;
        public float beadAppliedHealth, beadAppliedShield, beadAppliedRegen, beadAppliedDamage;

        public int GetItemCountPermanent(ItemIndex i) => permanent[(int)i];
        public int GetItemCountPermanent(ItemDef def) => def ? permanent[(int)def.itemIndex] : 0;
        public int GetItemCountTemp(ItemIndex i) => temp[(int)i];
        public void GiveItemPermanent(ItemIndex i, int count = 1) => permanent[(int)i] += count;
        public void RemoveItemPermanent(ItemIndex i, int count = 1) => permanent[(int)i] = Math.Max(0, permanent[(int)i] - count);
        public void GiveItemTemp(ItemIndex i, int count = 1) => temp[(int)i] += count;

        public uint GetEquipmentSlotCount() => (uint)equipment.Count;
        public uint GetEquipmentSetCount() => (uint)Math.Max(1, equipment.Max(s => s.Count));

        public EquipmentState GetEquipment(uint slot, uint set) =>
            slot < equipment.Count && set < equipment[(int)slot].Count ? equipment[(int)slot][(int)set] : new EquipmentState(EquipmentIndex.None);

        public void SetEquipmentIndexForSlot(EquipmentIndex index, uint slot, uint set)
        {
            while (equipment.Count <= slot) equipment.Add(new List<EquipmentState>());
            while (equipment[(int)slot].Count <= set) equipment[(int)slot].Add(new EquipmentState(EquipmentIndex.None));
            equipment[(int)slot][(int)set] = new EquipmentState(index);
        }

        public void SetActiveEquipmentSlot(byte slot) => activeEquipmentSlot = slot;
        public void AddInfusionBonus(uint value) => infusionBonus += value;
        public void SetKeyItem(KeyItemIndex index) => keyItemIndex = index;
    }

    public class MinionOwnership : NetworkBehaviour
    {
        public CharacterMaster ownerMaster { get; private set; }
        private MinionGroup group;

        public void SetOwner(CharacterMaster owner)
        {
            group?.Remove(this);
            ownerMaster = owner;
            group = owner ? MinionGroup.Join(owner.netId, this) : null;
        }

        private void OnDestroy() => group?.Remove(this);

        public class MinionGroup
        {
            private static readonly List<MinionGroup> groups = new List<MinionGroup>();
            private NetworkInstanceId ownerId;
            public MinionOwnership[] members = new MinionOwnership[4];
            public int memberCount;

            public static MinionGroup FindGroup(NetworkInstanceId ownerId) => groups.Find(g => g.ownerId.Value == ownerId.Value);

            internal static MinionGroup Join(NetworkInstanceId ownerId, MinionOwnership m)
            {
                MinionGroup g = FindGroup(ownerId);
                if (g == null) groups.Add(g = new MinionGroup { ownerId = ownerId });
                if (g.memberCount == g.members.Length) Array.Resize(ref g.members, g.memberCount * 2);
                g.members[g.memberCount++] = m;
                return g;
            }

            internal void Remove(MinionOwnership m)
            {
                int i = Array.IndexOf(members, m, 0, memberCount);
                if (i < 0) return;
                Array.Copy(members, i + 1, members, i, memberCount - i - 1);
                members[--memberCount] = null;
            }
        }
    }

    public class Deployable : MonoBehaviour { }
    public class MasterSuicideOnTimer : MonoBehaviour { }
    public class DevotedLemurianController : MonoBehaviour { }

    // Makes a master from the prefab, owned by the summoner's master, and gives it its body.
    public class MasterSummon
    {
        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject summonerBodyObject;
        /// <summary>
        /// ignoreTeamMemberLimit is never read here, so a summon always succeeds on the server. In
        /// the game, when it is false, a summon beyond the team's member limit returns null.
        /// </summary>
        public bool ignoreTeamMemberLimit;

        public CharacterMaster Perform()
        {
            if (!NetworkServer.active || !masterPrefab) return null;
            CharacterMaster prefab = masterPrefab.GetComponent<CharacterMaster>();
            GameObject go = new GameObject(masterPrefab.name);
            CharacterMaster m = go.AddComponent<CharacterMaster>();
            go.AddComponent<Inventory>();
            m.bodyPrefab = prefab.bodyPrefab;
            m.masterIndex = prefab.masterIndex;
            CharacterBody owner = summonerBodyObject ? summonerBodyObject.GetComponent<CharacterBody>() : null;
            if (owner && owner.master) go.AddComponent<MinionOwnership>().SetOwner(owner.master);
            m.SpawnBody(position, rotation);
            return m;
        }
    }
}

namespace RoR2.ExpansionManagement
{
    public class ExpansionDef : ScriptableObject { }
}

namespace RoR2.UI
{
    public class MPEventSystem : EventSystem
    {
        public enum InputSource { MouseAndKeyboard, Gamepad }
        private static readonly List<MPEventSystem> list = new List<MPEventSystem>();
        public static readonly ReadOnlyCollection<MPEventSystem> readOnlyInstancesList = list.AsReadOnly();

        public InputSource currentInputSource;   // set by the host
        public Rewired.Player player = new Rewired.Player();

        private void Awake() => list.Add(this);
        private void OnDestroy() => list.Remove(this);
    }

    public static class MPEventSystemManager
    {
        public static MPEventSystem primaryEventSystem => MPEventSystem.readOnlyInstancesList.FirstOrDefault();
    }

    // Glyphs of one pad, "Xbox Controller", by element id; the UI actions are bound to its elements.
    public static class Glyphs
    {
        public struct GlyphKey
        {
            public string deviceName;
            public int elementId;
        }

        private static readonly string[] names = { "A", "B", "X", "Y", "LB", "RB", "LT", "RT" };
        private static readonly Dictionary<GlyphKey, string> glyphMap =
            names.Select((n, i) => i).ToDictionary(i => new GlyphKey { deviceName = "Xbox Controller", elementId = i }, i => "<sprite name=\"" + names[i] + "\">");
        private static readonly Dictionary<string, int> binding = new Dictionary<string, int>
        {
            ["UISubmit"] = 0, ["UICancel"] = 1, ["UISubmitAlt"] = 4, ["UITabLeft"] = 6, ["UITabRight"] = 7,
        };

        public static string GetGlyphString(MPEventSystem eventSystem, string actionName, Rewired.AxisRange axisRange, MPEventSystem.InputSource currentInputSource)
        {
            Rewired.Player.ControllerHelper c = eventSystem.player.controllers;
            Rewired.Joystick pad = c.GetLastActiveController(Rewired.ControllerType.Joystick) as Rewired.Joystick ?? c.Joysticks.FirstOrDefault();
            if (pad == null || !binding.TryGetValue(actionName, out int element)) return Language.GetString("INPUT_GAMEPAD_UNBOUND");
            return glyphMap.TryGetValue(new GlyphKey { deviceName = pad.name, elementId = element }, out string g) ? g : "[" + pad.name + "]";
        }
    }

    public class MPButton : Button
    {
        private static bool blocked;
        public static void BlockMPButton() => blocked = true;
        public static void UnblockMPButton() => blocked = false;
        public override bool IsInteractable() => base.IsInteractable() && !blocked;
    }

    // Runs its event when its pad action is pressed, while enabled.
    public class HGGamepadInputEvent : MonoBehaviour
    {
        public string actionName;
        public UnityEvent actionEvent = new UnityEvent();

        private void Update()
        {
            MPEventSystem es = MPEventSystemManager.primaryEventSystem;
            if (es && es.player.GetButtonDown(actionName)) actionEvent.Invoke();
        }
    }

    public class PauseScreenController : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake() { }
    }

    public class CharacterSelectController : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake() { }
    }
}

namespace RoR2.UI.MainMenu
{
    public class MainMenuController : MonoBehaviour
    {
        public static MainMenuController instance { get; private set; }
        public bool allowTransition = true;

        private void Awake()
        {
            instance = this;
            GameObject title = new GameObject("TitleMenu", typeof(RectTransform));
            title.transform.SetParent(transform, false);
            title.AddComponent<TitleMenuController>().mainMenuController = this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Start() { }

        private void OnDestroy() { if (instance == this) instance = null; }

        public void SetAllowTransition(bool value) => allowTransition = value;
    }

    public class TitleMenuController : MonoBehaviour
    {
        public ConsoleFunctions consoleFunctions;
        public DelayedEvent titleDelayedEvent;
        public CanvasGroup titleButtonPanelCanvas;
        public MainMenuController mainMenuController;

        private void Awake()
        {
            consoleFunctions = gameObject.AddComponent<ConsoleFunctions>();
            titleDelayedEvent = gameObject.AddComponent<DelayedEvent>();
            titleButtonPanelCanvas = gameObject.AddComponent<CanvasGroup>();
        }

        public void OnMultiplayerButtonPressed() => PreGameController.OpenLobby(false);
    }
}
