/*
 * Recolors a text on pointer events. In Enter mode it takes Color while hovered and reverts on
 * exit. In Down mode it takes Color on press and keeps it until ResetText is called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class TextInteractive : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    public TMP_Text Text;
    public Color Color = Color.white;
    public Color ExitColor;
    public TypeInteractive TypeInteractive;

    public void Start()
    {
        // The text's starting color replaces any ExitColor set in the inspector, and ResetText
        // restores it.
        ExitColor = Text.color;
        Text.color = ExitColor;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (TypeInteractive is TypeInteractive.Enter)
        {
            Text.color = Color;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (TypeInteractive is TypeInteractive.Enter)
        {
            ResetText();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (TypeInteractive == TypeInteractive.Down)
        {
            Text.color = Color;
        }
    }

    public void ResetText()
    {
        Text.color = ExitColor;
    }
}
