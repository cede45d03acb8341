/*
 * Tracks open dial windows: Initialise adds one dial per dialData entry of the saved editor data,
 * AddDial takes a dial from the prefab pool, parents it under the UI window parent and records it,
 * and RemoveDial forgets it, clears the UI focus if it held it and recycles it. CheckAlarms
 * updates every recorded dial, and GetDialSaveData returns one record per dial, in list order.
 */
using System.Collections.Generic;
using UnityEngine;

public class DialManager : MonoBehaviour
{
    public static DialManager instance;

    private List<Dial> dials = new List<Dial>();

    public void Initialise()
    {
        instance = this;

        EditorSaveData editorSaveData = GameSave.Create().Load<EditorSaveData>(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json");
        if (editorSaveData != null)
        {
            foreach (WindowSaveData dialData in editorSaveData.dialData)
            {
                AddDial().SetWindowFromData(dialData);
            }
        }
    }

    public Dial AddDial()
    {
        PrefabManager prefabManager = Main.instance.prefabManager;
        Dial dial = prefabManager.Get<Dial>();
        dial.transform.SetParent(GridUI.UIController.instance.windowParent, false);

        //a recycled dial has been initialised already
        if (dial.rectTransform != dial.transform)
            dial.Initialise(prefabManager, Main.instance.spriteManager);

        dials.Add(dial);
        return dial;
    }

    public void CheckAlarms()
    {
        foreach (Dial dial in dials)
        {
            dial.UpdateDial();
        }
    }

    public void RemoveDial(Dial dial)
    {
        // A dial not in the list is left alone, so a second removal recycles nothing.
        if (!dials.Remove(dial))
            return;

        if (GridUI.UIController.instance.FocusWindow == dial)
            GridUI.UIController.instance.FocusWindow = null;

        Main.instance.prefabManager.Recycle(dial.gameObject);
    }

    public void RemoveAllDials()
    {
        // Walks a copy because RemoveDial removes from the list being emptied.
        foreach (Dial dial in dials.ToArray())
        {
            RemoveDial(dial);
        }
    }

    public List<WindowSaveData> GetDialSaveData()
    {
        return dials.ConvertAll(dial => dial.GetWindowSaveData());
    }
}
