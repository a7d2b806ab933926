/*
 * Sets up the mod when it loads. Awake stores the plugin instance and logger in static fields and
 * binds four on/off settings. It then sets the save folder, applies every Harmony patch in this
 * assembly and hooks the run and body events to Loader and Snapshot handlers. Update then calls
 * Pad, Loader, Panel and Banner once each frame, in that order.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace CheepSave
{
    [BepInPlugin("user.cheepsave", "CheepSave", Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Version = "1.0.2";

        public static Plugin Instance;
        public static ManualLogSource Log;

        public static ConfigEntry<bool> AutoSave;
        public static ConfigEntry<bool> StageStartOnly;
        public static ConfigEntry<bool> DeleteOnDeath;
        public static ConfigEntry<bool> DeleteOnWin;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            AutoSave = Config.Bind("General", "AutoSave", false,
                "Also write the save automatically at the start of every stage (host only).");
            StageStartOnly = Config.Bind("General", "StageStartOnly", false, "Save items, gold and allies as they were at the start of the stage instead of at the moment of saving.");
            DeleteOnDeath = Config.Bind("General", "DeleteOnDeath", false, "Delete the save of the run when the run is lost (the whole team died).");
            DeleteOnWin = Config.Bind("General", "DeleteOnWin", false, "Delete the save of the run when the run is won.");

            // This must run before anything reads SaveStore.Root, including the log line at the
            // end of Awake.
            SaveStore.Init();

            new Harmony("user.cheepsave").PatchAll(typeof(Plugin).Assembly);

            Run.onPlayerFirstCreatedServer += Loader.OnPlayerFirstCreated;
            // Clears Snapshot.Current when a run is destroyed, so its value cannot carry over into
            // the next run.
            Run.onRunDestroyGlobal += _ => { Snapshot.Current = null; };
            Run.onServerGameOver += Loader.OnServerGameOver;
            CharacterBody.onBodyStartGlobal += Snapshot.OnBodyStart;

            Logger.LogInfo("CheepSave loaded. Saves: " + SaveStore.Root);
        }

        private void Update()
        {
            Pad.Update();
            Loader.Update();
            Panel.Update();
            Banner.Update();
        }
    }
}
