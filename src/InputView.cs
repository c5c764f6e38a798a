/*
 * Pressing Escape runs the reply panel's exit button click handlers, as if the button were
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputView : MonoBehaviour
{
    public AnswerInputView answerInputView;
    public Image InputFieldBackground;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            answerInputView.ExitButton.onClick.Invoke();
        }
    }
}
