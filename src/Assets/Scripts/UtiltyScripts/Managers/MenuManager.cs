/*
 * Builds the HUD tab menu: buttons that open screens or add dials and log browsers, mode toggles,
 * and a grid dropdown. Each frame, Update keeps the dropdown in line with GridManager's grids and
 * resets every toggle to its flag. The label flag and the layout of windows, dials, log browsers
 * and grid cameras are saved in Editor.json under Config/ and the tuner version. A save is written
 * only when that file already loads. Update relies on menu being set in Initialise.
 */
using System.Collections.Generic;
using GridUI;
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Set only by Initialise, so it is null until that runs.
    /// </summary>
    public static MenuManager instance;

    private Menu menu;

    public void Initialise()
    {
        instance = this;
        menu = UIController.instance.Get<HudScreen>().tabMenu;
        menu.Initialise();

        menu.AddButton("Comms", () => UIController.instance.SetActive<CommsScreen>(true));
        menu.AddButton("Variables", () => UIController.instance.SetActive<VariablesScreen>(true));
        menu.AddButton("Summary", () => UIController.instance.SetActive<SummaryScreen>(true));
        menu.AddButton("Fault Summary", () => UIController.instance.SetActive<FaultSummaryScreen>(true));
        menu.AddButton("Scatter Graph", () => UIController.instance.SetActive<ScatterGraphScreen>(true));
        menu.AddButton("Ortho View", () => UIController.instance.SetActive<OrthoViewScreen>(true));
        menu.AddButton("About", () => UIController.instance.SetActive<AboutScreen>(true));
        menu.AddButton("Log Screen", () => UIController.instance.SetActive<LogScreen>(true));
        menu.AddButton("Load File", () => UIController.instance.SetActive<FileBrowserScreen>(true).SetState(true));
        menu.AddButton("Save File", () => UIController.instance.SetActive<FileBrowserScreen>(true).SetState(false));
        menu.AddButton("New Dial", () => DialManager.instance.AddDial().Init(0, true));
        menu.AddButton("New Log Browser", () => LogManager.instance.AddLogBrowser().Init());
        menu.AddToggle("Axis Mode", () => GridFlags.gridManipMode, isOn =>
        {
            // Update resets toggles without notifying, so this listener runs only on a user click;
            // the check skips a call when the mode already matches.
            if (isOn != GridFlags.gridManipMode)
                GridManager.instance.SetGridManipMode(isOn);
        });
        menu.AddToggle("Label All Points", () => GridFlags.labelAllPoints, isOn =>
        {
            // SetLabelAllPoints flips the flag rather than setting it, so it must run only when
            // the toggle disagrees, or a matching click would turn the mode the wrong way.
            if (isOn != GridFlags.labelAllPoints)
                SetLabelAllPoints();
        });
        menu.AddToggle("Auto Select", () => GridFlags.autoSelectMode, isOn => GridFlags.autoSelectMode = isOn);
        menu.AddButton("Security Key", () => UIController.instance.SetActive<InputScreen>(true).SetText("Security Key", "Enter the ECU security key", SetSecurityKey));
        menu.AddButton("Quit", Quit);
        // The selected dropdown index goes straight to SetGrid, so option order must match
        // GridManager.grids.
        menu.gridDropdown.onValueChanged.AddListener(GridManager.instance.SetGrid);

        // A null load means there is no saved layout, and windows keep their defaults.
        EditorSaveData editorSaveData = GameSave.Create().Load<EditorSaveData>(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json");
        if (editorSaveData != null)
        {
            UIController.instance.SetWindowsFromData(editorSaveData.windowData);
        }
    }

    void Update()
    {
        //one grid entry per loaded grid, the shown one chosen; each mode toggle shows its mode
        List<GridData> grids = GridManager.instance.grids;
        // Rebuilds only when the count or a name differs: three options for three grids with the
        // same names are left alone, but renaming grid 1 rebuilds the list.
        bool namesChanged = menu.gridDropdown.options.Count != grids.Count;
        for (int i = 0; !namesChanged && i < grids.Count; i++)
            namesChanged = menu.gridDropdown.options[i].text != grids[i].gridName;
        if (namesChanged)
        {
            menu.gridDropdown.ClearOptions();
            menu.gridDropdown.AddOptions(grids.ConvertAll(grid => grid.gridName));
        }
        // Without notify, so SetGrid is not called again every frame.
        menu.gridDropdown.SetValueWithoutNotify(GridManager.instance.currentIndex);
        menu.ClearActiveButtons();
    }

    void SetSecurityKey(string key)
    {
        uint velrotroKey;
        // Input that is not a whole number in uint range, such as "-1" or "abc", leaves the
        // current key unchanged.
        if (uint.TryParse(key, out velrotroKey))
            VelroTroManager.instance.velrotroKey = velrotroKey;
    }

    public void SetLabelAllPoints()
    {
        GridFlags.labelAllPoints = !GridFlags.labelAllPoints;
        GridManager.instance.LabelAllPoints(GridFlags.labelAllPoints);

        // Other saved fields are kept because the file is loaded, changed and saved back; if it
        // does not load, nothing is written.
        GameSave gameSave = GameSave.Create();
        EditorSaveData editorSaveData = gameSave.Load<EditorSaveData>(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json");
        if (editorSaveData == null)
            return;
        editorSaveData.labelAllPoints = GridFlags.labelAllPoints;
        gameSave.Save(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json", editorSaveData);
    }

    public void ClearActiveButtons()
    {
        menu.ClearActiveButtons();
    }

    public void Quit()
    {
        Application.Quit();
    }

    //The layout of windows, dials, log browsers and grid cameras, restored on the next start
    void OnApplicationQuit()
    {
        GameSave gameSave = GameSave.Create();
        EditorSaveData editorSaveData = gameSave.Load<EditorSaveData>(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json");
        if (editorSaveData == null)
            return;

        // The same load-change-save pattern keeps labelAllPoints and any other saved fields.
        editorSaveData.windowData = UIController.instance.GetWindowSaveData();
        editorSaveData.dialData = DialManager.instance.GetDialSaveData();
        editorSaveData.logData = LogManager.instance.GetLogBrowserSaveData();
        //each grid's camera as it was left, the shown one's as it is now
        GridManager grids = GridManager.instance;
        editorSaveData.gridData = grids.GetGridCameraSaveData();
        // A currentIndex of -1 means no grid is shown, so every entry stays as
        // GetGridCameraSaveData returned it.
        if (grids.currentIndex >= 0)
        {
            // The saved entry's name is reused, and the shown grid's live camera replaces it,
            // saved as 2D or 3D according to the grid.
            string gridName = editorSaveData.gridData[grids.currentIndex].gridName;
            editorSaveData.gridData[grids.currentIndex] = grids.IsGrid2D() ? CameraController.instance.Save2DCamera(gridName) : CameraController.instance.Save3DCamera(gridName);
        }
        gameSave.Save(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json", editorSaveData);
    }
}
