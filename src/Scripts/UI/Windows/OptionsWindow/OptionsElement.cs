/*
 * Base row for editing one ECU variable: it holds the variable info, the row index and a callback,
 * and wires the set button to SetValueChanged. Subclasses override SetValue, SetInteractable and
 * SetValueChanged; the base versions do nothing.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsElement : MonoBehaviour
{
    [SerializeField] public TextMeshProUGUI nameText;
    [SerializeField] public FocusHelper focusHelper = null;
    [SerializeField] public Button setButton = null;
    [SerializeField] public Image background = null;

    protected int index;

    /// <summary>
    /// Receives the tab, row index and new value, as ShortElement calls it; Clear sets it to null.
    /// </summary>
    public Action<string, int, ushort> onValueChanged;
    protected ECUVariableInfo info;
    protected ushort value;

    public virtual void Initialise()
    {
        // Removing listeners first keeps repeated Initialise calls from stacking handlers.
        setButton.onClick.RemoveAllListeners();
        setButton.onClick.AddListener(SetValueChanged);
    }

    public virtual void SetData(ECUVariableInfo info, int index, Action<string, int, ushort> onValueChanged)
    {
        this.info = info;
        this.index = index;
        this.onValueChanged = onValueChanged;

        nameText.text = info.name;
    }

    public virtual void SetValue(ushort val)
    {
        
    }

    public virtual void SetInteractable(bool isInteractable)
    {
        
    }

    public virtual void SetValueChanged()
    {
        
    }

    public void Clear()
    {
        onValueChanged = null;
        focusHelper.Clear();
    }
}
