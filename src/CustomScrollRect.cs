/*
 * A ScrollRect whose drag handler does nothing, so dragging the content never scrolls it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomScrollRect : ScrollRect
{
    public override void OnDrag(PointerEventData eventData)
    {
        
    }
}
