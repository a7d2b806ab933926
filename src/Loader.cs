using System.Collections.Generic;
using BepInEx.Logging;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace CheepSave;

// Loads a chosen save while the lobby is open. We pick the play through (scene + rules + seed)
// in the lobby, and when the run actually starts we restore progress and players into it.
// Remote (modded) clients get the same rule book + seed over the stock network, so nothing
// has to be synced by hand.
internal static class Loader
{
  public static CheepSaveData Session { get; private set; }
  private static bool sessionCheckedInLobby; // set once the lobby has verified the seed/mode
  private static float nextEnforce;
  private static CheepSaveData restoring;
  private static Dictionary<string, PlayerData> map;
  private static bool announceLoaded;
  private static ulong pendingTeamExp;

  // Team exp is applied from Update once the stage is live (GiveTeamExperience recalculates
  // the level).
  public static void ApplyTeamExp()
  {
    if (pendingTeamExp == 0 || !NetworkServer.active || !TeamManager.instance) return;
    var now = TeamManager.instance.GetTeamExperience(TeamIndex.Player);
    if (pendingTeamExp > now)
      TeamManager.instance.GiveTeamExperience(TeamIndex.Player, pendingTeamExp - now);
    Plugin.Log.LogInfo($"Team level restored: {TeamManager.instance.GetTeamLevel(TeamIndex.Player)}");
    pendingTeamExp = 0;
  }

  public static bool IsRestoring => restoring != null;
  public static CheepSaveData Restoring => restoring;

  public static void Msg(string text)
  {
    Chat.AddMessage($"<color=#e5c962>[CheepSave]</color> {text}");
    Banner.Show(text);
  }

  public static string StageText(CheepSaveData d) =>
    string.Format(Loc.T("STAGE_OF"), d.stageClearCount + 1, Snapshot.SceneTitle(d.sceneName));

  public static bool SaveNow()
  {
    var run = Run.instance;
    // A save written by a remote client could not be restored by anyone, so saving is host-only.
    if (!NetworkServer.active) { Msg(Loc.T("HOST_ONLY")); return false; }
    if (!Snapshot.IsSupported(run)) { Msg(Loc.T("UNSUPPORTED")); return false; }
    if (Snapshot.Current == null) { Msg(Loc.T("NOTHING")); return false; }
    try
    {
      var data = Json.Clone(Snapshot.Current);
      if (Plugin.StageStartOnly.Value) data.savedAtUtc = System.DateTime.UtcNow.ToString("o");
      else Snapshot.CaptureProgress(run, data);
      SaveStore.Write(data);
      Msg(string.Format(Loc.T("SAVED"), StageText(data)));
      Plugin.Log.LogInfo($"Saved {data.id}: {data.sceneName}, stage {data.stageClearCount + 1}, players {data.players.Count}");
      return true;
    }
    catch (System.Exception e)
    {
      Plugin.Log.LogError("Save failed: " + e);
      Msg(string.Format(Loc.T("ERROR"), e.Message));
      return false;
    }
  }

  // The run is over: depending on the settings, its save is deleted after a win or a death.
  public static void OnServerGameOver(Run run, GameEndingDef ending)
  {
    if (!NetworkServer.active || !Snapshot.IsSupported(run) || string.IsNullOrEmpty(Snapshot.RunId) || !ending) return;
    if (!(ending.isWin ? Plugin.DeleteOnWin.Value : Plugin.DeleteOnDeath.Value)) return;
    Snapshot.Current = null; // nothing is left to save for this run
    try
    {
      if (!SaveStore.Delete(Snapshot.RunMultiplayer, Snapshot.RunId)) return;
      Msg(Loc.T(ending.isWin ? "DELETED_WIN" : "DELETED_DEATH"));
      Plugin.Log.LogInfo($"Run ended ({ending.cachedName}), save deleted: {Snapshot.RunId}");
    }
    catch (System.Exception e) { Plugin.Log.LogError("Deleting the save failed: " + e); }
  }

  public static void Begin(CheepSaveData d)
  {
    Session = d;
    sessionCheckedInLobby = false;
    nextEnforce = 0;
    Plugin.Log.LogInfo($"Load session: {d.id} ({(d.multiplayer ? "multiplayer" : "singleplayer")})");
  }

  public static void Cancel()
  {
    if (Session == null) return;
    Session = null;
    Msg(Loc.T("CANCELLED"));
  }

  // If the lobby closed after the session was verified and no run is on its way,
  // do not leave a stale session behind.
  public static void OnLobbyClosed()
  {
    if (Session != null && sessionCheckedInLobby && !Run.instance) Session = null;
  }

