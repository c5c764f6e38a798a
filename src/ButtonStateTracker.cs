/*
 * On Start, gathers every ButtonStateTracker through UtilGetAllObjects and subscribes to clicks on
 * their buttons other than its own; each such click raises OnButtonStateReset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ButtonStateTracker : MonoBehaviour
{
    #region Поля
    public Button Button;
    private List<ButtonStateTracker> _otherButtons;
    public UnityEvent OnButtonStateReset;
    #endregion

    public void Start()
    {
        _otherButtons = UtilGetAllObjects.GetAllSceneComponent<ButtonStateTracker>();

        foreach (ButtonStateTracker button in _otherButtons)
        {
            // Replaces each listed tracker's Button with the Button found on that tracker's own
            // GameObject, so a value set in the inspector is overwritten.
            button.Button = button.GetComponent<Button>();

            if (button.Button == null)
            {
                continue;
            }

            if (button.Button != Button)
            {
                button.Button.onClick.AddListener(OnOtherButtonClick);
            }
        }
    }

    public void OnOtherButtonClick()
    {
        OnButtonStateReset.Invoke();
    }
}
