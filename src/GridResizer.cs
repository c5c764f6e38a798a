using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class GridResizer : MonoBehaviour
{
    private GridLayoutGroup gridLayoutGroup;
    private RectTransform rectTransform;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();

        // Получаем ссылку на GridLayoutGroup компонент, если он не назначен вручную
        if (gridLayoutGroup == null)
        {
            gridLayoutGroup = GetComponent<GridLayoutGroup>();
        }
    }

    void OnRectTransformDimensionsChange()
    {
        // Вызывается, когда компонент RectTransform меняет свои размеры
        UpdateCellSize();
    }

    void UpdateCellSize()
    {
        if (gridLayoutGroup != null && rectTransform != null)
        {
            // Устанавливаем cellSize GridLayoutGroup равным ширине RectTransform
            gridLayoutGroup.cellSize = new Vector2(rectTransform.rect.width, gridLayoutGroup.cellSize.y);
           
            // One column, so each cell spans the full width and items stack vertically.
            gridLayoutGroup.constraintCount = 1;
        }
    }
}
