using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Windows Forms file dialogs plus loading a file into a sprite.
/// </summary>
public class ImagePicker
{
    public string URLUpload;
    
    public Image Image;

    public ImageUploader ImageUploader;

    // Открыть диалог (одна картинка)
    public static string OnOpenDialogGetPath()
    {
        // Диалог выбора изображения
        using System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog
        {
            Filter = "Image files (*.jpg, *.jpeg, *.png) | *.jpg;*.jpeg;*.png",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop), // Путь к рабочему столу по умолчанию
            Title = "Выбрать файл"
        };

        // Проверка открытия диалога
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            return dialog.FileName;
        }
        // Cancel returns an empty string, which callers check against "".
        return "";
    }

    // Открыть диалог сохранения изображения
    public static string OnSaveDialogGetPath()
    {
        using System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog
        {
            Filter = "PNG Image (*.png)|*.png|JPEG Image (*.jpg)|*.jpg|All files (*.*)|*.*",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop), // Путь к рабочему столу по умолчанию
            Title = "Выбрать файл",
            OverwritePrompt = true,
            DefaultExt = "png", // Расширение по умалчанию
            AddExtension = true,
            FileName = "image"
        };

        // Проверка открытия диалога
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            return dialog.FileName;
        }
        return "";
    }


    // Открыть диалог (несколько картинок)
    public static string[] OnOpenDialogGetPaths()
    {
        // Диалог выбора изображений
        using System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog
        {
            Filter = "Image files (*.jpg, *.jpeg, *.png) | *.jpg;*.jpeg;*.png",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop), // Путь к рабочему столу по умолчанию
            Title = "Выбрать файлы",
            Multiselect = true
        };

        // Проверка открытия диалога
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            return dialog.FileNames;
        }
        // Unlike the single-file dialog, cancel here returns null rather than an empty value.
        return null;
    }

    // Кодировка картинки в текстуру
    public static async Task<Sprite> LoadTexture(string filePath)
    {
        // A missing or unreadable file throws from this await instead of returning null.
        byte[] fileData = await File.ReadAllBytesAsync(filePath);

        // Кодировка файла
        if (fileData != null)
        {
            Texture2D texture = new Texture2D(2, 2);
            // The 2x2 size is replaced by the decoded image's real size.
            texture.LoadImage(fileData); // Замена текстуры

            // Возвращение новой картинки с добавленной текстурой
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        return null;
    }
}
