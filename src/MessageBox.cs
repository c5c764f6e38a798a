/*
 * Spawns a message box prefab at a position under a parent, writes the text into child 0 and
 * widens the box to fit the text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MessageBox
{
    public static GameObject Show(string text, Transform parent, Vector2 pos, bool isError = false)
    {
        var message = Object.Instantiate(GameResources.Prefabs.MessageBox, pos, Quaternion.identity, parent);
        // In error mode child 2 is shown and child 1 is hidden.
        if (isError)
        {
            message.transform.GetChild(2).gameObject.SetActive(true);
            message.transform.GetChild(1).gameObject.SetActive(false);
        }
        var componentTextMesh = message.transform.GetChild(0).GetComponent<TMP_Text>();
        componentTextMesh.text = text;
        // The width is the text's preferred width plus 125, so a preferred width of 200 gives 325.
        // The height is unchanged.
        message.rectTransform.sizeDelta = new Vector2(componentTextMesh.preferredWidth + 125, message.rectTransform.sizeDelta.y);
        return message.gameObject;
    }
}
