/*
 * Two photo layout helpers: one builds a PhotoLayoutData whose width is the larger of two given
 * heights and whose height keeps the source aspect, the other sets an AspectRatioFitter and scales
 * an image to fit its panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class GetLaoutUtil
{
    public static PhotoLayoutData CalculateLayout(Sprite sprite, float width, float height, float verticalHeight, float horizontalHeight)
    {
        // With verticalHeight 200, horizontalHeight 300 and an 800x600 source, the rect is 300
        // wide and 300*0.75 = 225 high.
        float maxHeight = verticalHeight > horizontalHeight ? verticalHeight : horizontalHeight;

        return new PhotoLayoutData
        {
            rect = new Rect(
                0,
                0,
                maxHeight,
                maxHeight * (height / width)),
            sprite = sprite
        };
    }

    public static void CalculateLayout(RectTransform viewPanelRectTransform, Image image, AspectRatioFitter aspectRatioFitter, float width, float height, float maxScaleFactor)
    {
        float ratio = width / height;

        aspectRatioFitter.aspectRatio = ratio;
        aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;

        RectTransform imageRectTransform = image.GetComponent<RectTransform>();

        // When either RectTransform is missing, the fitter settings above still apply but no scale
        // is set.
        if (imageRectTransform != null && viewPanelRectTransform != null)
        {
            float panelWidth = viewPanelRectTransform.rect.width;
            float panelHeight = viewPanelRectTransform.rect.height;

            float scaleX = panelWidth / width;
            float scaleY = panelHeight / height;

            // The smaller axis ratio wins, then maxScaleFactor caps it: a 400x300 panel and an
            // 800x400 image give min(0.5, 0.75) = 0.5.
            float scaleFactor = Mathf.Min(scaleX, scaleY);
            scaleFactor = Mathf.Min(scaleFactor, maxScaleFactor);
            imageRectTransform.localScale = new Vector3(scaleFactor, scaleFactor, 1);
        }
    }
}
