using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sends an image with the client id to a server as a multipart form.
/// </summary>
public class ImageUploader : MonoBehaviour
{
    // Отправка картинки на сервер
    public async Task<string> SendFileToServer(string filePath, Sprite sprite, string url)
    {
        // The sprite is always re-encoded as JPEG, whatever the source file's format.
        byte[] fileBytes = sprite.texture.EncodeToJPG();

        if (fileBytes != null)
        {
            return await UploadToServer(fileBytes, filePath, url);
        }

        return "";
    }

    private async Task<string> UploadToServer(byte[] fileBytes, string filePath, string url)
    {
        // Создание формы для отправки
        WWWForm form = new WWWForm();

        // Добавление файла в форму
        // The bytes are always JPEG, so name and type say so whatever the original extension.
        string mimeType = GetMimeType(".jpeg");

        form.AddBinaryData("image", fileBytes, Path.GetFileNameWithoutExtension(filePath) + ".jpg", mimeType);

        form.AddField("id_user", ClientInfo.Instance.Id);

        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            // Асинхронный запрос
            await www.SendWebRequest();

            // Обработка результата
            if (www.result == UnityWebRequest.Result.Success)
            {
                // The response body is returned as is; for profile pictures it is stored as the
                // image path.
                return www.downloadHandler.text;
            }
            else
            {
                Debug.Log(www.error);
                // An empty string marks failure to callers.
                return "";
            }
        }
    }

    // Определение типа изображения
    public static string GetMimeType(string extension)
    {
        return extension switch
        {
            ".jpg" => "image/jpeg",
            ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            ".bmp" => "image/bmp",
            _ => "",
        };
    }
}
