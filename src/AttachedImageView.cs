using UnityEngine;
using UnityEngine.UI;

// An image attached to the message being written, with its delete button.
public class AttachedImageView : MonoBehaviour
{
    public Image Image;
    public Button ButtonDelete;
    public string FilePath;

    public void Initialize(Sprite sprite, string filePath, float width, float height, Vector2Int size)
    {
        Image.sprite = sprite;
        // A pasted image has no file; MessageSender then sends it as PNG.
        FilePath = string.IsNullOrEmpty(filePath) ? null : filePath;
        GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    }

    // Wired before ListImageInChat's own listener, so the list is already shorter when it hides.
    public void OnDelete()
    {
        G.ChatView.ListImageInChat.AttachedImageViews.Remove(this);
        Destroy(gameObject);
    }
}
