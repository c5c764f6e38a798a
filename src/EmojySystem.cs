/*
 * Builds and rewires the emoji picker. Each child of ScrollRect.content is a category whose emoji
 * names come from the TextMeshPro sprite asset category/emoji_sprite{n}, with n counting from 1.
 * CreateEmojies creates the categories and emoji buttons over many frames and stacks them
 * vertically, while AddListeners rebinds buttons that already exist. Each button inserts its
 * sprite tag into MessageSender's input. The panel closes 0.75 s after the pointer leaves, but
 * only while DisplayEmojyPanel has set Control.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EmojySystem : MonoBehaviour, IPointerExitHandler
{
    public ScrollRect ScrollRect;

    public bool Control = false;
    public string[] TitlesCategory = new string[8];

    public void AddListeners()
    {
        for (int i = 0; i < ScrollRect.content.childCount; i++)
        {
            List<string> sprites = GetTextMeshProCharacterCodes.GetNames($"category/emoji_sprite{i + 1}");
            if (ScrollRect.content.GetChild(i).TryGetComponent(out CategoryEmojiView view))
            {
                // Names are looked up by child position, so each category needs at least as many
                // names as it has emoji children.
                for (int j = 0; j < view.Content.childCount; j++)
                {
                    if (view.Content.GetChild(j).TryGetComponent(out EmojyView emojy))
                    {
                        emojy.Code.text = "<sprite name=" + sprites[j] + ">";
                        // Called on every login: the listener of an earlier login is dropped.
                        emojy.GetComponent<Button>().onClick.RemoveAllListeners();
                        emojy.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            MessageSender.Instance.InsertEmoji(emojy.Code.text);
                        });
                    }
                }
            }
        }
    }

    public IEnumerator CreateEmojies()
    {
        for (int i = 0; i < TitlesCategory.Length; i++)
        {
            CategoryEmojiView categoryEmojiView = Instantiate(GameResources.Prefabs.CategoryEmojiView, ScrollRect.content);
            RectTransform categoryEmojiRT = categoryEmojiView.GetComponent<RectTransform>();
            // Yields a frame after each instantiation, so creation is spread over many frames.
            yield return null;
            categoryEmojiView.SetTitle(TitlesCategory[i]);
            List<string> sprites = GetTextMeshProCharacterCodes.GetNames($"category/emoji_sprite{i + 1}");
            foreach (var code in sprites)
            {
                EmojyView view = Instantiate(GameResources.Prefabs.Emojy, categoryEmojiView.Content).GetComponent<EmojyView>();
                yield return null;
                view.Code.text = "<sprite name=" + code + ">";
                view.GetComponent<Button>().onClick.AddListener(() =>
                {
                    MessageSender.Instance.InsertEmoji(view.Code.text);
                });
            }

            // Waits a second so layout has sized Content before its height is read.
            yield return new WaitForSeconds(1);

            print(categoryEmojiView.Content.sizeDelta.y);
            // Category height is the content height plus the title's distance from the top plus
            // the title height; e.g. content 300, title at y -20 and 40 high gives 360.
            categoryEmojiRT.sizeDelta = new Vector2(categoryEmojiRT.sizeDelta.x, categoryEmojiView.Content.sizeDelta.y + (categoryEmojiView.Title.rectTransform.anchoredPosition.y * -1) + categoryEmojiView.Title.rectTransform.sizeDelta.y);
            yield return new WaitForSeconds(1);

            // Categories after the first go just below the current content height, which grows
            // afterwards; e.g. a 360-high first category puts the second at y -360.
            if (i > 0)
            {
                categoryEmojiRT.transform.localPosition = new Vector2(categoryEmojiRT.transform.localPosition.x, -ScrollRect.content.sizeDelta.y);
            }

            ScrollRect.content.sizeDelta = new Vector2(ScrollRect.content.sizeDelta.x, ScrollRect.content.sizeDelta.y + categoryEmojiRT.sizeDelta.y);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (Control)
        {
            StartCoroutine(OnPointerExitRoutine(eventData));
        }
    }

    public IEnumerator OnPointerExitRoutine(PointerEventData eventData)
    {
        yield return new WaitForSeconds(0.75f);
        // The raycast is read after the delay, so moving back onto an emoji keeps the panel open.
        if (eventData.pointerCurrentRaycast.gameObject == null || !eventData.pointerCurrentRaycast.gameObject.TryGetComponent(out EmojyView _))
        {
            gameObject.SetActive(false);
            HideBackgroundImage();
            Control = false;
        }
    }

    public void HideBackgroundImage()
    {
        foreach (Transform emojiView in ScrollRect.content)
        {
            if (emojiView.TryGetComponent(out CategoryEmojiView view))
            {
                foreach (Transform content in view.Content)
                {
                    // Turns off the first child of each emoji item, so each item needs at least
                    // one child.
                    content.GetChild(0).gameObject.SetActive(false);
                }
            }
        }
    }
}
