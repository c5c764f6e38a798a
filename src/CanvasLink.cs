/*
 * Publishes this object's Transform through a static field once Start runs.
 */
using UnityEngine;

public class CanvasLink : MonoBehaviour
{
    public static Transform Transform;

    private void Start()
    {
        Transform = GetComponent<Transform>();
    }
}
