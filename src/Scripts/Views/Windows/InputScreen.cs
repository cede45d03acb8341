/*
 * Prompts for one line of text: SetText fills the title and info, stores a callback and focuses
 * the field, and when editing ends the callback receives the text once before the window closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace GridUI
{
	public class InputScreen
		: GameWindow
	{
		[SerializeField]
		TextMeshProUGUI titleText;

		[SerializeField]
		TextMeshProUGUI infoText;

		[SerializeField]
		TMP_InputField inputField;
		
		Action<string> callback;

		/************************************************************************/

		public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
		{
			base.Initialise(prefabManager, spriteManager);

			inputField.onEndEdit.AddListener(OnDataSubmitted);
		}

		public override WindowSaveData GetWindowSaveData()
		{
			var saveData = base.GetWindowSaveData();
			// Always saved as inactive, whatever its state when saved.
			saveData.isActive = false;
			return saveData;
		}

		public void SetText(string titleString, string infoString, Action<string> callback)
		{
			this.callback = callback;
			titleText.text = titleString;
			infoText.text = infoString;
			inputField.ActivateInputField();
			inputField.Select();
		}

		void OnDataSubmitted(string str)
		{
			Action<string> submitCallback = callback;
			// Cleared before the call, so a callback that calls SetText keeps its new callback,
			// and a later end-edit without SetText calls nothing.
			callback = null;
		
			if (submitCallback != null) submitCallback(str);

			OnClose();
		}
	}
}
