/*
 * Hover menu for a message that adds Reaction and Another buttons to BaseAction; Another opens the
 * shared G.AnotherAction menu beside it, bound to the same message.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class HintAction : BaseAction, IPointerEnterHandler, IPointerExitHandler
{
    public Button Reaction;
    public Button Another;

    public Button[] Buttons;

    public RectTransform AnotherRect
    {
        get
        {
            return G.AnotherAction.transform as RectTransform;
        }
    }

    public bool IsEnter { get; private set; }

    public void AddReaction(MessageView view)
    {

    }

    public void ShowAnother(MessageView view)
    {
        float x = AnotherRect.sizeDelta.x / 2 + 10;
        // Shifts left by half the other menu's width plus 10; with a null camera the point is
        // taken as already being in screen space.
        Vector3 pos = RectTransformUtility.WorldToScreenPoint(null, new Vector3(transform.localPosition.x - x, transform.localPosition.y, transform.localPosition.z));
        G.AnotherAction.SetPositionAnotherAction(pos);
        // Set after SetPositionAnotherAction, which zeroes the position, so this value is the one
        // kept; the pivot chosen there stays.
        G.AnotherAction.transform.localPosition = pos;
        G.AnotherAction.gameObject.SetActive(true);
        G.AnotherAction.SetActions(view);
    }

    public void SetActions(MessageView view)
    {
        DefaultSetAction(view);
        Reaction.onClick.RemoveAllListeners();
        Another.onClick.RemoveAllListeners();

        Reaction.onClick.AddListener(() =>
        {
            AddReaction(view);
        });

        Another.onClick.AddListener(() =>
        {
            ShowAnother(view);
        });
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        IsEnter = true;
        gameObject.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // While the first button accepts raycasts, leaving the menu does not clear IsEnter.
        if (Buttons[0].GetComponent<MaskableGraphic>().raycastTarget)
        {
            return;
        }
        IsEnter = false;
    }
}
