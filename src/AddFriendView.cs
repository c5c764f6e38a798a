/*
 * Fills a search-result row with a name, status and picture, and OnAdd posts the logged-in user's
 * id and the shown username as a form to URL. On success it starts the SearchUsers success
 * display; on failure it only prints the request error.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// A user search result; the button sends a friend request to that user.
public class AddFriendView : MonoBehaviour
{
    public string URL;
    public TMP_Text Username;
    public TMP_Text Status;
    public Image Image;
    public Button Button;

    public void Initialization(string username, string status, Sprite sprite)
    {
        Username.text = username;
        Status.text = status;
        Image.sprite = sprite;
    }

    public void OnAdd()
    {
        StartCoroutine(Add());
    }

    private IEnumerator Add()
    {
        WWWForm form = new WWWForm();

        form.AddField("id_user", ClientInfo.Instance.Id);
        // The friend is named by the Username label's text, so Initialization must run before
        // OnAdd.
        form.AddField("friend", Username.text);

        using (UnityWebRequest www = UnityWebRequest.Post(URL, form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                StartCoroutine(SearchUsers.Instance.ShowSuccess());
            }
            else
            {
                print(www.error);
            }
        }
    }
}
