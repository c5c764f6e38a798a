/*
 * One entry in a list of chats: it shows a name cut with dots to fit, an avatar and an online
 * marker, and a click switches ChatView to this chat. Initialization must run before any resize
 * callback, because OnRectTransformDimensionsChange uses the rects it caches. A click goes through
 * OnClick, which may abort a load still running for another chat. OnClick then restarts the Click
 * coroutine, which clears ChatView, fetches a page and loads either that page or the messages
 * cached in ChatMessages.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DiscussionView : MonoBehaviour
{
    public int ChatId;
    public TMP_Text Username;
    public Image Photo;
    public Sprite Banner;
    public Image Status;
    public string StatusValue;
    public string FullUsername;

    private RectTransform _rectTransform;
    private RectTransform _usernameRectTransform;
    private float _initialPositionX;
    private int _maxDots = 3;

    public void Initialization(int chatId, string username, string status, Sprite sprite, Sprite banner)
    {
        _rectTransform = GetComponent<RectTransform>();
        _usernameRectTransform = Username.rectTransform;
        // The name's starting x is kept so that later resizes can stretch the label to the item's
        // right edge.
        _initialPositionX = _usernameRectTransform.anchoredPosition.x;


        ChatId = chatId;
        Username.text = username;
        FullUsername = username;

        if (Username.preferredWidth > Username.rectTransform.sizeDelta.x)
        {
            while (Username.preferredWidth > Username.rectTransform.sizeDelta.x && Username.text.Length >= 3)
            {
                // Removes three characters at a time while three are left.
                Username.text = Username.text.Substring(0, Username.text.Length - 3);
            }

            for (int i = Username.text.Length - 1; i > Username.text.Length - 6; i--)
            {
                Username.text += ".";
            }
        }

        Photo.sprite = sprite;
        Banner = banner;
        StatusValue = status;

        // Online turns the marker green and any other non-empty status turns it gray; an empty
        // status hides the marker's parent.
        if (status != "")
        {
            if (status == "Online")
            {
                Status.color = Color.green;
            }
            else
            {
                Status.color = Color.gray;
            }
        }
        else
        {
            Status.transform.parent.gameObject.SetActive(false);
        }

        // The shown name is rebuilt here from FullUsername, so this result replaces the shortening
        // done above.
        Username.text = TruncateUsername(FullUsername, _usernameRectTransform.sizeDelta.x, _maxDots);
    }

    /// <summary>
    /// Measures with the Username label itself, so the label is left holding the text that is
    /// returned. Characters are removed one at a time, and the width is checked with the dots
    /// appended, until the name fits or nothing is left; a name that never fits comes back as the
    /// dots alone.
    /// </summary>
    private string TruncateUsername(string username, float maxWidth, int dots)
    {
        if (string.IsNullOrEmpty(username))
        {
            return "";
        }

        Username.text = username;

        if (Username.preferredWidth <= maxWidth)
        {
            return username;
        }

        string truncatedUsername = username;
        string dotsSuffix = new string('.', dots);

        while (Username.preferredWidth > maxWidth && truncatedUsername.Length > 0)
        {
            truncatedUsername = truncatedUsername.Substring(0, truncatedUsername.Length - 1);
            Username.text = truncatedUsername + dotsSuffix;
        }

        return truncatedUsername + dotsSuffix;
    }

    /// <summary>
    /// Stretches the label to the item width minus its starting x. Both horizontal anchors are
    /// pinned left so that sizeDelta.x is the label's real width, and then the name is cut again
    /// for that width.
    /// </summary>
    void OnRectTransformDimensionsChange()
    {
        float newSizeX = _rectTransform.rect.width;

        _usernameRectTransform.sizeDelta = new Vector2(
            newSizeX - _initialPositionX,
            _usernameRectTransform.sizeDelta.y
        );

        _usernameRectTransform.anchorMin = new Vector2(0, _usernameRectTransform.anchorMin.y);
        _usernameRectTransform.anchorMax = new Vector2(0, _usernameRectTransform.anchorMax.y);

        _usernameRectTransform.anchoredPosition = new Vector2(
            _initialPositionX,
            _usernameRectTransform.anchoredPosition.y
        );

        Username.text = TruncateUsername(FullUsername, _usernameRectTransform.sizeDelta.x, _maxDots);
    }

    public void OnClick()
    {
        G.HintAction.gameObject.SetActive(false);
        // Clicking the chat that is already open does nothing.
        if (ChatId == MessageSender.CurrentId)
        {
            return;
        }
        else
        {
            G.ChatView.CountClick += 1;
            // A second click on another chat while a load is running stops that load and clears
            // the list before the new one starts.
            if (G.ChatView.IsLoading && G.ChatView.CountClick > 1)
            {
                if (G.ChatView.CoroutineLoadMessage != null)
                {
                    G.ChatView.StopCoroutine(G.ChatView.CoroutineLoadMessage);
                }
                if (G.ChatView.Content.childCount > 0)
                {
                    G.ChatView.DeleteAllMessage();
                }
                G.ChatView.CountClick = 0;
            }

            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            _coroutine = StartCoroutine(Click());
        }
    }

    /// <summary>
    /// Messages from the last fetch this entry loaded, reused on later clicks.
    /// </summary>
    public List<ChatMessage> ChatMessages;

    Coroutine _coroutine;

    IEnumerator Click()
    {
        MessageSender.CurrentId = ChatId;
        G.WebConnection.CurrentDiscussionId = ChatId;
        G.WebConnection.WasChoiceDiscussion = true;
        // Clearing IsLoading makes a LoadMessages still running for another chat stop at its next
        // message; GetMessagesAsync sets it again.
        G.ChatView.IsLoading = false;

        for (int i = 0; i < G.ChatView.UserInfo.Length; i++)
        {
            G.ChatView.UserInfo[i].Initialization(FullUsername, Photo.sprite, Banner, StatusValue);
        }
        G.ChatView.gameObject.SetActive(true);


        if (G.FriendsView.gameObject.activeSelf)
        {
            G.FriendsView.gameObject.SetActive(false);
        }

        if (G.GroupView.activeSelf)
        {
            G.GroupView.SetActive(false);
        }

        if (G.ChatView.Content.childCount > 0)
        {
            G.ChatView.DeleteAllMessage();
        }

        G.WebConnection.SetChatId();

        Task<ChatMessage[]> chatMessages = G.ChatView.GetMessagesAsync(ChatId, true);
        // Polls the task every frame, because a coroutine cannot await it.
        yield return new WaitUntil(() => chatMessages.IsCompleted);
        // Another chat clicked during the fetch loads the view itself.
        if (MessageSender.CurrentId != ChatId)
            yield break;

        // The cache is shown when the fetched page is no longer than it. With Limit 3, a first
        // click stores 3 messages, and a later click that fetches 3 shows the cached 3. Otherwise
        // the fetched page replaces the cache, and a null result loads nothing.
        if (chatMessages.Result != null && ChatMessages != null && chatMessages.Result.Length <= ChatMessages.Count && ChatMessages.Count > 0)
        {
            yield return G.ChatView.CoroutineLoadMessage = G.ChatView.StartCoroutine(G.ChatView.LoadMessages(ChatMessages));
        }
        else if (chatMessages.IsCompleted && chatMessages.Result != null)
        {
            ChatMessages = chatMessages.Result.ToList();

            yield return G.ChatView.CoroutineLoadMessage = G.ChatView.StartCoroutine(G.ChatView.LoadMessages(ChatMessages));
        }

        G.ChatView.InputView.answerInputView.Panel.SetActive(false);
        G.ChatView.MoveItDown.InstantlyDown();
    }
}
