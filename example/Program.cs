// The start: does what BepInEx and the game do around CheepSave, on the stand-in in stubs/, and plays
// one pass through the game's screens as a player would: a run, a save, the title menu, a load.
using Console = System.Console;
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

Paths.BepInExRootPath = Path.GetFullPath("BepInEx");
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
new GameObject("EventSystem").AddComponent<MPEventSystem>();

// The title menu's Single Player button, then the lobby: Huntress, start.
new GameObject("MainMenu", typeof(RectTransform)).AddComponent<MainMenuController>();
Host.Frame();
RoR2.Console.instance.SubmitCmd(null, "transition_command \"gamemode ClassicRun; host 0;\"");
Host.Frame();
NetworkUser me = NetworkUser.readOnlyInstancesList[0];
me.SetBodyPreference(BodyCatalog.FindBodyIndex("HuntressBody"));
Run run = PreGameController.instance.StartRun();
Host.Wait(1);

// On the stage: items, gold and a drone bought along the way.
CharacterMaster master = PlayerCharacterMasterController.instances[0].master;
master.inventory.GiveItemPermanent(ItemCatalog.FindItemIndex("Syringe"), 3);
master.inventory.GiveItemPermanent(ItemCatalog.FindItemIndex("Feather"), 1);
master.inventory.SetEquipmentIndexForSlot(EquipmentCatalog.FindEquipmentIndex("Fruit"), 0, 0);
master.money = 250;
new MasterSummon { masterPrefab = MasterCatalog.GetMasterPrefab(MasterCatalog.FindMasterIndex("Drone1Master")), summonerBodyObject = master.GetBody().gameObject }.Perform();
Host.Wait(30);
Print("Playing", master);

// Esc: the pause screen, and its Save game button.
GameObject pause = new GameObject("PauseScreen", typeof(RectTransform));
pause.AddComponent<PauseScreenController>();
Host.Click(ButtonLabelled("Save game"));

// Quit to the title menu.
UnityEngine.Object.Destroy(pause);
UnityEngine.Object.Destroy(run.gameObject);
foreach (CharacterMaster m in UnityEngine.Object.FindObjectsOfType<CharacterMaster>()) UnityEngine.Object.Destroy(m.gameObject);
if (Stage.instance) UnityEngine.Object.Destroy(Stage.instance.gameObject);
Host.Frame();
new GameObject("MainMenu", typeof(RectTransform)).AddComponent<MainMenuController>();
Host.Frame();
Host.Click(ButtonLabelled("Load game"));
Console.WriteLine("\n== The load window ==");
Canvas window = UnityEngine.Object.FindObjectsOfType<Canvas>().First(c => c.name == "CheepSaveWindow");
foreach (TextMeshProUGUI t in window.GetComponentsInChildrenOrdered()) if (t.text.Length > 0) Console.WriteLine("  " + t.text);

// Load: the lobby opens on the saved mode; start the run.
Host.Click(ButtonLabelled("Load game", window.transform));
Host.Wait(1);
PreGameController.instance.StartRun();
Host.Wait(3);
Print("Restored", PlayerCharacterMasterController.instances[0].master);
Console.WriteLine("\n== Chat ==");
foreach (string line in Chat.readOnlyLog) Console.WriteLine("  " + line);
return 0;

static Button ButtonLabelled(string label, Transform under = null) =>
    UnityEngine.Object.FindObjectsOfType<Button>().First(b => b.GetComponentInChildren<TextMeshProUGUI>()?.text.EndsWith(label) == true
        && (under == null || Below(b.transform, under)));

static bool Below(Transform t, Transform root) => t != null && (t == root || Below(t.parent, root));

static void Print(string title, CharacterMaster m)
{
    Console.WriteLine($"\n== {title} ==");
    Console.WriteLine("  Survivor: " + Language.GetString(m.GetBody().baseNameToken));
    for (ItemIndex i = 0; (int)i < ItemCatalog.itemCount; i++)
        if (m.inventory.GetItemCountPermanent(i) > 0)
            Console.WriteLine($"  Item: {Language.GetString(ItemCatalog.GetItemDef(i).nameToken)} x{m.inventory.GetItemCountPermanent(i)}");
    Console.WriteLine($"  Gold: ${m.money}");
    MinionOwnership.MinionGroup allies = MinionOwnership.MinionGroup.FindGroup(m.netId);
    Console.WriteLine("  Allies: " + (allies?.memberCount ?? 0));
}

static class Tree
{
    // The texts of a UI tree, top to bottom as they were built.
    public static System.Collections.Generic.IEnumerable<TextMeshProUGUI> GetComponentsInChildrenOrdered(this Component c)
    {
        if (c.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI t) yield return t;
        foreach (Transform child in c.transform)
            foreach (TextMeshProUGUI x in child.GetComponentsInChildrenOrdered()) yield return x;
    }
}
