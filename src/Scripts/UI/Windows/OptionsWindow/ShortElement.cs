/*
 * Options row for a ushort variable. It shows the variable's unit and range, and marks the field
 * red when the value is out of range or the typed text differs from the stored value. On Set it
 * clamps the typed number into range, stores it and reports it through onValueChanged.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShortElement : OptionsElement
{
    public TMP_InputField inputField;
    public TextMeshProUGUI unitText;
    public TextMeshProUGUI minText;
    public TextMeshProUGUI maxText;

    public override void Initialise()
    {
        base.Initialise();

        inputField.onValueChanged.RemoveAllListeners();
        inputField.onValueChanged.AddListener(OnValueChanged);
    }

    public override void SetData(ECUVariableInfo info, int index, Action<string, int, ushort> onValueChanged)
    {
        base.SetData(info, index, onValueChanged);

        unitText.text = info.variableUnit;
        minText.text = info.minValue.ToString();
        maxText.text = info.maxValue.ToString();
    }

    public override void SetValue(ushort value)
    {
        this.value = value;
        inputField.text = value.ToString();

        // Position within the range: min 10, max 20 and value 25 give 1.5, so the background turns
        // red.
        float value01 = (float)(value - info.minValue) / (info.maxValue - info.minValue);

        if (value01 < 0f || value01 > 1f)
        {
            background.color = Color.red;
        }
        else
        {
            background.color = Color.white;
        }   
    }

    public override void SetInteractable(bool isInteractable)
    {
        inputField.interactable = isInteractable;
    }

    private void OnValueChanged(string text)
    {
        ushort newVal;
        // White only when the text parses to the stored value; unparseable or different text stays
        // red until it is set.
        if(ushort.TryParse(text, out newVal))
        {
            if(newVal == value)
            {
                background.color = Color.white;
                return;
            }
        }

        background.color = Color.red;        
    }

    public override void SetValueChanged()
    {
        ushort newVal;
        // Does nothing when no callback is set or the text is not a ushort.
        if (onValueChanged != null && ushort.TryParse(inputField.text, out newVal))
        {
            float value01 = (float)(newVal - info.minValue) / (info.maxValue - info.minValue);

            if(value01 < 0f || value01 > 1f)
            {
                // Out-of-range input is clamped to the nearer bound: with min 10 and max 20,
                // typing 30 gives 2.0, clamped to 1, so 20 is stored and shown.
                newVal = (ushort)(info.minValue + (Mathf.Clamp01(value01) * (info.maxValue - info.minValue)));
                inputField.text = newVal.ToString();
            }

            value = newVal;
            onValueChanged(info.tab, index, value);
            // Green marks a value that has just been sent.
            background.color = Color.green;
        }
    }
}
