/*
 * Lets the user pick the ECU serial port and request an EEPROM write. The dropdown lists "Auto
 * Find" at index 0, followed by the system port names, so dropdown index = port index + 1. The
 * chosen port is passed to Glue.SetComPort and persisted as commPort in the versioned Editor.json,
 * where an empty string means Auto Find. Restoring a saved layout sets the position and the port
 * selection but not the size.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.IO.Ports;
using System.Collections.Generic;

namespace GridUI
{
    public class CommsScreen : GameWindow
    {
        [SerializeField]
        TMP_Dropdown comDropdown;

        [SerializeField]
        TextMeshProUGUI comInfoText;

        [SerializeField]
        Button setEepRomButton;

        string portId;

        public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
        {
            base.Initialise(prefabManager, spriteManager);

            setEepRomButton.onClick.AddListener(SetEepRomRequest);

            List<string> options = new List<string>();
            options.Add("Auto Find");
            options.AddRange(SerialPort.GetPortNames());

            comDropdown.ClearOptions();
            comDropdown.AddOptions(options);

            EditorSaveData editorSave = GameSave.Create().Load<EditorSaveData>(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json");

            comInfoText.text = string.Empty;

            // A saved port that is no longer present gives IndexOf −1, so +1 selects 0 (Auto
            // Find). With ports {COM1, COM3} and COM3 saved, the dropdown gets 2. This runs before
            // the listener is added, so the initial selection is not saved back.
            if (!string.IsNullOrEmpty(editorSave.commPort))
            {
                string[] ports = SerialPort.GetPortNames();
                comDropdown.value = System.Array.IndexOf(ports, editorSave.commPort) + 1;
            }
            else
            {
				string[] ports = SerialPort.GetPortNames();
                comDropdown.value = 0;
            }

            // Register an event when the value of the dropdown has changed
            comDropdown.onValueChanged.AddListener(ComPortSelected);
        }

        /// <summary>
        /// Restores only the position, clamped so that a window of minimum size stays inside the
        /// canvas; the saved size is ignored. For example, a saved x of 0.9 on a canvas 1000 wide
        /// with minWidth 200 gives 0.9 + 0.2 &gt; 1, so x becomes 0.8, or 800 units.
        /// </summary>
        public override void SetWindowFromData(WindowSaveData windowSaveData) 
        {
            RectTransform canvas = UIController.instance.canvasTransform;
            float normalizedMinWidth = minWidth / canvas.sizeDelta.x;
            float normalizedMinHeight = minHeight / canvas.sizeDelta.y;

            float posX = Mathf.Clamp01(windowSaveData.positionX);
            float posY = Mathf.Clamp01(-windowSaveData.positionY);

            if ((posX + normalizedMinWidth) > 1)
                posX = 1 - normalizedMinWidth;

            if ((posY + normalizedMinHeight) > 1)
                posY = 1 - normalizedMinHeight;

            rectTransform.localPosition = new Vector3(posX * canvas.sizeDelta.x, -posY * canvas.sizeDelta.y, 0);


            EditorSaveData editorSave = GameSave.Create().Load<EditorSaveData>(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json");

            portId = editorSave.commPort;


            List<string> ports = new List<string>(SerialPort.GetPortNames());

            // An empty saved port, or one not in the current list, leaves the dropdown as
            // Initialise set it.
            if( !string.IsNullOrEmpty(portId))
            {
                int portIndex = ports.IndexOf(portId);
                if (portIndex != -1)
                {
                    // Detaching the listener stops the restore from calling ComPortSelected and
                    // saving the same value back.
                    comDropdown.onValueChanged.RemoveListener(ComPortSelected);
                    comDropdown.value = portIndex + 1;
                    comDropdown.onValueChanged.AddListener(ComPortSelected);
                }

	        }
        }

        void ComPortSelected(int index)
        {
            GameSave gameSave = GameSave.Create();
            EditorSaveData editorSave = gameSave.Load<EditorSaveData>(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json");

            // Index 0 is Auto Find, stored as an empty string. Any other index stores its option
            // text, which is the port name.
            if (index == 0)
            {
                editorSave.commPort = string.Empty;
            }
            else
            {
                editorSave.commPort = comDropdown.options[index].text;
            }

            // The new port takes effect through Glue at once and is also persisted, so Initialise
            // selects it again next time.
            Glue.SetComPort(editorSave.commPort);
            gameSave.Save(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json", editorSave);
        }

        // When the "requestSetEEPROM" button is pressed, save the EEPROM
        void SetEepRomRequest()
        {
            VelroTroManager.instance.SaveConfigToEEPROM();
        }
    }
}
