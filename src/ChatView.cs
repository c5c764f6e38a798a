/*
 * Shows one chat's messages in a scrolling Content rect and keeps that rect's height in step with
 * them. GetMessagesAsync fetches a page older than the topmost shown message. LoadMessages appends
 * a first page at the bottom, and LoadMoreMessages prepends an older page while keeping the view
 * on the same messages. Four Add coroutines create the messages, wait for the end of the frame,
 * measure each one and add its height to _totalHeight, from which Content's height is set.
 * DeleteAllMessage must empty the list before another chat loads, and IsLoading and CountClick,
 * which DiscussionView also changes, let a load stop early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ChatView : MonoBehaviour
{
    public MoveItChatView MoveItDown;
    /// <summary>
    /// Endpoint that GetMessagesAsync posts its page request to.
    /// </summary>
    public string URLGetMessage;
    /// <summary>
    /// Passed to the MessageView height helpers each time a message is measured.
    /// </summary>
    public float Spacing = 7.5f;
    /// <summary>
    /// Page size, sent as the limit field of every request.
    /// </summary>
    public int Limit = 3;
    public RectTransform Content;
    public UserInfo[] UserInfo;
    public GameObject Loading;
    /// <summary>
    /// Running sum of the measured message heights; Content's height is set from it after each
    /// addition, DeleteAllMessage resets it and OnRectTransformDimensionsChange rebuilds it.
    /// </summary>
    private float _totalHeight;
    /// <summary>
    /// Set by OnLoading and cleared by OffLoading, by the end of LoadMoreMessages and by
    /// DiscussionView before a new fetch; LoadMessages stops adding messages once it is false.
    /// </summary>
    public bool IsLoading;
    public bool IsMoreLoading;
    /// <summary>
    /// Raised by DiscussionView.OnClick on each click on another chat; LoadMessages stops when it
    /// reaches 2, and both load coroutines reset it to 0.
    /// </summary>
    public int CountClick;
    /// <summary>
    /// Set by DiscussionView so that a later click can stop the running LoadMessages.
    /// </summary>
    public Coroutine CoroutineLoadMessage;
    /// <summary>
    /// Holds only the most recently started Add coroutine, so DeleteAllMessage can stop just that
    /// one.
    /// </summary>
    public Coroutine CoroutineAddMessage;

    public ListImageInChat ListImageInChat;
    public InputView InputView;

    /// <summary>
    /// Posts chat_id, limit and lastTimeMessage, then returns the deserialized page, or null after
    /// logging the response body when the request does not succeed. Passing isLoading as true shows
    /// the overlay through OnLoading; nothing in this method hides it again.
    /// </summary>
    public async Task<ChatMessage[]> GetMessagesAsync(int chatId, bool isLoading)
    {
        if (isLoading) OnLoading();

        WWWForm form = new WWWForm();
        form.AddField("chat_id", chatId);
        form.AddField("limit", Limit);

        DateTime? lastTimestamp = null;
        // Content's first child is the topmost and oldest message shown, so its full timestamp
        // marks where the next older page begins.
        if (Content.childCount > 0)
        {
            lastTimestamp = Content.GetChild(0).GetComponent<MessageView>().fullTimeStamp;
        }

        // An empty Content sends an empty string in place of a time, which is why DeleteAllMessage
        // clears the children at once before another chat is fetched.
        form.AddField("lastTimeMessage", Content.childCount <= 0 ? string.Empty : lastTimestamp.Value.ToString("yyyy-MM-dd HH:mm:ss.ffffff"));

        using var request = UnityWebRequest.Post(URLGetMessage, form);
        await request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            return JsonConvert.DeserializeObject<ChatMessage[]>(request.downloadHandler.text);
        }
        else
        {
            Debug.Log(request.downloadHandler.text);
            return null;
        }
    }

    /// <summary>
    /// Appends each message of a first page at the bottom, one per frame, grouping runs by the same
    /// sender. A null list only prints a notice. The loop breaks once IsLoading turns false or
    /// CountClick reaches 2, and both happen when another chat is chosen. The closing steps run
    /// even after a break: they store the last sender on G.WebConnection, hide the overlay and
    /// reset CountClick.
    /// </summary>
    public IEnumerator LoadMessages(List<ChatMessage> chatMessages)
    {
        if (chatMessages != null)
        {
            string currentUsername = "";
            DateTime? lastTimestamp = null;
            for (int i = 0; i < chatMessages.Count; i++)
            {
                if (!IsLoading || CountClick >= 2)
                {
                    break;
                }
                // A missing avatar string gives a null sprite.
                Sprite sprite = GetSpriteChatMessage(chatMessages[i].base64AvatarImage);

                List<Sprite> spritesMessage = null;
                List<string> resolution = null;

                // Image sprites and their resolution strings are kept in matching order, with one
                // entry per attached image.
                if (chatMessages[i].base64Images != null && chatMessages[i].base64Images.Count > 0)
                {
                    spritesMessage = new List<Sprite>();
                    resolution = new List<string>();
                    foreach (var base64Image in chatMessages[i].base64Images)
                    {
                        spritesMessage.Add(GetSpriteChatMessage(base64Image.base64Image));
                        resolution.Add(base64Image.resolution);
                    }
                }

                // The server time is converted to local time only for the grouping test; the views
                // receive DateTime.Parse of the raw string.
                DateTime currentTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(Convert.ToDateTime(chatMessages[i].time), TimeZoneInfo.Local.Id);

                // A full message with name and avatar starts when the sender changes, when more
                // than 5 minutes have passed since lastTimestamp, or when the message is a reply.
                // answerMessage is read on every message, and a set username marks a reply.
                // Otherwise a headerless repeat is added under the previous message.
                if (currentUsername != chatMessages[i].username || (lastTimestamp.HasValue && (currentTime - lastTimestamp.Value).TotalMinutes > 5) || chatMessages[i].answerMessage.username != null)
                {
                    CoroutineAddMessage = StartCoroutine(AddMessage(chatMessages[i].id, chatMessages[i].username, chatMessages[i].text, DateTime.Parse(chatMessages[i].time), sprite, spritesMessage, resolution, chatMessages[i].answerMessage));
                }
                else
                {
                    CoroutineAddMessage = StartCoroutine(AddMessageRepeat(chatMessages[i].id, chatMessages[i].text, DateTime.Parse(chatMessages[i].time), spritesMessage, resolution, chatMessages[i].answerMessage));
                }

                // Yields so that messages are created over successive frames, each Add coroutine
                // measuring its own message at the end of a frame.
                yield return new WaitForEndOfFrame();
                currentUsername = chatMessages[i].username;

                // lastTimestamp moves only when a gap of more than 5 minutes is seen, so it marks
                // the start of the current time group, not the previous message. Same-sender
                // messages at 10:00, 10:03 and 10:06 give a full message, then a repeat (3
                // minutes), then a full message (6 minutes after 10:00).
                if (lastTimestamp != null)
                {
                    if ((currentTime - lastTimestamp.Value).TotalMinutes > 5)
                    {
                        lastTimestamp = currentTime;
                    }
                }
                else if (lastTimestamp == null)
                {
                    lastTimestamp = currentTime;
                }
            }
            G.WebConnection.CurrentUsername = currentUsername;
            OffLoading();
            CountClick = 0;
        }
        else
        {
            print("Dont get messages");
        }
        yield return null;
    }

    /// <summary>
    /// Returns null for a null or empty string; otherwise the base64 text is decoded through
    /// DownloaderImage.
    /// </summary>
    private static Sprite GetSpriteChatMessage(string base64)
    {
        if (base64 == null || base64 == "")
        {
            return null;
        }
        return DownloaderImage.Instance.DecodeImage(base64);
    }

    /// <summary>
    /// Prepends an older page above the messages already shown. The page is walked from index 0,
    /// and each message is inserted as Content's first child, so the last element ends up on top
    /// and index i+1 is the message just above i. After each step Content is shifted up by the
    /// height it gained, which keeps the messages on screen in place.
    /// </summary>
    public IEnumerator LoadMoreMessages(ChatMessage[] chatMessages)
    {
        if (chatMessages != null)
        {
            // Height and position before the page is added, used as the base for every shift
            // below.
            float oldHeight = Content.sizeDelta.y;
            Vector2 oldPosition = Content.anchoredPosition;

            // Unlike LoadMessages, this loop has no early stop on IsLoading or CountClick.
            for (int i = 0; i < chatMessages.Length; i++)
            {
                Sprite sprite = GetSpriteChatMessage(chatMessages[i].base64AvatarImage);
                List<Sprite> spritesMessage = null;
                List<string> resolution = null;

                if (chatMessages[i].base64Images != null && chatMessages[i].base64Images.Count > 0)
                {
                    spritesMessage = new List<Sprite>();
                    resolution = new List<string>();
                    foreach (var base64Image in chatMessages[i].base64Images)
                    {
                        spritesMessage.Add(GetSpriteChatMessage(base64Image.base64Image));
                        resolution.Add(base64Image.resolution);
                    }
                }

                DateTime currentTime = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(Convert.ToDateTime(chatMessages[i].time), TimeZoneInfo.Local.Id);

                // The topmost element has nothing above it in the page, and a reply always carries
                // its header, so both cases get a full message.
                if (i == chatMessages.Length - 1 || chatMessages[i].answerMessage.username != null)
                {
                    CoroutineAddMessage = StartCoroutine(AddMoreMessage(chatMessages[i].id, chatMessages[i].username, chatMessages[i].text,
                            DateTime.Parse(chatMessages[i].time), sprite, spritesMessage, resolution, chatMessages[i].answerMessage));
                }
                else
                {
                    // Continues the message above it (the next, older one of the page) when the sender
                    // is the same and no more than 5 minutes passed.
                    if (chatMessages[i + 1].username == chatMessages[i].username && (currentTime - Convert.ToDateTime(chatMessages[i + 1].time)).TotalMinutes <= 5)
                    {
                        CoroutineAddMessage = StartCoroutine(AddMoreMessageRepeat(chatMessages[i].id, chatMessages[i].text, DateTime.Parse(chatMessages[i].time), spritesMessage, resolution, chatMessages[i].answerMessage));
                    }
                    else
                    {
                        CoroutineAddMessage = StartCoroutine(AddMoreMessage(chatMessages[i].id, chatMessages[i].username, chatMessages[i].text,
                            DateTime.Parse(chatMessages[i].time), sprite, spritesMessage, resolution, chatMessages[i].answerMessage));
                    }
                }

                // Each Add coroutine resizes Content only at the end of its frame, so this reading
                // covers messages up to the previous one and the shift lags one message behind.
                float newHeight = Content.sizeDelta.y;
                Content.anchoredPosition = new Vector2(oldPosition.x, oldPosition.y + (newHeight - oldHeight));
                yield return null;
            }

            // The last item's height is known only now.
            Content.anchoredPosition = new Vector2(oldPosition.x, oldPosition.y + (Content.sizeDelta.y - oldHeight));
            CountClick = 0;
            IsMoreLoading = false;
            IsLoading = false;
        }
        else
        {
            print("Dont get messages");
        }
        yield return null;
    }

    /// <summary>
    /// Started without the loading overlay; both flags stay set until LoadMoreMessages finishes or
    /// the request fails, blocking repeat requests.
    /// </summary>
    public async void LoadMoreMessage()
    {
        IsMoreLoading = true;
        IsLoading = true;
        // Uses the chat in MessageSender.CurrentId. lastTimeMessage comes from the topmost shown
        // message, so the page returned is older than everything on screen.
        ChatMessage[] chatMessages = await GetMessagesAsync(MessageSender.CurrentId, false);

        if (chatMessages != null)
        {
            StartCoroutine(LoadMoreMessages(chatMessages));
        }
        else
        {
            print("Dont get messages");
            IsMoreLoading = false;
            IsLoading = false;
        }
    }

    /// <summary>
    /// Starts AddMessage without storing the Coroutine, so DeleteAllMessage cannot stop it.
    /// </summary>
    public void OnAddMessage(int id, string name, string message, DateTime dateTime, Sprite sprite, List<Sprite> spritesMessage, List<string> resolution, AnswerMessageData answerMessageData)
    {
        StartCoroutine(AddMessage(id, name, message, dateTime, sprite, spritesMessage, resolution, answerMessageData));
    }

    public void OnAddMessageRepeat(int id, string message, DateTime dateTime, List<Sprite> spritesMessage, List<string> resolution, AnswerMessageData answerMessageData)
    {
        StartCoroutine(AddMessageRepeat(id, message, dateTime, spritesMessage, resolution, answerMessageData));
    }

    /// <summary>
    /// Appends a full message (name, avatar, text, images and an optional reply) at the bottom of
    /// Content, then grows Content by the message's measured height.
    /// </summary>
    public IEnumerator AddMessage(int id, string name, string message, DateTime dateTime, Sprite sprite, List<Sprite> spritesMessage, List<string> resolution, AnswerMessageData answerMessageData)
    {
        MessageView newMessage = Instantiate(GameResources.Prefabs.Message, Content);
        newMessage.Initialize(id, name, message, dateTime, sprite, spritesMessage, resolution, answerMessageData);

        // Waits for the end of the frame so the text and the image grid have their laid-out sizes
        // before they are measured.
        yield return new WaitForEndOfFrame();
        float newHeight = newMessage.GetHeightRect(Spacing, newMessage.Message.rectTransform);

        if (newMessage.ImageGrid.Content.childCount > 0)
        {
            newHeight += newMessage.ImageGrid.Content.sizeDelta.y;
        }

        // value is half the reply panel's height. It is added to the message height and also
        // pushes the message down by the same amount: with a 60-unit panel, the message grows by
        // 30 and sits 30 below Content's old bottom.
        float value = 0;
        if (newMessage.IsInitializeAnswerMessage)
        {
            print("message id:" + newMessage.Id);
            value = newMessage.AnswerView.Panel.sizeDelta.y / 2;
            newHeight += value;
        }

        Vector2 vector = new Vector2(newMessage.GetComponent<RectTransform>().sizeDelta.x, newHeight);

        newMessage.GetComponent<RectTransform>().sizeDelta = vector;
        // Replies keep their background size; only plain messages resize the background to the
        // measured height.
        if (!newMessage.IsInitializeAnswerMessage)
        {
            newMessage.SetNewSizeBackground(vector);
        }
        newMessage.GetComponent<LayoutElement>().preferredHeight = newHeight;

        _totalHeight += newHeight;
        // Content.sizeDelta still holds the old height here, so the message lands directly under
        // the previous last message; this must stay before Content is resized.
        newMessage.transform.localPosition = new Vector2(newMessage.transform.localPosition.x, -(Content.sizeDelta.y + value));
        Content.sizeDelta = new Vector2(Content.sizeDelta.x, _totalHeight);

        // Jumps to the bottom only when the view is already within ShowThreshold of it, so someone
        // reading older messages is not moved.
        if (MoveItDown.GetMaxScrollRect() - MoveItDown.Content.anchoredPosition.y < MoveItDown.ShowThreshold)
        {
            MoveItDown.InstantlyDown();
        }
    }

    /// <summary>
    /// Works like AddMessage for a headerless continuation, but the text is measured without
    /// spacing and no reply offset is added to the height or the position.
    /// </summary>
    public IEnumerator AddMessageRepeat(int id, string message, DateTime dateTime, List<Sprite> spritesMessage, List<string> resolution, AnswerMessageData answerMessageData)
    {
        MessageView newMessage = Instantiate(GameResources.Prefabs.Message, Content);
        newMessage.Initialize(id, message, dateTime, spritesMessage, resolution, answerMessageData);

        yield return new WaitForEndOfFrame();
        float newHeight = 
            newMessage.GetHeightRectWithoutSpacing(Spacing, newMessage.Message.rectTransform);

        if (newMessage.ImageGrid.Content.childCount > 0)
        {
            newHeight += newMessage.ImageGrid.Content.sizeDelta.y;
        }

        Vector2 vector = new Vector2(newMessage.GetComponent<RectTransform>().sizeDelta.x, newHeight);

        newMessage.GetComponent<RectTransform>().sizeDelta = vector;
        if (!newMessage.IsInitializeAnswerMessage)
        {
            newMessage.SetNewSizeBackground(vector);
        }
        newMessage.GetComponent<LayoutElement>().preferredHeight = newHeight;

        // Uses Content's old height, as AddMessage does, because Content grows only afterwards.
        newMessage.transform.localPosition = new Vector2(newMessage.transform.localPosition.x, -Content.sizeDelta.y);
        _totalHeight += newHeight;
        Content.sizeDelta = new Vector2(Content.sizeDelta.x, _totalHeight);

        if (MoveItDown.GetMaxScrollRect() - MoveItDown.Content.anchoredPosition.y < MoveItDown.ShowThreshold)
        {
            MoveItDown.InstantlyDown();
        }
    }

    /// <summary>
    /// Inserts a full message at the top of Content for an older page. The message becomes the
    /// first sibling before Initialize, every other child is moved down by its height, and it is
    /// placed at y = -value (the reply offset).
    /// </summary>
    public IEnumerator AddMoreMessage(int id, string name, string message, DateTime dateTime, Sprite sprite, List<Sprite> spritesMessage, List<string> resolution, AnswerMessageData answerMessageData)
    {
        MessageView newMessage = Instantiate(GameResources.Prefabs.Message, Content);
        newMessage.transform.SetAsFirstSibling();
        newMessage.Initialize(id, name, message, dateTime, sprite, spritesMessage, resolution, answerMessageData);

        yield return new WaitForEndOfFrame();

        float newHeight = newMessage.GetHeightRect(Spacing, newMessage.Message.rectTransform);

        if (newMessage.ImageGrid.Content.childCount > 0)
        {
            newHeight += newMessage.ImageGrid.Content.sizeDelta.y;
        }

        float value = 0;
        if (newMessage.IsInitializeAnswerMessage)
        {
            value = newMessage.AnswerView.Panel.sizeDelta.y / 2;
            newHeight += value;
        }

        Vector2 vector = new Vector2(newMessage.GetComponent<RectTransform>().sizeDelta.x, newHeight);

        newMessage.GetComponent<RectTransform>().sizeDelta = vector;
        if (!newMessage.IsInitializeAnswerMessage)
        {
            newMessage.SetNewSizeBackground(vector);
        }
        newMessage.GetComponent<LayoutElement>().preferredHeight = newHeight;

        // Children are moved through anchoredPosition, so each earlier message keeps its gap: with
        // newHeight 120, a message at y -40 moves to -160.
        foreach (RectTransform rect in Content.transform)
        {
            if (rect.transform != newMessage.GetComponent<RectTransform>().transform)
            {
                rect.anchoredPosition += new Vector2(0, -newHeight);
            }
        }

        newMessage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0 - value);

        _totalHeight += newHeight;
        Content.sizeDelta = new Vector2(Content.sizeDelta.x, _totalHeight);
    }

    /// <summary>
    /// Headerless version of AddMoreMessage; the message is placed at y 0 with no reply offset.
    /// </summary>
    public IEnumerator AddMoreMessageRepeat(int id, string message, DateTime dateTime, List<Sprite> spritesMessage, List<string> resolution, AnswerMessageData answerMessageData)
    {
        MessageView newMessage = Instantiate(GameResources.Prefabs.Message, Content);
        newMessage.transform.SetAsFirstSibling();
        newMessage.Initialize(id, message, dateTime, spritesMessage, resolution, answerMessageData);

        yield return new WaitForEndOfFrame();

        float newHeight = newMessage.GetHeightRectWithoutSpacing(Spacing, newMessage.Message.rectTransform);

        if (newMessage.ImageGrid.Content.childCount > 0)
        {
            newHeight += newMessage.ImageGrid.Content.sizeDelta.y;
        }

        Vector2 vector = new Vector2(newMessage.GetComponent<RectTransform>().sizeDelta.x, newHeight);

        newMessage.GetComponent<RectTransform>().sizeDelta = vector;
        if (!newMessage.IsInitializeAnswerMessage)
        {
            newMessage.SetNewSizeBackground(vector);
        }
        newMessage.GetComponent<LayoutElement>().preferredHeight = newHeight;

        foreach (RectTransform rect in Content.transform)
        {
            if (rect.transform != newMessage.GetComponent<RectTransform>().transform)
            {
                rect.anchoredPosition += new Vector2(0, -newHeight);
            }
        }

        newMessage.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        _totalHeight += newHeight;
        Content.sizeDelta = new Vector2(Content.sizeDelta.x, _totalHeight);
    }

    /// <summary>
    /// Empties the list and sets both heights to zero. Only the last started Add coroutine is
    /// stopped. Children are destroyed with DestroyImmediate from last to first, so childCount is 0
    /// as soon as this returns, which GetMessagesAsync relies on to request the newest page.
    /// </summary>
    public void DeleteAllMessage()
    {
        _totalHeight = 0;
        Content.sizeDelta = Vector2.zero;
        if (CoroutineAddMessage != null)
        {
            StopCoroutine(CoroutineAddMessage);
        }
        for (int i = Content.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(Content.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Lets the user pick files and adds each one as a preview to ListImageInChat, and a null path
    /// list only logs. Each file is loaded, laid out within the fixed bounds passed to
    /// CalculateLayout, and added together with its path. Loading is awaited file by file, so the
    /// previews arrive in the chosen order.
    /// </summary>
    public async void AttachedFile()
    {
        var filePath = ImagePicker.OnOpenDialogGetPaths();
        if (filePath != null)
        {
            ListImageInChat.gameObject.SetActive(true);
            // When the messages already overflow the chat view, Content is lengthened by the
            // preview panel's height. This extra height is not added to _totalHeight, so the next
            // resize from _totalHeight drops it.
            if (G.ChatView.Content.sizeDelta.y > G.ChatView.GetComponent<RectTransform>().sizeDelta.y)
            {
                Content.sizeDelta = new Vector2(Content.sizeDelta.x, Content.sizeDelta.y + ListImageInChat.GetComponent<RectTransform>().sizeDelta.y);
            }

            if (MoveItDown.GetMaxScrollRect() - MoveItDown.Content.anchoredPosition.y < MoveItDown.ShowThreshold)
            {
                MoveItDown.InstantlyDown();
            }

            foreach (string file in filePath)
            {
                var sprite = await ImagePicker.LoadTexture(file);
                var size = ImageSizeFromTexture.Get(sprite.texture);

                float spacing = 0;
                var photoLayoutData = GetLaoutUtil.CalculateLayout(sprite, size.x, size.y, 125, 225);

                // When the laid-out image plus 30 is taller than the preview area, both its width
                // and height shrink by 40; otherwise the layout size is used unchanged.
                if (photoLayoutData.rect.height + 30 > ListImageInChat.Content.sizeDelta.y)
                {
                    spacing = 40;
                }

                ListImageInChat.AddImage(await ImagePicker.LoadTexture(file), photoLayoutData.rect.width - spacing, photoLayoutData.rect.height - spacing, size, file);
            }
        }
        else
        {
            Debug.Log("Файл не выбран");
        }
    }

    public void OnLoading()
    {
        IsLoading = true;
        Loading.SetActive(true);
    }

    public void OffLoading()
    {
        IsLoading = false;
        Loading.SetActive(false);
    }

    /// <summary>
    /// Unity calls this when the rect's size changes. Every MessageView child is measured again the
    /// same way as when it was added, _totalHeight is rebuilt from the new heights, and the view
    /// jumps to the bottom. Children without a MessageView are skipped and add nothing.
    /// </summary>
    public void OnRectTransformDimensionsChange()
    {
        if (Content.childCount > 0)
        {
            _totalHeight = 0;
            Content.sizeDelta = new Vector2(Content.sizeDelta.x, 0);
            foreach (RectTransform item in Content.transform)
            {
                if (item.TryGetComponent(out MessageView messageView))
                {
                    // Each item is first set to a fixed height of 80 with a zero width offset, and
                    // then UpdateMessageSize recomputes the message.
                    item.sizeDelta = new Vector2(0, 80);
                    messageView.UpdateMessageSize();

                    float newHeight;

                    // IsRepeat selects the measure used for headerless messages, matching
                    // AddMessageRepeat.
                    if (messageView.IsRepeat)
                    {
                        newHeight = messageView.GetHeightRectWithoutSpacing(Spacing, messageView.Message.rectTransform);
                    }
                    else
                    {
                        newHeight = messageView.GetHeightRect(Spacing, messageView.Message.rectTransform);
                    }

                    if (messageView.ImageGrid.Content.childCount > 0)
                    {
                        newHeight += messageView.ImageGrid.Content.sizeDelta.y;
                    }

                    // A reply preview adds half its panel height, as when the message was added.
                    if (messageView.IsInitializeAnswerMessage)
                    {
                        newHeight += messageView.AnswerView.Panel.sizeDelta.y / 2;
                    }

                    messageView.GetComponent<RectTransform>().sizeDelta = new Vector2( messageView.GetComponent<RectTransform>().sizeDelta.x, newHeight);
                    messageView.GetComponent<LayoutElement>().preferredHeight = newHeight;
                    item.sizeDelta = new Vector2(item.sizeDelta.x, newHeight);

                    _totalHeight += newHeight;
                }
            }
            Content.sizeDelta = new Vector2(Content.sizeDelta.x, _totalHeight);

            // The button image position is stored only after InstantlyDown, so it reflects the
            // layout at the bottom.
            MoveItDown.InstantlyDown();
            MoveItDown.OriginalPosition = MoveItDown.Image.transform.position;
        }
    }
}
