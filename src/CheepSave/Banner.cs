/*
 * Keeps at most one banner on screen. Show tears down any banner still showing, builds a new
 * canvas sized to its text, and records when it should go. Update, which is static and so gets no
 * Unity callbacks, must be called again and again from elsewhere; it removes the canvas once that
 * time has passed.
 */
using TMPro;
using UnityEngine;

namespace CheepSave
{
    /// <summary>Shows one message at a time at the top of the screen, above the game's UI, for a few seconds.</summary>
    internal static class Banner
    {
        private const float Seconds = 4f;
        private static Canvas canvas;
        private static float hideAt;

        public static void Show(string text)
        {
            if (canvas) Object.Destroy(canvas.gameObject);
            canvas = CursorFix.MakeCanvas("CheepSaveBanner", order: 32100);
            RectTransform box = Kit.Img(canvas.transform, Kit.Surface, Kit.Round, raycast: false, "Banner").rectTransform;
            box.anchorMin = box.anchorMax = box.pivot = new Vector2(0.5f, 1f);
            box.anchoredPosition = new Vector2(0, -48f);
            TextMeshProUGUI label = Kit.Txt(box, text, 24, Kit.Text, TextAlignmentOptions.Center, bold: true);
            // The width is the text's preferred width plus 64 units of padding, capped at the
            // canvas width less 80. For example, a 300-unit text gives a 364-unit box; on a
            // 1920-by-1080 canvas the cap is 1840.
            box.sizeDelta = new Vector2(Mathf.Min(label.GetPreferredValues(text).x + 64f, CursorFix.Width - 80f), 64f);
            Kit.Fill(label.rectTransform, 24, 0, 24, 0);
            Kit.Fill(Kit.Img(box, Kit.Stroke, Kit.Ring, raycast: false, "Stroke").rectTransform);
            Kit.At(Kit.Img(box, Kit.Teal, Kit.RoundSmall, raycast: false, "Accent").rectTransform, 24, 0, 80, 3);
            // Unscaled time keeps the countdown running while the game's time scale is zero, so a
            // banner shown during a pause still goes away.
            hideAt = Time.unscaledTime + Seconds;
        }

        public static void Update()
        {
            if (!canvas || Time.unscaledTime < hideAt) return;
            Object.Destroy(canvas.gameObject);
            canvas = null;
        }
    }
}
