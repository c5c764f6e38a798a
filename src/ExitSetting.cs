/*
 * Hides its own GameObject when Escape is pressed, checked every frame.
 */
using UnityEngine;

public class ExitSetting : MonoBehaviour
{
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            gameObject.SetActive(false);
        }
    }
}
