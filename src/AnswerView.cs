/*
 * Serializable holder for a reply preview's panel, image and two texts. Initialize fills them with
 * a sprite, a username and message text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

[Serializable]
public class AnswerView
{
   public RectTransform Panel;
   public Image Image;
   public TMP_Text Username;
   public TMP_Text Message;

   public void Initialize(Sprite sprite, string username, string text)
   {
      Image.sprite = sprite;
      Username.text = username;
      Message.text = text;
   }
}
