/*
 * An options-window toggle that holds its value as a ushort, 1 for on and 0 for off; SetValue
 * shows any other number as off. Flipping the toggle only tints the background red when it differs
 * from the stored value. SetValueChanged commits the toggle state, reports it through
 * onValueChanged with the tab and index, and turns the background white. Nothing is tinted or
 * committed while onValueChanged is null.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BoolElement : OptionsElement
{
    public Toggle toggle;

    public override void Initialise()
    {
        base.Initialise();
        toggle.onValueChanged.RemoveAllListeners();
        toggle.onValueChanged.AddListener(OnValueChanged);
    }

    public override void SetValue(ushort value)
    {
        this.value = value;
        toggle.isOn = value == 1;
    }

    public override void SetInteractable(bool isInteractable)
    {
        toggle.interactable = isInteractable;
    }

    private void OnValueChanged(bool isOn)
    {
        if (onValueChanged != null)
        {
            if ((isOn?1:0) == value)
            {
                background.color = Color.white;
            }
            else
            {
                background.color = Color.red;
            }
        }
    }

    public override void SetValueChanged()
    {
        if (onValueChanged != null)
        {
            value = (ushort)(toggle.isOn? 1: 0);
            onValueChanged(info.tab, index, value);
            background.color = Color.white;
        }
    }
}
