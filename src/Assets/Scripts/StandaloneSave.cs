/*
 * Places save files in a fixed subfolder of the user's application-data folder, plus the local
 * path, and writes them as JSON.
 */
using System;
using System.IO;

public class StandaloneSave : GameSave
{
    public override string GetDirectoryPath(string localpath)
    {
        var result = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SellaVio"), localpath);
        // Creates the folder on every path lookup, including during loads.
        if (!Directory.Exists(result))
        {
            Directory.CreateDirectory(result);
        }

        return result;
    }

    public override void Save(string localpath, string filename, SaveData data)
    {
        // Overwrites any existing file; write errors are not caught here.
        File.WriteAllText(GetFilePath(localpath, filename), data.Serialise());
    }
}
