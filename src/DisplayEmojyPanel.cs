/*
 * Trigger area that opens the EmojySystem panel on hover and closes it a tenth of a second after
 * the pointer leaves, unless the pointer is then over an emoji.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class DisplayEmojyPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public EmojySystem EmojySystem;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // While this is false EmojySystem ignores its own exit events, so this trigger decides
        // when to close.
        EmojySystem.Control = false;
        EmojySystem.gameObject.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        StartCoroutine(OnPointerExitRoutine(eventData));
    }

    public IEnumerator OnPointerExitRoutine(PointerEventData eventData)
    {
        yield return new WaitForSeconds(0.1f);
        // Hitting nothing counts as landing off an emoji.
        if (eventData.pointerCurrentRaycast.gameObject == null || !eventData.pointerCurrentRaycast.gameObject.TryGetComponent(out EmojyView _))
        {
            EmojySystem.gameObject.SetActive(false);
            EmojySystem.HideBackgroundImage();
        }
        else
        {
            // The pointer reached an emoji, so closing passes to EmojySystem's own exit handler.
            EmojySystem.Control = true;
        }
    }
}
