/*
 * Defines the plain data classes that make up a save, which are turned into JSON and back by
 * Json.Write and Json.Read. SaveStore keeps these saves under the BepInEx root in a CheepSave
 * folder, split into Singleplayer and Multiplayer subfolders, with one file per save named after
 * its id. Init must run first, because Dir, Write, List and Delete all build their paths from
 * Root. List returns the readable saves newest first. The two Delete overloads remove a file by
 * entry or by id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;

namespace CheepSave
{
    public class CheepSaveData
    {
        public int version = 2;
        public string id;
        public bool multiplayer;
        public string savedAtUtc;
        public string gameMode;
        public string seed;
        public string sceneName;
        public int stageClearCount;
        public int loopClearCount;
        public int stageClearCountAtLoopStart;
        public int shopPortalCount;
        public float stopwatch;
        public string teamExp;
        public int teamLevel;
        public List<string> rules = new List<string>();
        public List<string> eventFlags = new List<string>();
        public List<RngState> rngs = new List<RngState>();
        public List<PlayerData> players = new List<PlayerData>();
    }

    public class RngState
    {
        public string name;
        public string s0;
        public string s1;
    }

    public class PlayerData
    {
        public string userId;
        public string name;
        public string body;
        public string stageBody = "";
        public uint money;
        public uint voidCoins;
        public InvData inv = new InvData();
        public List<MinionData> minions = new List<MinionData>();
    }

    public class MinionData
    {
        public string master;
        public InvData inv = new InvData();
    }

    public class InvData
    {
        public List<ItemStack> items = new List<ItemStack>();
        public List<EquipSlot> equipment = new List<EquipSlot>();
        public int activeSlot;
        public uint infusion;
        public string keyItem = "";
        public float beadHealth;
        public float beadShield;
        public float beadRegen;
        public float beadDamage;
    }

    public class ItemStack
    {
        public string name;
        public int count;
        public int temp;
    }

    public class EquipSlot
    {
        public string name;
        public uint slot;
        public uint set;
    }

    public class SaveEntry
    {
        public string path;
        public CheepSaveData data;
        public DateTime savedAt;
    }

    internal static class SaveStore
    {
        public static string Root;

        public static void Init()
        {
            Root = Path.Combine(Paths.BepInExRootPath, "CheepSave");
        }

        public static string Dir(bool multiplayer)
        {
            return Path.Combine(Root, multiplayer ? "Multiplayer" : "Singleplayer");
        }

        public static string Write(CheepSaveData d)
        {
            string dir = Dir(d.multiplayer);
            Directory.CreateDirectory(dir);
            // The file name comes only from id, so writing a save with the same id and mode
            // replaces the earlier file.
            string final = Path.Combine(dir, d.id + ".json");
            // Writes the whole JSON to a temporary file first and then copies it over the final
            // file. If the write fails, the previous final file is left untouched.
            string tmp = final + ".tmp";
            File.WriteAllText(tmp, Json.Write(d), new UTF8Encoding(false));
            File.Copy(tmp, final, true);
            File.Delete(tmp);
            return final;
        }

        public static List<SaveEntry> List(bool multiplayer)
        {
            List<SaveEntry> list = new List<SaveEntry>();
            string dir = Dir(multiplayer);
            // A mode that has never been saved has no folder yet, so it returns an empty list
            // instead of throwing.
            if (!Directory.Exists(dir)) { return list; }
            foreach (string path in Directory.GetFiles(dir, "*.json"))
            {
                try
                {
                    CheepSaveData d = Json.Read<CheepSaveData>(File.ReadAllText(path, Encoding.UTF8));
                    // Files that parse to null or have no sceneName are skipped without logging.
                    // Only exceptions produce the warning below.
                    if (d == null || string.IsNullOrEmpty(d.sceneName)) { continue; }
                    if (string.IsNullOrEmpty(d.id)) { d.id = Path.GetFileNameWithoutExtension(path); }
                    // The flag is taken from the folder the file was found in, overriding whatever
                    // the file itself stored.
                    d.multiplayer = multiplayer;
                    DateTime when;
                    // RoundtripKind keeps a trailing Z or offset, so ToLocalTime converts
                    // correctly. The parse result is ignored: on failure, when stays
                    // DateTime.MinValue and that entry sorts last.
                    DateTime.TryParse(d.savedAtUtc, null, System.Globalization.DateTimeStyles.RoundtripKind, out when);
                    list.Add(new SaveEntry { path = path, data = d, savedAt = when.ToLocalTime() });
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning("Broken save " + path + ": " + e.Message);
                }
            }
            // The comparison is b against a, which gives descending order, so the most recent save
            // comes first.
            list.Sort(delegate(SaveEntry a, SaveEntry b) { return b.savedAt.CompareTo(a.savedAt); });
            return list;
        }

        public static void Delete(SaveEntry e)
        {
            // A file that has already been removed is ignored, so calling this twice does not
            // throw.
            if (File.Exists(e.path)) { File.Delete(e.path); }
        }

        /// <summary>
        /// Returns false when no file exists for that id in the given mode, and true after deleting
        /// it.
        /// </summary>
        public static bool Delete(bool multiplayer, string id)
        {
            string path = Path.Combine(Dir(multiplayer), id + ".json");
            if (!File.Exists(path)) { return false; }
            File.Delete(path);
            return true;
        }
    }
}
