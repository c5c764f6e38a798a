using UnityEngine;

// The mouse position in the canvas's local space, for placing menus at the cursor.
public static class MouseLocalPosition
{
    public static Vector2 Get()
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(CanvasLink.Transform as RectTransform,
            Input.mousePosition, null, out Vector2 position);
        return position;
    }
}
