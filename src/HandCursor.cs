using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows the hand cursor while the pointer is over this element.
/// </summary>
public class HandCursor : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData) => CursorHandler.SetHandCursor();
    public void OnPointerExit(PointerEventData eventData) => CursorHandler.ResetCursor();
}
