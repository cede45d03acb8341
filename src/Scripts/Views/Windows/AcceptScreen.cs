/*
 * Asks the user to accept or decline. Accepting records the choice in the versioned Editor.json
 * settings, shows the HUD, hides this screen and sets GridFlags.userHasAccepted. Declining quits
 * through MenuManager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GridUI
{
    public class AcceptScreen : GameScreen
    {
        [SerializeField]
        Button acceptButton;

        [SerializeField]
        Button declineButton;

        public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
        {
            base.Initialise(prefabManager, spriteManager);

            acceptButton.onClick.AddListener(Accept);
            declineButton.onClick.AddListener(Decline);
        }

        void Accept()
        {
            // The whole settings object is loaded, changed and saved back, so other fields in
            // Editor.json are written as they were loaded.
            GameSave gameSave = GameSave.Create();
            EditorSaveData editorSave = gameSave.Load<EditorSaveData>(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json");

            editorSave.hasAccepted = true;

            gameSave.Save(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json", editorSave);


			UIController.instance.SetActive<HudScreen>((bool)this, true);
            UIController.instance.SetActive(this, false, false);

            GridFlags.userHasAccepted = true;
        }

        void Decline()
        {
            MenuManager.instance.Quit();
        }
    }
}
