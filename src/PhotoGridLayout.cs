/*
 * Lays out message photo attachments inside Content: one photo fills the full width, several are
 * packed into justified rows. ArrangePhotos clears the old children and MessageImagesView,
 * computes one rect per sprite from the matching resolution string, instantiates a photo prefab
 * per rect, then sets Content's height to the lowest bottom edge. Sprites and resolutions are
 * matched by index, and rect y grows downward from the top of Content.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class PhotoGridLayout : MonoBehaviour
{
    [SerializeField] private float spacing = 2f;
    [SerializeField] private float maxRowHeight = 300f;
    public RectTransform Content;

    /// <summary>
    /// Rebuilt on each ArrangePhotos call, in the same order as the layout rects.
    /// </summary>
    public List<MessageImageView> MessageImagesView { get; private set; } = new List<MessageImageView>();

    public void ArrangePhotos(List<Sprite> attachedSprites, List<string> resolutions)
    {
        // Destroy is deferred to the end of the frame, so old children still exist while the new
        // ones are added.
        ClearContent();

        var layoutData = CalculateLayout(attachedSprites, resolutions);

        CreatePhotos(layoutData, resolutions);
        UpdateContentSize(layoutData);
    }

    private void ClearContent()
    {
        foreach (Transform child in Content.transform)
            Destroy(child.gameObject);
        MessageImagesView.Clear();
    }

    /// <summary>
    /// Resolutions are parsed as "WIDTHxHEIGHT" strings; an unparsable entry keeps the square
    /// (1,1) size, so sizes stay aligned with sprites.
    /// </summary>
    private List<PhotoLayoutData> CalculateLayout(List<Sprite> sprites, List<string> resolutions)
    {
        var result = new List<PhotoLayoutData>();
        // Read from Content's current rect, so Content must already have its width when this runs.
        float contentWidth = Content.rect.width;

        var sizes = new List<Vector2>();
        foreach (var resolution in resolutions)
        {
            TryParseResolution(resolution, out var size);
            sizes.Add(size);
        }

        if (sprites.Count == 1)
        {
            // A single photo uses only sizes[0] and is not limited by maxRowHeight.
            CalculateSinglePhoto(sprites[0], sizes[0], contentWidth, result);
        }
        else
        {
            CalculateGrid(sprites, sizes, contentWidth, result);
        }

        return result;
    }

    /// <summary>
    /// On failure size is left as (1,1).
    /// </summary>
    private bool TryParseResolution(string resolution, out Vector2 size)
    {
        size = Vector2.one;
        // Only a lowercase x separates the parts: "1920X1080" gives one part and fails;
        // float.TryParse uses the current culture's number format.
        string[] parts = resolution.Split('x');
        if (parts.Length != 2) return false;

        if (!float.TryParse(parts[0], out float width) || !float.TryParse(parts[1], out float height))
        {
            return false;
        }

        size = new Vector2(width, height);
        return true;
    }

    private void CalculateSinglePhoto(Sprite sprite, Vector2 size, float width, List<PhotoLayoutData> result)
    {
        result.Add(new PhotoLayoutData
        {
            rect = new Rect(0, 0, width,width * (size.y / size.x)),
            sprite = sprite
        });
    }

    private void CalculateGrid(List<Sprite> sprites, List<Vector2> sizes, float contentWidth, List<PhotoLayoutData> result)
    {
        // Row capacity by photo count: 1 or 2 share one row, 3 and 4 use two per row, 5 or more
        // use three; with 5 the rows hold 3 and 2. An empty list gives 0 and no rows.
        int maxPerRow = sprites.Count < 3 ? sprites.Count :sprites.Count switch
        {
            3 => 2,
            4 => 2,
            _ => 3
        };
        int currentIndex = 0;
        float currentY = 0;

        while (currentIndex < sprites.Count)
        {
            // The last row takes whatever is left, so it may hold fewer photos.
            int count = Mathf.Min(maxPerRow, sprites.Count - currentIndex);
            var currentSizes = sizes.GetRange(currentIndex, count);
            var currentSprites = sprites.GetRange(currentIndex, count);


            // Summing aspect ratios gives every photo in the row the same height while widths plus
            // gaps fill contentWidth: width 600, spacing 2 and ratios 1.78 and 1 give (600-2)/2.78
            // ≈ 215, so widths ≈ 383 and 215. When maxRowHeight caps the height, the row ends
            // short of contentWidth, aligned left.
            float totalRatio = currentSizes.Sum(s => s.x / s.y);
            float rowHeight = Mathf.Min(
                (contentWidth - (count - 1) * spacing) / totalRatio,
                maxRowHeight
            );

            List<float> widths = new List<float>();
            foreach (var size in currentSizes)
            {
                float aspectRatio = size.x / size.y;
                widths.Add(aspectRatio * rowHeight);
            }

            // If widths plus gaps still overshoot contentWidth, width and height shrink by one
            // factor, keeping each aspect ratio.
            if (widths.Sum() + (count - 1) * spacing > contentWidth)
            {
                float scale = (contentWidth - (count - 1) * spacing) / widths.Sum();
                for (int i = 0; i < widths.Count; i++)
                {
                    widths[i] *= scale;
                }
                rowHeight *= scale;
            }

            float currentX = 0;
            for (int i = 0; i < count; i++)
            {
                result.Add(new PhotoLayoutData
                {
                    rect = new Rect(currentX, currentY, widths[i], rowHeight),
                    sprite = currentSprites[i]
                });
                currentX += widths[i] + spacing;
            }

            // The same spacing that separates photos in a row separates the rows.
            currentY += rowHeight + spacing;
            currentIndex += count;
        }
    }

    private void CreatePhotos(List<PhotoLayoutData> layoutData, List<string> resolutions)
    {
        for (int i = 0; i < layoutData.Count; i++)
        {
            // Each photo is a fresh instance of the MessagePhoto prefab under Content.
            var photo = Instantiate(GameResources.Prefabs.MessagePhoto, Content.transform).GetComponent<MessageImageView>();

            MessageImagesView.Add(photo);

            // Parses the resolution again; a malformed string gives the same (1,1) as in the layout.
            TryParseResolution(resolutions[i], out var size);

            // Passes the parsed source size and the photo's position in the list.
            photo.SetDefaultSize(size.x, size.y, i);

            // photo is declared inside the loop, so each listener captures its own view.
            photo.Button.onClick.AddListener(() =>
            {
                ViewingMedia.Instance.Open(this, photo.Index);
            });

            RectTransform rect = photo.GetComponent<RectTransform>();
            // Layout y grows downward while anchoredPosition y grows upward, hence the negation;
            // the size goes through sizeDelta.
            rect.anchoredPosition = new Vector2(layoutData[i].rect.x, -layoutData[i].rect.y);
            rect.sizeDelta = new Vector2(layoutData[i].rect.width, layoutData[i].rect.height);

            photo.Image.sprite = layoutData[i].sprite;
            // Keeps the sprite undistorted when the rect's ratio differs from the sprite's.
            photo.Image.preserveAspect = true;
        }
    }

    private void UpdateContentSize(List<PhotoLayoutData> layoutData)
    {
        // With no photos the height is left as it was; Max would throw on an empty list.
        if (layoutData.Count == 0) return;

        // The lowest bottom edge: two rows of 215 and 300 with spacing 2 give 215+2+300 = 517.
        float maxY = layoutData.Max(d => d.rect.y + d.rect.height);
        Content.sizeDelta = new Vector2(Content.sizeDelta.x, maxY);
    }
}
