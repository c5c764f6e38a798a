/*
 * Controls the chat scroll view. It loads older messages near the top, scrolls to the bottom over
 * time or at once, and slides and fades a button depending on the distance left to the bottom.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MoveItChatView : MonoBehaviour
{
    public RectTransform Content;
    public Transform Button;
    public ScrollRect ScrollRect;
    public Scrollbar Scrollbar;
    public Vector3 OriginalPosition{ get; set; }
    public Image Image;
    public Coroutine Coroutine { get; private set; }
    public float ShowThreshold = 300f;

    private void Start()
    {
        OriginalPosition = Image.transform.position;
    }

    public void OnValueChanged()
    {
        if (ScrollRect.content.childCount < 0)
        {
            return;
        }
        
        // Normalized position 1 is the top. Above 0.99 it asks ChatView for more messages unless a
        // load is already running.
        if (ScrollRect.verticalNormalizedPosition > 0.99f && !G.ChatView.IsMoreLoading && !G.ChatView.IsLoading)
        {
            G.ChatView.LoadMoreMessage();
        }
    }

    public void OnDown()
    {
        Coroutine = StartCoroutine(Down());
    }

    public IEnumerator Down()
    {
        // Speed is ten times the start position, so the run takes about 0.1 s from any start: from
        // 0.5 the speed is 5. From 0 the loop is skipped.
        float speed = ScrollRect.verticalNormalizedPosition * 10;
        float duration = ScrollRect.verticalNormalizedPosition;

        while (duration > 0)
        {
            duration -= Time.deltaTime * speed;
            ScrollRect.verticalNormalizedPosition = duration;
            yield return null;
        }

        // The last step can overshoot below 0, so the end position is set exactly.
        ScrollRect.verticalNormalizedPosition = 0;
    }

    public void InstantlyDown()
    {
        ScrollRect.verticalNormalizedPosition = 0;
    }

    public float GetMaxScrollRect()
    {
        float maxScrollRect;
        float contentRectHeight = ScrollRect.content.rect.height;
        float scrollRectHeight = ScrollRect.GetComponent<RectTransform>().rect.height;
        
        // The scrollable range is never negative: content 1500 high in a 600 view gives 900.
        if (contentRectHeight <= scrollRectHeight)
        {
            maxScrollRect = 0;
        }
        else
        {
            maxScrollRect = contentRectHeight - scrollRectHeight;
        }

        return maxScrollRect;
    }

    public void OnShow()
    {
        // Distance left to the bottom. Past ShowThreshold the button rises by viewport width /
        // 2500 and the image fades in. Otherwise both return to their original state.
        if (GetMaxScrollRect() - Content.anchoredPosition.y > ShowThreshold)
        {
            Button.DOMoveY(OriginalPosition.y  + ScrollRect.GetComponent<RectTransform>().rect.width / 2500,
                0.2f);
            Image.DOFade(1, 0.5f);
        }
        else
        {
            Button.DOScale(0.5f,1.0f);
            Button.DOMoveY(OriginalPosition.y, 0.2f);
            Image.DOFade(0, 0.5f);
            Button.DOScale(1,1.0f);
        }
    }
}
