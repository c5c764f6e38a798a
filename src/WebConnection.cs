/*
 * Keeps one WebSocket connection to the chat server and routes traffic both ways. ConnectTimeOut
 * starts ConnectAsync and polls it each frame; OnOpen then sends the user's name and completes
 * _connectTask, while OnError completes it with false. Outgoing calls serialize small JSON objects
 * and send them only when the socket is open. OnMessage queues each incoming payload to the main
 * thread, where it is tried as a deletion, a voice chunk, a friend acceptance and finally a chat
 * message. CurrentUsername and CurrentDiscussionId are the state shared between these steps.
 */
using System;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using WebSocketSharp;
using Debug = UnityEngine.Debug;

public class WebConnection : MonoBehaviour
{
    /// <summary>
    /// Seconds left for ConnectTimeOut; the coroutine counts this field down in place.
    /// </summary>
    public float timeOut = 10f;
    [SerializeField] private string _url = "wss://chat-server.example:8081";
    /// <summary>
    /// Completed with true by OnOpen or with false by OnError; ConnectAsync awaits it.
    /// </summary>
    private TaskCompletionSource<bool> _connectTask;
    private AudioTransmitter _audioTransmitter;

    public Transform PointApplyFriend;
    /// <summary>
    /// Sender of the last message shown; OnMessage compares against it to decide whether a new
    /// message joins the previous one.
    /// </summary>
    public string CurrentUsername { get; set; }
    /// <summary>
    /// The chat whose cached ChatMessages list receives new messages and loses deleted ones.
    /// </summary>
    public int CurrentDiscussionId { get; set; }
    public WebSocket WebSocket { get; private set; }
    public bool WasChoiceDiscussion { get; set; }

    private void Start()
    {
        // Keeps the socket and this handler alive across scene loads.
        DontDestroyOnLoad(gameObject);
        _audioTransmitter = GetComponent<AudioTransmitter>();
    }

    private async Task ConnectAsync()
    {
        _connectTask = new TaskCompletionSource<bool>();
        WebSocket = new WebSocketSharp.WebSocket(_url);

        // The handlers are attached before ConnectAsync starts, so an early open or error event
        // still reaches them.
        WebSocket.OnOpen += OnOpen;
        WebSocket.OnError += OnError;
        WebSocket.OnClose += OnClose;
        WebSocket.OnMessage += OnMessage;
        WebSocket.ConnectAsync();

        // This finishes only when OnOpen or OnError sets the result; if neither fires, the task
        // stays pending.
        await _connectTask.Task;
    }

    public IEnumerator ConnectTimeOut()
    {
        // The task is not awaited; the loop checks it once per frame. Worked: with 10 seconds and
        // 0.02-second frames it polls about 500 times, then returns even if the socket is still
        // connecting.
        Task connectTask = ConnectAsync();
        while (timeOut > 0)
        {
            timeOut -= Time.deltaTime;
            if (connectTask.IsCompleted)
            {
                break;
            }
            yield return null;
        }
    }

    public void Send(string message, string jsonString)
    {
        // Addresses the message to the chat currently open in MessageSender.
        SendWebSocketMessage(message, jsonString, MessageSender.CurrentId);
    }

    private void SendWebSocketMessage(string message, string jsonString, int? targetChatId = null)
    {
        // When the socket is not open, the message is dropped without notice.
        if (WebSocket.ReadyState == WebSocketState.Open)
        {
            string messageJson = JsonConvert.SerializeObject(new TargetMessageData()
            {
                message = message,
                jsonString = jsonString,
                targetChatId = targetChatId.Value
            });
            WebSocket.SendAsync(messageJson, null);
        }
    }

    /// <summary>
    /// Identifies this client to the server by username and id; OnOpen calls it as soon as the
    /// connection opens.
    /// </summary>
    public void SendName()
    {
        if (WebSocket.ReadyState == WebSocketState.Open)
        {
            string messageJson = JsonConvert.SerializeObject(new UsernameData()
            {
                username = ClientInfo.Instance.Username,
                userId = ClientInfo.Instance.Id
            });
            WebSocket.SendAsync(messageJson, null);
        }
    }

    /// <summary>
    /// Tells the server which chat this client has open, along with the user's avatar path.
    /// </summary>
    public void SetChatId()
    {
        if (WebSocket.ReadyState == WebSocketState.Open)
        {
            string messageJson = JsonConvert.SerializeObject(new ChatData()
            {
                username = ClientInfo.Instance.Username,
                userId = ClientInfo.Instance.Id,
                chatId = MessageSender.CurrentId,
                pathImage = ClientInfo.Instance.PathImage
            });
            WebSocket.SendAsync(messageJson, null);
        }
    }

