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

        private List<Toggle> modeToggles = new List<Toggle>();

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

        public Toggle AddToggle(string label, UnityAction<bool> onValueChanged)
        {
            Toggle toggle = Instantiate(toggleTemplate, transform);
            toggle.name = label;
            toggle.gameObject.SetActive(true);
            toggle.SetIsOnWithoutNotify(false);
            toggle.onValueChanged.AddListener(onValueChanged);
            modeToggles.Add(toggle);
            return toggle;
        }

        public void ClearActiveButtons()
        {
            foreach (Toggle toggle in modeToggles)
            {
                toggle.SetIsOnWithoutNotify(false);
            }
        }
    }
}
