/*
 * List row for one save file: SetData stores the file name and a callback and shows the name, and
 * a button click passes the name to the callback, doing nothing when none is set.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SaveElement : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public Button button;

    private string fileName;
    private Action<string> onSaveSelected;

    public void Initialise()
    {
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(OnSelected);
    }

    public void SetData(string fileName, Action<string> onSaveSelected)
    {
        this.fileName = fileName;
        this.onSaveSelected = onSaveSelected;

        nameText.text = fileName;
    }

    private void OnSelected()
    {
        if(onSaveSelected != null)
        {
            onSaveSelected(fileName);
        }
    }
}
