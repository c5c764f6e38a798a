/*
 * Signs a user in by posting an email and password, taken either from the form through Login or
 * from saved PlayerPrefs through Initialize. On a valid reply, LoginRoutine fills client and
 * profile state and downloads the avatar and the optional banner. It then connects, builds the
 * friends conversation list, shows friend requests and wires emoji listeners, awaiting each step
 * before the next. Finally it hides this screen and fades out the Loading overlay, and
 * OnCompleteAnim puts the overlay back for later use.
 */
using DG.Tweening;
using Newtonsoft.Json;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class LoginUser : MonoBehaviour
{
    #region Поля
    public string URL;

    public TMP_InputField email;
    public TMP_InputField password;

    public TMP_Text error;

    public RotateUtil Loading;
    #endregion

    public void Initialize()
    {
        // Auto-login runs only when both keys exist, and LoginRoutine writes them only after a
        // successful sign-in.
        if (PlayerPrefs.HasKey("email") && PlayerPrefs.HasKey("password"))
        {
            StartCoroutine(LoginRoutine(PlayerPrefs.GetString("email"), PlayerPrefs.GetString("password")));
        }
    }

    public void Login()
    {
        StartCoroutine(LoginRoutine(email.text, password.text));
    }

    public IEnumerator LoginRoutine(string email, string password)
    {
        WWWForm form = new WWWForm();

        form.AddField("email", email);
        form.AddField("password", password);

        using (UnityWebRequest www = UnityWebRequest.Post(URL, form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                print(www.error);
            }
            else
            {
                error.text = "";

                // The body is read as UserData; an id_user of 0 marks rejected credentials, and
                // the server's invalid text is then shown.
                var userData = JsonConvert.DeserializeObject<UserData>(www.downloadHandler.text);

                //Не верные данные
                if (userData.id_user == 0)
                {
                    error.text = userData.invalid;

                    yield break;
                }

                // Credentials are stored only once the server has returned a nonzero id for them.
                PlayerPrefs.SetString("email", email);
                PlayerPrefs.SetString("password", password);
                PlayerPrefs.Save();

                Loading.gameObject.SetActive(true);

                ClientInfo.Instance.Initialization(userData.id_user, userData.username, userData.path_image, userData.path_banner);

                var icon = DownloaderImage.Instance.DownloadImageAsync(userData.path_image);
                yield return new WaitUntil(() => icon.IsCompleted);

                Sprite banner = null;

                // Without a banner path, banner stays null and is passed on as null below.
                if (userData.path_banner != null)
                {
                    var tempBanner = DownloaderImage.Instance.DownloadImageAsync(userData.path_banner);
                    yield return new WaitUntil(() => tempBanner.IsCompleted);
                    banner = tempBanner.Result;
                }

                // ProfileView is filled only when the avatar download returned a sprite.
                if (icon.IsCompleted && icon.Result != null)
                {
                    ProfileView.Instance.Initialization(userData.username, icon.Result, "");
                }

                for (int i = 0; i < G.UsersInfo.Length; i++)
                {
                    if (G.UsersInfo[i].Photo == null)
                    {
                        G.UsersInfo[i].Initialization(userData.username, email);
                    }
                    else
                    {
                        G.UsersInfo[i].Initialization(userData.username, icon.Result, banner, "");
                    }
                }

                yield return G.WebConnection.ConnectTimeOut();

                var task = G.ListOfConversations.GetConversationDataFriends();
                yield return new WaitUntil(() => task.IsCompleted);
                yield return G.ListOfConversations.CreateConversation(task.Result, G.ListOfConversations.ContentFriend);

                yield return G.ShowRequestFriend.Show();

                G.EmojySystem.AddListeners();

                // The overlay moves to the parent first because deactivating this GameObject hides
                // its children and stops coroutines running on it; nothing after this point
                // yields, so the remaining lines still run.
                Loading.transform.SetParent(transform.parent);
                gameObject.SetActive(false);
                Loading.transform.GetChild(0).gameObject.SetActive(false);

                Sequence rotateSeq = DOTween.Sequence();

                // Turning off raycastTarget lets clicks reach the screen underneath during the
                // one-second fade to alpha 0.
                Loading.GetComponent<Image>().raycastTarget = false;

                rotateSeq.Append(Loading.GetComponent<Image>().DOFade(0, 1f)).OnComplete(OnCompleteAnim);
            }
        }
    }

    private void OnCompleteAnim()
    {
        // Moves the overlay back under this object, restores raycasts and resets alpha to 1, so
        // the next login can show it again.
        Loading.transform.SetParent(transform);
        Loading.GetComponent<Image>().raycastTarget = true;
        Loading.GetComponent<Image>().color = new Color(Loading.GetComponent<Image>().color.r, Loading.GetComponent<Image>().color.g, Loading.GetComponent<Image>().color.b, 1);
    }
}
