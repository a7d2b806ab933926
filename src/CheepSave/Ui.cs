/*
 * Puts one teal button, 320 x 62 at 48 from the top-left, on each of three game screens. The
 * pause-screen button saves through Loader.SaveNow and relabels itself on success. The title-menu
 * and lobby buttons open Panel in their own context, but the lobby one cancels instead while
 * Loader.Session is set, and SessionLabel rewrites its text every frame to match.
 */
using RoR2.UI;
using RoR2.UI.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CheepSave
{
    /// <summary>CheepSave's buttons on the game's screens: save on the pause screen, load on the title menu and in the lobby.</summary>
    internal static class Ui
    {
        public static void AddSaveButton(PauseScreenController screen)
        {
            TextMeshProUGUI label = null;
            Button btn = Place(Kit.Btn(screen.transform, Loc.T("SAVE"), Kit.Teal, Kit.OnTeal, () =>
            {
                // label is filled in after Btn returns, and the click handler only reads it later.
                if (Loader.SaveNow()) label.text = Loc.T("SAVED_SHORT");
            }, 24));
            label = btn.GetComponentInChildren<TextMeshProUGUI>();
        }

        public static void AddMainMenuButton(MainMenuController menu)
        {
            Place(Kit.Btn(menu.transform, Loc.T("LOAD"), Kit.Teal, Kit.OnTeal, () => Panel.Open(Panel.Context.MainMenu), 24));
        }

        // While a load session waits, the same button cancels it.
        public static void AddLoadButton(CharacterSelectController screen)
        {
            Button btn = Place(Kit.Btn(screen.transform, Loc.T("LOAD"), Kit.Teal, Kit.OnTeal, () =>
            {
                if (Loader.Session == null) Panel.Open(Panel.Context.Lobby);
                else Loader.Cancel();
            }, 24));
            btn.gameObject.AddComponent<SessionLabel>().label = btn.GetComponentInChildren<TextMeshProUGUI>();
        }

        private static Button Place(Button btn)
        {
            Kit.At(btn.GetComponent<RectTransform>(), 48, 48, 320, 62);
            return btn;
        }

        private class SessionLabel : MonoBehaviour
        {
            public TextMeshProUGUI label;
            private void Update() => label.text = Loc.T(Loader.Session == null ? "LOAD" : "CANCEL_LOAD");
        }
    }
}
