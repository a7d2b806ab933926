using HarmonyLib;
using RoR2;
using RoR2.UI;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CheepSave
{
    /// <summary>
    /// Gamepad input and glyph helpers. Walking Glyphs.glyphMap directly gives the glyph of the
    /// button actually bound on the pad in use.
    /// </summary>
    internal static class Pad
    {
        private static readonly FieldInfo glyphMapField = AccessTools.Field(typeof(Glyphs), "glyphMap");

        private static MPEventSystem Es => MPEventSystemManager.primaryEventSystem;

        // The event system's own flag rather than raw pad input.
        public static bool Active =>
            Es is MPEventSystem es && es && es.currentInputSource == MPEventSystem.InputSource.Gamepad;

        public static bool Down(string action) =>
            Es is MPEventSystem es && es && es.player != null && es.player.GetButtonDown(action);

        public static float Axis(string action) =>
            Es is MPEventSystem es && es && es.player != null ? es.player.GetAxis(action) : 0f;

        // The bound glyph rather than a hardcoded one.
        public static string Glyph(string action) => Active ? GamepadGlyph(action) : "";

        public static string GamepadGlyph(string action)
        {
            if (!(Es is MPEventSystem es) || !es || es.player == null) return "";
            try
            {
                string g = Glyphs.GetGlyphString(es, action, Rewired.AxisRange.Full, MPEventSystem.InputSource.Gamepad);
                return string.IsNullOrEmpty(g) || g.StartsWith("[", StringComparison.Ordinal) ||
                       g == Language.GetString("INPUT_GAMEPAD_UNBOUND") ? "" : g;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Glyph " + action + ": " + e.Message);
                return "";
            }
        }

        private static Rewired.IControllerTemplateButton TopButton(Rewired.Joystick j)
        {
            try { return j is Rewired.Controller c ? c.GetTemplate<Rewired.IGamepadTemplate>()?.actionTopRow2 : null; }
            catch { return null; }
        }

        // Reads the gamepad template's top button directly on every joystick of the player.
        public static bool YDown()
        {
            if (!(Es is MPEventSystem es) || !es || es.player == null) return false;
            foreach (Rewired.Joystick j in es.player.controllers.Joysticks)
            {
                Rewired.IControllerTemplateButton b = TopButton(j);
                if (b != null && b.justPressed) return true;
            }
            return false;
        }

        // Which pad to answer for: the last one touched, otherwise the first.
        public static string YGlyph()
        {
            if (!Active) return "";
            MPEventSystem es = Es;
            Rewired.Joystick j = es.player.controllers.GetLastActiveController(Rewired.ControllerType.Joystick)
                as Rewired.Joystick;
            if (j == null && es.player.controllers.joystickCount > 0) j = es.player.controllers.Joysticks[0];
            if (j == null) return "";

            Rewired.IControllerTemplateButtonSource src = TopButton(j)?.source;
            if (src != null && src.target.hasTarget)
            {
                string g = GlyphFor(j.name, src.target.elementIdentifierId);
                if (g != null) return g;
            }
            return "<b>Y</b>";
        }

        // Looks the glyph up by the pad's device name and element id in the game's glyph map.
        private static string GlyphFor(string device, int elementId)
        {
            if (!(glyphMapField?.GetValue(null) is System.Collections.IDictionary map)) return null;
            foreach (System.Collections.DictionaryEntry e in map)
            {
                Type t = e.Key.GetType();
                if ((string)t.GetField("deviceName").GetValue(e.Key) == device &&
                    (int)t.GetField("elementId").GetValue(e.Key) == elementId)
                    return e.Value as string;
            }
            return null;
        }

        // One move per push: repeats fire after a wait and then tick.
        private static int heldDir;
        private static float nextRepeat;

        public static int Step()
        {
            float a = Axis("UIVertical");
            int dir = a > 0.5f ? 1 : a < -0.5f ? -1 : 0;
            if (dir == 0) { heldDir = 0; return 0; }
            float now = Time.unscaledTime;
            if (dir != heldDir) { heldDir = dir; nextRepeat = now + 0.4f; return dir; }
            if (now < nextRepeat) return 0;
            nextRepeat = now + 0.11f;
            return dir;
        }

        // While blocked, the game's MPButtons are blocked and its gamepad input events are muted,
        // so pad input doesn't reach the menus behind the panel.
        private static readonly List<HGGamepadInputEvent> muted = new List<HGGamepadInputEvent>();
        private static bool blocked;

        public static void Block()
        {
            releaseFrame = -1;   // a new block starting inside the delay cancels the release
            if (blocked) return;
            blocked = true;
            MPButton.BlockMPButton();
            foreach (HGGamepadInputEvent ev in UnityEngine.Object.FindObjectsOfType<HGGamepadInputEvent>())
                if (ev.enabled) { ev.enabled = false; muted.Add(ev); }
        }

        // Released a frame later rather than at once.
        private static int releaseFrame = -1;
        public static void Release() { if (blocked) releaseFrame = Time.frameCount + 1; }

        public static void Update()
        {
            if (!blocked) return;
            if (releaseFrame >= 0 && Time.frameCount >= releaseFrame)
            {
                blocked = false;
                releaseFrame = -1;
                MPButton.UnblockMPButton();
                foreach (HGGamepadInputEvent ev in muted) if (ev) ev.enabled = true;
                muted.Clear();
                return;
            }
            // While blocked, clear whatever is selected so nothing behind the panel stays lit.
            foreach (MPEventSystem es in MPEventSystem.readOnlyInstancesList)
                if (es && es.currentSelectedGameObject) es.SetSelectedGameObject(null);
        }
    }
}
