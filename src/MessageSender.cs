/*
 * Composes and sends chat messages. The text from InputField and any pasted images are posted as a
 * form to URLSender, and on success the text and server response go to G.WebConnection.Send. Start
 * publishes the component through the static Instance and sets CurrentId to -1, the id used while
 * no chat is open, which AudioTransmitter also reads. Update sends on Return and, once the chat
 * view is hidden, resets CurrentId and WasChoiceDiscussion, which stops voice sending. OnGUI turns
 * a Ctrl+V of a clipboard image into an attachment.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MessageSender : MonoBehaviour
{
    public static MessageSender Instance;

    public string URLSender;

    public MoveItChatView MoveItDown;
    public ChatView ChatView;

    public TMP_InputField InputField;
    public TMP_Text Placeholder;

    public static int CurrentId;

    private void Start()
    {
        Instance = this;
        CurrentId = -1;
    }

    private void Update()
    {
        if (InputField.text.Length == 0)
        {
            InputField.textComponent.rectTransform.anchoredPosition = Vector2.zero;
            // An empty field moves the text component and the first child of the field's first
            // child back to the origin.
            InputField.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        }

        if (Input.GetKeyDown(KeyCode.Return))
            OnSend();

        if (!ChatView.gameObject.activeSelf)
        {
            CurrentId = -1;
            G.WebConnection.WasChoiceDiscussion = false;
        }
    }

    private void OnGUI()
    {
        Event e = Event.current;
        if (!InputField.isFocused)
            return;
        // По нажатию ctrl + v
        if (e.type == EventType.KeyDown && e.control && e.keyCode == KeyCode.V)
        {
            float spacing = 0;
            Texture2D texture = ClipboardImage.GetTexture();
            if (texture == null)
                return;
            Vector2Int size = ImageSizeFromTexture.Get(texture);
            // A 0 by 0 size attaches nothing.
            if (size.x == 0 && size.y == 0)
                return;
            Sprite photo = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            PhotoLayoutData photoLayout = GetLaoutUtil.CalculateLayout(photo, size.x, size.y, 125, 225);
            // Images too tall for the list lose 40 in both width and height; e.g. a layout height
            // of 200 with a 180-high list gives 230 > 180, so the image is added 160 high.
            if (photoLayout.rect.height + 30 > G.ChatView.ListImageInChat.Content.sizeDelta.y)
            {
                spacing = 40;
            }

            G.ChatView.ListImageInChat.gameObject.SetActive(true);
            G.ChatView.ListImageInChat.AddImage(photo, photoLayout.rect.width - spacing, photoLayout.rect.height - spacing, size);
            print("ALOOOO");
            // The chat content grows by the list height only when it already overflows the chat
            // view.
            if (G.ChatView.Content.sizeDelta.y > G.ChatView.GetComponent<RectTransform>().sizeDelta.y)
            {
                G.ChatView.Content.sizeDelta = new Vector2(G.ChatView.Content.sizeDelta.x, G.ChatView.Content.sizeDelta.y + G.ChatView.ListImageInChat.RectTransform.sizeDelta.y);
            }

            // Jumps to the bottom only if the view was within ShowThreshold of it.
            if (MoveItDown.GetMaxScrollRect() - MoveItDown.Content.anchoredPosition.y < MoveItDown.ShowThreshold)
            {
                MoveItDown.InstantlyDown();
            }
        }
    }

    public void OnSend()
    {
        if (!string.IsNullOrEmpty(InputField.text) || ChatView.ListImageInChat.AttachedImageViews.Count > 0)
        {
            // Leading whitespace is trimmed before the form reads the text.
            InputField.text = InputField.text.TrimStart();

            StartCoroutine(Send());
        }
    }

    private IEnumerator Send()
    {
        WWWForm formData = new WWWForm();
        formData.AddField("chat_id", CurrentId);
        formData.AddField("sender_id", ClientInfo.Instance.Id);
        formData.AddField("text", InputField.text);
        // A visible answer panel means this is a reply, so its message id is sent and the reply
        // highlight and panel are hidden.
        if (G.ChatView.InputView.answerInputView.Panel.activeSelf)
        {
            formData.AddField("answer_message_id", G.ChatView.InputView.answerInputView.view.Id);
            print("Id сообщения на которое отвечаю: " + G.ChatView.InputView.answerInputView.view.Id);
            G.ChatView.InputView.answerInputView.view.Background.gameObject.SetActive(false);
            G.ChatView.InputView.answerInputView.Panel.SetActive(false);
        }
        if (ChatView.ListImageInChat.AttachedImageViews != null && ChatView.ListImageInChat.AttachedImageViews.Count > 0)
        {
            foreach (var attachedImage in ChatView.ListImageInChat.AttachedImageViews)
            {
                string type = ImageUploader.GetMimeType(".jpeg");
                // Always encoded as JPEG at quality 70, so labelled as JPEG whatever the file.
                byte[] data = attachedImage.Image.sprite.texture.EncodeToJPG(70);
                formData.AddBinaryData("files[]", data, null, type);
            }
        }

        // Kept before clearing so the socket notice, or a failed send, can still use it; the field
        // and attachments are emptied before the request so the user can keep typing.
        string trueText = InputField.text;

        InputField.text = "";
        if (ChatView.ListImageInChat.AttachedImageViews.Count > 0)
        {
            ChatView.ListImageInChat.ClearImages();
        }

        InputField.ActivateInputField();
        G.WebConnection.CurrentDiscussionId = CurrentId;
        using (UnityWebRequest www = UnityWebRequest.Post(URLSender, formData))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                string responseData = www.downloadHandler.text;
                print(responseData);
                // The socket notice goes out only after the upload succeeds.
                G.WebConnection.Send(trueText, responseData);
            }
            else
            {
                // A failure puts the text back in front of anything typed since and shows the error.
                InputField.text = trueText + InputField.text;
                // The error box is destroyed after 3 seconds.
                Destroy(MessageBox.Show("Ошибка: " + www.error, CanvasLink.Transform, InputField.transform.position, true), 3f);
            }
        }
    }

    public void InsertEmoji(string emoji)
    {
        // Appends at the end of the text, not at the caret.
        InputField.text += emoji;
    }
}
