using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

//Starts the program as the player does, in a fresh program folder and HOME, and runs its frames
public sealed class Tuner : IDisposable
{
    public readonly string folder;
    public Main main;
    public string output = "";
    Process ecu;

    public Tuner()
    {
        folder = Path.Combine(Path.GetTempPath(), "tuner-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "eeprom"));
        Directory.CreateDirectory(Path.Combine(folder, ".config"));
        Environment.SetEnvironmentVariable("HOME", folder);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        Directory.SetCurrentDirectory(folder);

        //the tuner opens \\.\ + the port name, a path under the program's folder on Linux (see stubs/with-ecu.sh)
        Directory.CreateDirectory(Path.Combine(folder, @"\\.\"));
        Directory.CreateSymbolicLink(Path.Combine(folder, @"\\.\", "dev"), "/dev");
    }

    public static string EditorJsonPath(string home)
    {
        return Path.Combine(home, ".config", "SellaVio", "Config", GridFlags.TunerVersion, "Editor.json");
    }

    public string EditorJson => File.ReadAllText(EditorJsonPath(folder));

    //Loads the scene as the player does; the static state of an earlier start is gone, as in a new process
    public Main Start()
    {
        PlayerLoop.Reset();
        foreach (Type type in new[] { typeof(Glue), typeof(GridFlags), typeof(CameraController) })
            type.TypeInitializer.Invoke(null, null);
        PlayerLoop.onTextChanged += (text, value) => output += Commands.PathOf(text.transform) + ": " + value + "\n";
        main = TunerScene.Load();
        Frames(2);
        return main;
    }

    public void Accept()
    {
        Do("click GridUI.AcceptScreen/acceptButton");
        Frames(1);
    }

    public string Do(string command)
    {
        return Commands.Run(command);
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.Frame();
            Thread.Sleep(16);
        }
    }

    //Runs frames until the condition holds; false when it never does within the time
    public bool Until(Func<bool> condition, float seconds = 20f)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
                return false;
            Frames(1);
        }
        return true;
    }

    public void Quit()
    {
        PlayerLoop.Quit();
    }

    //Starts the ECU stand-in on the port stubs/with-ecu.sh made (the tests run under it)
    public void StartEcu(string options = "")
    {
        string eeprom = Path.Combine(folder, "ecu.eeprom");
        ecu = Process.Start(new ProcessStartInfo("dotnet", "\"" + Environment.GetEnvironmentVariable("ECU_DLL") + "\" \"" + Environment.GetEnvironmentVariable("ECU_TTY") + "\" --eeprom \"" + eeprom + "\" " + options)
        {
            RedirectStandardError = true,
            RedirectStandardOutput = true
        });
    }

    public void StopEcu()
    {
        if (ecu != null && !ecu.HasExited)
        {
            ecu.Kill();
            ecu.WaitForExit();
        }
    }

    public void Dispose()
    {
        Quit();
        StopEcu();
        PlayerLoop.Reset();
    }
}
