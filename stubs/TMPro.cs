// A plain stand-in for TextMeshPro, written from CheepSave's calls. It is not TextMeshPro: it holds a
// label's text and style and measures text by a rough per-character width; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, MidlineLeft, Midline, MidlineRight, BottomLeft, Bottom, BottomRight }

    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 36;
        public TextAlignmentOptions alignment;
        public FontStyles fontStyle;
        public bool enableWordWrapping = true;
        public float outlineWidth;
        public Color32 outlineColor;

        /// <summary>
        /// A fixed per-character estimate; TextMeshPro measures the font's glyphs.
        /// </summary>
        public Vector2 GetPreferredValues(string value) => new Vector2((value ?? "").Length * fontSize * 0.55f, fontSize * 1.25f);
    }

    public class TextMeshProUGUI : TMP_Text { }
}
