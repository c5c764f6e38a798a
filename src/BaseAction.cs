/*
 * Binds a message's Change, Send and Answer buttons to one MessageView. Answering puts the chat
 * input into reply mode: it shows the answer panel, highlights the message and wires the panel's
 * exit and jump buttons. SetPositionAnotherAction picks the pivot of the shared G.AnotherAction
 * menu from where it would fit.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BaseAction : MonoBehaviour
{
    public Button Change;
    public Button Send;
    public Button Answer;

    protected void ChangeAction(MessageView view)
    {
    }

    protected void SendAction(MessageView view)
    {
    }

    protected void AnswerAction(MessageView view)
    {
        InputView inputView = G.ChatView.InputView;
        // Closes any earlier reply through its own exit listener first, so the input background
        // sprite is restored before it is saved below; saving it while an earlier reply has set it
        // to null would lose it.
        inputView.answerInputView.ExitButton.onClick.Invoke();
        inputView.answerInputView.Panel.SetActive(true);
        Sprite inputFieldBackgroundSprite = inputView.InputFieldBackground.sprite;
        inputView.InputFieldBackground.sprite = null;
        inputView.answerInputView.Title.text = "Отвечает на " + view.Username.text;
        inputView.answerInputView.view = view;

        inputView.answerInputView.ExitButton.onClick.RemoveAllListeners();
        inputView.answerInputView.Button.onClick.RemoveAllListeners();

        inputView.answerInputView.ExitButton.onClick.AddListener(() =>
        {
            // Unity's null check also catches a message view that was destroyed while the reply
            // was open.
            if (view == null)
            {
                return;
            }
            inputView.answerInputView.Panel.SetActive(false);
            inputView.InputFieldBackground.sprite = inputFieldBackgroundSprite;
            view.Background.gameObject.SetActive(false);
        });

        inputView.answerInputView.Button.onClick.AddListener(() =>
        {
            // Flashes the message background to full opacity over 0.5 s, then fades it back to the
            // alpha it had when clicked.
            float alpha = view.Background.GetComponent<Image>().color.a;
            view.Background.GetComponent<Image>().DOFade(1, 0.5f).onComplete += () =>
            {
                view.Background.GetComponent<Image>().DOFade(alpha, 0.5f);
            };
        });

        view.Background.gameObject.SetActive(true);

        gameObject.SetActive(false);
    }

    public void SetPositionAnotherAction(Vector2 position)
    {
        // Example: with a 200-high menu, position.y 950 and a 1000-high screen, 950 + 100 + 20 =
        // 1070 is above the screen, so the first branch runs; each branch resets the position to
        // zero and only the pivot differs.
        if (position.y + G.AnotherAction.RectTransform.sizeDelta.y / 2f + 20f > Screen.height)
        {
            G.AnotherAction.RectTransform.pivot = Vector2.up;
            G.AnotherAction.transform.position = Vector2.zero;
        }
        else if (position.y - G.AnotherAction.RectTransform.sizeDelta.y / 2f - 20f < G.ChatView.InputView.GetComponent<RectTransform>().sizeDelta.y + 10)
        {
            G.AnotherAction.RectTransform.pivot = Vector2.zero;
            G.AnotherAction.transform.position = Vector2.zero;
        }
        else
        {
            G.AnotherAction.RectTransform.pivot = Vector2.up;
            G.AnotherAction.transform.position = Vector2.zero;
        }
    }

    public void DefaultSetAction(MessageView view)
    {
        // Cleared first so repeated calls leave only the handlers for the latest view.
        Change.onClick.RemoveAllListeners();
        Send.onClick.RemoveAllListeners();
        Answer.onClick.RemoveAllListeners();

        Change.onClick.AddListener(() =>
        {
            ChangeAction(view);
        });

        Send.onClick.AddListener(() =>
        {
            SendAction(view);
        });

        Answer.onClick.AddListener(() =>
        {
            AnswerAction(view);
        });
    }
}