    private void OnOpen(object sender, EventArgs e)
    {
        Debug.Log("Подключение успешно WebSocket");
        SendName();
        // The name is sent before the task completes, so it is already on its way when
        // ConnectTimeOut sees completion.
        _connectTask.TrySetResult(true);
    }

    /// <summary>
    /// Runs on the socket thread; all Unity object access is queued to the main thread. Every
    /// payload is parsed once per message shape, since the same JSON may be a delete, a voice chunk,
    /// a friend acceptance or a chat message.
    /// </summary>
    private void OnMessage(object sender, MessageEventArgs e)
    {
        // Only parsing and enqueueing are inside the try; exceptions thrown by the queued action
        // surface later on the main thread.
        ServerMessage message;

        try
        {
            // Parsed once here on the socket thread; the other message shapes are parsed inside
            // the queued action.
            message = GetServerMessage(e.Data);
            print("New Message Has Been Received");

            G.UnityMainThreadDispatcher.Enqueue(() =>
            {
                MessageSiblingIndexData siblingIndexMessage = GetSiblingIndexMessage(e.Data);
                // A deletion carries the string "DELETE" in IsDelete and the row index in Id.
                if (siblingIndexMessage.IsDelete == "DELETE")
                {
                    G.ChatView.StartCoroutine(DeleteMessage(siblingIndexMessage));
                    return;
                }

                // A voice payload goes to the transmitter's playback buffer, not the chat.
                VoiceData voiceData = GetVoiceDataMessage(e.Data);
                // Null when the payload failed to parse as VoiceData or carries no audio.
                if (voiceData?.audioBytes != null)
                {
                    _audioTransmitter.DecodeData(voiceData.audioBytes);
                    return;
                }

                ConversationData conversationData = GetConversationData(e.Data);

                // A friend acceptance shows a three-second notice, decodes the avatar and the
                // optional banner, adds the conversation and removes the pending request row with
                // the same username.
                if (conversationData.nameToSend == "APPLYFRIEND")
                {
                    GameObject box = MessageBox.Show($"Пользователь {conversationData.name} принял вашу заявку в друзья",
                        CanvasLink.Transform, PointApplyFriend.position);
                    Destroy(box, 3f);
                    Sprite avatarApplyFriend =
                        DownloaderImage.Instance.DecodeImage(conversationData.base64Image);
                    Sprite bannerApplyFriend = null;

                    if (conversationData.base64Banner != null)
                    {
                        bannerApplyFriend = DownloaderImage.Instance.DecodeImage(conversationData.base64Banner);
                    }

                    G.ListOfConversations.AddConversation(conversationData.idChat, conversationData.name,
                        conversationData.status, avatarApplyFriend, bannerApplyFriend);

                    if (G.FriendsView.ScrollRect.content.childCount > 0)
                    {
                        foreach (Transform waitingUser in G.FriendsView.ScrollRect.content)
                        {
                            if (waitingUser.TryGetComponent(out WaitingUsersView waitingUsersView))
                            {
                                // Rows are matched by their displayed username text, so every row
                                // with that name is removed.
                                if (waitingUsersView.Username.text == conversationData.name)
                                {
                                    Destroy(waitingUser.gameObject);
                                }
                            }
                        }
                    }

                    return;
                }

                List<Sprite> imagesInMessage = null;
                List<string> resolutions = null;

                // Decoded for every chat message and also used by the tray notification.
                Sprite avatar = DownloaderImage.Instance.DecodeImage(message.base64ImageAvatar);

                // Each image is stored with its resolution string at the same index of the two
                // lists.
                if (message.base64Images != null && message.base64Images.Count > 0)
                {
                    imagesInMessage = new List<Sprite>();
                    resolutions = new List<string>();

                    foreach (var base64Image in message.base64Images)
                    {
                        imagesInMessage.Add(DownloaderImage.Instance.DecodeImage(base64Image.base64Image));
                        resolutions.Add(base64Image.resolution);
                    }
                }

                // Consecutive messages from one sender that are not replies are appended without
                // name and avatar. Worked: messages from A, A, B show A in full, the second A as a
                // repeat, then B in full.
                if (CurrentUsername == message.fromUsername && message.answerMessage.username == null)
                {
                    G.ChatView.OnAddMessageRepeat(message.id, message.message, DateTime.Now, imagesInMessage,
                        resolutions, message.answerMessage);
                }
                else
                {
                    G.ChatView.OnAddMessage(message.id, message.fromUsername, message.message, DateTime.Now, avatar,
                        imagesInMessage, resolutions, message.answerMessage);
                }

                // Updated after display, so the next message is compared against this one.
                CurrentUsername = message.fromUsername;

                // Tray notifications are shown only for messages from other users, and only
                // outside the editor.
                if (message.fromUsername != ClientInfo.Instance.Username)
                {
                    if (!Application.isEditor)
                    {
                        TrayNotifications.Show(message.fromUsername, message.message, avatar);
                    }
                }

                // Only friend discussions are searched; the message is cached on the one whose
                // ChatId equals CurrentDiscussionId.
                foreach (Transform discussionItem in G.ListOfConversations.ContentFriend.transform)
                {
                    if (discussionItem.TryGetComponent(out DiscussionView discussionView))
                    {
                        if (discussionView.ChatId == CurrentDiscussionId)
                        {
                            discussionView.ChatMessages.Add(new ChatMessage()
                            {
                                id = message.id,
                                username = message.fromUsername,
                                text = message.message,
                                time = DateTime.Now.ToString(),
                                base64AvatarImage = message.base64ImageAvatar,
                                base64Images = message.base64Images,
                                answerMessage = message.answerMessage
                            });
                        }
                    }
                }
            });
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
        }
    }

