/*
 * Masks the settings email with an equal number of asterisks and lets TurnButton switch between
 * the masked and the real text. The field is masked again whenever the panel is disabled. After
 * each change the text box is resized to its preferred width.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HideEmailInSettings : MonoBehaviour
{
    public TMP_Text NameTextButton;
    public TMP_Text Email;
    public Button TurnButton;
    
    private bool _isShow = false;
    /// <summary>
    /// The unmasked email, captured in Start and replaced in OnEnable when a new email appears.
    /// </summary>
    private string _originalEmail;

    public void Start()
    {
        _originalEmail = Email.text;
        Email.text = new string('*', Email.text.Length);
        NameTextButton.text = "Показать";
        _isShow = false;
        Email.rectTransform.sizeDelta = new Vector2(Email.preferredWidth, Email.rectTransform.sizeDelta.y);

        TurnButton.onClick.AddListener(() => Turn());
    }

    private void OnDisable()
    {
        Email.text = new string('*', Email.text.Length);
        NameTextButton.text = "Показать";
        _isShow = false;
        Email.rectTransform.sizeDelta = new Vector2(Email.preferredWidth, Email.rectTransform.sizeDelta.y);
    }

    /// <summary>
    /// A login while the panel was hidden puts that user's email in the field: it is taken and masked.
    /// </summary>
    private void OnEnable()
    {
        // Worked: "*****".Trim('*') is empty, so a field that is still masked is left alone; a
        // null _originalEmail means Start has not run yet.
        if (_originalEmail != null && Email.text.Trim('*') != "")
        {
            _originalEmail = Email.text;
            OnDisable();
        }
    }

    public void Turn()
    {
        if (!_isShow)
        {
            Email.text = _originalEmail;
            NameTextButton.text = "Скрыть";
            _isShow = true;
        }
        else
        {
            // The mask takes the length of the email currently shown.
            Email.text = new string('*', Email.text.Length);
            NameTextButton.text = "Показать";
            _isShow = false;
        }

        Email.rectTransform.sizeDelta = new Vector2(Email.preferredWidth, Email.rectTransform.sizeDelta.y);
    }
}
