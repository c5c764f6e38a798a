/*
 * Switches to the text-input cursor when the pointer enters this element and hands back to
 * CursorHandler.ResetCursor on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class IbeamCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData) => CursorHandler.SetIbeamCursor();
    public void OnPointerExit(PointerEventData eventData) => CursorHandler.ResetCursor();
}
