using UnityEngine;
using UnityEngine.EventSystems;

namespace CheepSave
{
    /// <summary>Plays the game's UI hover sound when the pointer enters the object.</summary>
    internal class HoverSound : MonoBehaviour, IPointerEnterHandler
    {
        public void OnPointerEnter(PointerEventData eventData) => Kit.Sound("Play_UI_menuHover");
    }
}
