/*
 * Caps the frame rate at TargetFpsInFocus, 45 by default, and drops it to 5 while the window does
 * not have focus.
 */
using UnityEngine;

public class FpsLimiter : MonoBehaviour
{
    public int TargetFpsInFocus = 45;

    private void Start()
    {
        Application.targetFrameRate = TargetFpsInFocus;
    }

    private void OnApplicationFocus(bool focus)
    {
        Application.targetFrameRate = focus ? TargetFpsInFocus : 5;
    }
}
