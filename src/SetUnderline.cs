/*
 * Underlines the TMP text on this object while the pointer is over it, and resets it on exit or
 * when the object is disabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;


public class SetUnderline : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private TMP_Text _text;

    private void Start()
    {
        _text = GetComponent<TMP_Text>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // This replaces the whole style, so bold or italic set elsewhere is lost on hover and on
        // exit.
        _text.fontStyle = FontStyles.Underline;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _text.fontStyle = FontStyles.Normal;
    }

    private void OnDisable()
    {
        _text.fontStyle = FontStyles.Normal;
    }
}
