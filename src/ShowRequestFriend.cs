/*
 * Loads the current user's friend requests from a server into G.FriendsView's scroll list. Show
 * clears the list, posts the user id and tries to read the reply as an array of requests; if that
 * fails it reads it as a single object and, when one parses, shows the NotRequest placeholder.
 * Each request gets a WaitingUsersView labelled with its direction.
 */
using Newtonsoft.Json;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class ShowRequestFriend : MonoBehaviour
{
    public string URL;

    public void OnShow()
    {
        StartCoroutine(Show());
    }

    public IEnumerator Show()
    {
        // Destroy is deferred, so the children remain countable while the loop removes them.
        for (int i = 0; i < G.FriendsView.ScrollRect.content.transform.childCount; i++)
        {
            Destroy(G.FriendsView.ScrollRect.content.transform.GetChild(i).gameObject);
        }

        WWWForm form = new WWWForm();
        // The user is identified by ClientInfo.Instance.Id, sent as id_user.
        form.AddField("id_user", ClientInfo.Instance.Id);

        using (UnityWebRequest www = UnityWebRequest.Post(URL, form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                string jsonString = www.downloadHandler.text;
                FriendRequestData[] request = GetFriendRequestData(jsonString);
                print(jsonString);

                if (request != null)
                {
                    // The placeholder is hidden whenever the array parses, even if it is empty.
                    G.FriendsView.NotRequest.SetActive(false);
                    foreach (var info in request)
                    {
                        print(info);

                        string type = info.Type;
                        WaitingUsersView view = Instantiate(GameResources.Prefabs.RequestFriend, G.FriendsView.ScrollRect.content.transform).GetComponent<WaitingUsersView>();

                        // outgoing and incoming are replaced by fixed display labels; any other
                        // type is shown as it arrived. Only incoming requests show the ApplyFriend
                        // control.
                        if (type == "outgoing")
                        {
                            type = "Исходящий запрос дружбы";
                        }
                        else if (type == "incoming")
                        {
                            type = "Входящий запрос дружбы";
                            view.ApplyFriend.SetActive(true);
                        }

                        Sprite image = DownloaderImage.Instance.DecodeImage(info.base64Image);
                        if (image != null)
                        {
                            // Both the display label and the raw Type are passed on, with State
                            // and the image.
                            view.Initialization(info.Username, type, info.Type, info.State, image);
                        }
                        else
                        {
                            // Requests whose image fails to decode are removed again instead of
                            // shown.
                            Destroy(view.gameObject);
                        }
                    }
                }

                else
                {
                    // Reached only when the array parse failed; a reply that parses as this object
                    // switches the placeholder on.
                    FriendRequestDataHelp? helpReceiving = JsonConvert.DeserializeObject<FriendRequestDataHelp>(jsonString);

                    if (helpReceiving != null)
                    {
                        G.FriendsView.NotRequest.SetActive(true);
                    }
                }

            }
            else
            {
                print(www.error);
            }
        }
    }

    public FriendRequestData[] GetFriendRequestData(string jsonString)
    {
        try
        {
            // Any exception from parsing, such as a reply that is an object rather than an array,
            // returns null, which sends Show to its fallback branch.
            return JsonConvert.DeserializeObject<FriendRequestData[]>(jsonString);
        }
        catch
        {
            print("Cannot deserialize");
            return null;
        }
    }
}