  // Checked once per session: the saved scene must exist and the lobby must match the save's
  // single/multiplayer mode and game mode; then the saved seed is set.
  private static bool CheckSessionInLobby(PreGameController pgc)
  {
    var s = Session;
    if (!SceneCatalog.GetSceneDefFromSceneName(s.sceneName))
    {
      Session = null; Msg(string.Format(Loc.T("LOAD_ERROR"), s.sceneName)); return false;
    }
    if (s.multiplayer == RoR2Application.isInSinglePlayer)
    {
      Session = null; Msg(Loc.T(s.multiplayer ? "NEED_MULTI" : "NEED_SOLO")); return false;
    }
    if (s.gameMode != GameModeCatalog.GetGameModeName(pgc.gameModeIndex))
    {
      Session = null;
      var prefab = GameModeCatalog.FindGameModePrefabComponent(s.gameMode);
      Msg(string.Format(Loc.T("WRONG_MODE"),
        prefab ? Language.GetString(prefab.nameToken) : s.gameMode));
      return false;
    }
    if (ulong.TryParse(s.seed, out var seed)) pgc.runSeed = seed;
    Msg(string.Format(Loc.T("SELECTED"), StageText(s)) + " " + Loc.T("HINT_LOBBY"));
    return true;
  }

  // Keeps the saved rules and each known player's saved body applied while the host sits in
  // the lobby.
  private static void EnforceLobby(PreGameController pgc)
  {
    var changed = false;
    foreach (var choice in Session.rules)
    {
      var rc = RuleCatalog.FindChoiceDef(choice);
      if (rc != null && pgc.readOnlyRuleBook.GetRuleChoice(rc.ruleDef.globalIndex) != rc
        && pgc.ApplyChoice(rc.globalIndex)) changed = true;
    }
    if (changed) pgc.RecalculateModifierAvailability();
    var byId = Snapshot.MapUsers(Session);
    foreach (var user in NetworkUser.readOnlyInstancesList)
      if (byId.TryGetValue(Snapshot.UserKey(user.id), out var d))
        Snapshot.SetBody(user, d.body);
  }

  // Body-locking hook: during a loaded-save lobby, return the body a known player last used,
  // if it belongs to a valid survivor.
  public static bool TryGetLockedBody(NetworkUser user, out BodyIndex body)
  {
    body = BodyIndex.None;
    if (Session == null || !sessionCheckedInLobby || !NetworkServer.active
      || !PreGameController.instance || !user) return false;
    if (!Snapshot.MapUsers(Session).TryGetValue(Snapshot.UserKey(user.id), out var p)) return false;
    body = BodyCatalog.FindBodyIndex(p.body);
    return body != BodyIndex.None
      && SurvivorCatalog.GetSurvivorDef(SurvivorCatalog.GetSurvivorIndexFromBodyIndex(body));
  }

  // Runs just before RunStart's game logic: redo the rule book and RNG seed.
  public static void OnRunStartPrefix(Run run)
  {
    if (!NetworkServer.active) return;
    var data = Session;
    Session = null; // a session is used for one run only
    if (data == null || !sessionCheckedInLobby || !Snapshot.IsSupported(run)) return;
    restoring = data;
    map = Snapshot.MapUsers(data);
    try
    {
      var book = new RuleBook();
      // Start from the current book so rules the save does not list stay as set in the lobby.
      book.Copy(run.ruleBook);
      foreach (var choice in data.rules)
      {
        var rc = RuleCatalog.FindChoiceDef(choice);
        if (rc != null) book.ApplyChoice(rc);
      }
      run.SetRuleBook(book);
      if (ulong.TryParse(data.seed, out var seed)) run.seed = seed;
    }
    catch (System.Exception e)
    {
      Plugin.Log.LogError("Restoring rules failed: " + e);
    }
  }

  // Runs at the end of RunStart: a new run gets an id and a first snapshot, a loaded one gets
  // its saved progress back.
  public static void OnRunStartPostfix(Run run)
  {
    if (!NetworkServer.active) return;
    if (restoring == null)
    {
      Snapshot.RunId = System.DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-"
        + System.Guid.NewGuid().ToString("N").Substring(0, 6);
      Snapshot.RunMultiplayer = !RoR2Application.isInSinglePlayer;
      Snapshot.Capture(run, run.nextStageScene);
      return;
    }
    var d = restoring;
    restoring = null;
    Snapshot.RunId = d.id;
    Snapshot.RunMultiplayer = d.multiplayer;
    try
    {
      run.NetworkstageClearCount = d.stageClearCount;
      run.Network_loopClearCount = d.loopClearCount;
      run.NetworkstageClearCountAtLoopStart = d.stageClearCountAtLoopStart;
      run.shopPortalCount = d.shopPortalCount;
      Snapshot.RestoreEventFlags(run, d.eventFlags);
      foreach (var r in d.rngs) Snapshot.RestoreRng(run, r);
      run.SetRunStopwatch(d.stopwatch);
      pendingTeamExp = ulong.TryParse(d.teamExp, out var exp) ? exp : 0;
      run.RecalculateDifficultyCoefficent();
    }
    catch (System.Exception e) { Plugin.Log.LogError("Restoring run state failed: " + e); }

    Snapshot.Current = d;
    announceLoaded = true;
    Plugin.Log.LogInfo($"Loaded {d.id}: {d.sceneName}, stage {d.stageClearCount + 1}, players {d.players.Count}");
  }

