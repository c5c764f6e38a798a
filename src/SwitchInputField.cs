/*
 * Pressing Tab while InputField has focus moves focus to ToFollow; from any other field Tab does
 * nothing here.
 */
using TMPro;
using UnityEngine;

public class SwitchInputField : MonoBehaviour
{
    public TMP_InputField InputField;
    public TMP_InputField ToFollow;

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (InputField.isFocused)
            {
                InputField.DeactivateInputField();
                ToFollow.ActivateInputField();
            }
        }
    }
}
