using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GridUI
{
    //The HUD's menu: a button per action, a toggle per mode that stays on, and a grid list
    public class Menu : MonoBehaviour
    {
        [SerializeField] private Button buttonTemplate;
        [SerializeField] private Toggle toggleTemplate;
        public TMP_Dropdown gridDropdown;

        private Dictionary<Toggle, Func<bool>> modeToggles = new Dictionary<Toggle, Func<bool>>();

        public void Initialise()
        {
            buttonTemplate.gameObject.SetActive(false);
            toggleTemplate.gameObject.SetActive(false);
        }

        public void AddButton(string label, UnityAction onClick)
        {
            Button button = Instantiate(buttonTemplate, transform);
            button.name = label;
            button.gameObject.SetActive(true);
            button.onClick.AddListener(onClick);
        }

        public void AddToggle(string label, Func<bool> isModeOn, UnityAction<bool> onValueChanged)
        {
            Toggle toggle = Instantiate(toggleTemplate, transform);
            toggle.name = label;
            toggle.gameObject.SetActive(true);
            toggle.SetIsOnWithoutNotify(isModeOn());
            toggle.onValueChanged.AddListener(onValueChanged);
            modeToggles.Add(toggle, isModeOn);
        }

        //Each mode toggle shows whether its mode is on, however the mode was changed
        public void ClearActiveButtons()
        {
            foreach (KeyValuePair<Toggle, Func<bool>> modeToggle in modeToggles)
            {
                modeToggle.Key.SetIsOnWithoutNotify(modeToggle.Value());
            }
        }
    }
}
