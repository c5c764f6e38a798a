using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Object = UnityEngine.Object;

public class SelectAddUsersInGroupView : MonoBehaviour
{
    public int ChatId;
    public TMP_Text Username;
    public Image Photo;
    public Image Status;
    public Button Button => GetComponent<Button>();
    public string FullUsername;
    public GameObject Icon;

    public void Initialize(int chatId, string username, Sprite sprite, Color status, string fullUsername, UnityEngine.Events.UnityAction call)
    {
        ChatId = chatId;
        Username.text = username;
        Photo.sprite = sprite;
        Status.color = status;
        FullUsername = fullUsername;
        // Cuts three characters at a time until the name fits or fewer than three are left, then
        // appends three dots. The loop bound moves as each dot is added.
        if (Username.preferredWidth > Username.GetComponent<RectTransform>().sizeDelta.x)
        {
            while (Username.preferredWidth > Username.GetComponent<RectTransform>().sizeDelta.x && Username.text.Length >= 3)
            {
                Username.text = Username.text.Substring(0, Username.text.Length-3);
            }

            for (int i = Username.text.Length-1; i > Username.text.Length-6; i--)
            {
                Username.text += ".";
            }
        }
        // Listeners accumulate, so each extra Initialize call adds another callback and another
        // toggle.
        Button.onClick.AddListener(call);
        Button.onClick.AddListener(SwitchForSuccessIcon);
    }

    public void SwitchForSuccessIcon()
    {
        Icon.SetActive(!Icon.activeSelf);
    }
}
