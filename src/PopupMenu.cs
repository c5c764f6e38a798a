/*
 * Shows a context menu at the pointer on right click and hides it on left click or when one of its
 * buttons is pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PopupMenu : MonoBehaviour, IPointerClickHandler
{
    public RectTransform Content;

    private void Start()
    {
        // Only direct children of Content are checked, so buttons nested deeper do not close the
        // menu.
        foreach(Transform child in Content.transform)
        {
            if(child.TryGetComponent<Button>(out var button))
                button.onClick.AddListener(Close);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        print("click");

        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // The menu is placed at MouseLocalPosition.Get before it is shown.
            Content.anchoredPosition = MouseLocalPosition.Get();
            Content.gameObject.SetActive(true);
        }
        else
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            Close();
        }
    }

    public void Close()
    {
        Content.gameObject.SetActive(false);
    }

    /// <summary>
    /// OnEnable runs before Start, so the menu starts hidden whenever this object is enabled.
    /// </summary>
    private void OnEnable()
    {
        Close();
    }
}
