using TMPro;
using UnityEngine;

// One category of the emoji picker: a title over a grid of emojis.
public class CategoryEmojiView : MonoBehaviour
{
    public RectTransform Content;
    public TMP_Text Title;

    public void SetTitle(string title)
    {
        Title.text = title;
    }
}
