/*
 * Fills the friend and group lists from two web endpoints. A button click posts the user id and
 * deserializes the JSON reply into ConversationData entries. It then either refreshes the existing
 * rows in place or destroys and rebuilds them, one row per frame in a coroutine. Each built row
 * gets click listeners that clear and show group members and hide elements by chat type, and
 * ShowAll and ShowOnline filter the friend rows by visibility.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ListOfConversations : MonoBehaviour
{
    public string URLFriends;
    public string URLGroups;
    
    public RectTransform ContentFriend;
    public RectTransform ContentGroup;

    public Button Friends;
    public Button Groups;
    
    private void Start()
    {
        Friends.onClick.AddListener(OnUpdateListFriends);
        Groups.onClick.AddListener(OnUpdateListGroups);
        
        // A second listener on each button switches element visibility by chat type. Listeners
        // fire in the order added, so it runs after the refresh has started.
        Groups.onClick.AddListener(() => G.HideUIElementsByChatType.SetType(TypeChat.Group));
        Friends.onClick.AddListener(() => G.HideUIElementsByChatType.SetType(TypeChat.Friend));
    }

    public async void OnUpdateListFriends()
    {
        var data = await GetConversationDataFriends();
        // A null result, or as many entries as the existing rows, reuses the rows in place; any
        // other count rebuilds the list.
        if (data == null || (data.Length == ContentFriend.childCount && ContentFriend.childCount > 0))
        {
            StartCoroutine(UpdateConversation(data, ContentFriend));
        }
        else
        {
            StartCoroutine(CreateConversation(data, ContentFriend));
        }
    }
    
    public async void OnUpdateListGroups()
    {
        var data = await GetConversationDataGroups();
        if (data == null || (data.Length == ContentGroup.childCount && ContentGroup.childCount > 0))
        {
            StartCoroutine(UpdateConversation(data, ContentGroup));
        }
        else
        {
            StartCoroutine(CreateConversation(data, ContentGroup));
        }
    }

    /// <summary>
    /// Reuses rows by position: row i gets entry i, and the loop stops at whichever of the two is
    /// shorter. A null array only prints a message, so a failed request leaves the list as it was.
    /// </summary>
    public IEnumerator UpdateConversation(ConversationData[] conversationsData, RectTransform content)
    {
        if (conversationsData == null)
        {
            print("Conversations Data is null");
        }
        else
        {
            for (var i = 0; i < content.childCount && i < conversationsData.Length; i++)
            {
                var icon = DownloaderImage.Instance.DecodeImage(conversationsData[i].base64Image);
                Sprite banner = null;
                
                if (conversationsData[i].base64Banner != null)
                {
                    banner = DownloaderImage.Instance.DecodeImage(conversationsData[i].base64Banner);
                }
                
                // An entry whose icon decodes to null is skipped, so its row keeps its previous
                // contents.
                if(icon != null)
                {
                    content.GetChild(i).GetComponent<DiscussionView>()
                        .Initialization(conversationsData[i].idChat, conversationsData[i].name, conversationsData[i].status, icon, banner);

                    // Yielding after each row spreads the work over frames, one row per frame.
                    yield return null;
                }
            }
        }
    }
    public IEnumerator CreateConversation(ConversationData[] conversationsData, RectTransform content)
    {
        // Destroy takes effect only at the end of the frame. The old rows therefore still exist
        // and are still counted by childCount while the new ones are being added.
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }

        if (conversationsData == null)
        {
            print("Conversations Data is null");
        }
        else
        {
            foreach (var conversation in conversationsData)
            {
                var icon = DownloaderImage.Instance.DecodeImage(conversation.base64Image);
                Sprite banner = null;
                
                if (conversation.base64Banner != null)
                {
                    banner = DownloaderImage.Instance.DecodeImage(conversation.base64Banner);
                }

                // Entries with a null icon get no row. The row count can then differ from the data
                // length, so the next refresh rebuilds the list again.
                if (icon != null)
                {
                    var discussionView = Instantiate(GameResources.Prefabs.User, content).GetComponent<DiscussionView>();
                    discussionView.Initialization(conversation.idChat, conversation.name, conversation.status, icon, banner);
                    
                    var button = discussionView.GetComponent<Button>();
                    // The listeners run in this order: clear the member list, hide the chat-type
                    // elements, then show the members for this row's ChatId.
                    button.onClick.AddListener(() => G.ShowMembersGroup.Clear());
                    button.onClick.AddListener(() => G.HideUIElementsByChatType.Hide());
                    button.onClick.AddListener(() => G.ShowMembersGroup.Show(discussionView.ChatId));
                    yield return null;
                }
            }
        }
    }

    public void AddConversation(int idChat, string username, string state, Sprite icon, Sprite banner)
    {
        // Rows added here always go into the friend list, with the click listeners that
        // CreateConversation attaches.
        var discussionView = Instantiate(GameResources.Prefabs.User, ContentFriend.transform).GetComponent<DiscussionView>();
        discussionView.Initialization(idChat, username, state, icon, banner);
        var button = discussionView.GetComponent<Button>();
        button.onClick.AddListener(() => G.ShowMembersGroup.Clear());
        button.onClick.AddListener(() => G.HideUIElementsByChatType.Hide());
        button.onClick.AddListener(() => G.ShowMembersGroup.Show(discussionView.ChatId));
    }

    public async Task<ConversationData[]> GetConversationDataFriends()
    {
        WWWForm formData = new WWWForm();
        // The friends endpoint takes the id as id_user, while the groups endpoint takes it as
        // idUser.
        formData.AddField("id_user", ClientInfo.Instance.Id);
        using (UnityWebRequest request = UnityWebRequest.Post(URLFriends, formData))
        {
            await request.SendWebRequest();
            // Any unsuccessful result returns null. The callers route null to UpdateConversation,
            // which only prints a message.
            if (request.result == UnityWebRequest.Result.Success)
            {
                return JsonConvert.DeserializeObject<ConversationData[]>(request.downloadHandler.text);
            }
            return null;
        }
    }

    public async Task<ConversationData[]> GetConversationDataGroups()
    {
        WWWForm formData = new WWWForm();
        formData.AddField("idUser", ClientInfo.Instance.Id);
        using (UnityWebRequest request = UnityWebRequest.Post(URLGroups, formData))
        {
            await request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                return JsonConvert.DeserializeObject<ConversationData[]>(request.downloadHandler.text);
            }
            return null;
        }
    }

    /// <summary>
    /// Makes every friend row visible again, undoing ShowOnline.
    /// </summary>
    public void ShowAll()
    {
        foreach (Transform child in ContentFriend.transform)
        {
            child.gameObject.SetActive(true);
        }
    }

    public void ShowOnline()
    {
        foreach (Transform child in ContentFriend.transform)
        {
            if (child.TryGetComponent<DiscussionView>(out var conversationView))
            {
                // A friend counts as online only when the status text color is exactly
                // Color.green. Rows without a DiscussionView are left as they are.
                if (conversationView.Status.color == Color.green)
                {
                    child.gameObject.SetActive(true);
                }
                else
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }
}
