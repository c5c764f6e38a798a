/*
 * Builds and drives one chat message row. One Initialize overload fills a full message with name,
 * avatar, time and an optional reply preview. The other fills a repeat row that shows only text
 * and attachments. Both arrange attachments, size the text and start the three copy-highlight
 * helpers. Pointer enter and exit place and show G.HintAction and reveal a repeat row's time while
 * it is hovered, and OnGUI toggles G.AnotherAction on right click. The height helpers and
 * SetNewSizeBackground let a caller size the row and its background around a child rect.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class MessageView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
   public int Id;
   public RectTransform Background;
   public AnswerView AnswerView;
   public HighlightCopyFreeform NameHighlightCopyFreeform;
   public HighlightCopyFreeform MessageHighlightCopyFreeform;
   public HighlightCopyFreeform TimeHighlightCopyFreeform;
   public Image Avatar;
   public TMP_Text Username;
   public TMP_Text Message;
   public TMP_Text TimeStamp;
   public Transform PointTime;
   public PhotoGridLayout ImageGrid;
   public Transform PointHintAction;
   public float SpacingWidthView = 500f;

   public DateTime fullTimeStamp { get; private set; }
   public bool IsRepeat { get; private set; }
   public bool IsInitializeAnswerMessage { get; private set; }

   /// <summary>
   /// The row's rect, read after text and attachments are set in both Initialize overloads.
   /// </summary>
   private Rect _originRect;
   private bool _isEnter;

   public void Initialize(int id, string name, string message, DateTime dateTime, Sprite sprite,
      List<Sprite> attachedSprites, List<string> resolutions, AnswerMessageData answerMessageData)
   {
      Id = id;
      // The reply preview is set up only when the answer data has a username, and the result is
      // kept in IsInitializeAnswerMessage.
      IsInitializeAnswerMessage = TryInitializeAnswerMessage(answerMessageData);
      Username.text = name;
      Message.text = message;
      // The time is converted into the machine's local zone and formatted with the general short
      // pattern, short date plus short time, in the current culture.
      TimeStamp.text = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(dateTime, TimeZoneInfo.Local.Id).ToString("g");
      fullTimeStamp = dateTime;
      Avatar.sprite = sprite;
      CreateAttachedImage(attachedSprites, resolutions);

      _originRect = GetComponent<RectTransform>().rect;
      UpdateMessageSize();

      NameHighlightCopyFreeform.Start();
      MessageHighlightCopyFreeform.Start();
      TimeHighlightCopyFreeform.Start();
   }

   public void Initialize(int id, string message, DateTime dateTime, List<Sprite> attachedSprites, List<string> resolutions,
      AnswerMessageData answerMessageData)
   {
      Id = id;
      // Repeat rows hide the name, the time and the avatar's parent, so only text and attachments
      // show until hover.
      IsRepeat = true;
      Username.gameObject.SetActive(false);
      TimeStamp.gameObject.SetActive(false);
      Avatar.transform.parent.gameObject.SetActive(false);
      Message.text = message;
      CreateAttachedImage(attachedSprites, resolutions);
      // The text is still filled while hidden, so OnPointerEnter can parse it back and show a
      // short time.
      TimeStamp.text = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(dateTime, TimeZoneInfo.Local.Id).ToString("g");
      _originRect = GetComponent<RectTransform>().rect;
      UpdateMessageSize();
      Message.rectTransform.anchoredPosition = new Vector2(Message.rectTransform.anchoredPosition.x, 0);

      NameHighlightCopyFreeform.Start();
      MessageHighlightCopyFreeform.Start();
      TimeHighlightCopyFreeform.Start();
   }

   public bool TryInitializeAnswerMessage(AnswerMessageData answerMessageData)
   {
      // A null username means there is no reply: the panel is left untouched and false is
      // returned. Otherwise the avatar is decoded from base64 before the panel is shown.
      if (answerMessageData.username != null)
      {
         AnswerView.Initialize(DownloaderImage.Instance.DecodeImage(answerMessageData.base64ImageAvatar), 
            answerMessageData.username, answerMessageData.text);
         AnswerView.Panel.gameObject.SetActive(true);
         return true;
      }

      return false;
   }

   private void CreateAttachedImage(List<Sprite> attachedSprites, List<string> resolutions)
   {
      if (attachedSprites != null && attachedSprites.Count > 0)
      {
         ImageGrid.ArrangePhotos(attachedSprites, resolutions);
      }
   }

   /// <summary>
   /// firstHeight is the child's local y, and secondHeight is the row height plus that y. The final
   /// test has the same outcome as the first one, child height &gt; secondHeight. Example: row 100,
   /// child at y -40, so secondHeight is 60. A child 80 high sticks out by 20 and returns 120 +
   /// spacing. A child 50 high returns 100 - spacing.
   /// </summary>
   public float GetHeightRect(float spacing, RectTransform rectTransform)
   {
      float firstHeight = rectTransform.transform.localPosition.y;
      float secondHeight = (GetComponent<RectTransform>().rect.height + firstHeight);
      float newRectHeight;

      if (rectTransform.rect.height > secondHeight)
      {
         newRectHeight = (GetComponent<RectTransform>().rect.height + (rectTransform.rect.height - secondHeight));
      }
      else
      {
         newRectHeight = (GetComponent<RectTransform>().rect.height + (secondHeight - rectTransform.rect.height));
      }

      if (rectTransform.rect.height > (GetComponent<RectTransform>().rect.height - (firstHeight * -1)))
      {
         return newRectHeight + spacing;
      }

      return (GetComponent<RectTransform>().rect.height) - spacing;
   }

   /// <summary>
   /// Same measure, but when the child fits the result is row height minus the gap max(0, row -
   /// child) plus spacing. Example: row 100, child 50 at y -40 gives a gap of 50 and returns 50 +
   /// spacing.
   /// </summary>
   public float GetHeightRectWithoutSpacing(float spacing, RectTransform rectTransform)
   {
      float firstHeight = rectTransform.transform.localPosition.y;
      float secondHeight = (GetComponent<RectTransform>().rect.height + firstHeight);
      float newRectHeight;

      if (rectTransform.rect.height > secondHeight)
      {
         newRectHeight = (GetComponent<RectTransform>().rect.height + (rectTransform.rect.height - secondHeight));
      }
      else
      {
         newRectHeight = (GetComponent<RectTransform>().rect.height + (secondHeight - rectTransform.rect.height));
      }

      float height = 0;
      if (GetComponent<RectTransform>().rect.height > rectTransform.rect.height)
      {
         height = GetComponent<RectTransform>().rect.height - rectTransform.rect.height;
      }

      if (rectTransform.rect.height > (GetComponent<RectTransform>().rect.height - (firstHeight * -1)))
      {
         return newRectHeight + spacing;
      }

      return (GetComponent<RectTransform>().rect.height) - height + spacing;
   }

   public void UpdateMessageSize()
   {
      // Width is SpacingWidthView less the text's x offset, e.g. 500 - 60 = 440. Height is the
      // current height plus 5, so each call grows it by 5 more.
      Message.rectTransform.sizeDelta = new Vector2(SpacingWidthView - Message.rectTransform.anchoredPosition.x,
         Message.rectTransform.rect.height + 5);
   }
   
   
   /// <summary>
   /// Sets each hint button's raycastTarget. OnPointerExit reads the first button's flag to decide
   /// whether the hint bar stays visible.
   /// </summary>
   public void OnPointerEnter(PointerEventData eventData)
   {
      _isEnter = true;
      foreach (Button button in G.HintAction.Buttons)
      {
         MaskableGraphic graphic = button.GetComponent<MaskableGraphic>();
         graphic.raycastTarget = true;
      }

      // The bar is moved to this row's anchor and both action menus are bound to this row before
      // the bar is shown.
      G.HintAction.transform.position = PointHintAction.position;
      G.AnotherAction.SetActions(this);
      G.HintAction.SetActions(this);
      G.HintAction.gameObject.SetActive(true);

      if (IsRepeat)
      {
         // Parses the displayed "g" text in the current culture and shows only the time. On a
         // later hover the time-only text parses to the same time.
         TimeStamp.text = Convert.ToDateTime(TimeStamp.text).ToString("t");
         TimeStamp.transform.localPosition = PointTime.localPosition;
         TimeStamp.gameObject.SetActive(true);
      }
   }

    public void OnPointerExit(PointerEventData eventData)
    {
       _isEnter = false;
       MaskableGraphic graphic = G.HintAction.Buttons[0].GetComponent<MaskableGraphic>();

       // Leaving onto the chat background or onto nothing always hides the bar.
       if (eventData.pointerCurrentRaycast.gameObject == null || eventData.pointerCurrentRaycast.gameObject.TryGetComponent(out ChatView chatView))
       {
          G.HintAction.gameObject.SetActive(false);
       }
       else
       {
          G.HintAction.gameObject.SetActive(graphic.raycastTarget);
       }
       
       if (IsRepeat)
       {
          TimeStamp.transform.localPosition = PointTime.localPosition;
          TimeStamp.gameObject.SetActive(false);
       }
    }

    public void OnGUI()
    {
       if (!_isEnter)
       {
          return;
       }

       Event e = Event.current;
       
       // Button 1 is the right mouse button. Each right press toggles the other-actions menu,
       // placed at the mouse and bound to this row.
       if (e.type == EventType.MouseDown && e.button == 1)
       {
          G.AnotherAction.SetPositionAnotherAction(Input.mousePosition);
          G.AnotherAction.transform.localPosition = MouseLocalPosition.Get();
          G.AnotherAction.SetActions(this);
          G.AnotherAction.gameObject.SetActive(!G.AnotherAction.gameObject.activeSelf);
       }
    }

    public void SetNewSizeBackground(Vector2 newSizeDelta)
    {
       // Repeat rows get a 2.5 offset and the size as given. Other rows subtract half the reply
       // panel's anchored y from both the height and the y position. Example: size (400, 100) with
       // the panel at y -40 gives size (400, 120) and position (0, 20).
       Background.anchoredPosition = IsRepeat ? new Vector2(0, 2.5f) : Vector2.zero;
       
       Vector2 sizeDelta = IsRepeat
          ? new Vector2(newSizeDelta.x, newSizeDelta.y)
          : new Vector2(newSizeDelta.x, newSizeDelta.y - AnswerView.Panel.anchoredPosition.y / 2);

       Background.sizeDelta = sizeDelta;

       if (!IsRepeat)
       {
          Background.anchoredPosition = new Vector2(Background.anchoredPosition.x,
             Background.anchoredPosition.y - AnswerView.Panel.anchoredPosition.y / 2);
       }
    }
}
