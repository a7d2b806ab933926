/*
 * Shows a full-screen load window for saved runs, opened from the main menu or from the lobby.
 * Open tears down any earlier window, blocks game pad input and builds a canvas with a header
 * (solo and multiplayer tabs, settings gear), a scrolling list of save cards, a scrolling detail
 * column for the selected save, and footer buttons. Update must be called every frame: it handles
 * Esc, closes the window once the screen that opened it is gone, sends pad input to the settings
 * overlay or the main panel, and moves the tooltip. All state is static, so there is one window at
 * a time, and full rebuilds (tab switch, delete) go back through Open.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using RoR2;
using RoR2.UI.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CheepSave
{
    /// <summary>
    /// Every field below is static and shared by all calls; a non-null, live canvas is what marks
    /// the window as open.
    /// </summary>
    internal static class Panel
    {
        /// <summary>
        /// Pairs a bool config entry with a localisation key; BuildSettings also looks up key +
        /// "_DESC" for the row's description line.
        /// </summary>
        private class Option
        {
            public ConfigEntry<bool> entry;
            public string key;
        }

        /// <summary>
        /// Display-ready view of one inventory stack or equipment slot, resolved from the game
        /// catalogs; icon and bg may stay null, and ItemTile skips whichever is missing.
        /// </summary>
        private class Item
        {
            public Sprite icon;
            public Texture bg;
            public string name;
            public int count;
        }

        /// <summary>
        /// Records which screen opened the window. Update closes the window when that screen's
        /// controller instance disappears, and only MainMenu permits tab switching and driving the
        /// title menu in LoadSelected.
        /// </summary>
        public enum Context { MainMenu, Lobby }

        private static Context context;
        /// <summary>
        /// Survives between Open calls; only a Lobby open overwrites it, so the main menu reopens
        /// on the tab last shown.
        /// </summary>
        private static bool multiplayerTab;
        /// <summary>
        /// Reloaded from SaveStore on every Build; card i in the list and cardBgs[i] both refer to
        /// entries[i].
        /// </summary>
        private static List<SaveEntry> entries = new();
        /// <summary>
        /// Index into entries; Build resets it to 0, and BuildDetails and the actions check it
        /// against entries.Count before use.
        /// </summary>
        private static int selected;
        /// <summary>
        /// First Delete press only arms this flag and relabels the button; a second press while it
        /// is set deletes. Select clears it.
        /// </summary>
        private static bool confirmDelete;

        /// <summary>
        /// Root of everything the window draws; destroying its GameObject removes the whole window,
        /// including the settings overlay and tip.
        /// </summary>
        private static Canvas canvas;
        private static RectTransform root;
        /// <summary>
        /// Content rects returned by Scroll; they are only rebuilt when there is at least one save,
        /// because the empty view has no list or detail column.
        /// </summary>
        private static RectTransform listContent;
        private static RectTransform detailContent;
        private static RectTransform tip;

        // Kept per state so focus changes swap one glyph, not rebuild the panel.
        private static readonly List<Image> cardBgs = new();
        /// <summary>
        /// Parallel to cardBgs: the thin teal strip on each card, switched on only for the selected
        /// index by Highlight.
        /// </summary>
        private static readonly List<GameObject> cardMarks = new();
        /// <summary>
        /// Label references kept so RefreshLabels can rewrite glyph prefixes in place when the
        /// input device changes.
        /// </summary>
        private static TextMeshProUGUI tipText;
        private static TextMeshProUGUI deleteLabel;
        private static TextMeshProUGUI loadLabel;
        private static TextMeshProUGUI closeLabel;
        private static TextMeshProUGUI soloTabLabel;
        private static TextMeshProUGUI multiTabLabel;
        private static TextMeshProUGUI gearGlyph;
        /// <summary>
        /// Both are made non-interactable when the save list is empty.
        /// </summary>
        private static Button loadBtn;
        private static Button deleteBtn;

        // Panel.Update owns Esc while the window lives, so one press backs out
        // first and never reaches the pause menu behind it.
        public static bool IsOpen => canvas;
        /// <summary>
        /// Frame number on which Close destroyed a live canvas; stays -1 until the first such
        /// close. Other code can compare it to the current frame.
        /// </summary>
        public static int ClosedFrame { get; private set; } = -1;

        /// <summary>
        /// Row pitch is CardH + CardGap = 160, so card i starts at y = i * 160; BuildList, the list
        /// height and ScrollListTo all use this.
        /// </summary>
        private const float CardH = 148f;
        private const float CardGap = 12f;
        /// <summary>
        /// One action name serves both for reading the delete press and for the glyph shown on the
        /// Delete button.
        /// </summary>
        private const string PadDelete = "UISubmitAlt"; // digital left shoulder
        /// <summary>
        /// Item and equipment tiles step by Tile + TileGap = 68 pixels, in both columns and rows.
        /// </summary>
        const float Tile = 60f, TileGap = 8f;
        /// <summary>
        /// Set in Build and reused by BuildList and BuildDetails to size cards to their columns.
        /// </summary>
        private static float listW, detailW;

        // Pad input is skipped on the frame that opened the panel.
        static int openedFrame;

        public static void Open(Context ctx)
        {
            // Closing first throws away any previous canvas and releases Pad before it is blocked
            // again, so repeated Opens from tab switches or deletes keep Block and Release paired.
            Close();
            context = ctx;
            // Lets Update ignore pad input on this frame, so the press that opened the window does
            // not also act inside it.
            openedFrame = UnityEngine.Time.frameCount;
            Pad.Block();      // The title scene doesn't run MPEventSystem input.
            // In the lobby the tab is forced to the current session type; a main-menu open keeps
            // whichever tab was last used.
            if (ctx == Context.Lobby) multiplayerTab = !RoR2Application.isInSinglePlayer;
            // If construction throws, the error is logged and Close runs, so a half-built window
            // does not stay up with Pad blocked.
            try { Build(); }
            catch (Exception e)
            {
                Plugin.Log.LogError("Load window failed: " + e);
                Close();
            }
        }

        public static void Close()
        {
            // Unity defers Destroy to the end of the frame, so canvas still tests true on the next
            // line and the close frame is only stamped when a live window was really torn down.
            if (canvas) UnityEngine.Object.Destroy(canvas.gameObject);
            if (canvas) ClosedFrame = UnityEngine.Time.frameCount;    // Esc swallowed only when we killed the menu.
            canvas = null;
            tip = null;
            // The settings overlay lives under the canvas and goes with it; clearing the reference
            // keeps Update from treating a dead overlay as open.
            settings = null;
            Pad.Release();
        }

        public static void Update()
        {
            // If the canvas was destroyed along with its scene, the field is non-null but tests
            // false; Close then releases Pad and nulls the field, so later frames return at once.
            if (!canvas) { if (!ReferenceEquals(canvas, null)) Close(); return; }   // Gone with its scene: still release the game.
            // Esc backs out one level per press: the settings overlay first, then the whole
            // window.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (settings) CloseSettings();   // Settings is a panel inside a panel.
                else Close();
                return;
            }
            // The panel closes once the screen that opened it is gone.
            if (context == Context.Lobby && !PreGameController.instance) { Close(); return; }
            // Each context watches its own screen's controller; once it is gone the window closes
            // instead of outliving the menu.
            if (context == Context.MainMenu && !MainMenuController.instance) { Close(); return; }
            // The pad handlers return true when they have consumed this frame's input, often by
            // closing or rebuilding, and Update then stops before touching labels or the tip.
            if (UnityEngine.Time.frameCount != openedFrame && (settings ? HandleSettingsPad() : HandlePad())) return;
            // padLabels holds the Pad.Active value seen by the last RefreshLabels, so glyphs are
            // rewritten only when the device switches.
            if (Pad.Active != padLabels) RefreshLabels();

            if (tip && tip.gameObject.activeSelf)
            {
                // Converts the mouse into canvas-local coordinates, with a null camera; the tip's
                // anchors sit at the canvas centre, so these coordinates are used as its
                // anchoredPosition directly.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    canvas.transform as RectTransform, Input.mousePosition, null, out var p);
                float w = tip.sizeDelta.x;
                // The tip's pivot is its top-left corner, so it sits 18 right of and 22 below the
                // cursor, and x is capped so its right edge stays 8 inside the half-width.
                // Example: width 1920, tip 300 wide gives limit 960 - 300 - 8 = 652, so a cursor
                // at x 900 puts the tip at 652, not 918.
                float limit = CursorFix.Width / 2f - w - 8f;   // Whole tip, whatever the resolution.
                tip.anchoredPosition = new Vector2(Mathf.Min(p.x + 18f, limit), p.y - 22f);
            }
        }

        // Called by Kit while hovering an icon; only the open panel owns the tip.
        public static void ShowTip(string text)
        {
            // Before Build creates the tip, or after Close clears it, hover calls do nothing.
            if (!tip) return;
            // A null or empty text is how callers hide the tip, as CloseSettings does.
            if (string.IsNullOrEmpty(text))
            {
                tip.gameObject.SetActive(false);
                return;
            }
            tipText.text = text;
            // Width is the text's preferred width plus 28 of padding (text is inset 14 left and 10
            // right); the height is fixed at 40.
            tip.sizeDelta = new Vector2(tipText.GetPreferredValues(text).x + 28f, 40f);
            tip.gameObject.SetActive(true);
            // Moves the tip to the end of the canvas's children so it draws over anything added
            // later, such as the settings overlay.
            tip.SetAsLastSibling();
        }

        // --- Construction ------------------------------------------------

        private static void Build()
        {
            // The game's cursor is pinned to its design canvas, so a normal
            // overlay window never sees it at full-resolution pointer reach.
            canvas = CursorFix.MakeCanvas("CheepSaveWindow", order: 32000);
            RectTransform parent = canvas.transform as RectTransform;

            // Full-screen translucent black layer behind the window, a direct child of the canvas.
            Kit.Fill(Kit.Img(parent, new Color(0, 0, 0, 0.72f), name: "Dim").rectTransform);

            // Width is capped at 1720 but keeps 40 pixels of margin per side on narrower screens;
            // with a 1600 width the window is 1520 wide. The height is fixed.
            float panelW = Mathf.Min(1720f, CursorFix.Width - 80f);
            float panelH = 960f;

            root = Kit.Node(parent, "Window");
            root.anchorMin = root.anchorMax = root.pivot = new Vector2(0.5f, 0.5f);
            root.sizeDelta = new Vector2(panelW, panelH);
            Kit.Fill(Kit.Img(root, Kit.Surface, Kit.Round, name: "Bg").rectTransform);
            Kit.Fill(Kit.Img(root, Kit.Stroke, Kit.Ring, raycast: false, "Stroke").rectTransform);
            Kit.At(Kit.Img(root, Kit.Teal, Kit.RoundSmall, raycast: false, "Accent").rectTransform, 32, 0, 120, 4);

            // Local header metrics, distinct from the class constants Tile and TileGap: the header
            // row is 60 high and the tabs sit 8 apart.
            const float tile = 60f, gap = 8f;
            Kit.At(Kit.Raw(root, Kit.Tex("RoR2/Base/Common/MiscIcons/texRoR2Icon.png"), Kit.Teal).rectTransform,
                32, 30, 44, 44);
            Kit.At(Kit.Txt(root, Loc.T("LOAD"), 38, Kit.Text,
                TextAlignmentOptions.MidlineLeft, bold: true).rectTransform, 90, 22, 600, tile);

            float tabW = 260f;
            // The tabs hang off the right edge, with the gear to their left. For a 1720 window,
            // tabsX = 1720 - 32 - 520 - 8 = 1160 and settingsX = 1160 - 6 - 16 - 60 = 1078.
            float tabsX = panelW - 32f - tabW * 2 - gap;
            float settingsX = tabsX - 6f - 16f - tile;
            // Shared dark backdrop behind both tabs, starting 6 left of the first tab and 540
            // wide.
            Kit.At(Kit.Img(root, Kit.Card, Kit.Round, raycast: false, "Tabs").rectTransform,
                tabsX - 6f, 22, tabW * 2 + 20f, tile);
            soloTabLabel = Tab(root, tabsX, false, tabW);
            multiTabLabel = Tab(root, tabsX + tabW + gap, true, tabW);

            // The gear is a button with no label text; its icon is added as a child image below.
            var gear = Kit.Btn(root, null, Kit.Card, Kit.Text, OpenSettings, 22);
            Kit.At(gear.GetComponent<RectTransform>(), settingsX, 22, tile, tile);
            Kit.At(Kit.Img(gear.transform, Kit.Text, Kit.Gear, raycast: false, "Gear").rectTransform, 14, 14, 32, 32);
            Kit.Tip(gear.GetComponent<Image>(), Loc.T("SETTINGS"));
            // Right-aligned text just left of the gear; RefreshLabels fills it with the pad's Y
            // glyph and it stays empty otherwise.
            gearGlyph = Kit.Txt(root, "", 26, Kit.Text, TextAlignmentOptions.MidlineRight);
            Kit.At(gearGlyph.rectTransform, settingsX - 70, 22, 62, tile);
            Kit.At(Kit.Img(root, Kit.Stroke, raycast: false, name: "Line").rectTransform,
                32, 102, panelW - 64, 1);

            // Every Build reloads the saves for the current tab and resets selection and delete
            // confirmation.
            entries = SaveStore.List(multiplayerTab);
            selected = 0;
            confirmDelete = false;

            float topY = 124f, listTop = 112f;
            // With the fixed 960 height, listH = 960 - 124 - 112 = 724 for both columns.
            float listH = panelH - topY - listTop;
            listW = 560f;
            // The detail column takes the rest of the width: 1720 - 64 - 560 - 28 = 1068 on the
            // widest window.
            detailW = panelW - 64f - listW - 28f;

            // With no saves, only a centred mystery icon and a message are drawn; list and detail
            // columns are skipped, and Load and Delete are disabled further down.
            if (entries.Count == 0)
            {
                var empty = Kit.At(Kit.Node(root, "Empty"), 32, topY, panelW - 64f, listH);
                Kit.At(Kit.Raw(empty, Kit.Tex("RoR2/Base/Common/MiscIcons/texMysteryIcon.png"),
                    new Color(1, 1, 1, 0.35f)).rectTransform, (panelW - 64f) / 2f - 48f, listH / 2f - 130f, 96f, 96f);
                Kit.At(Kit.Txt(empty, Loc.T("NO_SAVES"), 26, Kit.Muted,
                    TextAlignmentOptions.Top, wrap: true).rectTransform, 80, listH / 2f - 10f, panelW - 64f - 160f, 120f);
            }
            else
            {
                listContent = Scroll(root, 32, topY, listW, listH, "List");
                detailContent = Scroll(root, 32 + listW + 28f, topY, detailW, listH, "Details");
                // BuildList must run before BuildDetails, since BuildList's Highlight call uses
                // the card arrays it has just filled.
                BuildList();
                BuildDetails();
            }

            // Footer row begins 88 above the window's bottom edge (872 on a 960-high window).
            float footY = panelH - 88;
            Kit.At(Kit.Txt(root, "<b>CheepSave</b>   " + string.Format(Loc.T("VERSION"), Plugin.Version), 17,
                new Color(1, 1, 1, 0.3f), TextAlignmentOptions.BottomLeft).rectTransform, 36, footY, 500, 56);

            // Footer buttons are placed right to left: Load at the right edge, Close 16 to its
            // left, then Delete 16 further left.
            loadBtn = Kit.Btn(root, Loc.T("LOAD"), Kit.Teal, Kit.OnTeal, LoadSelected, 26);
            Kit.At(loadBtn.GetComponent<RectTransform>(), panelW - 32 - 320, footY, 320, 62);
            // The text children are kept so RefreshLabels can add controller glyphs later.
            loadLabel = loadBtn.GetComponentInChildren<TextMeshProUGUI>();

            var closeBtn = Kit.Btn(root, Loc.T("CLOSE"), Kit.Card, Kit.Text, Close, 22);
            Kit.At(closeBtn.GetComponent<RectTransform>(), panelW - 32 - 320 - 16 - 220, footY, 220, 62);
            closeLabel = closeBtn.GetComponentInChildren<TextMeshProUGUI>();

            deleteBtn = Kit.Btn(root, Loc.T("DELETE"), new Color(Kit.Danger.r, Kit.Danger.g, Kit.Danger.b, 0.22f),
                Kit.Danger, DeleteSelected, 22);
            Kit.At(deleteBtn.GetComponent<RectTransform>(), panelW - 32 - 320 - 16 - 220 - 16 - 260, footY, 260, 62);
            deleteLabel = deleteBtn.GetComponentInChildren<TextMeshProUGUI>();

            // With no saves both actions are disabled; their handlers also bounds-check selected.
            loadBtn.interactable = deleteBtn.interactable = entries.Count > 0;
            // Fills in glyph prefixes now, before the first Update, and records the current device
            // in padLabels.
            RefreshLabels();

            // Tip goes last so it always draws above the cards.
            tip = Kit.Img(parent, new Color32(4, 6, 9, 245), Kit.RoundSmall, raycast: false, "Tip").rectTransform;
            // Centre anchors match the coordinates Update computes for the cursor.
            tip.anchorMin = tip.anchorMax = new Vector2(0.5f, 0.5f);
            tip.pivot = new Vector2(0, 1);
            tipText = Kit.Txt(tip, "", 19, Kit.Text, TextAlignmentOptions.MidlineLeft);
            Kit.Fill(tipText.rectTransform, left: 14, right: 10);
            // Hidden until ShowTip is given non-empty text.
            tip.gameObject.SetActive(false);
        }

        private static TextMeshProUGUI Tab(RectTransform parent, float x, bool multi, float w)
        {
            // The tab matching the current mode is drawn teal; the other is transparent with muted
            // text.
            bool active = multiplayerTab == multi;
            var btn = Kit.Btn(parent, Loc.T(multi ? "TAB_MULTI" : "TAB_SOLO"),
                active ? Kit.Teal : new Color(0, 0, 0, 0),
                active ? Kit.OnTeal : Kit.Muted,
                () => SwitchTab(multi), 21);
            Kit.At(btn.GetComponent<RectTransform>(), x, 28, w, 48);
            // In the lobby only the active tab can be clicked, so the other tab is shown but
            // inert.
            btn.interactable = active || context == Context.MainMenu;
            return btn.GetComponentInChildren<TextMeshProUGUI>();
        }

        // From the lobby nothing to load exists yet beyond this mode, so the
        // switch is display-only rather than a way to wander off mid-game.
        private static void SwitchTab(bool multi)
        {
            // Does nothing when the tab is already active or outside the main menu. Otherwise it
            // rebuilds through Open, which reloads entries for the other mode and, via Close, also
            // stamps ClosedFrame.
            if (multiplayerTab == multi || context != Context.MainMenu) return;
            multiplayerTab = multi;
            Open(context);
        }

        // Viewport + content scroll. The geometry is real: without the mask
        // the content paints straight over the detail column and footer.
        private static RectTransform Scroll(RectTransform parent, float x, float y, float w, float h, string name)
        {
            // Returns the content rect, not the scroll object; callers lay children out top-down
            // in it and then set its height.
            var scroll = Kit.At(Kit.Node(parent, name), x, y, w, h);
            var sr = scroll.gameObject.AddComponent<ScrollRect>();

            // Viewport stops 14 short of the right edge, leaving room for a 6-wide track (pad -
            // 8).
            float pad = 14f;                              // Track tucks away until there is something to scroll.
            var viewport = Kit.Fill(Kit.Node(scroll, "Viewport"), right: pad);
            // RectMask2D clips cards and details to the viewport rectangle.
            viewport.gameObject.AddComponent<RectMask2D>();
            // Transparent raycast target covering the viewport, so wheel and drag register over
            // gaps between cards as well as over them.
            Kit.Fill(Kit.Img(viewport, new Color(0, 0, 0, 0), raycast: true, name: "Hit").rectTransform);

            var content = Kit.Node(viewport, "Content");
            // Top-stretched with a top pivot: anchoredPosition.y grows as the view scrolls down,
            // which ScrollListTo and the stick scroll in HandlePad rely on.
            content.anchorMin = new Vector2(0, 1);
            content.anchorMax = new Vector2(1, 1);
            content.pivot = new Vector2(0.5f, 1f);
            // Starting height only; BuildList and BuildDetails overwrite it with the real content
            // height.
            content.sizeDelta = new Vector2(0, h);

            sr.viewport = viewport;
            sr.content = content;
            sr.horizontal = false;
            // Clamped movement and no inertia: content stops exactly at its ends and stops at once
            // when input ends.
            sr.movementType = ScrollRect.MovementType.Clamped;
            sr.scrollSensitivity = 45f;
            sr.inertia = false;

            var track = Kit.Img(scroll, new Color(1, 1, 1, 0.04f), Kit.RoundSmall, name: "Scrollbar");
            track.rectTransform.anchorMin = new Vector2(1, 0);
            track.rectTransform.anchorMax = Vector2.one;
            track.rectTransform.pivot = new Vector2(1, 0.5f);
            track.rectTransform.sizeDelta = new Vector2(pad - 8, 0);
            track.rectTransform.anchoredPosition = Vector2.zero;
            var bar = track.gameObject.AddComponent<Scrollbar>();
            bar.direction = Scrollbar.Direction.BottomToTop;

            var handle = Kit.Img(track.transform, new Color(Kit.Teal.r, Kit.Teal.g, Kit.Teal.b, 0.55f),
                Kit.RoundSmall, name: "Handle");
            Kit.Fill(handle.rectTransform);
            bar.handleRect = handle.rectTransform;
            bar.targetGraphic = handle;
            sr.verticalScrollbar = bar;
            // AutoHide keeps the bar out of sight while the content fits in the viewport.
            sr.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

            return content;
        }

        private static void BuildList()
        {
            // Both lists are cleared together so index i in each keeps referring to entries[i].
            cardBgs.Clear();
            cardMarks.Clear();
            // Card width matches the viewport, which is 14 narrower than the scroll area.
            float inner = listW - 14f;
            for (int i = 0; i < entries.Count; i++)
            {
                // Copies the loop variable so each click handler selects its own card.
                int index = i;
                var d = entries[i].data;
                var card = Kit.At(Kit.Masked(listContent, Kit.Card, "Save" + i), 0, i * (CardH + CardGap), inner, CardH);
                var bg = card.GetComponent<Image>();
                bg.raycastTarget = true;
                var btn = card.gameObject.AddComponent<Button>();
                btn.targetGraphic = bg;
                // Unity's selection navigation is turned off; d-pad movement is handled by
                // HandlePad instead.
                var nav = btn.navigation; nav.mode = Navigation.Mode.None; btn.navigation = nav;
                btn.onClick.AddListener(() => Select(index));
                card.gameObject.AddComponent<HoverSound>();
                cardBgs.Add(bg);

                // The stage being played is the thing worth seeing on a save.
                var map = Kit.ScenePreview(d.sceneName);
                // Cards without a scene preview keep their plain card colour.
                if (map)
                {
                    // Preview at 60% opacity, under a 45% card-coloured shade and a gradient over
                    // the left 85% that keeps the text readable.
                    var photo = Kit.Cover(card, map, inner, CardH);
                    Kit.Fill(photo.rectTransform);
                    photo.color = new Color(1, 1, 1, 0.6f);
                    Kit.Fill(Kit.Img(card, new Color(Kit.Card.r, Kit.Card.g, Kit.Card.b, 0.45f),
                        raycast: false, name: "Shade").rectTransform);
                    Kit.At(Kit.Img(card, Kit.Card, Kit.GradRight, raycast: false, "Fade").rectTransform,
                        0, 0, inner * 0.85f, CardH);
                }

                // Shows stages cleared + 1 as two digits, so a save with no clears reads "01".
                Kit.At(Kit.Txt(card, (d.stageClearCount + 1).ToString("00"), 66, Kit.Teal,
                    TextAlignmentOptions.TopLeft, bold: true).rectTransform, 22, 14, 110, 76);
                Kit.At(Kit.Txt(card, Loc.T("STAGE").ToUpperInvariant(), 14, Kit.Muted,
                    TextAlignmentOptions.TopLeft, bold: true).rectTransform, 26, 92, 110, 22);
                // The loop icon and count appear only after at least one loop.
                if (d.loopClearCount > 0)
                {
                    Kit.At(Kit.Raw(card, Kit.Tex("RoR2/Base/Achievements/texLoopOnceIcon.png"),
                        Kit.Muted).rectTransform, 24, 114, 20, 20);
                    Kit.At(Kit.Txt(card, d.loopClearCount.ToString(), 16, Kit.Muted,
                        TextAlignmentOptions.MidlineLeft, bold: true).rectTransform, 48, 113, 60, 22);
                }

                float x0 = 136f;
                Kit.At(Kit.Txt(card, Snapshot.SceneTitle(d.sceneName), 27, Kit.Text,
                    TextAlignmentOptions.TopLeft, bold: true).rectTransform,
                    x0, CardGap, inner - x0 - 16, 36);

                // One column per survivor so neither name nor kit can collide.
                float avail = inner - x0 - 16;
                // One column per player, from 64 to 220 wide. Example: inner 546 gives avail 546 -
                // 136 - 16 = 394; three players get 131 each, one player is capped at 220, and
                // eight players are raised to 64.
                float colW = d.players.Count > 0 ? Mathf.Clamp(avail / d.players.Count, 64, 220) : avail;
                float bx = x0;
                foreach (var p in d.players)
                {
                    // Stops once another 36-wide face would pass the right edge. With 64-wide
                    // columns from x 136 (limit 530), faces start at 136 through 456, and the
                    // seventh at 520 is cut.
                    if (bx + 36 > x0 + avail) break;
                    var body = BodyOf(PlayedBody(p));
                    Kit.At(Kit.Txt(card, p.name, 15, Kit.Text,
                        TextAlignmentOptions.BottomLeft, bold: true).rectTransform, bx, 48, colW - 8, 20);
                    var face = Kit.At(Kit.Masked(card, Kit.Ink, "Face"), bx, 70, 36, 36);
                    // Unknown bodies leave the face slot as a blank dark square.
                    if (body)
                        Kit.Fill(Kit.Raw(face, body.portraitIcon).rectTransform);
                    bx += colW;
                }
                // Save time uses the "g" format (short date and time in the current culture),
                // followed by elapsed run time from Time.
                Kit.At(Kit.Txt(card, entries[i].savedAt.ToString("g") + "   ·   " + Time(d.stopwatch), 17, Kit.Muted,
                    TextAlignmentOptions.TopLeft).rectTransform, x0, 114, inner - x0 - 16, 26);

                var mark = Kit.Img(card, Kit.Teal, raycast: false, name: "Selected");
                Kit.At(mark.rectTransform, 0, 0, 5, CardH);
                // Every card gets a strip; Highlight shows only the selected card's.
                cardMarks.Add(mark.gameObject);
            }
            // Content height is count x 160, counting a trailing gap; five saves give 800.
            listContent.sizeDelta = new Vector2(0, entries.Count * (CardH + CardGap));
            Highlight();
        }

        private static void Select(int i)
        {
            // Clicking the already selected card changes nothing, so an armed delete stays armed.
            if (i == selected) return;
            selected = i;
            // Moving to another save disarms a pending delete, so the confirmation never carries
            // over to a different save.
            confirmDelete = false;
            RefreshLabels();
            Highlight();
            BuildDetails();
        }

        private static void Highlight()
        {
            for (int i = 0; i < cardBgs.Count; i++)
            {
                bool on = i == selected;
                var btn = cardBgs[i].GetComponent<Button>();
                var c = btn.colors;
                // The selected card also sets selectedColor, because a clicked Button enters its
                // selected state and would otherwise show the default card colour.
                c.normalColor = c.selectedColor = on ? Kit.CardHover : Kit.Card;   // Selected must not dim to default.
                c.highlightedColor = Kit.CardHover;
                c.pressedColor = Kit.CardHover;
                btn.colors = c;
                cardMarks[i].SetActive(on);
            }
        }

        private static void BuildDetails()
        {
            // Old detail children are destroyed before the new ones are built; Unity removes them
            // at the end of the frame.
            foreach (Transform t in detailContent) UnityEngine.Object.Destroy(t.gameObject);
            // Empty-list guard; with no valid selection the column stays blank.
            if (selected < 0 || selected >= entries.Count) return;

            var d = entries[selected].data;
            float inner = detailW - 14f;
            float y = 0;

            // Hero banner, 270 high, with the scene preview behind an upward gradient and the
            // title placed near its bottom.
            var hero = Kit.At(Kit.Masked(detailContent, Kit.Card, "Hero"), 0, y, inner, 270f);
            var bg = Kit.ScenePreview(d.sceneName);
            if (bg) Kit.Fill(Kit.Cover(hero, bg, inner, 270f).rectTransform);
            Kit.Fill(Kit.Img(hero, Kit.Surface, Kit.GradUp, raycast: false, "Shade").rectTransform);
            Kit.At(Kit.Txt(hero, Snapshot.SceneTitle(d.sceneName), 46, Kit.Text,
                TextAlignmentOptions.BottomLeft, bold: true).rectTransform, 28, 150, inner - 56, 64);
            Kit.At(Kit.Raw(hero, Kit.Tex("RoR2/Base/Common/MiscIcons/texTeleporterIconOutlined.png"),
                Kit.Teal).rectTransform, 28, 222, 26, 26);
            int stage = d.stageClearCount + 1;
            string line = Loc.T("STAGE") + " " + stage;
            if (d.loopClearCount > 0)
                line += "   ·   " + string.Format(Loc.T("LOOP"), d.loopClearCount);
            Kit.At(Kit.Txt(hero, line, 22, Kit.Text,
                TextAlignmentOptions.MidlineLeft, bold: true).rectTransform, 62, 220, inner - 100, 30);

            // If the mode name cannot be found in the catalog, the raw gameMode string is shown
            // instead.
            var mode = GameModeCatalog.FindGameModePrefabComponent(d.gameMode);
            // Chips run right to left from 20 inside the right edge; each Chip returns the right
            // edge for the next one. The difficulty chip is skipped if no rule names a difficulty.
            float cy = inner - 20f;
            var diff = Difficulty(d);
            if (diff != null)
                cy = Chip(hero, cy, diff.GetIconSprite(), null, Language.GetString(diff.nameToken), diff.color);
            Chip(hero, cy, null, Kit.Tex("RoR2/Base/Common/MiscIcons/texRoR2Icon.png"),
                mode ? Language.GetString(mode.nameToken) : d.gameMode, Kit.Text);

            y += 270f + 16f;

            const float gap = 12f;
            // Team gold is the sum of every player's money.
            uint gold = 0;
            foreach (var p in d.players) gold += p.money;
            // Four tiles with three 12-pixel gaps: an inner width of 1054 gives (1054 - 36) / 4 =
            // 254.5 per tile.
            float tileW = (inner - gap * 3) / 4f;
            // Local helper that reads the current y, so the four tiles share one row.
            void Tile(int index, Texture icon, string value, string label, Color valueColor)
                => StatTile(index * (tileW + gap), y, tileW, icon, value, label, valueColor);
            Tile(0, Kit.Tex("RoR2/DLC3/UI/texTempItemsTimer.png"),
                Time(d.stopwatch), Loc.T("TIME"), Kit.Text);
            Tile(1, Kit.Tex("RoR2/Base/Common/MiscIcons/texTeleporterCharge.png"),
                (d.teamLevel > 0 ? d.teamLevel : 1).ToString(), Loc.T("LEVEL"), Kit.Teal);
            Tile(2, Kit.Tex("RoR2/Base/Common/MiscIcons/texRuleBonusStartingMoney.png"),
                "$" + gold, Loc.T("GOLD"), Kit.Amber);
            Tile(3, Kit.Tex("RoR2/Base/UI/texCrownIcon.png"),
                d.players.Count.ToString(), Loc.T("PLAYERS"), Kit.Text);
            // Tiles are 104 high, plus 22 of spacing.
            y += 126;

            y = Section(detailContent, y, inner,
                Kit.Tex("RoR2/Base/Common/MiscIcons/texUnlockIcon.png"), Loc.T("ARTIFACTS"));
            var artifacts = Artifacts(d);
            if (artifacts.Count == 0)
            {
                Kit.At(Kit.Txt(detailContent, Loc.T("NONE"), 20, Kit.Muted,
                    TextAlignmentOptions.TopLeft).rectTransform, 4, y, inner, 30);
                y += 40;
            }
            else
            {
                for (int i = 0; i < artifacts.Count; i++)
                {
                    // Artifact slots are 50 wide at a 58 pitch, in one row with no wrapping.
                    var slot = Kit.At(Kit.Img(detailContent, Kit.Card, Kit.RoundSmall, raycast: false, name: "Artifact").rectTransform,
                        i * 58f, y, 50, 50);
                    Kit.Fill(Kit.Icon(slot, Kit.SpriteOf(artifacts[i].smallIconSelectedSprite,
                        artifacts[i].smallIconSelectedReference)).rectTransform, 5, 5, 5, 5);
                    Kit.Tip(slot.GetComponent<Image>(), Language.GetString(artifacts[i].nameToken));
                }
                y += 66;
            }

            y += 6;
            y = Section(detailContent, y, inner,
                Kit.Tex("RoR2/Base/UI/texCrownIcon.png"), Loc.T("PLAYERS"));
            foreach (var p in d.players)
                y = PlayerCard(p, y, inner) + 14;

            // Content height follows the built rows, so the scrollbar matches this save.
            detailContent.sizeDelta = new Vector2(0, y + 10f);
            // Scroll goes back to the top, since the previous save's offset could exceed the new,
            // shorter content.
            detailContent.anchoredPosition = Vector2.zero;   // Heights shrink between saves.
        }

        // A chip hugging its own content rides differently on every entry.
        private static float Chip(RectTransform parent, float right, Sprite sprite, Texture tex,
            string text, Color c)
        {
            // The label is created and measured first, then moved into the chip, because the
            // chip's width depends on the text.
            var label = Kit.Txt(parent, text, 20, c, TextAlignmentOptions.MidlineLeft, bold: true);
            // Text width is capped at 320; w adds 28 of padding and 38 for the icon. Example: text
            // 100 wide gives w = 166, and the next chip's right edge is right - 176.
            float tw = Mathf.Min(label.GetPreferredValues(text).x, 320f);
            float w = tw + 28f + 38f;
            var chip = Kit.At(Kit.Img(parent, new Color(0.03f, 0.04f, 0.06f, 0.82f),
                Kit.Round, raycast: false, "Chip").rectTransform, right - w, 20, w, 46);
            // A Sprite is drawn as an icon; otherwise the Texture is drawn tinted muted.
            Kit.At(sprite ? Kit.Icon(chip, sprite).rectTransform : Kit.Raw(chip, tex, Kit.Muted).rectTransform,
                12, 9, 28, 28);
            label.transform.SetParent(chip, false);
            Kit.At(label.rectTransform, 48, 0, tw + 6, 46);
            return right - w - 10;
        }

        private static void StatTile(float x, float y, float w, Texture icon, string value, string label, Color valueColor)
        {
            // Tile is 104 high, with a short coloured bar at the top in the value's colour at 70%
            // alpha.
            var tile = Kit.At(Kit.Img(detailContent, Kit.Card, Kit.Round, raycast: false, "Stat").rectTransform,
                x, y, w, 104);
            Kit.At(Kit.Img(tile, new Color(valueColor.r, valueColor.g, valueColor.b, 0.7f), Kit.RoundSmall, raycast: false,
                "Bar").rectTransform, 18, 0, 36, 3);
            Kit.At(Kit.Raw(tile, icon, new Color(1, 1, 1, 0.85f)).rectTransform, 18, 32, 40, 40);
            Kit.At(Kit.Txt(tile, value, 32, valueColor, TextAlignmentOptions.TopLeft, bold: true).rectTransform,
                72, 18, w - 84, 44);
            Kit.At(Kit.Txt(tile, label, 17, Kit.Muted, TextAlignmentOptions.TopLeft).rectTransform, 72, 62, w - 84, 26);
        }

        private static float Section(RectTransform parent, float y, float w, Texture icon, string title)
        {
            Kit.At(Kit.Raw(parent, icon, Kit.Teal).rectTransform, 0, y + 2, 24, 24);
            Kit.At(Kit.Txt(parent, title.ToUpperInvariant(), 18, Kit.Teal,
                TextAlignmentOptions.MidlineLeft, bold: true).rectTransform, 34, y, w - 40, 28);
            Kit.At(Kit.Img(parent, Kit.Stroke, raycast: false, name: "Line").rectTransform, 0, y + 36, w, 1);
            // The next content starts 50 below y, just under the 1-pixel rule at y + 36.
            return y + 50;
        }

        private static float PlayerCard(PlayerData p, float y, float w)
        {
            var body = BodyOf(PlayedBody(p));
            // Items, equipment and allies are resolved before the card is made, because their
            // counts decide its height.
            var items = Items(p.inv);
            var equip = Equipment(p.inv);
            var allies = Allies(p);

            // Rows wrap so a modded inventory cannot spill past the card.
            int perRow = Mathf.Max(1, Mathf.FloorToInt((w - 40 + TileGap) / (Tile + TileGap)));
            // perRow fits 60-wide tiles at 68 pitch inside w - 40; w = 1054 gives floor(1022 / 68)
            // = 15. Height is 140 for the header, plus 36 + rows x 68 + 8 for items: 20 items on 2
            // rows give 140 + 36 + 136 + 8 = 320.
            float h = 140;
            if (items.Count > 0) h += 36 + Rows(items.Count, perRow) * (Tile + TileGap) + 8;
            if (equip.Count > 0) h += 36 + Tile + 16;
            if (allies.Count > 0) h += 36 + Tile + 8;

            var card = Kit.At(Kit.Img(detailContent, Kit.Card, Kit.Round, raycast: false,
                "Player").rectTransform, 0, y, w, h);

            // The survivor background always draws; the portrait goes on top only if the body
            // resolves.
            var face = Kit.At(Kit.Masked(card, Kit.Ink, "Portrait"), 20, 20, 100, 100);
            Kit.Fill(Kit.Raw(face, Kit.Tex("RoR2/Base/Common/texSurvivorBGIcon.png")).rectTransform);
            if (body)
                Kit.Fill(Kit.Raw(face, body.portraitIcon).rectTransform);

            // Name and role are limited to w - 420 so they stay clear of the money column on the
            // right.
            Kit.At(Kit.Txt(card, p.name, 30, Kit.Text,
                TextAlignmentOptions.TopLeft, bold: true).rectTransform, 140, 24, w - 420, 40);
            // The localised body name when the body resolves, otherwise the raw body string.
            string role = body ? Language.GetString(body.baseNameToken) : PlayedBody(p);
            // A lobby pick is shown only when the played body differs from a non-empty lobby body.
            if (PlayedBody(p) != p.body && !string.IsNullOrEmpty(p.body))
            {
                // The body picked in the lobby differs from the one played now.
                var was = BodyOf(p.body);
                role += "   <color=#56636f>·   "
                    + string.Format(Loc.T("LOBBY_PICK"), was ? Language.GetString(was.baseNameToken) : p.body)
                    + "</color>";
            }
            Kit.At(Kit.Txt(card, role, 21, Kit.Muted,
                TextAlignmentOptions.TopLeft).rectTransform, 140, 66, w - 420, 30);

            float sy = 28f;
            Money(card, w, sy, Kit.Tex("RoR2/Base/Common/MiscIcons/texRuleBonusStartingMoney.png"),
                "$" + p.money, Kit.Amber, Loc.T("GOLD"));
            if (p.voidCoins > 0)
                Money(card, w, sy + 44, Kit.Tex("RoR2/DLC1/VoidCoin/texVoidCoinIcon.png"),
                    p.voidCoins.ToString(), Kit.Violet, Loc.T("VOID"));

            // Sections start at 140, the same base the height estimate used, so drawing and height
            // agree.
            float cy = 140;
            if (items.Count > 0)
            {
                cy = SubTitle(card, cy, Kit.Tex("RoR2/Base/Common/MiscIcons/texInventoryIconOutlined.png"),
                    Loc.T("ITEMS") + "  ·  " + Total(items));
                for (int i = 0; i < items.Count; i++)
                    ItemTile(card, 20 + (i % perRow) * (Tile + TileGap), cy + (i / perRow) * (Tile + TileGap), items[i]);
                // Advances by the same row count that went into h.
                cy += Rows(items.Count, perRow) * (Tile + TileGap) + 8;
            }
            if (equip.Count > 0)
            {
                cy = SubTitle(card, cy, Kit.Tex("RoR2/Base/Common/MiscIcons/texLootIconOutlined.png"), Loc.T("EQUIPMENT"));
                // Equipment is a single unwrapped row; h allows room for one row.
                for (int i = 0; i < equip.Count; i++)
                    ItemTile(card, 20 + i * (Tile + TileGap), cy, equip[i]);
                cy += Tile + 16;
            }

            if (allies.Count > 0)
            {
                cy = SubTitle(card, cy, Kit.Tex("RoR2/Base/Common/MiscIcons/texDroneIconOutlined.png"), Loc.T("ALLIES"));
                // Ally slots are 56 wide at a 64 pitch; the loop stops adding once the next slot
                // would start past w - 70.
                float allyStep = 64f;
                float alx = 20;
                foreach (var a in allies)
                {
                    var slot = Kit.At(Kit.Masked(card, Kit.Ink, "Ally"), alx, cy, 56, 56);
                    if (a.icon) Kit.Fill(Kit.Raw(slot, a.icon).rectTransform);
                    if (a.count > 1) Badge(slot, "×" + a.count);
                    Kit.Tip(slot.GetComponent<Image>(), a.count > 1 ? a.name + " ×" + a.count : a.name);
                    alx += allyStep;
                    if (alx > w - 70) break;
                }
            }
            // Returns the card's bottom edge for the caller to stack the next card.
            return y + h;
        }

        private static void Money(RectTransform card, float w, float y, Texture icon, string value,
            Color c, string tipText)
        {
            // The value is right-aligned to end at w - 56, just left of the 32-pixel icon; the
            // tooltip is attached to the icon.
            Kit.At(Kit.Txt(card, value, 28, c, TextAlignmentOptions.MidlineRight, bold: true).rectTransform,
                w - 270, y, 214, 36);
            var img = Kit.Raw(card, icon);
            Kit.At(img.rectTransform, w - 52, y + 2, 32, 32);
            Kit.Tip(img, tipText);
        }

        private static float SubTitle(RectTransform card, float y, Texture icon, string text)
        {
            Kit.At(Kit.Raw(card, icon, Kit.Muted).rectTransform, 20, y + 3, 20, 20);
            Kit.At(Kit.Txt(card, text, 17, Kit.Muted, TextAlignmentOptions.MidlineLeft, bold: true).rectTransform,
                48, y, 600, 26);
            // Items, equipment or allies follow 36 below the subtitle.
            return y + 36;
        }

        private static void ItemTile(RectTransform parent, float x, float y, Item it)
        {
            // Translucent dark slot; the tier background fills it and the icon is inset 3 pixels
            // on each side.
            var slot = Kit.At(Kit.Masked(parent, new Color(0, 0, 0, 0.35f), "Item"), x, y, Tile, Tile);
            if (it.bg) Kit.Fill(Kit.Raw(slot, it.bg).rectTransform);
            if (it.icon) Kit.Fill(Kit.Icon(slot, it.icon).rectTransform, 3, 3, 3, 3);
            // Counts show only above 1, both in the corner badge and in the tooltip.
            if (it.count > 1) Badge(slot, "×" + it.count);
            Kit.Tip(slot.GetComponent<Image>(), it.count > 1 ? it.name + "  ×" + it.count : it.name);
        }

        private static void Badge(RectTransform slot, string text)
        {
            var t = Kit.Txt(slot, text, 16, Color.white, alignment: TextAlignmentOptions.BottomRight, bold: true);
            Kit.Fill(t.rectTransform, 0, 0, 4, 1);
            // A thin black outline keeps the count readable over light icons.
            t.outlineWidth = 0.25f;
            t.outlineColor = new Color32(0, 0, 0, 255);
        }

        /// <summary>
        /// Ceiling division: 20 items at 15 per row give (20 + 14) / 15 = 2 rows. per must be at
        /// least 1, which PlayerCard ensures.
        /// </summary>
        private static int Rows(int n, int per) => (n + per - 1) / per;

        private static bool HandlePad()
        {
            // Checks run in order: cancel closes, Y opens settings, bumpers switch tabs in the
            // main menu, then list actions only if there are saves.
            if (Pad.Down("UICancel"))
            {
                Kit.Sound("Play_UI_menuClick");
                Close();
                return true;
            }
            if (Pad.YDown())
            {
                Kit.Sound("Play_UI_menuClick");
                OpenSettings();
                return true;
            }
            if (context == Context.MainMenu && (Pad.Down("UITabLeft") || Pad.Down("UITabRight")))
            {
                Kit.Sound("Play_UI_menuClick");
                // The right bumper goes to multiplayer and the left to solo; if both are down,
                // right wins.
                SwitchTab(Pad.Down("UITabRight"));   // each bumper goes to the tab that shows its glyph
                return true;
            }
            // With no saves, only the header actions above respond.
            if (entries.Count == 0) return false;

            int step = Pad.Step();
            if (step != 0)
            {
                // A positive step lowers the index; the result is clamped to the list with no
                // wrap-around, and the list scrolls only when the index actually changed.
                int n = Mathf.Clamp(selected - step, 0, entries.Count - 1);
                if (n != selected) { Kit.Sound("Play_UI_menuHover"); Select(n); ScrollListTo(n); }
            }

            float ry = Pad.Axis("AimVerticalStick");
            // The right stick scrolls details at up to 1400 pixels a second past a 0.2 deadzone,
            // on unscaled time, clamped between the top and content height minus viewport height.
            if (Mathf.Abs(ry) > 0.2f)
            {
                var vp = (RectTransform)detailContent.parent;
                float max = Mathf.Max(0f, detailContent.sizeDelta.y - vp.rect.height);
                var pos = detailContent.anchoredPosition;
                pos.y = Mathf.Clamp(pos.y - ry * 1400f * UnityEngine.Time.unscaledDeltaTime, 0f, max);
                detailContent.anchoredPosition = pos;
            }

            if (Pad.Down("UISubmit")) { Kit.Sound("Play_UI_menuClick"); LoadSelected(); return true; }
            // Delete responds only while a pad is active; the first press arms, a second deletes.
            if (Pad.Active && Pad.Down(PadDelete)) { Kit.Sound("Play_UI_menuClick"); DeleteSelected(); return true; }
            return false;
        }

        // Keep the selected card in view after a d-pad step moves past the edge.
        private static void ScrollListTo(int i)
        {
            // Brings the selected card fully into view. Example: view 724, card 5 spans 800 to
            // 948; at pos.y 0 its bottom is past 724, so pos.y becomes 948 - 724 = 224.
            float view = ((RectTransform)listContent.parent).rect.height;
            float top = i * (CardH + CardGap), bottom = top + CardH;
            var pos = listContent.anchoredPosition;
            if (top < pos.y) pos.y = top;
            else if (bottom > pos.y + view) pos.y = bottom - view;
            listContent.anchoredPosition = pos;
        }

        // Controller glyphs only - keyboard tooltips would mismatch the bindings.
        private static bool padLabels;

        private static void RefreshLabels()
        {
            // Records the device so Update can detect the next switch.
            padLabels = Pad.Active;
            if (gearGlyph) gearGlyph.text = Pad.YGlyph();
            if (loadLabel) loadLabel.text = WithGlyph("UISubmit", Loc.T("LOAD"));
            if (closeLabel) closeLabel.text = WithGlyph("UICancel", Loc.T("CLOSE"));
            // The Delete label switches to its confirm text while a delete is armed.
            if (deleteLabel) deleteLabel.text = WithGlyph(PadDelete, Loc.T(confirmDelete ? "CONFIRM_DELETE" : "DELETE"));

            // Lobby tab labels keep the plain text Tab gave them, since bumpers do not switch tabs
            // there.
            if (context != Context.MainMenu) return;
            if (soloTabLabel) soloTabLabel.text = WithGlyph("UITabLeft", Loc.T("TAB_SOLO"));
            if (multiTabLabel)
            {
                string g = Pad.Glyph("UITabRight");
                // The multiplayer glyph goes after the text and the solo one before it, so each
                // sits on its bumper's side.
                multiTabLabel.text = g.Length > 0 ? Loc.T("TAB_MULTI") + " " + g : Loc.T("TAB_MULTI");
            }
        }

        private static string WithGlyph(string action, string text)
        {
            string g = Pad.Glyph(action);
            // When Pad.Glyph returns an empty string, the plain text is shown.
            return g.Length > 0 ? g + " " + text : text;
        }

        /// <summary>
        /// A new list on every call; its order fixes the settings rows and the indexes used by
        /// settingsSel, Toggle and HandleSettingsPad.
        /// </summary>
        private static List<Option> Options() => new()
        {
            new() { entry = Plugin.AutoSave,       key = "OPT_AUTOSAVE" },
            new() { entry = Plugin.StageStartOnly, key = "OPT_STAGESTART" },
            new() { entry = Plugin.DeleteOnDeath,  key = "OPT_DELDEATH" },
            new() { entry = Plugin.DeleteOnWin,    key = "OPT_DELWIN" },
        };

        // --- Settings ----------------------------------------------------

        private static RectTransform settings;
        /// <summary>
        /// Highlighted settings row; OpenSettings resets it to 0, and rebuilds keep it.
        /// </summary>
        private static int settingsSel;

        private static void OpenSettings()
        {
            settingsSel = 0;
            BuildSettings();
        }

        private static void CloseSettings()
        {
            if (settings) UnityEngine.Object.Destroy(settings.gameObject);
            settings = null;
            // Hides any tip left by a hover inside the overlay.
            ShowTip(null);
        }

        private static void BuildSettings()
        {
            // Rebuilds from scratch on every change, destroying the previous overlay first.
            if (settings) UnityEngine.Object.Destroy(settings.gameObject);

            // Hover dims and mouse handles every option, as on the save cards.
            var keys = Options();
            // Overlay covers the window and takes raycasts, so clicks do not reach the panel
            // behind it.
            settings = Kit.Fill(Kit.Img(root, new Color(0, 0, 0, 0.6f), Kit.Round,
                raycast: true, name: "Settings").rectTransform);
            // Header 108, 124 per option, footer 96: four options give 700.
            float boxH = 108f + keys.Count * 124f + 96f;
            var box = Kit.Node(settings, "Box");
            box.anchorMin = box.anchorMax = box.pivot = new Vector2(0.5f, 0.5f);
            box.sizeDelta = new Vector2(980, boxH);
            Kit.Fill(Kit.Img(box, Kit.Surface, Kit.Round, name: "Bg").rectTransform);
            Kit.Fill(Kit.Img(box, Kit.Stroke, Kit.Ring, raycast: false, "Stroke").rectTransform);
            Kit.At(Kit.Img(box, Kit.Teal, Kit.RoundSmall, raycast: false, "Accent").rectTransform, 32, 0, 120, 4);
            Kit.At(Kit.Img(box, Kit.Teal, Kit.Gear, raycast: false, "Gear").rectTransform, 32, 30, 40, 40);
            Kit.At(Kit.Txt(box, Loc.T("SETTINGS"), 34, Kit.Text,
                TextAlignmentOptions.MidlineLeft, bold: true).rectTransform, 86, 22, 860, 56);

            float rowW = 916f;
            for (int i = 0; i < keys.Count; i++)
            {
                int index = i;
                bool on = keys[i].entry.Value;
                // A local, separate from the selected save index.
                var selected = i == settingsSel;
                var row = Kit.At(Kit.Img(box, selected ? Kit.CardHover : Kit.Card,
                    Kit.Round, name: "Option").rectTransform, 32, 108 + i * 124f, rowW, 112);
                var rowBtn = row.gameObject.AddComponent<Button>();
                rowBtn.targetGraphic = row.GetComponent<Image>();
                var nav = rowBtn.navigation; nav.mode = Navigation.Mode.None; rowBtn.navigation = nav;
                // A highlight tint above 1 brightens the row on hover.
                var rc = rowBtn.colors; rc.highlightedColor = new Color(1.15f, 1.15f, 1.15f, 1f); rowBtn.colors = rc;
                rowBtn.onClick.AddListener(() => { Kit.Sound("Play_UI_menuClick"); Toggle(index); });
                row.gameObject.AddComponent<HoverSound>();
                // The teal strip marks the pad cursor and appears only when a pad is active.
                if (selected && Pad.Active)
                    Kit.At(Kit.Img(row, Kit.Teal, raycast: false, name: "Selected").rectTransform, 0, 0, 5, 112);
                Kit.At(Kit.Txt(row, Loc.T(keys[i].key), 24, Kit.Text,
                    TextAlignmentOptions.TopLeft, bold: true).rectTransform, 28, 18, rowW - 180, 34);
                Kit.At(Kit.Txt(row, Loc.T(keys[i].key + "_DESC"), 18, Kit.Muted,
                    TextAlignmentOptions.TopLeft, wrap: true).rectTransform, 28, 54, rowW - 180, 52);

                var track = Kit.At(Kit.Img(row, on ? Kit.Teal : Kit.Ink,
                    Kit.Round, raycast: false, "Switch").rectTransform, rowW - 28 - 84, 34, 84, 44);
                Kit.Fill(Kit.Img(track, Kit.Stroke, Kit.Ring, raycast: false, "Stroke").rectTransform);
                // The knob sits at x 44 when on and x 4 when off inside the 84-wide switch track.
                Kit.At(Kit.Img(track, on ? Kit.OnTeal : Kit.Muted,
                    Kit.Round, raycast: false, "Knob").rectTransform, on ? 44 : 4, 4, 36, 36);
            }

            // Footer 82 above the box's bottom: 618 for four options.
            float footY = boxH - 82;
            Kit.At(Kit.Txt(box, Loc.T("SETTINGS_NOTE"), 17, new Color(1, 1, 1, 0.35f),
                TextAlignmentOptions.MidlineLeft, wrap: true).rectTransform, 36, footY, 652, 58);
            Kit.At(Kit.Btn(box, WithGlyph("UICancel", Loc.T("CLOSE")), Kit.Teal,
                Kit.OnTeal, CloseSettings, 22).GetComponent<RectTransform>(),
                708, footY, 240, 58);
        }

        private static void Toggle(int i)
        {
            var keys = Options();
            // Out-of-range indexes are ignored.
            if (i < 0 || i >= keys.Count) return;
            keys[i].entry.Value = !keys[i].entry.Value;
            // The cursor moves to the toggled row, so a mouse click also moves the pad highlight.
            settingsSel = i;
            Plugin.Log.LogInfo("Setting " + keys[i].entry.Definition.Key + " = " + keys[i].entry.Value);
            BuildSettings();   // Rows are cheap; stay truthful to the config.
        }

        private static bool HandleSettingsPad()
        {
            // Cancel or Y closes only the overlay; the window stays open.
            if (Pad.Down("UICancel") || Pad.YDown())
            {
                Kit.Sound("Play_UI_menuClick");
                CloseSettings();
                return true;
            }
            int n = Pad.Step();
            if (n != 0)
            {
                int to = Mathf.Clamp(settingsSel - n, 0, Options().Count - 1);
                if (to != settingsSel) { Kit.Sound("Play_UI_menuHover"); settingsSel = to; BuildSettings(); }
                // A step is consumed even at the list's end, so it never reaches the main panel.
                return true;
            }
            if (Pad.Down("UISubmit")) { Kit.Sound("Play_UI_menuClick"); Toggle(settingsSel); return true; }
            return false;
        }

        // --- Resolution --------------------------------------------------

        private static string PlayedBody(PlayerData p)
            => string.IsNullOrEmpty(p.stageBody) ? p.body : p.stageBody;

        private static CharacterBody BodyOf(string bodyName)
        {
            // Empty or unknown names give null; callers check the result before reading portraits
            // or names.
            var idx = string.IsNullOrEmpty(bodyName) ? BodyIndex.None : BodyCatalog.FindBodyIndex(bodyName);
            return idx == BodyIndex.None ? null : BodyCatalog.GetBodyPrefabBodyComponent(idx);
        }

        private static string Time(float stopwatch)
        {
            int t = Mathf.FloorToInt(stopwatch);
            // Whole seconds; under an hour it shows mm:ss, otherwise h:mm:ss. 125.7 gives "02:05",
            // 3725 gives "1:02:05".
            return t < 3600 ? $"{t / 60:00}:{t % 60:00}" : $"{t / 3600}:{t / 60 % 60:00}:{t % 60:00}";
        }

        private static int Total(List<Item> items)
        {
            int n = 0;
            // Sums stack counts for the ITEMS subtitle, so three stacks of 2 show 6.
            foreach (var it in items) n += it.count;
            return n;
        }

        private static DifficultyDef Difficulty(CheepSaveData d)
        {
            // The first rule whose choice carries a difficulty wins; with none, the result is null
            // and no chip is drawn.
            foreach (var r in d.rules)
            {
                var choice = RuleCatalog.FindChoiceDef(r);
                if (choice != null && choice.difficultyIndex != DifficultyIndex.Invalid)
                    return DifficultyCatalog.GetDifficultyDef(choice.difficultyIndex);
            }
            return null;
        }

        private static List<ArtifactDef> Artifacts(CheepSaveData d)
        {
            var list = new List<ArtifactDef>();
            foreach (var r in d.rules)
            {
                // Rules whose names do not end in ".On" are skipped.
                if (!r.EndsWith(".On")) continue;   // A toggle rule on means enabled.
                var choice = RuleCatalog.FindChoiceDef(r);
                // Unknown rules and non-artifact choices are skipped.
                if (choice == null || choice.artifactIndex == ArtifactIndex.None) continue;
                var def = ArtifactCatalog.GetArtifactDef(choice.artifactIndex);
                if (def) list.Add(def);
            }
            return list;
        }

        // Hidden items stay out; the rest sort by tier, then by name.
        private static List<Item> Items(InvData inv)
        {
            var counts = new List<KeyValuePair<ItemDef, int>>();
            foreach (var stack in inv.items)
            {
                var idx = ItemCatalog.FindItemIndex(stack.name);
                var def = idx == ItemIndex.None ? null : ItemCatalog.GetItemDef(idx);
                // Adds permanent and temporary counts; totals of 0 and unknown names are dropped.
                int c = stack.count + stack.temp;
                if (def && !def.hidden && c > 0) counts.Add(new KeyValuePair<ItemDef, int>(def, c));
            }
            // Sorts by tier, then ordinal by internal item name, not the localised one.
            counts.Sort((a, b) => a.Key.tier == b.Key.tier
                ? string.CompareOrdinal(a.Key.name, b.Key.name) : a.Key.tier.CompareTo(b.Key.tier));

            var list = new List<Item>();
            foreach (var kv in counts)
            {
                // The tier background is missing when the tier has no def.
                var tier = ItemTierCatalog.GetItemTierDef(kv.Key.tier);
                list.Add(new Item
                {
                    icon = Kit.SpriteOf(kv.Key.pickupIconSprite, kv.Key.pickupIconSpriteReference),
                    bg = tier ? tier.bgIconTexture : null,
                    name = Language.GetString(kv.Key.nameToken),
                    count = kv.Value,
                });
            }
            return list;
        }

        private static List<Item> Equipment(InvData inv)
        {
            var list = new List<Item>();
            foreach (var slot in inv.equipment)
            {
                // Unknown equipment is skipped; each known slot is one tile with count 1.
                var idx = EquipmentCatalog.FindEquipmentIndex(slot.name);
                var def = idx == EquipmentIndex.None ? null : EquipmentCatalog.GetEquipmentDef(idx);
                if (!def) continue;
                list.Add(new Item
                {
                    icon = Kit.SpriteOf(def.pickupIconSprite, def.pickupIconSpriteReference),
                    bg = Kit.Tex(def.isLunar ? "RoR2/Base/Common/texLunarBGIcon.png"
                                             : "RoR2/Base/Common/texEquipmentBGIcon.png"),
                    name = Language.GetString(def.nameToken),
                    count = 1,
                });
            }
            return list;
        }

        // Minions with the same display name share one tile with a count.
        private class Ally
        {
            /// <summary>
            /// Null when the minion's body cannot be resolved; the slot then stays blank.
            /// </summary>
            public Texture icon;
            public string name;
            public int count;
        }

        private static List<Ally> Allies(PlayerData p)
        {
            // Keyed by display name, or the raw master name when no body resolves, so two masters
            // with the same display name share one tile.
            var merged = new Dictionary<string, Ally>();
            var list = new List<Ally>();   // First-seen order, not arbitrary.
            foreach (var minion in p.minions)
            {
                var prefab = MasterCatalog.GetMasterPrefab(MasterCatalog.FindMasterIndex(minion.master));
                var master = prefab ? prefab.GetComponent<CharacterMaster>() : null;
                var body = master && master.bodyPrefab ? master.bodyPrefab.GetComponent<CharacterBody>() : null;
                string name = body ? Language.GetString(body.baseNameToken) : minion.master;
                // A repeat name only raises the count on the tile already listed.
                if (merged.TryGetValue(name, out var ally)) { ally.count++; continue; }
                ally = new Ally { name = name, icon = body ? body.portraitIcon : null, count = 1 };
                merged[name] = ally;
                list.Add(ally);
            }
            return list;
        }

        // --- Actions -----------------------------------------------------

        private static void LoadSelected()
        {
            // Nothing happens without a valid selection, as when the list is empty.
            if (selected < 0 || selected >= entries.Count) return;
            var d = entries[selected].data;

            // Loader.Begin gets the save before Close tears the window down; from the lobby
            // nothing further runs here.
            Loader.Begin(d);
            Close();

            if (context == Context.Lobby)
                return;

            // Drive the title menu's own buttons so the transition runs as usual.
            var title = UnityEngine.Object.FindObjectOfType<TitleMenuController>();

            // Solo runs start the way the title menu's solo button does, setting the game mode and
            // hosting with the value 0.
            if (!d.multiplayer)
            {
                // Same command the Single Player button runs.
                string cmd = "transition_command \"gamemode " + d.gameMode + "; host 0;\"";
                // Fires the title's delayed event at once, then disables its buttons and blocks
                // transitions so the menu cannot start a second transition.
                if (title && title.consoleFunctions)
                {
                    title.consoleFunctions.SubmitCmd(cmd);
                    if (title.titleDelayedEvent) title.titleDelayedEvent.CallDelayed(0f);
                    if (title.titleButtonPanelCanvas) title.titleButtonPanelCanvas.interactable = false;
                    if (title.mainMenuController) title.mainMenuController.SetAllowTransition(false);
                }
                else
                {
                    // Without a title controller, the same command is sent straight to the
                    // console.
                    RoR2.Console.instance.SubmitCmd(null, cmd, false);
                }
            }
            else
            {
                // Multiplayer goes through the game's own lobby flow.
                RoR2.Console.instance.SubmitCmd(null, "gamemode " + d.gameMode, false);
                if (title) title.OnMultiplayerButtonPressed();
            }
        }

        private static void DeleteSelected()
        {
            if (selected < 0 || selected >= entries.Count) return;
            // First press only arms confirmation and relabels Delete.
            if (!confirmDelete)
            {
                confirmDelete = true;
                RefreshLabels();
                return;
            }
            // Delete errors are logged, and the window reopens either way.
            try { SaveStore.Delete(entries[selected]); }
            catch (Exception e) { Plugin.Log.LogError("Delete failed: " + e); }
            // Reopening reloads the list for the same tab and resets selection to the first save.
            Open(context);
        }
    }
}
