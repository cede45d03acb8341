/*
 * Tab button backed by a grouped toggle: turning it on raises onSelected with its tab id, and
 * turning it off raises nothing.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TabElement : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private Toggle toggle;
    /// <summary>
    /// Starts as a no-op so it can be invoked without a null check; Clear resets it to a no-op,
    /// dropping all subscribers.
    /// </summary>
    public event Action<string> onSelected = (a) => { };

    private string tabId;

    public void Initialise(string tabId, string tabName, ToggleGroup toggleGroup)
    {
        this.tabId = tabId;
        text.text = tabName;

        this.toggle.group = toggleGroup;

        toggle.onValueChanged.RemoveAllListeners();
        toggle.onValueChanged.AddListener(OnValueChanged);
    }

    public void Clear()
    {
        onSelected = (a) => { } ;
    }

    public void SetState(bool state)
    {
        // Setting isOn raises the toggle's onValueChanged when the state changes, so
        // SetState(true) on an unselected tab also raises onSelected.
        toggle.isOn = state;
    }

    private void OnValueChanged(bool isOn)
    {
        if(isOn)
        {
            onSelected(tabId);
        }
    }
}
