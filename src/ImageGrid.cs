using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Lays attached photos out in a fixed-column grid inside ContentPhoto, each scaled to the slot
/// width while keeping its aspect ratio.
/// </summary>
public class ImageGrid : MonoBehaviour
{
    [SerializeField] public int MaxCountImagesInLine = 3; // Максимальное количество изображений в ряду

    private float _spacing = 5f; // Пробелы между элементами

    public RectTransform ContentPhoto;

    // Метод для создания и позиционирования изображений
    public void CreateAttachedImages(List<Sprite> attachedSprites, List<string> resolutions)
    {
        float maxWidth = ContentPhoto.rect.width; // Максимальная ширина контейнера
        float totalHeight = 0f; // Общая высота
        int totalImages = attachedSprites.Count; // Общее количество изображений

        // Определяем макет сетки
        int[] gridLayout = GetGridLayout(totalImages);
        int gridColumns = gridLayout[0];
        // With one image per row left over, the last row holds only the remainder; e.g. 7 images
        // in 3 columns give 3 rows of 3, 3 and 1.
        int gridRows = gridLayout[1]; // Авторасчет строк рассчитывает последнюю строку в методе (если не 1р, 2р и 3р)

        // Columns share the width minus the gaps between them; e.g. 300 wide, 3 columns, spacing 5
        // gives (300 - 10) / 3 ≈ 96.7 per slot.
        float slotWidth = (maxWidth - (gridColumns - 1) * _spacing) / gridColumns; // Ширина слота изображения

        // Проходим по строкам
        for (int row = 0; row < gridRows; row++)
        {
            float rowHeight = 0f;
            float currentX = 0f;

            // Кол-во изображений в строке
            int imagesInRow = row == gridRows - 1 ? totalImages - row * gridColumns : gridColumns;

            // Проходим по изображениям
            for (int col = 0; col < imagesInRow; col++)
            {
                // Index assumes attachedSprites and resolutions are parallel lists of the same
                // length.
                int index = row * gridColumns + col;

                // Создаём объект
                MessageImageView imageObject = Instantiate(GameResources.Prefabs.MessagePhoto, ContentPhoto).GetComponent<MessageImageView>();
                RectTransform imageRect = imageObject.GetComponent<RectTransform>();

                // Устанавливаем изображение
                imageObject.Image.sprite = attachedSprites[index];

                // Определяем пропорции
                string[] res = resolutions[index].Split('x');
                // Resolution must be "WIDTHxHEIGHT"; a missing part or a non-number throws here
                // and stops the layout.
                float naturalWidth = float.Parse(res[0]); // Исходная ширина
                float naturalHeight = float.Parse(res[1]); // Исходная высота
                imageObject.Width = naturalWidth;
                imageObject.Height = naturalHeight;
                // Every image is fitted to the slot width, so its height follows its own ratio;
                // e.g. 1920x1080 into a 96.7 slot gives about 54.4.
                float scaleFactor = slotWidth / naturalWidth; // % на который нужно уменьшить новосозданный объект (оптимальное масштабирование)
                float newHeight = naturalHeight * scaleFactor;

                // Находим биггест раму для выравнивания в одной оси строки
                if (newHeight > rowHeight)
                {
                    // The tallest image sets the row height so the next row starts below all of
                    // this row.
                    rowHeight = newHeight;
                }

                // Позиция
                imageRect.anchoredPosition = new Vector2(currentX, -totalHeight);

                // Размер
                imageRect.sizeDelta = new Vector2(slotWidth, newHeight);
                
                imageObject.Image.rectTransform.sizeDelta = imageRect.sizeDelta;

                // Обновляем transform по X
                currentX += slotWidth + _spacing; 
            }

            // Обновляем transform по Y
            totalHeight += rowHeight + _spacing;
            // The container grows after each row so it always covers everything placed so far.
            ContentPhoto.sizeDelta = new Vector2(maxWidth, totalHeight);
        }
    }

    // Авторасчет строк
    private int[] GetGridLayout(int totalImages)
    {
        // Three images use a 2x2 grid so the third takes the start of the second row; six or more
        // use 3 columns, e.g. 7 gives 3 rows.
        return totalImages switch
        {
            1 => new[] { 1, 1 },
            2 => new[] { 2, 1 },
            3 => new[] { 2, 2 },
            4 => new[] { 2, 2 },
            5 => new[] { 3, 2 },
            _ => new[] { 3, (int)Mathf.Ceil(totalImages / 3f) },
        };
    }
}
