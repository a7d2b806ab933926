/*
 * Builds CheepSave's interface in code: a fixed palette, sprites generated at class load by
 * sampling an alpha function per pixel, and helpers that create RectTransform nodes and attach
 * Image, RawImage, TextMeshPro and Button components. Draw makes every sprite, and Box and
 * GearAlpha supply the shapes. The builders compose: Node creates the object, Img, Raw and Txt
 * each add one component, At or Fill then positions it, and Btn and Masked combine these. Tip
 * attaches a handler that passes its text to Panel.ShowTip on pointer enter and passes null on
 * exit.
 */
using System;
using RoR2;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CheepSave
{
    /// <summary>
    /// CheepSave's own UI kit: its colours, sprites drawn once in code, and small builders. Every node is
    /// placed from its parent's top-left corner (At) or stretched over its parent (Fill).
    /// </summary>
    internal static class Kit
    {
        /// <summary>
        /// Channels run 0-255 with alpha last, so Surface is almost opaque (250/255) and Stroke is
        /// white at about 10% opacity (26/255).
        /// </summary>
        public static readonly Color Surface = new Color32(14, 18, 24, 250);
        public static readonly Color Stroke = new Color32(255, 255, 255, 26);
        public static readonly Color Teal = new Color32(52, 211, 186, 255);
        public static readonly Color OnTeal = new Color32(6, 24, 22, 255);
        public static readonly Color Card = new Color32(24, 30, 38, 255);
        public static readonly Color CardHover = new Color32(34, 43, 54, 255);
        public static readonly Color Text = new Color32(232, 236, 240, 255);
        public static readonly Color Muted = new Color32(138, 150, 163, 255);
        public static readonly Color Danger = new Color32(239, 88, 84, 255);
        public static readonly Color Amber = new Color32(229, 201, 98, 255);
        public static readonly Color Violet = new Color32(170, 140, 250, 255);
        public static readonly Color Ink = new Color32(8, 11, 15, 255);

        /// <summary>
        /// Box passes its radius as the slice border, so these draw sliced: corners of 16 or 6
        /// pixels keep their shape at any size while the middle stretches, and Ring keeps only a
        /// 2-pixel outline.
        /// </summary>
        public static readonly Sprite Round = Box(64, 16, 0);
        public static readonly Sprite RoundSmall = Box(24, 6, 0);
        public static readonly Sprite Ring = Box(64, 16, 2);
        public static readonly Sprite Gear = Draw(64, 0, GearAlpha);
        public static readonly Sprite GradRight = Draw(64, 0, (x, y) => 1f - x);
        public static readonly Sprite GradUp = Draw(64, 0, (x, y) => 1f - y);

        // A white sprite whose alpha comes from f(x, y), both 0..1 from the bottom-left; border > 0 slices it.
        private static Sprite Draw(int size, int border, Func<float, float, float> f)
        {
            // Pixels are stored row by row from the bottom row, the order SetPixels32 expects.
            // Each pixel samples f at its centre, so at size 64 the first column reads x = 0.5/64
            // ≈ 0.008, and Clamp01 turns any out-of-range result into a valid alpha.
            Color32[] pixels = new Color32[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    pixels[y * size + x] = new Color(1, 1, 1, Mathf.Clamp01(f((x + 0.5f) / size, (y + 0.5f) / size)));
            Texture2D tex = new Texture2D(size, size);
            tex.SetPixels32(pixels);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0,
                SpriteMeshType.FullRect, new Vector4(border, border, border, border));
        }

        // A rounded box of the given corner radius; ring > 0 keeps only an outline that thick.
        private static Sprite Box(int size, float radius, float ring)
        {
            return Draw(size, (int)radius, (x, y) =>
            {
                // dx, dy and d are in pixels: d is the distance outside the rounded edge and is
                // negative inside, and 0.5 - d fades alpha over about one pixel. At size 64 and
                // radius 16, an edge-middle pixel has dx = 31.5 - 16 = 15.5, dy = 0 and d = -0.5,
                // giving alpha 1; the corner pixel has dx = dy = 15.5 and d ≈ 21.9 - 16 = 5.9,
                // giving alpha 0.
                float dx = Mathf.Max(Mathf.Abs(x - 0.5f) * size - (size / 2f - radius), 0f);
                float dy = Mathf.Max(Mathf.Abs(y - 0.5f) * size - (size / 2f - radius), 0f);
                float d = Mathf.Sqrt(dx * dx + dy * dy) - radius;
                float inside = Mathf.Clamp01(0.5f - d);
                // The ring factor reaches 0 once d + ring + 0.5 does. With ring 2, the edge pixel
                // at d = -0.5 keeps full alpha and a pixel at d = -3 is clear, so the centre (d =
                // -16 at size 64) stays empty.
                return ring > 0 ? inside * Mathf.Clamp01(d + ring + 0.5f) : inside;
            });
        }

        // Eight teeth round a ring with a hole.
        private static float GearAlpha(float x, float y)
        {
            // r is 1 at the middle of each sprite edge. cos(8θ)·3, clamped, gives eight lobes that
            // move the outer edge between 0.72 and 0.94 of that radius, and the hole ends at 0.32.
            // Multiplying by 32 softens each edge over 1/32 of r, which is one pixel at size 64.
            double dx = x - 0.5, dy = y - 0.5;
            float r = (float)Math.Sqrt(dx * dx + dy * dy) * 2f;
            float teeth = Mathf.Clamp01((float)Math.Cos(8 * Math.Atan2(dy, dx)) * 3f);
            float outer = 0.72f + 0.22f * teeth;
            return Mathf.Clamp01((outer - r) * 32f) * Mathf.Clamp01((r - 0.32f) * 32f);
        }

        public static RectTransform Node(Transform parent, string name)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            // With worldPositionStays false, the node takes local defaults under the parent
            // instead of keeping a world placement. The cast holds because the object is created
            // with a RectTransform.
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        public static RectTransform At(RectTransform rt, float x, float y, float width, float height)
        {
            // Anchors and pivot sit on the top-left corner and y is negated, so At(rt, 48, 48,
            // 320, 62) puts a 320 x 62 box 48 units right of and 48 below the parent's top-left
            // corner.
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(width, height);
            return rt;
        }

        public static RectTransform Fill(RectTransform rt, float left = 0, float top = 0, float right = 0, float bottom = 0)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            // Insets become a negative size plus a shift of half their difference: left 12 and
            // right 12 give sizeDelta.x -24 at x 0, while left 10 and right 0 give -10 at x +5.
            rt.sizeDelta = new Vector2(-(left + right), -(top + bottom));
            rt.anchoredPosition = new Vector2((left - right) / 2f, (bottom - top) / 2f);
            return rt;
        }

        public static Image Img(Transform parent, Color color, Sprite sprite = null, bool raycast = true, string name = "Image")
        {
            Image img = Node(parent, name).gameObject.AddComponent<Image>();
            img.color = color;
            img.sprite = sprite;
            img.type = sprite && sprite.border.x > 0 ? Image.Type.Sliced : Image.Type.Simple;
            img.raycastTarget = raycast;
            return img;
        }

        public static RawImage Raw(Transform parent, Texture texture, Color? color = null)
        {
            RawImage raw = Node(parent, "Raw").gameObject.AddComponent<RawImage>();
            raw.texture = texture;
            raw.color = color ?? Color.white;
            raw.raycastTarget = false;
            return raw;
        }

        public static Image Icon(Transform parent, Sprite sprite)
        {
            Image img = Img(parent, Color.white, sprite, raycast: false, "Icon");
            img.type = Image.Type.Simple;
            img.preserveAspect = true;
            return img;
        }

        public static TextMeshProUGUI Txt(Transform parent, string text, float size, Color color,
            TextAlignmentOptions alignment = TextAlignmentOptions.MidlineLeft, bool bold = false, bool wrap = false)
        {
            TextMeshProUGUI t = Node(parent, "Text").gameObject.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = size;
            t.color = color;
            t.alignment = alignment;
            t.fontStyle = bold ? FontStyles.Bold : FontStyles.Normal;
            t.enableWordWrapping = wrap;
            t.raycastTarget = false;
            return t;
        }

        // A rounded button with a centred label (none for null) that clicks with the game's sound.
        public static Button Btn(Transform parent, string label, Color background, Color textColor, UnityAction onClick, float fontSize)
        {
            Image bg = Img(parent, background, Round, raycast: true, "Button");
            Button btn = bg.gameObject.AddComponent<Button>();
            btn.targetGraphic = bg;
            Navigation nav = btn.navigation;
            nav.mode = Navigation.Mode.None;
            btn.navigation = nav;
            ColorBlock c = btn.colors;
            c.highlightedColor = new Color(1.2f, 1.2f, 1.2f, 1f);
            c.pressedColor = new Color(0.85f, 0.85f, 0.85f, 1f);
            btn.colors = c;
            btn.onClick.AddListener(() => Sound("Play_UI_menuClick"));
            btn.onClick.AddListener(onClick);
            bg.gameObject.AddComponent<HoverSound>();
            if (label != null) Fill(Txt(bg.transform, label, fontSize, textColor, TextAlignmentOptions.Center, bold: true).rectTransform, 12, 0, 12, 0);
            return btn;
        }

        // A box that clips its children; its Image is the box's background.
        public static RectTransform Masked(Transform parent, Color color, string name)
        {
            Image img = Img(parent, color, Round, raycast: false, name);
            img.gameObject.AddComponent<RectMask2D>();
            return img.rectTransform;
        }

        // The texture cropped to fill a width x height box without stretching.
        public static RawImage Cover(Transform parent, Texture texture, float width, float height)
        {
            RawImage raw = Raw(parent, texture);
            float tex = texture.height > 0 ? (float)texture.width / texture.height : 1f;
            float box = height > 0 ? width / height : 1f;
            // A 1920x1080 texture (aspect 1.78) in a 300x300 box (aspect 1.0) is wider, so uvRect
            // starts x at 0.219 with width 0.5625 at full height, a centred crop. A zero height
            // counts as aspect 1.
            raw.uvRect = tex > box
                ? new Rect((1 - box / tex) / 2f, 0, box / tex, 1)
                : new Rect(0, (1 - tex / box) / 2f, 1, tex / box);
            return raw;
        }

        public static Texture Tex(string address) => Addressables.LoadAssetAsync<Texture2D>(address).WaitForCompletion();

        public static Texture ScenePreview(string sceneName)
        {
            SceneDef def = SceneCatalog.GetSceneDefFromSceneName(sceneName);
            return def ? def.previewTexture : null;
        }

        public static Sprite SpriteOf(Sprite sprite, AssetReferenceT<Sprite> reference)
        {
            if (sprite) return sprite;
            return reference != null ? Addressables.LoadAssetAsync<Sprite>(reference).WaitForCompletion() : null;
        }

        public static void Sound(string soundEvent) => Util.PlaySound(soundEvent, RoR2Application.instance.gameObject);

        // Hovering the graphic shows the text in the open window's tip.
        public static void Tip(Graphic graphic, string text)
        {
            // Txt, Icon and Raw switch raycasting off, and pointer-enter needs a raycast target,
            // so Tip switches it back on.
            graphic.raycastTarget = true;
            graphic.gameObject.AddComponent<TipOnHover>().text = text;
        }

        private class TipOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
        {
            public string text;
            public void OnPointerEnter(PointerEventData eventData) => Panel.ShowTip(text);
            public void OnPointerExit(PointerEventData eventData) => Panel.ShowTip(null);
        }
    }
}
