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

        /// <summary>
        /// Empty in this stub, so the field never enters editing; in TextMeshPro this call focuses
        /// the field and starts text editing.
        /// </summary>
        public void ActivateInputField()
        {
        }
    }

    public class TMP_Dropdown : DropdownBase
    {
    }
}
