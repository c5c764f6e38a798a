using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shows the text cursor while the pointer is over this element.
/// </summary>
public class IbeamCursor : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData) => CursorHandler.SetIbeamCursor();
    public void OnPointerExit(PointerEventData eventData) => CursorHandler.ResetCursor();
}
