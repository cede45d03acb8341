// Stand-in for TextMeshPro's TMPro.TMP_Text/TextMeshProUGUI/TMP_InputField/TMP_Dropdown: widgets keep state and fire their events
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        private string value = "";

        public string text
        {
            get => value;
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    PlayerLoop.TextChanged(this, value);
                }
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        private string value = "";

        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();

        public string text
        {
            get => value;
            set
            {
                value = value ?? "";
                if (this.value != value)
                {
                    this.value = value;
                    PlayerLoop.TextChanged(this, value);
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void ActivateInputField()
        {
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
        }

        private int selected;

        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public int value
        {
            get => selected;
            set
            {
                int v = Mathf.Clamp(value, 0, options.Count - 1);
                if (options.Count > 0 && v != selected)
                {
                    selected = v;
                    onValueChanged.Invoke(v);
                }
            }
        }

        public void SetValueWithoutNotify(int input)
        {
            selected = options.Count == 0 ? 0 : Mathf.Clamp(input, 0, options.Count - 1);
        }

        public void ClearOptions()
        {
            options.Clear();
            selected = 0;
        }

        public void AddOptions(List<string> names)
        {
            foreach (string n in names)
            {
                options.Add(new OptionData { text = n });
            }
        }
    }
}
