/*
 * Loads typed JSON save files from a directory built from a local path. Create returns the
 * StandaloneSave subclass, which supplies the real directory and the writing; this base class
 * leaves paths unchanged and writes nothing.
 */
using System.IO;
using UnityEngine;

public class GameSave
{
    public virtual string GetDirectoryPath(string localpath) => localpath;
    public string GetFilePath(string localpath, string filename) => Path.Combine(GetDirectoryPath(localpath), filename);

    public virtual void Save(string localpath, string filename, SaveData data)
    {
    }

    /// <summary>
    /// Returns null when the file is missing or when reading or parsing throws; only the exception
    /// case is logged.
    /// </summary>
    public T Load<T>(string localpath, string filename) where T : SaveData
    {
        var path = GetFilePath(localpath, filename);
        try
        {
            if (File.Exists(path))
            {
                return SaveData.Deserialise<T>(File.ReadAllText(path));
            }
        }
        catch
        {
            Debug.LogFormat("Error - Loading File {0} in {1}", filename, path);
            return null;
        }

        return null;
    }

    public static GameSave Create() => new StandaloneSave();
}
