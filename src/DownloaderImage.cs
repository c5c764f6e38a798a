/*
 * Turns images into sprites, either by posting a path to a server or by decoding base64 text.
 * Start publishes the component as the static Instance, so callers must reach it only after Start
 * has run. Both paths load bytes into a placeholder texture, and each sprite covers the whole
 * texture with a centered pivot.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class DownloaderImage : MonoBehaviour
{
    public static DownloaderImage Instance { get; private set; }

    public string URL;

    private void Start()
    {
        // If several components exist, the last one to run Start becomes Instance.
        Instance = this;
    }

    public async Task<Sprite> DownloadImageAsync(string imagePath)
    {
        WWWForm form = new WWWForm();

        form.AddField("imagePath", imagePath);

        using (UnityWebRequest www = UnityWebRequest.Post(URL, form))
        {
            // Асинхронный запрос
            await www.SendWebRequest();

            // Обработка результата
            if (www.result == UnityWebRequest.Result.Success)
            {
                // Получение изображения в битах и обработка в текстуру
                byte[] imageBytes = www.downloadHandler.data;
                // A successful response with an empty body counts as a missing image and yields
                // null.
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    // The 2x2 size is only a placeholder, since LoadImage resizes the texture to
                    // the decoded image's dimensions.
                    Texture2D texture = new Texture2D(2, 2);
                    texture.LoadImage(imageBytes);

                    return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }
                else
                {
                    Debug.Log("Image not found");
                    return null;
                }
            }
            else
            {
                Debug.Log(www.error);
                return null;
            }
        }
    }

    // Декодирование картинки
    public Sprite DecodeImage(string base64Image)
    {
        // Convert.FromBase64String throws FormatException on text that is not valid base64, and
        // this method does not catch it.
        byte[] imageBytes = Convert.FromBase64String(base64Image);
        Texture2D texture = new Texture2D(2, 2);
        // LoadImage returns false when the bytes are not an image format it can decode, and that
        // case yields null.
        bool isLoaded = texture.LoadImage(imageBytes);

        if (isLoaded)
        {
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        } else
        {
            Debug.LogError("Could not load texture");
            return null;
        }
    }
}
