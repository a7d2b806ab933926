// The host's part for the tests: loads the plug-in once, as BepInEx does, and plays the game's
// screens on the stand-in in stubs/. The game state is static, so the tests run one at a time.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using CheepSave;
using RoR2;
using RoR2.UI;
using RoR2.UI.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CheepSave.Tests
{
    /// <summary>
    /// Shared game host for every test: the static constructor runs once, and Reset returns the
    /// static game state to a title-screen baseline between tests.
    /// </summary>
    internal static class Game
    {
        /// <summary>
        /// Receives all Console output once the constructor redirects it, so tests can search the
        /// plug-in's log.
        /// </summary>
        public static readonly StringWriter Log = new StringWriter();
        public static readonly MPEventSystem Events;
        /// <summary>
        /// Registered with the event system's player so J12 can press its Y button.
        /// </summary>
        public static readonly Rewired.Joystick Pad = new Rewired.Joystick("Xbox Controller");
        /// <summary>
        /// Root objects that Reset spares: the plug-in, the event system, the console and the
        /// application.
        /// </summary>
        private static readonly HashSet<GameObject> keep;

        static Game()
        {
            System.Console.SetOut(Log);
            // A fresh temporary root for each process keeps save files from earlier runs out of
            // SaveStore.
            Paths.BepInExRootPath = Path.Combine(Path.GetTempPath(), "cheepsave-tests-" + System.Guid.NewGuid().ToString("N"));
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Events = new GameObject("EventSystem").AddComponent<MPEventSystem>();
            Events.player.controllers.AddJoystick(Pad);
            keep = new HashSet<GameObject> { Plugin.Instance.gameObject, Events.gameObject, RoR2.Console.instance.gameObject, RoR2Application.instance.gameObject };
        }

        // A fresh game at its title: no screens, run, saves or session; settings off; host of a solo game.
        public static void Reset(bool keepSaves = false)
        {
            // Panel and Loader are cleared before any objects go, and the private multiplayerTab
            // flag is reset by reflection so the next window opens with that tab off.
            Panel.Close();
            HarmonyLib.AccessTools.Field(typeof(Panel), "multiplayerTab").SetValue(null, false);
            Loader.Cancel();
            // Only roots are destroyed, and their children go with them. Unity applies Destroy at
            // the end of a frame, so frames are stepped afterwards.
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
                if (!keep.Contains(go) && go.transform.parent == null) Object.Destroy(go);
            Host.Frame();
            Host.Frame();
            // keepSaves lets J9 reload the file it saved before the reset.
            if (!keepSaves && Directory.Exists(SaveStore.Root)) Directory.Delete(SaveStore.Root, true);
            Plugin.AutoSave.Value = Plugin.StageStartOnly.Value = Plugin.DeleteOnDeath.Value = Plugin.DeleteOnWin.Value = false;
            Language.SetCurrentLanguage("en");
            Events.currentInputSource = MPEventSystem.InputSource.MouseAndKeyboard;
            // An active server means this player hosts; J8 turns it off to act as a client.
            NetworkServerActive(true);
        }

        public static void NetworkServerActive(bool on) => UnityEngine.Networking.NetworkServer.active = on;

        public static void Command(string cmd)
        {
            RoR2.Console.instance.SubmitCmd(null, cmd);
            Host.Frame();
        }

        public static MainMenuController TitleMenu()
        {
            MainMenuController menu = new GameObject("MainMenu", typeof(RectTransform)).AddComponent<MainMenuController>();
            Host.Frame();
            return menu;
        }

        // A run from a new lobby (solo unless told), the first stage live with its bodies.
        public static Run StartRun(string mode = "ClassicRun", bool solo = true, string body = null)
        {
            // The host argument is 0 for solo and 1 otherwise, in the same command form that the
            // title menu's load submits.
            Command($"gamemode {mode}; host {(solo ? 0 : 1)}");
            if (body != null) NetworkUser.readOnlyInstancesList[0].SetBodyPreference(BodyCatalog.FindBodyIndex(body));
            Run run = PreGameController.instance.StartRun();
            // A short wait lets the first stage spawn its bodies before callers read Player().
            Host.Wait(0.2f);
            return run;
        }

        public static CharacterMaster Player(int i = 0) => PlayerCharacterMasterController.instances[i].master;

        public static CharacterMaster Summon(CharacterMaster owner, string master) => new MasterSummon
        {
            masterPrefab = MasterCatalog.GetMasterPrefab(MasterCatalog.FindMasterIndex(master)),
            summonerBodyObject = owner.GetBody().gameObject
        }.Perform();

        public static void NextStage(Run run, string scene)
        {
            run.AdvanceStage(SceneCatalog.GetSceneDefFromSceneName(scene));
            Host.Wait(0.2f);
        }

        /// <summary>
        /// Null when no CheepSave window is open, which is how tests check that it closed.
        /// </summary>
        public static Transform Window => Object.FindObjectsOfType<Canvas>().FirstOrDefault(c => c.name == "CheepSaveWindow")?.transform;

        // Every label under root, in the order built.
        public static List<string> Texts(Transform root)
        {
            List<string> list = new List<string>();
            // Inactive labels are skipped, so hidden panels add nothing.
            if (root.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI t && root.gameObject.activeInHierarchy) list.Add(t.text);
            foreach (Transform child in root) list.AddRange(Texts(child));
            return list;
        }

        public static IEnumerable<GameObject> All(Transform root)
        {
            yield return root.gameObject;
            foreach (Transform child in root) foreach (GameObject g in All(child)) yield return g;
        }

        public static Transform Find(Transform root, string name)
        {
            // Searches depth-first and returns the first active match, or null if there is none.
            if (root.name == name && root.gameObject.activeInHierarchy) return root;
            foreach (Transform child in root) if (Find(child, name) is Transform t) return t;
            return null;
        }

        /// <summary>
        /// EndsWith lets a label that starts with a gamepad glyph sprite still match, and under
        /// limits the search to one subtree. Returns null when nothing matches, which Click turns
        /// into an exception naming the label.
        /// </summary>
        public static Button Button(string label, Transform under = null) =>
            Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.GetComponentInChildren<TextMeshProUGUI>()?.text.EndsWith(label) == true
                && (under == null || Below(b.transform, under)));

        public static void Click(string label, Transform under = null) => Host.Click(Button(label, under) ?? throw new System.Exception("No button " + label));

        private static bool Below(Transform t, Transform root) => t != null && (t == root || Below(t.parent, root));

        public static string LastChat => Chat.readOnlyLog.LastOrDefault();

        /// <summary>
        /// Writes a save with seed 12345, two rules and one Huntress player holding 100 gold, and
        /// returns it so a test can add to it and write it again.
        /// </summary>
        public static CheepSaveData Save(string id, string scene, int stage, System.DateTime at, bool multiplayer = false, string mode = "ClassicRun")
        {
            CheepSaveData d = new CheepSaveData
            {
                id = id, sceneName = scene, stageClearCount = stage, multiplayer = multiplayer, gameMode = mode,
                savedAtUtc = at.ToUniversalTime().ToString("o"), seed = "12345", rules = { "Difficulty.Hard", "Artifacts.Command.On" },
            };
            d.players.Add(new PlayerData { userId = "76561198000000001||0", name = "Player", body = "HuntressBody", money = 100 });
            SaveStore.Write(d);
            return d;
        }
    }
}
