/*
 * JSON save types serialised with Unity's JsonUtility, which writes the public fields of these
 * [Serializable] classes. EditorSaveData holds editor-wide settings and lists of window, dial, log
 * and grid entries; GridSaveData carries one grid's camera view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SaveData
{
    public string Serialise() => JsonUtility.ToJson(this);
    public static string Serialise(object data) => JsonUtility.ToJson(data);
    public static T Deserialise<T>(string data) where T : SaveData => JsonUtility.FromJson<T>(data);
}

[Serializable]
public class EditorSaveData : SaveData
{
    /// <summary>
    /// Initialised so that a newly created settings object serialises with empty lists.
    /// </summary>
    public List<WindowSaveData> windowData = new List<WindowSaveData>();
    public List<WindowSaveData> dialData = new List<WindowSaveData>();
    public List<WindowSaveData> logData = new List<WindowSaveData>();
    public List<GridSaveData> gridData = new List<GridSaveData>();
    public bool labelAllPoints;
    public bool hasAccepted;
    public string commPort;
}

[Serializable]
public class WindowSaveData : SaveData
{
    public string windowName;
    public string windowData;
    public float positionX;
    public float positionY;
    public float scaleX;
    public float scaleY;
    public bool isActive;
}

[Serializable]
public class GridSaveData : SaveData
{
    public string gridName;
    public float positionX;
    public float positionY;
    public float rotationX;
    public float rotationY;
    /// <summary>
    /// Orbit radius for a 3D grid, but orthographic size for a 2D grid; likewise positionY is world
    /// Z in 3D and world Y in 2D.
    /// </summary>
    public float distance;
}
