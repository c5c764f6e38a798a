/*
 * Runs password recovery in three UI-driven steps. OnSendCode checks that the email belongs to a
 * user and asks the mail endpoint for a code. OnVerifyCode compares the typed code with whatever
 * VerifyCode holds, which the last successful SendCode set. OnApplyPassword then posts the new
 * password for the same InputEmail. As each step passes, the views switch from Mail to
 * VerifyCodeView to ResetPasswordView. Every failure only writes to Error and leaves the current
 * view open.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class ForgotPassword : MonoBehaviour
{
    #region Поля
    public string URLVerificationExistUser;
    public string URLMail;
    public string URLUpdatePassword;

    public TMP_InputField Email;

    public TMP_InputField InputEmail;
    public TMP_InputField InputCode;
    public TMP_InputField InputPassword;

    public TMP_Text Error;

    public GameObject ForgotPasswordView;
    public GameObject Mail;
    public GameObject VerifyCodeView;
    public GameObject ResetPasswordView;

    public string VerifyCode;
    #endregion

    public void OnEnableView()
    {
        // Prefills the recovery email from the login form's Email field.
        InputEmail.text = Email.text;
    }

    public void OnSendCode()
    {
        StartCoroutine(SendCode());
    }

    public void OnApplyPassword()
    {
        StartCoroutine(ApplyPassword());
    }

    #region Остальная хуйня
    IEnumerator SendCode()
    {
        if (InputEmail.text != string.Empty)
        {
            WWWForm form = new WWWForm();

            form.AddField("email", InputEmail.text);

            using (UnityWebRequest www = UnityWebRequest.Post(URLVerificationExistUser, form))
            {
                yield return www.SendWebRequest();

                // A transport or HTTP failure is reported first; after that, a successful reply
                // whose body is exactly "not" means no account, and any other body counts as
                // found.
                if (www.result != UnityWebRequest.Result.Success)
                {
                    Error.text = "Ошибка: " + www.error;
                }
                else if (www.downloadHandler.text == "not")
                {
                    Error.text = "Пользователя с такой электронной почтой нет";
                }
                else
                {
                    form = new WWWForm();

                    form.AddField("email", InputEmail.text);
                    form.AddField("username", string.Empty);

                    using (UnityWebRequest wwwMail = UnityWebRequest.Post(URLMail, form))
                    {
                        yield return wwwMail.SendWebRequest();

                        if (wwwMail.result == UnityWebRequest.Result.Success)
                        {
                            // The mail endpoint's response body is kept as the code that
                            // OnVerifyCode compares against.
                            VerifyCode = wwwMail.downloadHandler.text;
                            Mail.SetActive(false);
                            VerifyCodeView.SetActive(true);
                        }
                        else
                        {
                            Error.text = "Ошибка: + " + wwwMail.error;
                        }
                    }
                }
            }
        }
        else
        {
            Error.text = "Пустое поле";
        }
    }

    public void OnVerifyCode()
    {
        // Trimming writes back into the field, so "  1234 " is both shown and compared as "1234".
        InputCode.text = InputCode.text.Trim();

        if (InputCode.text == string.Empty)
        {
            Error.text = "Пустое поле";
        }
        else
        {
            if (InputCode.text == VerifyCode)
            {
                VerifyCodeView.SetActive(false);
                ResetPasswordView.SetActive(true);
            }
            else
            {
                Error.text = "Неверный код";
            }
        }
    }

    public IEnumerator ApplyPassword()
    {
        WWWForm form = new WWWForm();

        form.AddField("email", InputEmail.text);
        form.AddField("password", InputPassword.text);

        using (UnityWebRequest www = UnityWebRequest.Post(URLUpdatePassword, form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                // On success only the recovery view closes; Error keeps any earlier message.
                ForgotPasswordView.SetActive(false);
            }
            else
            {
                Error.text = "Ошибка: " + www.error;
            }
        }
    }
    #endregion
}
