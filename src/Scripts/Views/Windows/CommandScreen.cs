/*
 * Works as a one-line text prompt. SetCommand stores a callback and seeds and focuses the input
 * field. When editing ends, the text goes to the callback and the window closes.
 */
using System;
using UnityEngine;
using TMPro;

namespace GridUI
{
    public class CommandScreen : GameWindow
    {
        [SerializeField]
        TMP_InputField inputField;

        Action<string> callback;

        public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
        {
            base.Initialise(prefabManager, spriteManager);

            inputField.onEndEdit.AddListener(OnDataSubmitted);
        }

        /// <summary>
        /// Position and size are never restored, and the saved state always marks the window
        /// inactive, so a stored layout does not reopen it.
        /// </summary>
        public override void SetWindowFromData(WindowSaveData windowSaveData) { /*do not change pos/dims*/ }
        public override WindowSaveData GetWindowSaveData()
        {
            WindowSaveData data = base.GetWindowSaveData();
            data.isActive = false;

            return data;
        }

        public void SetCommand(Action<string> callback, string startText)
        {
            this.callback = callback;

            inputField.text = startText;
            inputField.ActivateInputField();
            inputField.Select();
        }

        /// <summary>
        /// With no callback set, the entered text is dropped but the window still closes.
        /// </summary>
        void OnDataSubmitted(string str)
        {
            if(callback != null)
                callback(str);

            OnClose();
        }
    }
}
