using UnityEngine;
using UnityEngine.UI;

namespace CheepSave
{
    /// <summary>
    /// The game's cursor is pinned to its 1920x1080 design canvas. A canvas scaled the same way, by
    /// height, lines up with it, and its raycaster lets the game's event system reach it.
    /// </summary>
    internal static class CursorFix
    {
        private const float DesignHeight = 1080f;

        // The canvas's width in its own units: wider screens are wider, the height stays 1080.
        public static float Width => DesignHeight * Screen.width / Screen.height;

        public static Canvas MakeCanvas(string name, int order)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            Canvas canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = order;
            CanvasScaler scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, DesignHeight);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 1f;
            go.AddComponent<GraphicRaycaster>();
            return canvas;
        }
    }
}
