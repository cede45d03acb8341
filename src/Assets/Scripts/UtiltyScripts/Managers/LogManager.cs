/*
 * Tracks open log browser windows: Initialise adds one browser per logData entry of the saved
 * editor data, AddLogBrowser takes one from the prefab pool, parents it under the UI window parent
 * and records it, RemoveLogBrowser forgets it, clears the UI focus if it held it and recycles it,
 * and GetLogBrowserSaveData returns one record per browser.
 */
using System.Collections.Generic;
using UnityEngine;

public class LogManager : MonoBehaviour
{
    public static LogManager instance;

    private List<LogBrowser> logBrowsers = new List<LogBrowser>();

    public void Initialise()
    {
        instance = this;

        EditorSaveData editorSaveData = GameSave.Create().Load<EditorSaveData>(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json");
        if (editorSaveData != null)
        {
            foreach (WindowSaveData logData in editorSaveData.logData)
            {
                AddLogBrowser().SetWindowFromData(logData);
            }
        }
    }

    public LogBrowser AddLogBrowser()
    {
        PrefabManager prefabManager = Main.instance.prefabManager;
        LogBrowser logBrowser = prefabManager.Get<LogBrowser>();
        logBrowser.transform.SetParent(GridUI.UIController.instance.windowParent, false);

        //a recycled log browser has been initialised already
        if (logBrowser.rectTransform != logBrowser.transform)
            logBrowser.Initialise(prefabManager, Main.instance.spriteManager);

        logBrowsers.Add(logBrowser);
        return logBrowser;
    }

    public void RemoveLogBrowser(LogBrowser logBrowser)
    {
        // An unlisted browser is ignored, so removing it twice recycles it only once.
        if (!logBrowsers.Remove(logBrowser))
            return;

        if (GridUI.UIController.instance.FocusWindow == logBrowser)
            GridUI.UIController.instance.FocusWindow = null;

        Main.instance.prefabManager.Recycle(logBrowser.gameObject);
    }

    public List<WindowSaveData> GetLogBrowserSaveData()
    {
        return logBrowsers.ConvertAll(logBrowser => logBrowser.GetWindowSaveData());
    }
}