    /// <summary>
    /// Id is the sibling index in the chat content; the cached message list drops the entry with that
    /// message's id (older pages shown above are not in the cache).
    /// </summary>
    private IEnumerator DeleteMessage(MessageSiblingIndexData siblingIndexMessage)
    {
        RectTransform messageContainerRect =
            G.ChatView.Content.GetChild(siblingIndexMessage.Id).GetComponent<RectTransform>();

        // Height before removal, compared after the frame to get the distance to shift.
        float heightChatContent = G.ChatView.Content.sizeDelta.y;

        foreach (Transform discussionItem in G.ListOfConversations.ContentFriend.transform)
        {
            if (discussionItem.TryGetComponent(out DiscussionView discussionView))
            {
                if (discussionView.ChatId == CurrentDiscussionId)
                {
                    // Cached entries whose id equals the removed row's MessageView.Id are dropped.
                    discussionView.ChatMessages.RemoveAll(m => m.id == messageContainerRect.GetComponent<MessageView>().Id);
                }
            }
        }

        // The content shrinks by the height of the removed row.
        G.ChatView.Content.sizeDelta = new Vector2(G.ChatView.Content.sizeDelta.x,
            G.ChatView.Content.sizeDelta.y -
            G.ChatView.Content.GetChild(siblingIndexMessage.Id).GetComponent<RectTransform>().sizeDelta.y);
        Destroy(messageContainerRect.gameObject);

        // Destroy takes effect at the end of the frame; after the wait, index Id holds what was
        // the next row, so the loop starts there.
        yield return new WaitForEndOfFrame();

        // Worked: content 1000 high and a row 120 high give a new height of 880 and an offset of
        // 120, so each later row moves up by 120.
        float offset = heightChatContent - G.ChatView.Content.sizeDelta.y;

        for (int i = siblingIndexMessage.Id; i < G.ChatView.Content.childCount; i++)
        {
            G.ChatView.Content.GetChild(i).transform.localPosition = new Vector2(
                G.ChatView.Content.GetChild(i).transform.localPosition.x,
                G.ChatView.Content.GetChild(i).transform.localPosition.y + offset);
        }
    }
    
    private ServerMessage GetServerMessage(string data)
    {
        try
        {
            return JsonConvert.DeserializeObject<ServerMessage>(data);
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
        }

        // Returns default after logging when parsing throws.
        return default;
    }

    /// <summary>
    /// Not wrapped in a try, so a parse error here throws inside the queued action; the same holds
    /// for GetSiblingIndexMessage.
    /// </summary>
    private ConversationData GetConversationData(string data) => JsonConvert.DeserializeObject<ConversationData>(data);

    private VoiceData GetVoiceDataMessage(string data)
    {
        try
        {
            return JsonConvert.DeserializeObject<VoiceData>(data);
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
        }

        return default;
    }
    private MessageSiblingIndexData GetSiblingIndexMessage(string data) =>
        JsonConvert.DeserializeObject<MessageSiblingIndexData>(data);

    private void OnError(object sender, ErrorEventArgs e)
    {
        Debug.LogError($"Ошибка от WebSocket Server: {e.Message}");
        // TrySetResult has no effect once the task is complete, so errors after connecting are
        // only logged.
        _connectTask.TrySetResult(false);
    }

    private void OnClose(object sender, CloseEventArgs e)
    {
        Debug.Log($"Подключение к WebSocket закрылось: {e.Reason}");
    }

    private void OnDestroy()
    {
        Disconnect();
    }

    public void Disconnect()
    {
        // The null check covers an object destroyed before any connection attempt.
        WebSocket?.Close();
    }
}