  // Restores a known player's body, inventory, money and minions as their master is created.
  public static void OnPlayerFirstCreated(Run run, PlayerCharacterMasterController pc)
  {
    if (restoring == null || !pc || !pc.master) return;
    var nu = pc.networkUser;
    if (!nu) return;
    var key = Snapshot.UserKey(nu.id);
    if (map == null || !map.TryGetValue(key, out var d)) return;
    try
    {
      var master = pc.master;
      Snapshot.SetBody(nu, d.body);
      if (master.inventory) Snapshot.ApplyInv(master.inventory, d.inv);
      master.money = d.money;
      master.voidCoins = d.voidCoins;
      d.userId = key; d.name = nu.userName; // keep the current display name
      if (d.minions.Count > 0)
        minionQueue.Add(new PendingMinions { master = master, list = d.minions, until = Time.unscaledTime + 180 });
      Plugin.Log.LogInfo($"Restored {d.name}: {d.body}, items {d.inv.items.Count}, money {d.money}");
    }
    catch (System.Exception e) { Plugin.Log.LogError($"Restoring player {d.name} failed: " + e); }
  }

  private class PendingMinions
  {
    public CharacterMaster master;
    public List<MinionData> list;
    public float until;
    public float bodySeenAt = -1;
  }

  private static readonly List<PendingMinions> minionQueue = new List<PendingMinions>();

  public static void Update()
  {
    // Only the host's lobby checks a session; in a friend's lobby it would wait for the next one this player hosts.
    if (Session != null && !sessionCheckedInLobby && !NetworkServer.active && PreGameController.instance) { Session = null; Msg(Loc.T("LOAD_HOST_ONLY")); }
    if (Session != null && NetworkServer.active && PreGameController.instance && !Run.instance)
    {
      if (!sessionCheckedInLobby)
      {
        sessionCheckedInLobby = true;
        if (!CheckSessionInLobby(PreGameController.instance)) return;
      }
      if (Time.unscaledTime >= nextEnforce) { nextEnforce = Time.unscaledTime + 0.5f; EnforceLobby(PreGameController.instance); }
    }
    if (minionQueue.Count == 0 && !announceLoaded && pendingTeamExp == 0) return;
    if (!Run.instance)
    {
      // No run anymore — nothing will restore these.
      minionQueue.Clear(); announceLoaded = false; pendingTeamExp = 0; return;
    }
    if (Stage.instance) ApplyTeamExp();
    // "Loaded!" only once the stage is actually alive.
    if (announceLoaded && Stage.instance)
    {
      announceLoaded = false;
      Msg(Loc.T("LOADED"));
    }
    if (!NetworkServer.active) return;
    // Minions are summoned two seconds after the owner's body exists on a live stage; an entry
    // is dropped once its owner is gone or its time is up.
    for (var i = minionQueue.Count - 1; i >= 0; i--)
    {
      var pm = minionQueue[i];
      if (!pm.master || Time.unscaledTime > pm.until) { minionQueue.RemoveAt(i); continue; }
      var body = pm.master.GetBody();
      if (!body || !Stage.instance) continue;
      if (pm.bodySeenAt < 0) pm.bodySeenAt = Time.unscaledTime;
      if (Time.unscaledTime - pm.bodySeenAt < 2) continue;
      foreach (var md in pm.list) Summon(body, md);
      minionQueue.RemoveAt(i);
    }
  }

  // MasterSummon.Perform instantiates the prefab locally; clients get it through the network.
  private static void Summon(CharacterBody owner, MinionData md)
  {
    try
    {
      var prefab = MasterCatalog.GetMasterPrefab(MasterCatalog.FindMasterIndex(md.master));
      if (!prefab) { Plugin.Log.LogWarning("Unknown minion in save: " + md.master); return; }
      var dir = Quaternion.Euler(0, Random.Range(0f, 360f), 0) * Vector3.forward * 3f;
      var minion = new MasterSummon
      {
        masterPrefab = prefab,
        position = owner.footPosition + dir + Vector3.up * 1.5f,
        rotation = Quaternion.identity,
        summonerBodyObject = owner.gameObject,
        ignoreTeamMemberLimit = true
      }.Perform();
      if (minion && minion.inventory) Snapshot.ApplyInv(minion.inventory, md.inv);
    }
    catch (System.Exception e) { Plugin.Log.LogError($"Restoring minion {md.master} failed: " + e); }
  }
}
