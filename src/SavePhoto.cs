/*
 * Saves the displayed sprite's texture to a file the user picks. A button click starts a coroutine
 * that waits briefly, opens a save dialog and encodes PNG or JPEG by the chosen extension.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SavePhoto : MonoBehaviour
{
    public Image Image;
    public Button Button;

    void Start()
    {
        Button.onClick.AddListener(OnSave);
    }

    public void OnSave()
    {
        StartCoroutine(Save());
    }

    IEnumerator Save()
    {
        yield return new WaitForSeconds(0.1f);

        // Определение расширения файла
        string filePath = ImagePicker.OnSaveDialogGetPath();
        // A cancelled dialog returns an empty path, so the extension is empty and the default
        // branch ends without writing.
        string extension = Path.GetExtension(filePath).ToLower();

        // Кодировка в разные типы при сохранении фторографии в компьютере
        byte[] bytes;
        switch (extension)
        {
            case ".png":
                bytes = Image.sprite.texture.EncodeToPNG();
                break;
            case ".jpg":
            case ".jpeg":
                bytes = Image.sprite.texture.EncodeToJPG();
                break;
            default:
                yield break;
        }

        File.WriteAllBytes(filePath, bytes);
    }
}
