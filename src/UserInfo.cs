/*
 * Base user card that fills name, photo, banner, status color or email through overloads. Each
 * overload null-checks only some of the references it sets.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UserInfo : MonoBehaviour
{
    public TMP_Text Username;
    public Image Photo;
    public Image Banner;
    public Image Status;
    public TMP_Text Email;

    public virtual void Initialization(string text, Sprite icon, string status = "")
    {
        Username.text = text;
        if (Photo != null)
        {
            Photo.sprite = icon;
        }

        // An empty status leaves the color as it is. "Online" gives green, and any other text
        // gives gray.
        if (Status != null && status != string.Empty)
        {
            Status.color = status == "Online" ? Color.green : Color.gray;
        }
    }

    public void Initialization(string text, Sprite icon, Sprite banner, string status = "")
    {
        Username.text = text;
        Photo.sprite = icon;
        if (Banner != null)
        {
            Banner.sprite = banner;
            // A null banner is made fully transparent so no empty image shows, while any sprite
            // gets full alpha.
            Banner.color = banner is null ? new Color(1,1,1, 0) : new Color(1,1,1, 1);
        }

        if (Status != null && status != string.Empty)
        {
            Status.color = status == "Online" ? Color.green : Color.gray;
        }
    }

    public void Initialization(Sprite banner)
    {
        if (Banner != null)
        {
            Banner.sprite = banner;
            Banner.color = banner is null ? new Color(1,1,1, 0) : new Color(1,1,1, 1);
        }
    }

    public void Initialization(string text, string email)
    {
        Username.text = text;
        Email.text = email;
        // The email box is widened to the text's preferred width, keeping its height.
        Email.rectTransform.sizeDelta = new Vector2(Email.preferredWidth, Email.rectTransform.sizeDelta.y);
    }
}
