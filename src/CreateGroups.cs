/*
 * Builds a group chat from friend conversations. Show opens a picker that lists every friend from
 * G.ListOfConversations.ContentFriend, with the open chat already picked and locked, and each
 * click toggles an entry in _chatsId. OnCreateGroup posts the picks, the creator's id and the
 * creator's name to CreateGroupUrl. It then reloads the group list and opens the new group when
 * the response is its id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Newtonsoft.Json;

public class CreateGroups : MonoBehaviour
{
   public string CreateGroupUrl;
   public Button AddFriend;
   public Button CreateGroup;
   public Button CreateGroupInGroupView;
   public RectTransform Content;
   public RectTransform Panel;
   public ScrollRect ScrollRect;

   public Transform PointSuccessCreated;
   
   public GameObject Message;

   /// <summary>
   /// Picked chats in pick order; serialized as the JSON array sent in the fk_chats field.
   /// </summary>
   private List<ChatDataCreateGroup> _chatsId = new();
    private void Start()
    {
        AddFriend.onClick.AddListener(Show);
        CreateGroup.onClick.AddListener(OnCreateGroup);
        CreateGroupInGroupView.onClick.AddListener(Show);
    }

    /// <summary>
    /// Clears check icons only on interactable rows, so the locked open chat keeps its mark;
    /// _chatsId is left as it is until the next opening clears it.
    /// </summary>
    public void Hide()
    {
        Panel.gameObject.SetActive(false);
        Content.gameObject.SetActive(false);
        
        foreach (Transform item in ScrollRect.content.transform)
        {
            if (item.TryGetComponent(out SelectAddUsersInGroupView view))
            {
                if (view.Button.interactable)
                {
                    view.Icon.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Unlike Hide, this clears the icon on every row and makes every row clickable again.
    /// </summary>
    public void HideAll()
    {
        Panel.gameObject.SetActive(false);
        Content.gameObject.SetActive(false);

        foreach (Transform item in ScrollRect.content.transform)
        {
            if (item.TryGetComponent(out SelectAddUsersInGroupView view))
            {
                view.Icon.SetActive(false);
                view.Button.interactable = true;
            }
        }
    }

    public void Show()
    {
        Panel.gameObject.SetActive(true);
        
        // Content toggles, so a second call closes the picker, but Panel is turned on and Content
        // is moved to the mouse either way.
        Content.gameObject.SetActive(!Content.gameObject.activeSelf);
        Content.anchoredPosition = MouseLocalPosition.Get();
        // Each opening rebuilds the selection list from the current friends, with no picks but the
        // open chat.
        if (Content.gameObject.activeSelf)
        {
            _chatsId.Clear();
            foreach (Transform item in ScrollRect.content.transform)
            {
                // Destroy takes effect at the end of the frame, so the old rows still exist while
                // the new ones are added after them.
                Destroy(item.gameObject);
            }

            foreach (Transform item in G.ListOfConversations.ContentFriend.transform)
            {
                if (item.TryGetComponent(out DiscussionView view))
                {
                    var selectAddUsers = Instantiate(
                        GameResources.Prefabs.SelectAddUsersInGroupView, 
                        ScrollRect.content.transform)
                        .GetComponent<SelectAddUsersInGroupView>();
                    
                    selectAddUsers.Initialize(view.ChatId, view.FullUsername, view.Photo.sprite, view.Status.color, view.FullUsername,
                        () => // ADD USER IN GROUP
                        {
                            Add(selectAddUsers);
                        });

                    // The open chat (MessageSender.CurrentId) is added at once, shown as checked
                    // and made non-clickable, so it cannot be unpicked.
                    if (view.ChatId == MessageSender.CurrentId)
                    {
                        Add(selectAddUsers);
                        selectAddUsers.SwitchForSuccessIcon();
                        selectAddUsers.GetComponent<Image>().color = Color.clear;
                        selectAddUsers.Button.interactable = false;
                    }
                }
            }
        }
    }

    public void Add(SelectAddUsersInGroupView view)
    {
        var data = new ChatDataCreateGroup()
        {
            id = view.ChatId,
            username = view.FullUsername,
        };
        
        // A second call for the same row removes it again; Contains and Remove rely on
        // ChatDataCreateGroup's equality.
        if (!_chatsId.Contains(data))
        {
            _chatsId.Add(data);
        }
        else
        {
            _chatsId.Remove(data);
        }
    }

    private void OnCreateGroup()
    {
        // At least two chats are needed, and with the open chat picked in advance that means one
        // more pick. Worked: with only the open chat, Count is 1, so nothing is sent and Message
        // is shown.
        if (_chatsId.Count > 1)
        {
            Panel.gameObject.SetActive(false);
            Content.gameObject.SetActive(false);
            
            StartCoroutine(CreateGroupCoroutine());
        }

        Message.SetActive(_chatsId.Count < 2);
    }

    private IEnumerator CreateGroupCoroutine()
    {
        var form = new WWWForm();

        string jsonArray = JsonConvert.SerializeObject(_chatsId);
        print(jsonArray);

        form.AddField("fk_chats", jsonArray);
        form.AddField("userCreator", ClientInfo.Instance.Id);
        form.AddField("username", ClientInfo.Instance.Username);
        
        using UnityWebRequest www = UnityWebRequest.Post(CreateGroupUrl, form);
        
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            var response = www.downloadHandler.text;
            
            // Clicking the Groups button reloads the group list, and the half-second wait gives
            // that reload time before the list is searched.
            G.ListOfConversations.Groups.onClick.Invoke();

            yield return new WaitForSeconds(0.5f);
            
            foreach (Transform item in G.ListOfConversations.ContentGroup.transform)
            {
                if (item.TryGetComponent(out DiscussionView discussion))
                {
                    // The response is read as the new chat's id; the matching row is clicked to
                    // open it, and the coroutine ends there.
                    if (int.TryParse(response, out int idChat))
                    {
                        if (discussion.ChatId == idChat)
                        {
                            discussion.GetComponent<Button>().onClick.Invoke();
                            yield break;
                        }
                    }
                }
            }
            
            // If the response is not an int or no row matches, the response text itself is shown
            // for three seconds.
            GameObject panel = MessageBox.Show(response, CanvasLink.Transform, PointSuccessCreated.position);
            Destroy(panel, 3f);
        }
        else
        {
            GameObject panel = MessageBox.Show("Ошибка: " + www.error, CanvasLink.Transform, PointSuccessCreated.position, true);
            Destroy(panel, 3f);
        }
    }
}
