/*
 * Harmony patches that connect the game's run, UI, language and lobby code to Loader, Snapshot, Ui
 * and Loc. While Loader.IsRestoring is set, the next stage is forced to the saved scene, and the
 * loop-begin and rebirth-item steps are skipped. After each stage advance on the server, a
 * snapshot is taken for stage and intermission scenes. Other hooks add save and load buttons,
 * force locked survivor bodies, reapply team experience and serve mod language tokens.
 */
using System;
using HarmonyLib;
using RoR2;
using RoR2.UI;
using RoR2.UI.MainMenu;
using UnityEngine;
using UnityEngine.Networking;

namespace CheepSave
{
    /// <summary>
    /// The Prefix runs before Run.Start and the Postfix after it, so Loader can act on both sides
    /// of run setup.
    /// </summary>
    [HarmonyPatch(typeof(Run), "Start")]
    internal static class RunStartPatch
    {
        private static void Prefix(Run __instance)  { Loader.OnRunStartPrefix(__instance); }
        private static void Postfix(Run __instance) { Loader.OnRunStartPostfix(__instance); }
    }

    [HarmonyPatch(typeof(Run), "PickNextStageScene")]
    internal static class PickNextStagePatch
    {
        /// <summary>
        /// A false return makes Harmony skip the game's own pick, so the saved scene is used. If
        /// the saved name is not in SceneCatalog, the game picks as usual.
        /// </summary>
        private static bool Prefix(Run __instance)
        {
            if (!Loader.IsRestoring) { return true; }
            SceneDef def = SceneCatalog.GetSceneDefFromSceneName(Loader.Restoring.sceneName);
            if (!def) { return true; }
            __instance.nextStageScene = def;
            return false;
        }
    }

    [HarmonyPatch(typeof(Run), "OnLoopBeginServer")]
    internal static class LoopBeginPatch
    {
        /// <summary>
        /// A false return skips the original method, so loop-begin logic does not run while a save
        /// is being restored.
        /// </summary>
        private static bool Prefix() { return !Loader.IsRestoring; }
    }

    [HarmonyPatch(typeof(Run), "ServerGiveRebirthItems")]
    internal static class RebirthPatch
    {
        /// <summary>
        /// Skips the rebirth item grant while restoring, in the same way as the loop-begin patch.
        /// </summary>
        private static bool Prefix() { return !Loader.IsRestoring; }
    }

    [HarmonyPatch(typeof(Run), "AdvanceStage")]
    internal static class AdvanceStagePatch
    {
        private static void Postfix(Run __instance, SceneDef nextScene)
        {
            // Only the server captures. A missing scene or any scene type not listed below is not
            // captured.
            if (!NetworkServer.active || !nextScene) { return; }
            switch (nextScene.sceneType)
            {
                case SceneType.Stage:
                case SceneType.Intermission:
                case SceneType.TimedIntermission:
                    Snapshot.Capture(__instance, nextScene);
                    break;
            }
        }
    }

    [HarmonyPatch(typeof(Language), "GetLocalizedStringByToken")]
    internal static class LanguagePatch
    {
        private static bool Prefix(Language __instance, string token, ref string __result)
        {
            // A null token, or one without the ordinal Loc.Prefix, goes to the game's lookup. For
            // example, Loc.Prefix followed by "X" becomes Loc.Get("X", language name), and the
            // original method is skipped.
            if (token == null || !token.StartsWith(Loc.Prefix, StringComparison.Ordinal)) { return true; }
            __result = Loc.Get(token.Substring(Loc.Prefix.Length), __instance.name);
            return false;
        }
    }

    [HarmonyPatch(typeof(PauseScreenController), "Awake")]
    internal static class PauseScreenPatch
    {
        private static void Postfix(PauseScreenController __instance) { Ui.AddSaveButton(__instance); }
    }

    [HarmonyPatch(typeof(CharacterSelectController), "Awake")]
    internal static class CharacterSelectPatch
    {
        private static void Postfix(CharacterSelectController __instance) { Ui.AddLoadButton(__instance); }
    }

    [HarmonyPatch(typeof(MainMenuController), "Start")]
    internal static class MainMenuPatch
    {
        private static void Postfix(MainMenuController __instance) { Ui.AddMainMenuButton(__instance); }
    }

    [HarmonyPatch(typeof(NetworkUser), "SetBodyPreference")]
    internal static class BodyLockPatch
    {
        /// <summary>
        /// The ref parameter lets the prefix rewrite the requested body before the original runs,
        /// so a locked body overrides the player's choice.
        /// </summary>
        private static void Prefix(NetworkUser __instance, ref BodyIndex newBodyIndexPreference)
        {
            BodyIndex locked;
            if (Loader.TryGetLockedBody(__instance, out locked)) { newBodyIndexPreference = locked; }
        }
    }

    [HarmonyPatch(typeof(TeamManager), "Start")]
    internal static class TeamManagerStartPatch
    {
        private static void Postfix()
        {
            Loader.ApplyTeamExp();
        }
    }

    [HarmonyPatch(typeof(PreGameController), "OnDisable")]
    internal static class LobbyClosedPatch
    {
        private static void Postfix()
        {
            Loader.OnLobbyClosed();
        }
    }
}
