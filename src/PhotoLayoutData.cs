/*
 * Pairs a sprite with the rect it occupies in a photo layout.
 */
using UnityEngine;

public class PhotoLayoutData
{
    public Sprite sprite;
    public Rect rect;   
}
