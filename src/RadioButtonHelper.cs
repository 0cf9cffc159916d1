/*
 * Makes a group of UI toggles behave like radio buttons. Start turns all of them off and then
 * hooks each one, so that turning one on silently turns the others off. Turning a toggle off does
 * nothing, so all of them can end up off.
 */
using UnityEngine;
using UnityEngine.UI;

public class RadioButtonHelper : MonoBehaviour
{
    [SerializeField] private Toggle[] Buttons;
    
    private void Start()
    {
        // These are cleared before any listener is added, so the changes call nothing.
        for (int i = 0; i < Buttons.Length; i++)
        {
            Buttons[i].isOn = false;
        }
        // Subscribe to each toggle’s value-changed event
        for (int i = 0; i < Buttons.Length; i++)
        {
            // A copy of i for the closure, since capturing the loop variable would give every
            // listener the final value.
            int index = i;
            Buttons[i].onValueChanged.AddListener(isOn => OnButtonStateChanged(index, isOn));
        }
    }

    private void OnButtonStateChanged(int index, bool isOn)
    {
        if (!isOn)
            return;

        for (int i = 0; i < Buttons.Length; i++)
        {
            if (i != index)
            {
                Buttons[i].SetIsOnWithoutNotify(false);
                Buttons[i].enabled = true;
            }
        }
    }
}
