/*
 * Filters the friend list under Content by name prefix, hiding non-matching entries and showing a
 * not-found marker when none match; ShowAll undoes the filter.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class SearchFriend : MonoBehaviour
{
    public TMP_InputField Username;
    public GameObject FriendNotFound;
    public Transform Content;

    public void Search()
    {
        // With an empty list nothing changes, not even the not-found marker.
        if (Content.childCount == 0) return;

        List<DiscussionView> discussionViews = new();

        // Every child is hidden first, so only matches are shown again below.
        for (int i = 0; i < Content.childCount; i++)
        {
            discussionViews.Add(Content.GetChild(i).GetComponent<DiscussionView>());
            Content.GetChild(i).gameObject.SetActive(false);
        }

        // Case-insensitive ordinal prefix match; an empty query matches every entry.
        var userViews = discussionViews.Where(user => 
            user.FullUsername.StartsWith(Username.text, System.StringComparison.OrdinalIgnoreCase)).ToList();

        if (userViews.Count == 0)
        {
            FriendNotFound.SetActive(true);
            return;
        }

        FriendNotFound.SetActive(false);

        for (int i = 0; i < userViews.Count; i++)
        {
            userViews[i].gameObject.SetActive(true);
        }
    }

    public void ShowAll()
    {
        FriendNotFound.gameObject.SetActive(false);

        for (int i = 0; i < Content.childCount; i++) Content.GetChild(i).gameObject.SetActive(true);


    }
}
