using UnityEngine;

// Spins the loading icon clockwise.
public class RotateUtil : MonoBehaviour
{
    public float Speed = 360f;

    private void Update()
    {
        transform.Rotate(0, 0, -Speed * Time.deltaTime);
    }
}
