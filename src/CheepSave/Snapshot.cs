/*
 * Records the state of a run into CheepSaveData and provides helpers that put it back. Capture
 * runs after each stage advance and stores the rule choices, event flags, random generator states
 * and per-player progress. The result is kept in Current and written through SaveStore when
 * AutoSave is on. OnBodyStart later updates the stageBody entries of Current during the stage.
 * MapUsers, RestoreRng, RestoreEventFlags, ApplyInv and SetBody turn saved data back into game
 * state. Items, equipment, bodies, masters and scenes are stored by catalog name and looked up
 * again on restore.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace CheepSave
{
    internal static class Snapshot
    {
        /// <summary>
        /// Holds the latest snapshot. OnBodyStart changes its player entries in place.
        /// </summary>
        public static CheepSaveData Current;
        /// <summary>
        /// Copied into every snapshot that Capture builds, together with RunMultiplayer.
        /// </summary>
        public static string RunId;
        public static bool RunMultiplayer;

        /// <summary>
        /// The generator's two private 64-bit state words are read and written by reflection.
        /// Setting both reproduces the generator's future sequence.
        /// </summary>
        private static readonly FieldInfo rngState0 = AccessTools.Field(typeof(Xoroshiro128Plus), "state0");
        private static readonly FieldInfo rngState1 = AccessTools.Field(typeof(Xoroshiro128Plus), "state1");
        private static readonly FieldInfo eventFlagsField = AccessTools.Field(typeof(Run), "eventFlags");
        private static readonly MethodInfo setBodyPreference = AccessTools.Method(typeof(NetworkUser), "SetBodyPreference");

        /// <summary>
        /// Names of Run fields that hold Xoroshiro128Plus generators. Capture and RestoreRng look
        /// them up by reflection, and Capture skips any field whose value is null.
        /// </summary>
        public static readonly string[] RngNames = new string[]
        {
            "runRNG", "loopRngGenerator", "nextStageRng", "rerollStageRng",
            "stageRngGenerator", "stageRng", "bossRewardRng", "treasureRng",
            "spawnRng", "randomSurvivorOnRespawnRng"
        };

        public static bool IsSupported(Run run)
        {
            if (!run) { return false; }
            Type t = run.GetType();
            // Exact type match, so any other Run subclass besides EclipseRun is unsupported.
            return t == typeof(Run) || t == typeof(EclipseRun);
        }

        public static string UserKey(NetworkUserId id)
        {
            // For example, value 5, strValue "abc" and subId 0 give "5|abc|0".
            return id.value + "|" + id.strValue + "|" + id.subId;
        }

        public static void SetBody(NetworkUser user, string bodyName)
        {
            if (!user || string.IsNullOrEmpty(bodyName)) { return; }
            BodyIndex bi = BodyCatalog.FindBodyIndex(bodyName);
            // Only bodies that belong to a survivor are accepted. Unknown names are ignored, and a
            // body that is already selected is left as is.
            if (bi == BodyIndex.None || !SurvivorCatalog.GetSurvivorDef(SurvivorCatalog.GetSurvivorIndexFromBodyIndex(bi))) { return; }
            if (user.bodyIndexPreference == bi) { return; }
            // SetBodyPreference is invoked by reflection. Because Harmony patches the method
            // itself, the BodyLockPatch prefix still runs on this call.
            setBodyPreference.Invoke(user, new object[] { bi });
        }

        public static void Capture(Run run, SceneDef scene)
        {
            if (!IsSupported(run) || !scene) { return; }
            try
            {
                CheepSaveData d = new CheepSaveData
                {
                    id = RunId,
                    multiplayer = RunMultiplayer,
                    savedAtUtc = DateTime.UtcNow.ToString("o"),
                    gameMode = GameModeCatalog.GetGameModeName(run.gameModeIndex),
                    seed = run.seed.ToString(),
                    sceneName = scene.cachedName,
                    stageClearCount = run.stageClearCount,
                    loopClearCount = run.loopClearCount,
                    stageClearCountAtLoopStart = run.NetworkstageClearCountAtLoopStart,
                    shopPortalCount = run.shopPortalCount
                };
                CaptureProgress(run, d);
                // Stores one global choice name per rule index and skips null choices.
                for (int i = 0; i < RuleCatalog.ruleCount; i++)
                {
                    RuleChoiceDef rc = run.ruleBook.GetRuleChoice(i);
                    if (rc != null) { d.rules.Add(rc.globalName); }
                }
                // The private flag set is copied into the list, so later changes to the run's
                // flags do not alter the snapshot.
                HashSet<string> flags = eventFlagsField.GetValue(run) as HashSet<string>;
                if (flags != null) { d.eventFlags.AddRange(flags); }
                foreach (string n in RngNames)
                {
                    FieldInfo f = AccessTools.Field(typeof(Run), n);
                    Xoroshiro128Plus rng = f.GetValue(run) as Xoroshiro128Plus;
                    if (rng == null) { continue; }
                    // Each 64-bit state is stored as a decimal string, and RestoreRng parses it
                    // back with ulong.Parse.
                    d.rngs.Add(new RngState { name = n, s0 = ((ulong)rngState0.GetValue(rng)).ToString(), s1 = ((ulong)rngState1.GetValue(rng)).ToString() });
                }
                Current = d;
                if (Plugin.AutoSave.Value) { SaveStore.Write(d); }
            }
            catch (Exception e) { Plugin.Log.LogError("Snapshot failed: " + e); }
        }

        /// <summary>Fills in the run timer, the team experience and every player's body, money, items and allies.</summary>
        public static void CaptureProgress(Run run, CheepSaveData d)
        {
            // Also called by OnBodyStart on a clone, so the timestamp is refreshed. The player
            // list is cleared first so that it is replaced, not appended to.
            d.savedAtUtc = DateTime.UtcNow.ToString("o");
            d.stopwatch = run.GetRunStopwatch();
            // Without a TeamManager, the values default to experience "0" and level 1.
            d.teamExp = TeamManager.instance ? TeamManager.instance.GetTeamExperience(TeamIndex.Player).ToString() : "0";
            d.teamLevel = TeamManager.instance ? (int)TeamManager.instance.GetTeamLevel(TeamIndex.Player) : 1;
            d.players.Clear();
            foreach (PlayerCharacterMasterController pcmc in PlayerCharacterMasterController.instances)
            {
                CharacterMaster master = pcmc ? pcmc.master : null;
                // Masters without an inventory are not saved.
                if (!master || !master.inventory) { continue; }
                NetworkUser user = pcmc.networkUser;
                BodyIndex bodyIndex = user ? user.bodyIndexPreference : BodyIndex.None;
                // body is the user's preference, falling back to the current prefab. stageBody is
                // always the prefab the master currently uses, so the two can differ.
                if (bodyIndex == BodyIndex.None && master.bodyPrefab) { bodyIndex = BodyCatalog.FindBodyIndex(master.bodyPrefab); }
                BodyIndex stageIndex = master.bodyPrefab ? BodyCatalog.FindBodyIndex(master.bodyPrefab) : BodyIndex.None;
                d.players.Add(new PlayerData
                {
                    userId = user ? UserKey(user.id) : "",
                    name = user ? user.userName : pcmc.GetDisplayName(),
                    body = bodyIndex != BodyIndex.None ? BodyCatalog.GetBodyName(bodyIndex) : "",
                    stageBody = stageIndex != BodyIndex.None ? BodyCatalog.GetBodyName(stageIndex) : "",
                    money = master.money,
                    voidCoins = master.voidCoins,
                    inv = CaptureInv(master.inventory),
                    minions = CaptureMinions(master)
                });
            }
        }

        /// <summary>Remembers which body every player is standing in while the team is on a stage, so that the bodies
        /// can be put back if the run has to be restored halfway through that stage.</summary>
        public static void OnBodyStart(CharacterBody body)
        {
            CheepSaveData d = Current;
            // Works on the shared snapshot, so the stageBody change below also lands in Current.
            if (d == null || !NetworkServer.active || !body) { return; }
            CharacterMaster master = body.master;
            PlayerCharacterMasterController pcmc = master ? master.playerCharacterMasterController : null;
            NetworkUser user = pcmc ? pcmc.networkUser : null;
            if (!user) { return; }
            string key = UserKey(user.id);
            PlayerData p = d.players.Find(delegate(PlayerData x) { return x.userId == key; });
            string bodyName = BodyCatalog.GetBodyName(body.bodyIndex);
            // Players not found by user key, and unchanged bodies, cause no update and no write.
            if (p == null || string.IsNullOrEmpty(bodyName) || p.stageBody == bodyName) { return; }
            p.stageBody = bodyName;
            if (!Plugin.AutoSave.Value) { return; }
            try
            {
                // As a save from the pause screen: the progress of this moment unless StageStartOnly, so a newer save is not rolled back.
                CheepSaveData w = d;
                // Cloning keeps Current at its stage-start progress while the file gets the
                // current progress. With StageStartOnly set, the stage-start data is written with
                // only stageBody updated.
                if (!Plugin.StageStartOnly.Value) { w = Json.Clone(d); CaptureProgress(Run.instance, w); }
                SaveStore.Write(w);
            }
            catch (Exception e) { Plugin.Log.LogError("Auto save failed: " + e); }
        }

        /// <summary>Matches the players of a save to the users of the current session.
        /// User ids are compared first, so every player keeps their own item sheet.
        /// Whatever is left over is handed out in order.</summary>
        public static Dictionary<string, PlayerData> MapUsers(CheepSaveData d)
        {
            ReadOnlyCollection<NetworkUser> users = NetworkUser.readOnlyInstancesList;
            List<PlayerData> left = new List<PlayerData>(d.players);
            Dictionary<string, PlayerData> map = new Dictionary<string, PlayerData>();
            // The first pass pairs users with saved players by exact user key. The second pass
            // gives the remaining players, in save order, to unmatched users. For example, with
            // saved A, B, C and users A' (matching A) and X, the result is A'→A and X→B, and C is
            // unused. Users beyond the saved count get no entry.
            foreach (NetworkUser u in users)
            {
                string key = UserKey(u.id);
                PlayerData p = left.Find(delegate(PlayerData x) { return x.userId == key; });
                if (p == null) { continue; }
                map[key] = p;
                left.Remove(p);
            }
            foreach (NetworkUser u in users)
            {
                string key = UserKey(u.id);
                if (map.ContainsKey(key) || left.Count == 0) { continue; }
                map[key] = left[0];
                left.RemoveAt(0);
            }
            return map;
        }

        public static void RestoreRng(Run run, RngState s)
        {
            FieldInfo f = AccessTools.Field(typeof(Run), s.name);
            // Field names that Run does not have are ignored.
            if (f == null) { return; }
            Xoroshiro128Plus rng = f.GetValue(run) as Xoroshiro128Plus;
            if (rng == null)
            {
                // A missing generator is replaced by one seeded with 0, and its state is
                // overwritten immediately below.
                rng = new Xoroshiro128Plus(0);
                f.SetValue(run, rng);
            }
            // ulong.Parse throws if the saved strings are not valid unsigned numbers.
            rngState0.SetValue(rng, ulong.Parse(s.s0));
            rngState1.SetValue(rng, ulong.Parse(s.s1));
        }

        /// <summary>Clears the event list that was filled when the run started and puts the saved one in.</summary>
        public static void RestoreEventFlags(Run run, List<string> list)
        {
            // If the field does not hold a HashSet, the run's flags are left unchanged.
            if (!(eventFlagsField.GetValue(run) is HashSet<string> flags)) { return; }
            flags.Clear();
            foreach (string s in list) { flags.Add(s); }
        }

        private static InvData CaptureInv(Inventory src)
        {
            InvData d = new InvData();
            for (ItemIndex i = 0; (int)i < ItemCatalog.itemCount; ++i)
            {
                int permanent = src.GetItemCountPermanent(i);
                int temp = src.GetItemCountTemp(i);
                // Items with neither a permanent nor a temporary count are omitted, and each kept
                // item is stored under its def name.
                if (permanent <= 0 && temp <= 0) { continue; }
                ItemDef def = ItemCatalog.GetItemDef(i);
                if (!def) { continue; }
                d.items.Add(new ItemStack { name = def.name, count = permanent, temp = temp });
            }
            int sets = (int)src.GetEquipmentSetCount();
            // Each slot and set pair is checked, and only filled ones are recorded with their slot
            // and set numbers.
            for (uint slot = 0; slot < src.GetEquipmentSlotCount(); ++slot)
            {
                for (uint set = 0; set < sets; ++set)
                {
                    EquipmentIndex ei = src.GetEquipment(slot, set).equipmentIndex;
                    EquipmentDef def = ei != EquipmentIndex.None ? EquipmentCatalog.GetEquipmentDef(ei) : null;
                    if (!def) { continue; }
                    d.equipment.Add(new EquipSlot { name = def.name, slot = slot, set = set });
                }
            }
            d.activeSlot = src.activeEquipmentSlot;
            d.infusion = src.infusionBonus;
            KeyItemDef key = src.keyItemIndex != KeyItemIndex.None ? KeyItemCatalog.GetKeyItemDef(src.keyItemIndex) : null;
            d.keyItem = key ? key.name : "";
            d.beadHealth = src.beadAppliedHealth;
            d.beadShield = src.beadAppliedShield;
            d.beadRegen = src.beadAppliedRegen;
            d.beadDamage = src.beadAppliedDamage;
            return d;
        }

        public static void ApplyInv(Inventory dst, InvData inv)
        {
            Dictionary<ItemIndex, ItemStack> want = new Dictionary<ItemIndex, ItemStack>();
            foreach (ItemStack s in inv.items)
            {
                // Unknown names are logged and skipped. If a name appears twice, the later stack
                // wins.
                ItemIndex def = ItemCatalog.FindItemIndex(s.name);
                if (def == ItemIndex.None) { Plugin.Log.LogWarning("Unknown item in save: " + s.name); continue; }
                want[def] = s;
            }
            // Permanent counts are made to match exactly, so items missing from the save are
            // removed. For example, having 3 with 1 saved removes 2.
            for (ItemIndex i = 0; (int)i < ItemCatalog.itemCount; ++i)
            {
                int have = dst.GetItemCountPermanent(i);
                int need = want.TryGetValue(i, out ItemStack s) ? s.count : 0;
                if (need > have) { dst.GiveItemPermanent(i, need - have); }
                else if (have > need) { dst.RemoveItemPermanent(i, have - need); }
            }
            // Temporary counts are only raised. A save value of 1 against a current 2 changes
            // nothing.
            foreach (KeyValuePair<ItemIndex, ItemStack> p in want)
            {
                int have = dst.GetItemCountTemp(p.Key);
                if (p.Value.temp > have) { dst.GiveItemTemp(p.Key, p.Value.temp - have); }
            }
            foreach (EquipSlot s in inv.equipment)
            {
                EquipmentIndex ei = EquipmentCatalog.FindEquipmentIndex(s.name);
                if (ei == EquipmentIndex.None) { Plugin.Log.LogWarning("Unknown equipment in save: " + s.name); continue; }
                // Only saved slots are set, and slots absent from the save keep their current
                // equipment.
                dst.SetEquipmentIndexForSlot(ei, s.slot, s.set);
            }
            // Only a nonzero slot index within the current slot count is applied.
            if (inv.activeSlot > 0 && inv.activeSlot < dst.GetEquipmentSlotCount()) { dst.SetActiveEquipmentSlot((byte)inv.activeSlot); }
            // Infusion is only raised, by the difference, and never lowered.
            if (inv.infusion > dst.infusionBonus) { dst.AddInfusionBonus(inv.infusion - dst.infusionBonus); }
            if (!string.IsNullOrEmpty(inv.keyItem))
            {
                KeyItemIndex ki = KeyItemCatalog.FindKeyItemIndex(inv.keyItem);
                // An unknown or empty key item name leaves the current key item in place.
                if (ki != KeyItemIndex.None) { dst.SetKeyItem(ki); }
            }
            // The bead values are overwritten directly, without any comparison.
            dst.beadAppliedHealth = inv.beadHealth;
            dst.beadAppliedShield = inv.beadShield;
            dst.beadAppliedRegen = inv.beadRegen;
            dst.beadAppliedDamage = inv.beadDamage;
        }

        private static List<MinionData> CaptureMinions(CharacterMaster owner)
        {
            List<MinionData> list = new List<MinionData>();
            MinionOwnership.MinionGroup group = MinionOwnership.MinionGroup.FindGroup(owner.netId);
            if (group == null) { return list; }
            MinionOwnership[] members = group.members;
            // Bounded by both memberCount and the array length.
            for (int i = 0; i < group.memberCount && i < members.Length; ++i)
            {
                CharacterMaster m = members[i] ? members[i].GetComponent<CharacterMaster>() : null;
                if (!m || !m.inventory) { continue; }
                // Masters with a Deployable, MasterSuicideOnTimer or DevotedLemurianController
                // component, or holding HealthDecay, are not saved.
                if (m.GetComponent<Deployable>() || m.GetComponent<MasterSuicideOnTimer>() || m.GetComponent<DevotedLemurianController>()) { continue; }
                if (m.inventory.GetItemCountPermanent(RoR2Content.Items.HealthDecay) > 0) { continue; }
                MasterCatalog.MasterIndex idx = MasterCatalog.FindMasterIndex(m.gameObject);
                // Masters missing from MasterCatalog are skipped. The others are stored by master
                // name together with their own inventory.
                if (idx == MasterCatalog.MasterIndex.none) { continue; }
                list.Add(new MinionData { master = MasterCatalog.GetMasterName(idx), inv = CaptureInv(m.inventory) });
            }
            return list;
        }

        public static string SceneTitle(string sceneName)
        {
            SceneDef def = SceneCatalog.GetSceneDefFromSceneName(sceneName);
            // Falls back to the raw scene name when the catalog has no entry for it.
            return def ? Language.GetString(def.nameToken) : sceneName;
        }
    }
}
