/*
 * Tints a UI graphic as the pointer enters, leaves or presses it, and Type picks which events
 * react: Enter answers enter and exit, Down answers only press, All answers all three. Start takes
 * the graphic's current color as the resting ExitColor that exit and ResetColor restore.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonInteractive : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    public Color EnterColor = Color.white;
    public Color ExitColor;
    public Color DownColor = Color.white;

    public MaskableGraphic Image;

    public TypeInteractive Type;

    public void Start()
    {
        // Falls back to a graphic on the same GameObject when none is assigned in the inspector.
        if (Image == null) Image = GetComponent<MaskableGraphic>();

        // Overwrites any ExitColor set in the inspector, so the resting color is always the
        // graphic's own starting color.
        ExitColor = Image.color;

        Image.color = ExitColor;

    }

    // При наведении
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Отрисовка нажатия в зависимости от ивента
        switch (Type)
        {
            case TypeInteractive.Enter:
                Image.color = EnterColor;
                break;
            case TypeInteractive.All:
                Image.color = EnterColor;
                break;
            default:
                break;
        }
    }

    // При отведении
    public void OnPointerExit(PointerEventData eventData)
    {
        // Отрисовка нажатия в зависимости от ивента
        switch (Type)
        {
            case TypeInteractive.Enter:
                Image.color = ExitColor;
                break;
            case TypeInteractive.All:
                Image.color = ExitColor;
                break;
            default:
                break;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Отрисовка нажатия в зависимости от ивента
        switch (Type)
        {
            case TypeInteractive.Down:
                Image.color = DownColor;
                break;
            case TypeInteractive.All:
                Image.color = DownColor;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// For Type Down, this is the only call in this class that returns the graphic from DownColor
    /// to its resting color.
    /// </summary>
    public void ResetColor()
    {
        Image.color = ExitColor;
    }
}
