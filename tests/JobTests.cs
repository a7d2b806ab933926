// One test a job, each from the job's start through Plugin as Awake joined it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CheepSave.Tests
{
    /// <summary>
    /// Each test resets the game and then drives it as a player would, checking files in SaveStore,
    /// chat lines, the CheepSave window's labels and the restored run.
    /// </summary>
    public class JobTests
    {
        private static ItemIndex ItemOf(string name) => ItemCatalog.FindItemIndex(name);

        [Fact]
        public void J1_PluginLoads()
        {
            Game.Reset();
            ConfigEntry<bool>[] settings = { Plugin.AutoSave, Plugin.StageStartOnly, Plugin.DeleteOnDeath, Plugin.DeleteOnWin };
            // The setting keys are checked in declaration order, each in section General with
            // default false.
            Assert.Equal(new[] { "AutoSave", "StageStartOnly", "DeleteOnDeath", "DeleteOnWin" }, settings.Select(s => s.Definition.Key));
            Assert.All(settings, s => Assert.Equal(("General", (object)false), (s.Definition.Section, s.DefaultValue)));
            Assert.Equal(Path.Combine(Paths.BepInExRootPath, "CheepSave"), SaveStore.Root);
            Assert.Contains("CheepSave loaded. Saves: " + SaveStore.Root, Game.Log.ToString());
            // Lists every method Harmony patched as Type.Method, sorted ordinally so the
            // comparison doesn't depend on patch order.
            Assert.Equal(new[]
            {
                "CharacterSelectController.Awake", "Language.GetLocalizedStringByToken", "MainMenuController.Start", "NetworkUser.SetBodyPreference",
                "PauseScreenController.Awake", "PreGameController.OnDisable", "Run.AdvanceStage", "Run.OnLoopBeginServer",
                "Run.PickNextStageScene", "Run.ServerGiveRebirthItems", "Run.Start", "TeamManager.Start",
            }, Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n, StringComparer.Ordinal));
            // These private static event fields are non-null only once a handler has been added,
            // so this checks that the plug-in subscribed to each one.
            foreach ((Type type, string name) in new[] { (typeof(Run), "onPlayerFirstCreatedServer"), (typeof(Run), "onRunDestroyGlobal"),
                (typeof(Run), "onServerGameOver"), (typeof(CharacterBody), "onBodyStartGlobal") })
                Assert.NotNull(type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
        }

        [Fact]
        public void J2_StageSnapshotAndAutoSave()
        {
            Game.Reset();
            // With AutoSave on, starting the run writes a file for the first stage; the file is
            // deleted so the next stage's save can be seen.
            Plugin.AutoSave.Value = true;
            Run run = Game.StartRun();
            string file = Path.Combine(SaveStore.Dir(false), Snapshot.RunId + ".json");
            Assert.True(File.Exists(file));
            CharacterMaster me = Game.Player();
            // Adds permanent and temporary items, equipment, gold, void coins, a drone, an event
            // flag and team XP, all of which the next stage's snapshot must carry.
            me.inventory.GiveItemPermanent(ItemOf("Feather"), 2);
            me.inventory.GiveItemTemp(ItemOf("LunarDagger"), 1);
            me.inventory.SetEquipmentIndexForSlot(EquipmentCatalog.FindEquipmentIndex("Fruit"), 0, 0);
            me.money = 120;
            me.voidCoins = 3;
            Game.Summon(me, "Drone1Master");
            run.SetEventFlag("ShopVisited");
            TeamManager.instance.GiveTeamExperience(TeamIndex.Player, 100);
            File.Delete(file);

            Game.NextStage(run, "blackbeach");
            CheepSaveData d = Snapshot.Current;
            Assert.Equal(("blackbeach", 1, 0), (d.sceneName, d.stageClearCount, d.loopClearCount));
            Assert.Equal(new[] { "Difficulty.Normal", "Artifacts.Command.Off", "Artifacts.Sacrifice.Off" }, d.rules);
            Assert.Contains("ShopVisited", d.eventFlags);
            Assert.Equal(Snapshot.RngNames, d.rngs.Select(r => r.name));
            // 100 experience is stored as the string "100" and gives team level 4.
            Assert.Equal(("100", 4), (d.teamExp, d.teamLevel));
            PlayerData p = Assert.Single(d.players);
            // body and stageBody are both Commando, the survivor used when none is chosen.
            Assert.Equal(("CommandoBody", "CommandoBody", 120u, 3u), (p.body, p.stageBody, p.money, p.voidCoins));
            Assert.Contains(p.inv.items, s => s.name == "Feather" && s.count == 2 && s.temp == 0);
            // Temporary stacks are kept apart from permanent counts: LunarDagger has 0 permanent
            // and 1 temporary.
            Assert.Contains(p.inv.items, s => s.name == "LunarDagger" && s.count == 0 && s.temp == 1);
            Assert.Equal("Fruit", Assert.Single(p.inv.equipment).name);
            Assert.Equal("Drone1Master", Assert.Single(p.minions).master);
            Assert.True(File.Exists(file));

            // With AutoSave off, the snapshot still follows the stage but no file is written.
            Plugin.AutoSave.Value = false;
            File.Delete(file);
            Game.NextStage(run, "goolake");
            Assert.Equal("goolake", Snapshot.Current.sceneName);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void J3_SaveFromThePauseScreen()
        {
            Game.Reset();
            Game.StartRun();
            Game.Player().money = 77;
            new GameObject("PauseScreen", typeof(RectTransform)).AddComponent<PauseScreenController>();
            // The click writes the live state: the file holds the 77 gold set after the stage
            // began, while Snapshot.Current keeps the 0 captured at stage start.
            Game.Click("Save game");

            CheepSaveData d = Json.Read<CheepSaveData>(File.ReadAllText(Path.Combine(SaveStore.Root, "Singleplayer", Snapshot.RunId + ".json")));
            Assert.Equal(77u, d.players[0].money);
            Assert.Equal(0u, Snapshot.Current.players[0].money);
            // Chat confirms the stage number and scene title, and the button then shows its saved
            // label.
            Assert.EndsWith("Game saved: Stage 1 · " + Snapshot.SceneTitle(d.sceneName) + ". Loading restarts this stage with your current items and gold.", Game.LastChat);
            Assert.NotNull(Game.Button("Game saved"));
        }

        [Fact]
        public void J4_LoadWindowListsSavesNewestFirstWithDetails()
        {
            Game.Reset();
            // Two saves two hours apart, plus a file that isn't JSON. The window must list them
            // newest first and skip the broken one with a log line.
            Game.Save("old", "golemplains", 0, DateTime.Now.AddHours(-2));
            CheepSaveData d = Game.Save("new", "blackbeach", 3, DateTime.Now);
            d.players[0].inv.items.AddRange(new[]
            {
                new ItemStack { name = "Behemoth", count = 1 }, new ItemStack { name = "Syringe", count = 3 },
                new ItemStack { name = "HealthDecay", count = 1 }, new ItemStack { name = "Feather", temp = 2 },
            });
            d.players[0].minions.AddRange(new[] { new MinionData { master = "Drone1Master" }, new MinionData { master = "Drone1Master" } });
            // A second player with a Cyrillic name checks that such names reach the details.
            d.players.Add(new PlayerData { name = "Друг", body = "CommandoBody", money = 150 });
            SaveStore.Write(d);
            File.WriteAllText(Path.Combine(SaveStore.Dir(false), "broken.json"), "{ not json");
            Game.TitleMenu();
            Game.Click("Load game");

            Transform w = Game.Window;
            // Save0 is the newest (Distant Roost), and Save1 is the older one.
            Assert.Contains("Distant Roost", Game.Texts(Game.Find(w, "Save0")));
            Assert.Contains("Titanic Plains", Game.Texts(Game.Find(w, "Save1")));
            Assert.Contains("Broken save", Game.Log.ToString());
            string details = string.Join("|", Game.Texts(Game.Find(w, "Details")));
            // Stage clear count 3 shows as Stage 4, and Difficulty.Hard shows as Monsoon. Gold
            // $250 is 100 + 150 across both players. Items · 6 is Behemoth 1 + Syringe 3 +
            // Feather's 2 temporary, with HealthDecay left out of both the count and the tips.
            foreach (string part in new[] { "Distant Roost|Stage 4", "Monsoon|Classic", "$250|Gold", "Player|Huntress", "Друг|Commando", "Items  ·  6" })
                Assert.Contains(part, details);
            Assert.DoesNotContain("none", details);
            // Each node that can carry a tip is hovered in tree order; the two Drone1Master
            // minions merge into one ×2 entry.
            string[] tips = Game.All(Game.Find(w, "Details")).ToList().Select(Tip).Where(t => t != null).ToArray();
            Assert.Equal(new[] { "Artifact of Command", "Gold", "Soldier's Syringe  ×3", "Hopoo Feather  ×2", "Brilliant Behemoth", "Gunner Drone ×2", "Gold" }, tips);

            // The save is single-player, so the Multiplayer tab lists none.
            Game.Click("Multiplayer", w);
            Assert.Contains(Loc.T("NO_SAVES"), Game.Texts(Game.Window));
            // Escape with no sub-panel open closes the whole window.
            Host.Press(KeyCode.Escape);
            Host.Frame();
            Assert.Null(Game.Window);
        }

        // Hovers a graphic with a tip and reads the window's tip.
        private static string Tip(GameObject g)
        {
            // Nodes without a pointer-exit handler can't carry a tip and return null; for the
            // rest, the window's tip text is read after the hover.
            if (!g.GetComponents<UnityEngine.EventSystems.IPointerExitHandler>().Any()) return null;
            Host.Hover(g);
            return Game.Find(Game.Window, "Tip")?.GetComponentInChildren<TextMeshProUGUI>().text;
        }

        [Fact]
        public void J5_DeleteAsksThenDeletes()
        {
            Game.Reset();
            Game.Save("new", "blackbeach", 1, DateTime.Now);
            Game.Save("old", "golemplains", 0, DateTime.Now.AddHours(-1));
            Game.TitleMenu();
            Game.Click("Load game");
            // The first Delete only arms a confirmation, and selecting another save disarms it.
            Game.Click("Delete", Game.Window);
            Assert.NotNull(Game.Button("Really delete?"));
            Host.Click(Game.Find(Game.Window, "Save1").GetComponent<Button>());
            Assert.Null(Game.Button("Really delete?"));
            // Armed again with Save1 selected, the confirmation removes the older save, leaving
            // new.json and a Delete button for the save that remains.
            Game.Click("Delete", Game.Window);
            Game.Click("Really delete?", Game.Window);

            Assert.Equal(new[] { "new.json" }, Directory.GetFiles(SaveStore.Dir(false)).Select(Path.GetFileName));
            Assert.Null(Game.Find(Game.Window, "Save1"));
            Assert.NotNull(Game.Button("Delete", Game.Window));
        }

        [Fact]
        public void J6_SettingsFlipTheirEntries()
        {
            Game.Reset();
            Game.TitleMenu();
            Game.Click("Load game");
            // The gear icon's parent is the button that opens settings.
            Host.Click(Game.Find(Game.Window, "Gear").parent.GetComponent<Button>());
            Transform settings = Game.Find(Game.Window, "Settings");
            // There are four toggles, one per config entry, and the third is DeleteOnDeath.
            Assert.Equal(4, Game.All(settings).Count(g => g.name == "Option" && g.GetComponent<Button>()));
            Assert.Contains(Loc.T("OPT_DELDEATH"), Game.Texts(settings));

            Host.Click(Game.All(settings).Where(g => g.name == "Option").ElementAt(2).GetComponent<Button>());
            Assert.True(Plugin.DeleteOnDeath.Value);
            Image[] switches = Game.All(Game.Find(Game.Window, "Settings")).Where(g => g.name == "Switch").Select(g => g.GetComponent<Image>()).ToArray();
            // A switch is teal exactly when its setting is on, so only the third reads true.
            Assert.Equal(new[] { false, false, true, false }, switches.Select(i => i.color.Equals(Kit.Teal)));

            // The first Escape closes only the settings panel; the second closes the window.
            Host.Press(KeyCode.Escape);
            Host.Frame();
            Assert.Null(Game.Find(Game.Window, "Settings"));
            Host.Press(KeyCode.Escape);
            Host.Frame();
            Assert.Null(Game.Window);
        }

        [Fact]
        public void J7_LoadFromTheTitleMenuSetsUpTheLobby()
        {
            Game.Reset();
            Game.Save("solo", "golemplains", 2, DateTime.Now);
            Game.TitleMenu();
            Game.Click("Load game");
            // Loading from the title menu submits one transition command that creates a solo
            // ClassicRun lobby.
            Game.Click("Load game", Game.Window);

            Assert.Equal("transition_command \"gamemode ClassicRun; host 0;\"", RoR2.Console.instance.submitted.Last());
            PreGameController lobby = PreGameController.instance;
            // The lobby takes the save's seed, and chat says Stage 3 because stageClearCount 2 is
            // shown plus one.
            Assert.Equal(12345UL, lobby.runSeed);
            Assert.Contains("Selected save: Stage 3 · Titanic Plains", Game.LastChat);
            // A choice of Easy is reverted to the saved Hard within 0.6 s, and a new body
            // preference is forced back to the saved Huntress: a loaded lobby keeps the save's
            // rules and survivor.
            lobby.ApplyChoice(RuleCatalog.FindChoiceDef("Difficulty.Easy").globalIndex);
            Host.Wait(0.6f);
            Assert.Equal("Difficulty.Hard", lobby.readOnlyRuleBook.GetRuleChoice(0).globalName);
            NetworkUser me = NetworkUser.readOnlyInstancesList[0];
            me.SetBodyPreference(BodyCatalog.FindBodyIndex("CommandoBody"));
            Assert.Equal("HuntressBody", BodyCatalog.GetBodyName(me.bodyIndexPreference));
        }

        [Fact]
        public void J8_LoadFromTheLobbyAndCancel()
        {
            Game.Reset();
            Game.Save("solo", "golemplains", 0, DateTime.Now);
            // Inside an existing lobby, loading must not submit console commands, so the count
            // taken here must stay the same.
            Game.Command("gamemode ClassicRun; host 0");
            int commands = RoR2.Console.instance.submitted.Count;
            Game.Click("Load game");
            Assert.False(Game.Button("Multiplayer", Game.Window).IsInteractable());
            Game.Click("Load game", Game.Window);

            Assert.Equal("solo", Loader.Session.id);
            Assert.Equal(commands, RoR2.Console.instance.submitted.Count);
            // While a session waits, the lobby button reads Cancel loading; clicking it ends the
            // session and restores the label.
            Game.Click("Cancel loading");
            Assert.Null(Loader.Session);
            Assert.EndsWith("Loading cancelled.", Game.LastChat);
            Assert.NotNull(Game.Button("Load game"));

            Game.Click("Load game");
            Game.Click("Load game", Game.Window);
            // Leaving the lobby also ends the session.
            UnityEngine.Object.Destroy(PreGameController.instance.gameObject);
            Host.Frame();
            Assert.Null(Loader.Session);

            Game.Command("gamemode ClassicRun; host 0");
            Game.NetworkServerActive(false);   // a friend's lobby: this player is a client
            Game.Click("Load game");
            Game.Click("Load game", Game.Window);
            Host.Frame();
            // As a client, the load is refused with a host-only message and no session is started.
            Assert.Null(Loader.Session);
            Assert.EndsWith(Loc.T("LOAD_HOST_ONLY"), Game.LastChat);
        }

        [Fact]
        public void J9_RunRestoredFromTheSave()
        {
            Game.Reset();
            Run run = Game.StartRun(body: "HuntressBody");
            CharacterMaster me = Game.Player();
            // Sets items, gold, void coins, an ally with its own item and team XP, then moves one
            // stage on so the save is of a later stage.
            me.inventory.GiveItemPermanent(ItemOf("Behemoth"), 2);
            me.money = 300;
            me.voidCoins = 2;
            Game.Summon(me, "Drone1Master").inventory.GiveItemPermanent(ItemOf("Feather"), 1);
            TeamManager.instance.GiveTeamExperience(TeamIndex.Player, 500);
            Game.NextStage(run, "blackbeach");
            Host.Wait(1);
            Assert.True(Loader.SaveNow());
            string id = Snapshot.RunId;
            // Clone keeps the values as they were at save time, for comparison after the reset.
            CheepSaveData saved = Json.Clone(Snapshot.Current);
            int[] items = Enumerable.Range(0, ItemCatalog.itemCount).Select(i => me.inventory.GetItemCountPermanent((ItemIndex)i)).ToArray();

            Game.Reset(keepSaves: true);
            Game.TitleMenu();
            Game.Click("Load game");
            Game.Click("Load game", Game.Window);
            int chat = Chat.readOnlyLog.Count;
            run = PreGameController.instance.StartRun();
            Host.Frame();
            // The loaded run goes straight to the saved scene with the saved clear count, and
            // without the new-loop chat message.
            Assert.Equal(("blackbeach", 1), (run.nextStageScene.cachedName, run.stageClearCount));
            Assert.DoesNotContain("The loop begins anew.", Chat.readOnlyLog.Skip(chat));
            FieldInfo s0 = AccessTools.Field(typeof(Xoroshiro128Plus), "state0");
            // The stage RNG's state0 is compared as text with the saved s0. The stopwatch resumes
            // at or after the saved time, and difficulty is above 1.
            Assert.Equal(saved.rngs.Find(r => r.name == "nextStageRng").s0, s0.GetValue(run.nextStageRng).ToString());
            Assert.True(run.GetRunStopwatch() >= saved.stopwatch && run.difficultyCoefficient > 1);
            // Team level is checked one frame later than the run fields.
            Host.Frame();
            Assert.Equal((uint)saved.teamLevel, TeamManager.instance.GetTeamLevel(TeamIndex.Player));
            me = Game.Player();
            Assert.Equal("HuntressBody", BodyCatalog.GetBodyName(me.GetBody().bodyIndex));
            Assert.Equal(items, Enumerable.Range(0, ItemCatalog.itemCount).Select(i => me.inventory.GetItemCountPermanent((ItemIndex)i)));
            Assert.Equal((300u, 2u), (me.money, me.voidCoins));
            Assert.EndsWith("Saved game loaded.", Game.LastChat);
            // Allies aren't back at once; after about 2.2 s the drone exists again with its
            // Feather.
            Assert.Null(MinionOwnership.MinionGroup.FindGroup(me.netId));
            Host.Wait(2.2f);
            MinionOwnership ally = MinionOwnership.MinionGroup.FindGroup(me.netId).members[0];
            Assert.Equal(1, ally.GetComponent<CharacterMaster>().inventory.GetItemCountPermanent(ItemOf("Feather")));

            // Saving the loaded run reuses the original id, so the folder still holds one file.
            Assert.True(Loader.SaveNow());
            Assert.Equal(new[] { id + ".json" }, Directory.GetFiles(SaveStore.Dir(false)).Select(Path.GetFileName));
        }

        [Fact]
        public void J10_DeleteOnGameOver()
        {
            // Each row is the ending, DeleteOnDeath, DeleteOnWin, and whether the save should be
            // gone. A loss with DeleteOnDeath deletes, a win with only DeleteOnDeath keeps the
            // file, and a win with DeleteOnWin deletes.
            foreach ((GameEndingDef ending, bool onDeath, bool onWin, bool deleted) in new[]
            {
                (RoR2Content.GameEndings.StandardLoss, true, false, true), (RoR2Content.GameEndings.MainEnding, true, false, false),
                (RoR2Content.GameEndings.MainEnding, false, true, true),
            })
            {
                Game.Reset();
                Plugin.DeleteOnDeath.Value = onDeath;
                Plugin.DeleteOnWin.Value = onWin;
                Run run = Game.StartRun();
                Assert.True(Loader.SaveNow());
                string file = Path.Combine(SaveStore.Dir(false), Snapshot.RunId + ".json");
                run.BeginGameOver(ending);
                Assert.Equal(deleted, !File.Exists(file));
                // A deletion is announced in chat with the message for a win or for a death.
                if (deleted) Assert.EndsWith(Loc.T(ending.isWin ? "DELETED_WIN" : "DELETED_DEATH"), Game.LastChat);
            }
        }

        [Fact]
        public void J11_LanguageFollowsTheGame()
        {
            Game.Reset();
            // An unknown language code falls back to English.
            foreach ((string lang, string text) in new[] { ("ru", "Сохранить игру"), ("pt-BR", "Salvar jogo"), ("xx", "Save game") })
            {
                Language.SetCurrentLanguage(lang);
                Assert.Equal(text, Loc.T("SAVE"));
            }
            Language.SetCurrentLanguage("de");
            // CheepSave's strings resolve through the game's Language under CHEEPSAVE_ keys. An
            // unknown key comes back unchanged, and the game's own tokens still resolve.
            Assert.Equal("Spiel speichern", Language.GetString("CHEEPSAVE_SAVE"));
            Assert.Equal("CHEEPSAVE_NOPE", Language.GetString("CHEEPSAVE_NOPE"));
            Assert.Equal("Titanic Plains", Language.GetString("MAP_GOLEMPLAINS_TITLE"));
        }

        [Fact]
        public void J12_GamepadDrivesTheWindowAndBlocksTheGame()
        {
            Game.Reset();
            for (int i = 0; i < 3; i++) Game.Save("s" + i, "golemplains", i, DateTime.Now.AddMinutes(-i));
            // Gamepad input makes the window label its actions with controller glyphs.
            Game.Events.currentInputSource = MPEventSystem.InputSource.Gamepad;
            RoR2.UI.MainMenu.MainMenuController menu = Game.TitleMenu();
            // A game button, a back handler and a selected object on the menu check that the
            // window takes them over while it is open.
            MPButton gameButton = menu.gameObject.AddComponent<MPButton>();
            HGGamepadInputEvent back = menu.gameObject.AddComponent<HGGamepadInputEvent>();
            back.actionName = "UICancel";
            bool backed = false;
            back.actionEvent.AddListener(() => backed = true);
            Game.Events.SetSelectedGameObject(menu.gameObject);
            // A UISubmit pressed just as the window opens must not load anything, so Session stays
            // null.
            Game.Events.player.Press("UISubmit");
            Game.Click("Load game");

            Assert.Null(Loader.Session);
            Transform w = Game.Window;
            foreach (string label in new[] { "<sprite name=\"A\"> Load game", "<sprite name=\"B\"> Close", "<sprite name=\"LB\"> Delete", "<sprite name=\"Y\">" })
                Assert.Contains(label, Game.Texts(w));
            // While the window is open, the game's button is not interactable, its back handler is
            // disabled and nothing is selected.
            Assert.False(gameButton.IsInteractable() || back.enabled || Game.Events.currentSelectedGameObject);

            // Holding down moves to Save1 at once, holds there at 0.3 s and repeats to Save2 by
            // 0.5 s.
            Game.Events.player.SetAxis("UIVertical", -1);
            Host.Frame();
            Assert.True(Game.Find(Game.Find(w, "Save1"), "Selected"));
            Host.Wait(0.3f);
            Assert.True(Game.Find(Game.Find(w, "Save1"), "Selected"));
            Host.Wait(0.2f);
            Assert.True(Game.Find(Game.Find(w, "Save2"), "Selected"));
            Game.Events.player.SetAxis("UIVertical", 0);
            // The aim stick's vertical axis scrolls the details, moving their content's y above 0.
            Game.Events.player.SetAxis("AimVerticalStick", -1);
            Host.Frame();
            Game.Events.player.SetAxis("AimVerticalStick", 0);
            Assert.True(((RectTransform)Game.Find(Game.Find(w, "Details"), "Content")).anchoredPosition.y > 0);
            // UISubmitAlt asks for deletion, like the Delete button.
            Game.Events.player.Press("UISubmitAlt");
            Host.Frame();
            Assert.NotNull(Game.Button("Really delete?"));

            // Pad Y opens settings, UISubmit there flips the first option (AutoSave), and Y again
            // closes them.
            Game.Pad.Press(Rewired.Joystick.ElementY);
            Host.Frame();
            Game.Events.player.Press("UISubmit");
            Host.Frame();
            Assert.True(Plugin.AutoSave.Value);
            Game.Pad.Press(Rewired.Joystick.ElementY);
            Host.Frame();
            Assert.Null(Game.Find(w, "Settings"));
            // UITabLeft shows the single-player list again, and UITabRight the empty multiplayer
            // one.
            Game.Events.player.Press("UITabLeft");
            Host.Frame();
            Assert.NotNull(Game.Find(Game.Window, "Save0"));
            Game.Events.player.Press("UITabRight");
            Host.Frame();
            Assert.Contains(Loc.T("NO_SAVES"), Game.Texts(Game.Window));

            // UICancel closes the window without reaching the game's back handler, and the game's
            // controls come back one frame later.
            Game.Events.player.Press("UICancel");
            Host.Frame();
            Assert.False(Game.Window || backed || gameButton.IsInteractable());
            Host.Frame();
            Assert.True(gameButton.IsInteractable() && back.enabled);

            Game.Click("Load game");
            UnityEngine.Object.Destroy(Game.Window.gameObject);   // a scene change takes the window with it
            Host.Wait(0.1f);
            // Even when the window is destroyed from outside, the game's controls are restored.
            Assert.True(gameButton.IsInteractable() && back.enabled);
        }

        [Fact]
        public void J13_BannerShowsAMessageForAFewSeconds()
        {
            Game.Reset();
            // A new message replaces the old one at once. Second is still shown 3 s after it
            // appeared and is gone by 4.5 s.
            Loader.Msg("First");
            Assert.True(OnScreen("First"));
            Host.Wait(2);
            Loader.Msg("Second");
            Host.Frame();
            Assert.False(OnScreen("First"));
            Host.Wait(3);
            Assert.True(OnScreen("Second"));
            Host.Wait(1.5f);
            Assert.False(OnScreen("Second"));
        }

        /// <summary>
        /// True when any label anywhere has exactly that text.
        /// </summary>
        private static bool OnScreen(string text) => UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Any(t => t.text == text);
    }
}
