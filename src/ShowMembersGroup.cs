/*
 * Loads a group chat's members from a server, sets the title to the member count and adds one
 * entry per member under Content. Show starts ShowRoutine, which waits while IsClear is set, posts
 * the chat id and builds the entries; Clear removes old entries.
 */
using Newtonsoft.Json;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class ShowMembersGroup : MonoBehaviour
{
    public string URL;
    public Transform Content;
    public TMP_Text Title;
    public bool IsClear;

    public void Clear()
    {
        IsClear = true;

        // Destroyed children remain until the end of the frame.
        if(Content.childCount > 0)
            foreach (Transform child in Content.transform)
                Destroy(child.gameObject);
        IsClear = false;
    }

    public void Show(int chatId)
    {
        StartCoroutine(ShowRoutine(chatId));
    }

    public IEnumerator ShowRoutine(int chatId)
    {
        yield return new WaitUntil(() => !IsClear);


        WWWForm form = new WWWForm();
        form.AddField("idChat", chatId);
        using UnityWebRequest www = UnityWebRequest.Post(URL, form);
        yield return www.SendWebRequest();
        if (www.result == UnityWebRequest.Result.Success)
        {
            MembersGroupData[] members = JsonConvert.DeserializeObject<MembersGroupData[]>(www.downloadHandler.text);

            // A null or malformed reply makes members null and throws here.
            Title.text = "Участники - " + members.Length;

            for (int i = 0; i < members.Length; i++)
            {
                var person = Instantiate(GameResources.Prefabs.MembersGroup, Content).GetComponent<UserInfo>();

                // Each member is added even if its image does not decode; DecodeImage's result is
                // passed as is.
                Sprite image = DownloaderImage.Instance.DecodeImage(members[i].base64Image);

                person.Initialization(members[i].username, image, members[i].status);
            }
        }
    }
}
