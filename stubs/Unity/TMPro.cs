// Stand-in for TextMeshPro (TMPro): text, input field and font asset; fixed metrics of 10 px per character (package not rebuilt; see README).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, Strikethrough = 64 }

    public abstract class TMP_Text : MaskableGraphic
    {
        internal const float CharWidth = 10f;
        private static readonly Regex s_Sprite = new Regex("<sprite[^>]*>"), s_Tag = new Regex("<[^>]*>");

        [SerializeField] private string m_text = "";
        [SerializeField] private FontStyles m_fontStyle;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public FontStyles fontStyle
        {
            get => m_fontStyle;
            set => m_fontStyle = value;
        }

        public float preferredWidth => Visible(m_text).Length * CharWidth;

        // Rich-text tags take no room; a <sprite> is one character.
        internal static string Visible(string s) => s_Tag.Replace(s_Sprite.Replace(s ?? "", "\uFFFC"), "");
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private UnityEvent<string> m_OnValueChanged = new UnityEvent<string>();
        [NonSerialized] private bool m_Focused;
        [NonSerialized] private int m_FocusFrame;

        // Setting a different text raises onValueChanged.
        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value)
                    return;
                m_Text = value;
                if (m_TextComponent != null)
                    m_TextComponent.text = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        public TMP_Text textComponent
        {
            get => m_TextComponent;
            set => m_TextComponent = value;
        }

        // As TMP grants input in the frame after activation: a Tab that moves focus moves it once.
        public bool isFocused => m_Focused && m_FocusFrame < Player.s_Frame;

        public UnityEvent<string> onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }



        public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left && interactable)
                ActivateInputField();
        }

        public void ActivateInputField()
        {
            if (m_Focused)
                return;
            m_Focused = true;
            m_FocusFrame = Player.s_Frame;
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public void DeactivateInputField()
        {
            if (!m_Focused)
                return;
            m_Focused = false;
        }

        // Return in a focused field ends the edit (not in the frame it was focused).
        private void Update()
        {
            if (m_Focused && m_FocusFrame < Player.s_Frame && Input.GetKeyDown(KeyCode.Return))
            {
                DeactivateInputField();
            }
        }
    }

    public class TMP_FontAsset : UnityEngine.Object
    {
        public List<TMP_Character> characterTable { get; } = new List<TMP_Character>();
    }

    [Serializable]
    public class TMP_Character
    {
        public uint unicode { get; set; }
    }

    public static class TMP_TextUtilities
    {
        // Index of the visible character under a screen point on the text's single line, or -1.
        public static int FindIntersectingCharacter(TMP_Text text, Vector3 position, Camera camera, bool visibleOnly)
        {
            Vector3 p = text.rectTransform.InverseTransformPoint(position);
            Rect r = text.rectTransform.rect;
            int i = Mathf.FloorToInt((p.x - r.xMin) / TMP_Text.CharWidth);
            return p.y >= r.yMin && p.y <= r.yMax && i >= 0 && i < TMP_Text.Visible(text.text).Length ? i : -1;
        }
    }
}
