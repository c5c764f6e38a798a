/*
 * Lists the code points of a TextMeshPro font asset as escaped hex strings, and the names of
 * sprites under a Resources path. The inspector field is copied to a static in Start, so
 * GetCharacterCodes works only after some instance has started, and uses the asset of the last one
 * to start.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;


public class GetTextMeshProCharacterCodes : MonoBehaviour
{
    public TMP_FontAsset fontAsset;
    private static TMP_FontAsset FontAsset;

    private void Start()
    {
        FontAsset = this.fontAsset;
    }

    public static List<string> GetCharacterCodes()
    {
        // Before any Start has run the static is still null, so the call logs an error and returns
        // null.
        if (FontAsset == null)
        {
            Debug.LogError("Font Asset is not assigned!");
            return null;
        }

        List<uint> unicodes = new List<uint>();

        foreach (TMP_Character characterData in FontAsset.characterTable)
        {
            unicodes.Add(characterData.unicode);
        }

        List<string> unicodeStringList = new List<string>();
        foreach (var unicode in unicodes)
        {
            // Code points whose Unicode category is unassigned are logged and left out of the
            // result.
            if (char.GetUnicodeCategory(char.ConvertFromUtf32((int)unicode), 0) != UnicodeCategory.OtherNotAssigned)
            {
                // A backslash-U escape with eight uppercase hex digits: code 65 gives \U00000041.
                string unicodeString = string.Format("\\U{0:X8}", unicode);
                unicodeStringList.Add(unicodeString);
            }
            else
            {
                Debug.LogWarning(string.Format("Skipping invalid unicode character: {0}", unicode));
            }
        }

        Debug.Log("UTF-32 Character Codes:");
        foreach (var unicodeString in unicodeStringList)
        {
            Debug.Log(unicodeString);
        }

        return unicodeStringList;
    }

    public static List<string> GetNames(string name)
    {
        // Loads every sprite under the given Resources path; names keep the order LoadAll returns,
        // and a path with no sprites gives an empty list.
        Sprite[] sprites = Resources.LoadAll<Sprite>(name);
        List<string> spriteNames = new();
        for (int i = 0; i < sprites.Length; i++)
        {
            spriteNames.Add(sprites[i].name);
        }
        return spriteNames;
    }
}
