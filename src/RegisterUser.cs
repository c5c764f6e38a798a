/*
 * Registers an account in two steps. Continue posts the username, email and password for a server
 * check. When the check passes, it asks the mail endpoint to send a code, keeps the reply body in
 * verifyCode and opens verifyCodeView. Register then compares the trimmed typed code with
 * verifyCode and posts the registration. On success it sets up client, profile and user info,
 * connects, shows friend requests, wires emoji listeners, fades out the Loading overlay and saves
 * the credentials to PlayerPrefs.
 */
using DG.Tweening;
using Newtonsoft.Json;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class RegisterUser : MonoBehaviour
{
    public string URLCheckedData;
    public string URLMail;
    public string URLRegister;

    public TMP_InputField email;
    public TMP_InputField username;
    public TMP_InputField password;

    public TMP_InputField code;

    public TMP_Text error;

    /// <summary>
    /// Filled from the mail reply in Continue; Register accepts only an exact match with it.
    /// </summary>
    public string verifyCode;

    public GameObject verifyCodeView;

    public RotateUtil Loading;

    public void OnContinue()
    {
        StartCoroutine(Continue());
    }

    public void OnRegister()
    {
        StartCoroutine(Register());
    }

    public IEnumerator Continue()
    {
        WWWForm form = new WWWForm();

        form.AddField("username", username.text);
        form.AddField("email", email.text);
        form.AddField("password", password.text);

        using (UnityWebRequest www = UnityWebRequest.Post(URLCheckedData, form))
        {
            yield return www.SendWebRequest();

            string response = www.downloadHandler.text;

            // A protocol error carries the server's reason in the body, which is shown as is;
            // other non-success results are only printed.
            if (www.result == UnityWebRequest.Result.ProtocolError)
            { 
                error.text = response;
            }
            else if (www.result == UnityWebRequest.Result.Success)
            {
                // The overlay covers the mail request and is hidden again whether sending
                // succeeded or not.
                Loading.gameObject.SetActive(true);

                form = new WWWForm();

                form.AddField("email", email.text);
                form.AddField("username", username.text);

                using (UnityWebRequest wwwMail = UnityWebRequest.Post(URLMail, form))
                {
                    yield return wwwMail.SendWebRequest();

                    if (wwwMail.result == UnityWebRequest.Result.Success)
                    {
                        verifyCodeView.SetActive(true);
                        verifyCode = wwwMail.downloadHandler.text;
                    }
                    else
                    {
                        error.text = "Мы не смогли отправить код подтверждения.\n" + wwwMail.downloadHandler.text;
                    }
                }

                Loading.gameObject.SetActive(false);
            }
            else
            {
                print(response);
            }
        }
    }

    public IEnumerator Register()
    {
        // Trimming writes back into the field, so " 1234 " is checked as "1234"; an empty result
        // stops before any request is sent.
        code.text = code.text.Trim();

        if (code.text == string.Empty)
        {
            error.text = "Пустое поле";
            
            yield break;
        }
        
        if (code.text != verifyCode)
        {
            error.text = "Неверный код";
            
            yield break;
        }
        
        WWWForm form = new WWWForm();

        form.AddField("email", email.text);
        form.AddField("username", username.text);
        form.AddField("password", password.text);

        using (UnityWebRequest www = UnityWebRequest.Post(URLRegister, form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {               
                var userData = JsonConvert.DeserializeObject<UserData>(www.downloadHandler.text);

                Loading.gameObject.SetActive(true);

                // ClientInfo gets the typed username, while ProfileView below gets
                // userData.username from the reply.
                ClientInfo.Instance.Initialization(userData.id_user, username.text, userData.path_image, userData.path_banner);

                var icon = DownloaderImage.Instance.DownloadImageAsync(userData.path_image);
                yield return new WaitUntil(() => icon.IsCompleted);

                if (icon.IsCompleted && icon.Result != null)
                {
                    ProfileView.Instance.Initialization(userData.username, icon.Result, "Online");
                }

                // Entries with an Email take the username and the typed email; the rest take the
                // username, the downloaded icon and the status "Online".
                for (int i = 0; i < G.UsersInfo.Length; i++)
                {
                    if (G.UsersInfo[i].Email != null)
                    {
                        G.UsersInfo[i].Initialization(ClientInfo.Instance.Username, email.text);
                    }
                    else
                    {
                        G.UsersInfo[i].Initialization(ClientInfo.Instance.Username, icon.Result, "Online");
                    }
                }

                // Unlike LoginUser, no banner is downloaded and no conversation list is built
                // before friend requests are shown.
                yield return G.WebConnection.ConnectTimeOut();

                yield return G.ShowRequestFriend.Show();

                G.EmojySystem.AddListeners();

                // Deactivating this GameObject keeps the coroutine from resuming, but no yield
                // follows, so the fade setup and the PlayerPrefs save below still run in this
                // frame.
                Loading.transform.SetParent(transform.parent);
                gameObject.SetActive(false);
                Loading.transform.GetChild(0).gameObject.SetActive(false);

                Sequence rotateSeq = DOTween.Sequence();

                Loading.GetComponent<Image>().raycastTarget = false;

                rotateSeq.Append(Loading.GetComponent<Image>().DOFade(0, 1f)).OnComplete(OnCompleteAnim);

                // Credentials are saved only after a successful registration response, for
                // LoginUser.Initialize to reuse.
                PlayerPrefs.SetString("email", email.text);
                PlayerPrefs.SetString("password", password.text);
                PlayerPrefs.Save();
            }
            else
            {
                // A failed registration only prints the body; error is left unchanged.
                print(www.downloadHandler.text);
            }
        }
    }

    private void OnCompleteAnim()
    {
        // Restores the overlay's parent, its raycasts and full alpha after the fade, so it can be
        // shown again.
        Loading.transform.SetParent(transform);
        Loading.GetComponent<Image>().raycastTarget = true;
        Loading.GetComponent<Image>().color = new Color(Loading.GetComponent<Image>().color.r, Loading.GetComponent<Image>().color.g, Loading.GetComponent<Image>().color.b, 1);
    }
}
