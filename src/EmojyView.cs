/*
 * Shows its Image while the pointer is over this element and hides it again when the pointer
 * leaves.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EmojyView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public TMP_Text Code;
    public Image Image;

    public void OnPointerEnter(PointerEventData eventData)
    {
        Image.gameObject.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Image.gameObject.SetActive(false);
    }
}
