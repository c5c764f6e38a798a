/*
 * Keeps a strip of attached image previews. AddImage instantiates each preview under Content and
 * grows the strip to fit the tallest one, each preview's delete button calls Hide, and ClearImages
 * removes everything at once. Both removal paths shorten the shared chat content by the strip's
 * height and restore the strip size captured in Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ListImageInChat : MonoBehaviour
{
    public RectTransform Content;
    public RectTransform RectTransform;
    
    /// <summary>
    /// AttachedImage
    /// </summary>
    public List<AttachedImageView> AttachedImageViews { get; } = new List<AttachedImageView>();
    
    private Vector2 _sizeDeltaOrigin;

    private void Start()
    {
        _sizeDeltaOrigin = RectTransform.sizeDelta;
    }
    
    
    public void AddImage(Sprite sprite, float width, float height, Vector2Int size, string filePath = "")
    {
        var attachedImage = Instantiate(GameResources.Prefabs.AttachedImage, Content).GetComponent<AttachedImageView>();
        attachedImage.Initialize(sprite, filePath, width, height, size);
        
        var sizeDelta = attachedImage.GetComponent<RectTransform>().sizeDelta;
        // The strip only grows. Its new height is the image height plus the delete button height
        // plus 5, so a 150 image with a 30 button in a 100 strip gives 185.
        if (sizeDelta.y > RectTransform.sizeDelta.y)
        {
            var deleteButtonPanel = attachedImage.ButtonDelete.GetComponent<RectTransform>().sizeDelta.y + 5;
            RectTransform.sizeDelta = new Vector2(RectTransform.sizeDelta.x, sizeDelta.y + deleteButtonPanel);
        }
        attachedImage.ButtonDelete.onClick.AddListener(() =>
        {
            Hide();
        });
        AttachedImageViews.Add(attachedImage);
    }

    public void ClearImages()
    {
        gameObject.SetActive(false);
        // The chat content is shortened only while it is taller than the chat view itself.
        if (G.ChatView.Content.sizeDelta.y > G.ChatView.GetComponent<RectTransform>().sizeDelta.y)
        {
            G.ChatView.Content.sizeDelta = new Vector2(G.ChatView.Content.sizeDelta.x, G.ChatView.Content.sizeDelta.y - GetComponent<RectTransform>().sizeDelta.y);
        }
        
        AttachedImageViews.Clear();
        
        foreach (Transform child in Content.transform)
        {
            Destroy(child.gameObject);
        }
        
        // Restores the size captured in Start, undoing any growth from AddImage.
        RectTransform.sizeDelta = _sizeDeltaOrigin;
    }
    
    private void Hide()
    {
        if (G.ChatView.Content.sizeDelta.y > G.ChatView.GetComponent<RectTransform>().sizeDelta.y)
        {
            // A childCount of 1 is treated as the last preview remaining. Only then is the chat
            // content shortened and the strip hidden and reset; with more children, the content
            // height is written back unchanged.
            G.ChatView.Content.sizeDelta = new Vector2(G.ChatView.Content.sizeDelta.x, Content.childCount > 1 ? G.ChatView.Content.sizeDelta.y : G.ChatView.Content.sizeDelta.y - RectTransform.sizeDelta.y);
        }
        gameObject.SetActive(Content.childCount > 1);
        if (Content.childCount == 1)
        {
            AttachedImageViews.Clear();
            RectTransform.sizeDelta = _sizeDeltaOrigin;
        }
    }
}
