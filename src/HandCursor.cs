/*
 * Switches to the hand cursor when the pointer enters this element and hands back to
 * CursorHandler.ResetCursor on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HandCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData) => CursorHandler.SetHandCursor();
    public void OnPointerExit(PointerEventData eventData) => CursorHandler.ResetCursor();
}
