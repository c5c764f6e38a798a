/*
 * Searches users by name on a server, fills Content with add-friend entries and plays a success
 * notice. OnSearchDelay throttles requests to one per Delay seconds, DelayTurn ends the wait and
 * repeats the search if the text changed, and Search clears the list, posts the query and builds
 * one entry per result. A counter discards replies from searches that were overtaken.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using DG.Tweening;

public class SearchUsers : MonoBehaviour
{
    public float Delay = 1f;
    /// <summary>
    /// Set in Start, so it is null until this component has started; a later instance replaces it.
    /// </summary>
    public static SearchUsers Instance;
    public GridLayoutGroup Content;
    public string URL;
    public TMP_InputField Username;
    public TMP_Text UserNotFound;
    /// <summary>
    /// True while the Delay wait after a request runs.
    /// </summary>
    private bool _isDelaying;
    /// <summary>
    /// Incremented by each Search call; each call keeps its own number to tell whether it is still
    /// the latest.
    /// </summary>
    private int _searches;
    public Transform PointMessageBox;



    private void Start()
    {
        Instance = this;
    }

    public IEnumerator ShowSuccess()
    {
        Sequence sequence = DOTween.Sequence();

        // Sending a friend request. Informing about successful sending.
        var success = MessageBox.Show("Заявка отправлена успешно", transform, PointMessageBox.position, false);
        // Destroyed after 5 seconds, once the 3-second rise, pause and fall has run.
        Destroy(success, 5);

        Vector3 oldPosition = success.transform.position;
        // Rises 1 unit over 1 second, holds 1 second, returns over 1 second: 3 seconds in all.
        sequence.Append(success.transform.DOMoveY(success.transform.position.y + 1f, 1f));
        sequence.AppendInterval(1f).Append(success.transform.DOMoveY(oldPosition.y, 1f));

        yield return new WaitForSeconds(3f);
        // Once the sequence is over the box is sent back down if it is still above its start.
        if (success.transform.position.y > oldPosition.y)
        {
            success.transform.DOMoveY(oldPosition.y, 1f);
        }
    }

    /// <summary>
    /// Throttles typing to one request per Delay seconds, then searches the text typed meanwhile; an
    /// empty query or the user's own name clears the results instead.
    /// </summary>
    public void OnSearchDelay()
    {
        if (!_isDelaying && Username.text != string.Empty && Username.text != ClientInfo.Instance.Username)
        {
            StartCoroutine(Search());
            _isDelaying = true;
            StartCoroutine(DelayTurn());
        }
        else
        {
            // Also runs for each keystroke while _isDelaying is true, so the list stays empty
            // until the next search.
            foreach (Transform child in Content.transform)
                Destroy(child.gameObject);
        }
    }

    private IEnumerator DelayTurn()
    {
        // Captures the text when the wait begins; if it differs after Delay, OnSearchDelay runs
        // again with the new text, otherwise no further request is made.
        string searched = Username.text;
        yield return new WaitForSeconds(Delay);
        _isDelaying = false;
        if (Username.text != searched)
            OnSearchDelay();
    }

    public void OnSearch()
    {
        // Searches at once without the throttle, with the same empty and own-name checks.
        if (Username.text != string.Empty && Username.text != ClientInfo.Instance.Username)
            StartCoroutine(Search());
    }

    private IEnumerator Search()
    {
        int search = ++_searches;

        // Destroy is deferred to the end of the frame, so indexing children while destroying them
        // stays valid.
        for (int i = 0; i < Content.transform.childCount; i++)
        {
            Destroy(Content.transform.GetChild(i).gameObject);
        }

        WWWForm form = new WWWForm();
        // Posts the typed name as friend and the current user's name as user.
        form.AddField("friend", Username.text);
        form.AddField("user", ClientInfo.Instance.Username);

        using (UnityWebRequest www = UnityWebRequest.Post(URL, form))
        {
            yield return www.SendWebRequest();

            // A search started since then clears and fills the list itself.
            if (search != _searches)
                yield break;

            if (www.result == UnityWebRequest.Result.Success)
            {
                string jsonString = www.downloadHandler.text;
                Search[] searchResults = JsonConvert.DeserializeObject<Search[]>(jsonString);

                print(jsonString);

                if (searchResults != null)
                {
                    // A reply whose first element carries error counts as no match, and its text
                    // is shown.
                    if (searchResults[0].error != null)
                    {
                        UserNotFound.gameObject.SetActive(true);
                        UserNotFound.text = searchResults[0].error;
                    }
                    else
                    {
                        UserNotFound.gameObject.SetActive(false);
                        foreach (var result in searchResults)
                        {
                            // Status "friend" and an empty status get fixed labels; any other
                            // value leaves the label empty.
                            string status = "";
                            if (result.status == "friend")
                                status = "Этот пользователь уже Вам друг";
                            else if (result.status == "")
                                status = "Этот пользователь находится во вкладке 'Ожидание'";

                            Sprite image = DownloaderImage.Instance.DecodeImage(result.base64Image);

                            // Results whose image does not decode to a sprite are left out of the
                            // list.
                            if (image != null)
                                Instantiate(GameResources.Prefabs.AddFriend, Content.transform)
                                    .GetComponent<AddFriendView>().Initialization(
                                    result.username,
                                    status,
                                    image);
                        }
                    }
                }
            }
            else
            {
                // Failures only log the error and body; the list stays cleared.
                Debug.Log("Error: " + www.error);
                Debug.Log(www.downloadHandler.text);
            }
        }
    }
}
