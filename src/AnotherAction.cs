using Newtonsoft.Json;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Context menu for one message. SetActions rebinds it to each message view, so this one object
/// serves every message.
/// </summary>
public class AnotherAction : BaseAction
{
    #region Поля
    public Button Delete;
    public Button Copy;

    public string DeleteURL;

    public RectTransform RectTransform => GetComponent<RectTransform>();

    public GameObject WarningAboutDeleteMessage;
    #endregion

    #region Delete
    /// <summary>
    /// Отправляет запрос на сервер, чтобы удалить из базы данных сообщение
    /// </summary>
    private void DeleteAction(MessageView view)
    {
        StartCoroutine(DeleteRoutine(view));

        // Other users are told which message to remove by its sibling index in the chat, not by
        // its database id.
        var info = new MessageSiblingIndexData { Id = view.transform.GetSiblingIndex() };
        string json = JsonConvert.SerializeObject(info);

        //Отправляем другим юзерам, чтобы удалить также из них
        G.WebConnection.WebSocket.SendAsync(json, null);

        WarningAboutDeleteMessage.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Удалить сообщение из базы данных
    /// </summary>
    private IEnumerator DeleteRoutine(MessageView view)
    {
        WWWForm form = new WWWForm();
        form.AddField("id", view.Id);

        UnityWebRequest www = UnityWebRequest.Post(DeleteURL, form);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            print(www.downloadHandler.text);
        }
    }
    #endregion

    #region Copy
    /// <summary>
    /// Скопировать в буфер обмена только текст
    /// </summary>
    private void CopyAction(MessageView view)
    {
        // Text is copied only when there is text and no images. If a message has both, an image is
        // copied instead.
        if (view.Message.text != string.Empty && view.ImageGrid.MessageImagesView.Count <= 0)
        {
            GUIUtility.systemCopyBuffer = view.Message.text;
        }
        else
        {
            bool isFoundImage = false;

            foreach (var item in view.ImageGrid.MessageImagesView)
            {
                // Every image whose copy button is under the pointer copies itself. If none is,
                // the first image is used.
                if (item.CopyImage.IsEnter)
                {
                    item.CopyImage.OnCopy();
                    isFoundImage = true;
                }
            }

            //Если изображение не было найдено, т.е не была нажата кнопка копирования, тогда сработает кнопка копирования правого меню
            if (isFoundImage == false)
                view.ImageGrid.MessageImagesView[0].CopyImage.OnCopy();
        }

        gameObject.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Устанавливает действия для кнопок
    /// </summary>
    public void SetActions(MessageView view)
    {
        DefaultSetAction(view);

        // The label is the TMP_Text on the button's first child. The wording follows whether the
        // message text is empty.
        TMP_Text newText = Copy.transform.GetChild(0).GetComponent<TMP_Text>();

        if (view.Message.text == string.Empty)
        {
            newText.text = "  Копировать изображение";
        }
        else
        {
            newText.text = "  Копировать текст";
        }

        // Clear the old listeners first, or a menu reused for another message would also act on
        // the previous view.
        Delete.onClick.RemoveAllListeners();
        Copy.onClick.RemoveAllListeners();

        Delete.onClick.AddListener(() => DeleteAction(view));
        Copy.onClick.AddListener(() => CopyAction(view));
    }
}
