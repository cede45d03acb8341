using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

//Starts the program as the player does, in a fresh program folder and HOME, and runs its frames
public sealed class Tuner : IDisposable
{
    /// <summary>
    /// Unique per instance through a new GUID, so no test sees files another left behind.
    /// </summary>
    public readonly string folder;
    public Main main;
    public string output = "";
    public string ecuOutput = "";
    public readonly string ecuEeprom;
    Process ecu;

    //The program's static state as a new process has it: flags and the events that each start subscribes to
    static readonly Dictionary<FieldInfo, object> staticState = new Dictionary<FieldInfo, object>();

    /// <summary>
    /// Runs before any start, so the captured values are those a new process has. Delegates are
    /// immutable, so later subscriptions do not alter what is kept here.
    /// </summary>
    static Tuner()
    {
        foreach (Type type in new[] { typeof(Glue), typeof(GridFlags), typeof(CameraController) })
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                staticState[field] = field.GetValue(null);
    }

    public Tuner()
    {
        folder = Path.Combine(Path.GetTempPath(), "tuner-test-" + Guid.NewGuid().ToString("N"));
        ecuEeprom = Path.Combine(folder, "ecu.eeprom");
        Directory.CreateDirectory(Path.Combine(folder, "eeprom"));
        Directory.CreateDirectory(Path.Combine(folder, ".config"));
        // HOME, the current directory and the static fields belong to the whole process, which is
        // why test parallelisation is turned off.
        Environment.SetEnvironmentVariable("HOME", folder);
        // Cleared so that only HOME decides where the config goes, under HOME/.config as
        // EditorJsonPath expects.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        // Relative paths such as 3DTunerConfig.xml and the auto saves then land in the test
        // folder.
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
        foreach (KeyValuePair<FieldInfo, object> field in staticState)
            field.Key.SetValue(null, field.Value);
        // output is never cleared, so text from an earlier start in the same Tuner still matches
        // later Contains checks.
        PlayerLoop.onTextChanged += (text, value) => output += Commands.PathOf(text.transform) + ": " + value + "\n";
        main = TunerScene.Load();
        // Callers assert on the first screens right after this, so they must be shown within these
        // two frames.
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
            // About 60 frames a second of wall time, so fades and the program's threads move on
            // between frames.
            Thread.Sleep(16);
        }
    }

    //Runs frames until the condition holds; false when it never does within the time
    public bool Until(Func<bool> condition, float seconds = 20f)
    {
        Stopwatch clock = Stopwatch.StartNew();
        // The condition is checked before any frame, so one that already holds costs none; the
        // limit is wall time, not Time.time.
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

    //Starts the ECU stand-in on the port stubs/with-ecu.sh made (the tests run under it); what it prints is ecuOutput
    public void StartEcu(string options = "")
    {
        ecu = new Process();
        ecu.StartInfo = new ProcessStartInfo("dotnet", "\"" + Environment.GetEnvironmentVariable("ECU_DLL") + "\" \"" + Environment.GetEnvironmentVariable("ECU_TTY") + "\" --eeprom \"" + ecuEeprom + "\" " + options)
        {
            RedirectStandardOutput = true
        };
        ecu.OutputDataReceived += (sender, line) =>
        {
            // Lines arrive on another thread. At end of stream Data is null and only a newline is
            // added.
            lock (this)
                ecuOutput += line.Data + "\n";
        };
        ecu.Start();
        ecu.BeginOutputReadLine();
        Assert.True(Until(() => ecuOutput.Contains("ECU: firmware"), 10), "the ECU did not start");
    }

    public void StopEcu()
    {
        if (ecu != null && !ecu.HasExited)
        {
            ecu.Kill();
            // Waiting for the exit means the eeprom file is read only after the process has ended.
            // A no-op when no ECU runs.
            ecu.WaitForExit();
        }
    }

    //As the process would end: the ECU search threads that outlive the quit are waited for, so that none reads the
    //next test's port
    public void Dispose()
    {
        Quit();
        StopEcu();
        if (main != null)
        {
            // searchThreads is private, hence the reflection; each thread is given up to 10 s.
            List<Thread> searchThreads = (List<Thread>)typeof(VelroTroManager).GetField("searchThreads", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main.velrotroManager);
            if (searchThreads != null)
                foreach (Thread thread in searchThreads)
                    thread.Join(10000);
        }
        PlayerLoop.Reset();
    }
}
