// The rules, branches and error paths the jobs rest on.
using System;
using System.IO;
using System.Linq;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace CheepSave.Tests
{
    /// <summary>
    /// An empty Run subclass, so the test can make the active run a type the save path must refuse.
    /// </summary>
    public class OtherRun : Run { }

    public class RuleTests
    {
        /// <summary>
        /// Checks the three refusals in the order they are set up: no snapshot yet, then a client
        /// that is not the server, then an unsupported run type. None of them may leave a snapshot
        /// or create the save root.
        /// </summary>
        [Fact]
        public void Save_RefusesWithNothingYetOnAClientAndForOtherRunTypes()
        {
            Game.Reset();
            Game.StartRun();
            new GameObject("PauseScreen", typeof(RectTransform)).AddComponent<PauseScreenController>();
            // Clearing the snapshot after the run has started makes the first click hit the
            // nothing-yet case.
            Snapshot.Current = null;
            Game.Click("Save game");
            Assert.EndsWith(Loc.T("NOTHING"), Game.LastChat);
            // With the server marked inactive, the game acts as a client, so the message must
            // change to HOST_ONLY.
            Game.NetworkServerActive(false);
            Game.Click("Save game");
            Assert.EndsWith(Loc.T("HOST_ONLY"), Game.LastChat);
            Game.NetworkServerActive(true);
            new GameObject("OtherRun").AddComponent<OtherRun>();
            // A frame runs after the OtherRun is added and before the click that must report
            // UNSUPPORTED.
            Host.Frame();
            Game.Click("Save game");
            Assert.EndsWith(Loc.T("UNSUPPORTED"), Game.LastChat);
            Assert.Null(Snapshot.Current);
            Assert.False(Directory.Exists(SaveStore.Root));
        }

        /// <summary>
        /// With StageStartOnly on, money set after the run starts must not reach the file. The 50
        /// set here is read back as 0. A solo: false run is written under
        /// Root/Multiplayer/&lt;RunId&gt;.json.
        /// </summary>
        [Fact]
        public void Save_StageStartOnlyKeepsTheStageStartAndAMultiplayerRunGoesToItsFolder()
        {
            Game.Reset();
            Plugin.StageStartOnly.Value = true;
            Game.StartRun(solo: false);
            Game.Player().money = 50;
            Assert.True(Loader.SaveNow());
            CheepSaveData d = Json.Read<CheepSaveData>(File.ReadAllText(Path.Combine(SaveStore.Root, "Multiplayer", Snapshot.RunId + ".json")));
            Assert.Equal(0u, d.players[0].money);
        }

        [Fact]
        public void Snapshot_FollowsABodyChangeMidStage()
        {
            Game.Reset();
            Plugin.AutoSave.Value = true;
            Game.StartRun();
            string file = Path.Combine(SaveStore.Dir(false), Snapshot.RunId + ".json");
            // The file is deleted so that only the saves made in this test can produce what is
            // read back below.
            File.Delete(file);
            CharacterMaster me = Game.Player();
            me.money = 500;
            Assert.True(Loader.SaveNow());
            me.bodyPrefab = BodyCatalog.GetBodyPrefab(BodyCatalog.FindBodyIndex("HuntressBody"));
            me.SpawnBody(new Vector3(), Quaternion.identity);
            Host.Frame();
            // After the mid-stage body swap, body still holds the stage-start CommandoBody while
            // stageBody follows the new HuntressBody.
            Assert.Equal(("CommandoBody", "HuntressBody"), (Snapshot.Current.players[0].body, Snapshot.Current.players[0].stageBody));
            PlayerData written = Json.Read<CheepSaveData>(File.ReadAllText(file)).players[0];
            Assert.Equal(("HuntressBody", 500u), (written.stageBody, written.money));   // the newer save is not rolled back
        }

        /// <summary>
        /// Five allies are summoned. Only Drone2Master carries no marker; each of the other four
        /// has one: Deployable, MasterSuicideOnTimer, DevotedLemurianController, or a HealthDecay
        /// stack.
        /// </summary>
        [Fact]
        public void Snapshot_LeavesOutDeployedTimedDevotedAndDecayingAllies()
        {
            Game.Reset();
            Run run = Game.StartRun();
            CharacterMaster me = Game.Player();
            Game.Summon(me, "Drone2Master");
            Game.Summon(me, "Drone1Master").gameObject.AddComponent<Deployable>();
            Game.Summon(me, "Drone1Master").gameObject.AddComponent<MasterSuicideOnTimer>();
            Game.Summon(me, "Drone1Master").gameObject.AddComponent<DevotedLemurianController>();
            Game.Summon(me, "Drone1Master").inventory.GiveItemPermanent(RoR2Content.Items.HealthDecay.itemIndex, 1);
            // The snapshot is read after the stage change, so it reflects the allies as they stand
            // at the new stage.
            Game.NextStage(run, "blackbeach");
            Assert.Equal("Drone2Master", Assert.Single(Snapshot.Current.players[0].minions).master);
        }

        /// <summary>
        /// The lobby has the host's user plus a friend with id 2. The entry "2||0" matches the
        /// friend by id. "9||0" matches no one, so it goes to the first user in
        /// readOnlyInstancesList.
        /// </summary>
        [Fact]
        public void MapUsers_MatchesByUserIdThenHandsOutTheRestInOrder()
        {
            Game.Reset();
            Game.Command("gamemode ClassicRun; host 1");
            NetworkUser friend = new GameObject("Friend").AddComponent<NetworkUser>();
            friend.id = new NetworkUserId { value = 2 };
            CheepSaveData d = new CheepSaveData();
            d.players.Add(new PlayerData { userId = "9||0", name = "Gone" });
            d.players.Add(new PlayerData { userId = "2||0", name = "Friend" });
            var map = Snapshot.MapUsers(d);
            Assert.Equal("Friend", map["2||0"].name);
            Assert.Equal("Gone", map[Snapshot.UserKey(NetworkUser.readOnlyInstancesList[0].id)].name);
        }

        [Fact]
        public void Lobby_RefusesAnUnknownSceneTheOtherPlayModeAndAnotherGameMode()
        {
            // Each case gives a scene, whether the save is multiplayer, whether the lobby is solo,
            // the save's game mode and the chat message expected.
            foreach ((string scene, bool multi, bool soloLobby, string mode, string message) in new[]
            {
                ("nowhere", false, true, "ClassicRun", string.Format(Loc.T("LOAD_ERROR"), "nowhere")),
                ("golemplains", false, false, "ClassicRun", Loc.T("NEED_SOLO")),
                ("golemplains", true, true, "ClassicRun", Loc.T("NEED_MULTI")),
                ("golemplains", false, true, "EclipseRun", string.Format(Loc.T("WRONG_MODE"), "Eclipse")),
            })
            {
                Game.Reset();
                // "host 0" builds the solo lobby and "host 1" the multiplayer one, following
                // soloLobby.
                Game.Command("gamemode ClassicRun; host " + (soloLobby ? 0 : 1));
                Loader.Begin(new CheepSaveData { sceneName = scene, multiplayer = multi, gameMode = mode, seed = "12345" });
                Host.Frame();
                Assert.Null(Loader.Session);
                Assert.EndsWith(message, Game.LastChat);
                // A refused load must not apply the save's seed 12345 to the pre-game controller.
                Assert.NotEqual(12345UL, PreGameController.instance.runSeed);
            }
        }

        /// <summary>
        /// Drives the title-menu flow: Load game, then the Multiplayer tab and Load game inside the
        /// window. The asserted seed 12345 is the one the test expects Game.Save to write.
        /// </summary>
        [Fact]
        public void Load_AMultiplayerSaveGoesThroughTheMultiplayerButton()
        {
            Game.Reset();
            Game.Save("mp", "golemplains", 0, DateTime.Now, multiplayer: true);
            Game.TitleMenu();
            Game.Click("Load game");
            Game.Click("Multiplayer", Game.Window);
            Game.Click("Load game", Game.Window);
            Assert.Equal("gamemode ClassicRun", RoR2.Console.instance.submitted.Last());
            Assert.False(RoR2Application.isInSinglePlayer);
            Assert.Equal(12345UL, PreGameController.instance.runSeed);
        }

        /// <summary>
        /// The save uses edge values: ulong max as text, money of 4,000,000,000 in a uint, escaped
        /// quotes and Cyrillic and Japanese text.
        /// </summary>
        [Fact]
        public void Json_RoundTripsASaveAndReadsLeniently()
        {
            Game.Reset();
            CheepSaveData d = new CheepSaveData { id = "r", sceneName = "golemplains", stopwatch = 1234.567f, teamExp = "18446744073709551615" };
            d.rngs.Add(new RngState { name = "runRNG", s0 = "18446744073709551615", s1 = "1" });
            d.players.Add(new PlayerData { userId = "1||0", name = "Player \"one\"", money = 4000000000 });
            d.players.Add(new PlayerData { userId = "2||0", name = "Игрок 日本", body = "HuntressBody" });
            d.players[1].inv.items.Add(new ItemStack { name = "Syringe", count = 3, temp = 1 });
            d.players[1].inv.equipment.Add(new EquipSlot { name = "Meteor", slot = 1, set = 2 });
            d.players[1].inv.beadRegen = 0.1f;
            d.players[1].minions.Add(new MinionData { master = "Drone1Master" });
            SaveStore.Write(d);
            SaveEntry e = Assert.Single(SaveStore.List(false));
            // Compares serialized text rather than objects, so every field written must survive
            // the disk round trip.
            Assert.Equal(Json.Write(d), Json.Write(e.data));
            Assert.Equal(("Игрок 日本", 1234.567f, 0.1f), (e.data.players[1].name, e.data.stopwatch, e.data.players[1].inv.beadRegen));

            // An unknown nested member is skipped, and the missing keyItem reads back as an empty
            // string.
            InvData inv = Json.Read<InvData>("{ \"activeSlot\": 1, \"unknown\": { \"a\": [1, \"b\"] } }");
            Assert.Equal((1, ""), (inv.activeSlot, inv.keyItem));
            // Truncated JSON must throw rather than return a partial object.
            Assert.ThrowsAny<Exception>(() => Json.Read<CheepSaveData>("{ \"id\": "));
        }
    }
}
