/*
 * Serializable group of inspector references for an answer input panel: its message view, panel
 * object, title text and two buttons.
 */
using System;
using System.Windows.Forms;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Input = UnityEngine.Input;

[Serializable]
public class AnswerInputView
{
   public MessageView view;
   public GameObject Panel;
   public TMP_Text Title;
   public Button Button;
   public Button ExitButton;
}
