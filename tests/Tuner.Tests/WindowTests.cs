/*
 * Drives the running tuner through its windows the way a player would, using the Tuner harness and
 * text commands (click, choose, type, toggle, key, show), and checks what each window shows.
 * Helpers read widget text and colours by path, patch fields of an ECU config image at their
 * marshalled offsets, and walk the file browser. Several tests take the test ECU process's own
 * config, change it, write it to the eeprom folder and load it. Each test owns one Tuner in a
 * using block, so the ECU process and search threads are stopped when the test ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using GridUI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

public class WindowTests
{
    /// <summary>
    /// Reads the text at a command path from a TMP label, else a TMP input field, else a legacy
    /// Text; the assert names the path when no object is found.
    /// </summary>
    static string Text(string path)
    {
        GameObject go = Commands.Find(path);
        Assert.True(go != null, "not found: " + path);
        // If the object has none of the three components, the last GetComponent yields null and
        // reading its text throws.
        return go.GetComponent<TMP_Text>() != null ? go.GetComponent<TMP_Text>().text : go.GetComponent<TMP_InputField>() != null ? go.GetComponent<TMP_InputField>().text : go.GetComponent<Text>().text;
    }

    /// <summary>
    /// Returns the colour of the Graphic at a path; unlike Text, it does not check first that the
    /// object exists.
    /// </summary>
    static Color Colour(string path)
    {
        return Commands.Find(path).GetComponent<Graphic>().color;
    }

    /// <summary>
    /// Returns the TMP text of the first direct child with this name, searching no deeper; when no
    /// child matches, it throws an ArgumentException that carries the name.
    /// </summary>
    static string ChildText(Transform parent, string child)
    {
        for (int i = 0; i < parent.childCount; i++)
            if (parent.GetChild(i).name == child)
                return parent.GetChild(i).GetComponent<TMP_Text>().text;
        throw new ArgumentException(child);
    }

    /// <summary>
    /// Lists the direct children lazily, so callers that index or count rows take a ToList snapshot
    /// first.
    /// </summary>
    static IEnumerable<Transform> Children(string path)
    {
        Transform parent = Commands.Find(path).transform;
        return Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i));
    }

    //A config as the ECU stand-in makes it, with a change
    static byte[] EcuConfig(Tuner tuner, Action<byte[]> change = null)
    {
        // StartEcu returns once the ECU process prints its firmware line, and stopping it right
        // away leaves only its EEPROM file, which is read here.
        tuner.StartEcu();
        tuner.StopEcu();
        byte[] config = File.ReadAllBytes(tuner.ecuEeprom);
        // With no change given, the ECU's config is returned as it is.
        change?.Invoke(config);
        return config;
    }

    static void SetShort(byte[] config, string field, int index, int value)
    {
        // Writes the value as a 16-bit word at the field's byte offset in
        // ConfigurationDataLayout_005 plus 2 bytes per index, so index k lands at offset + 2k. The
        // ushort cast wraps values above 65535, and the bytes follow the machine order that
        // BitConverter uses.
        BitConverter.GetBytes((ushort)value).CopyTo(config, (int)Marshal.OffsetOf(typeof(ConfigurationDataLayout_005), field) + 2 * index);
    }

    /// <summary>
    /// This is the byte offset of the teeth count, where SetShort writes it: the ECUOptions offset
    /// plus two bytes per option index. The ECU's RAM-write log and the interface's EEPROM copy are
    /// checked at this offset.
    /// </summary>
    static int TeethOffset => (int)Marshal.OffsetOf(typeof(ConfigurationDataLayout_005), "ECUOptions") + 2 * (int)VelroTroVariableType.ENG_NUM_TEETH;

    static void WriteConfig(Tuner tuner, string name, byte[] config)
    {
        // The eeprom folder is the one the Tuner constructor creates, and the file browser's list
        // is expected to show what is written there.
        File.WriteAllBytes(Path.Combine(tuner.folder, "eeprom", name), config);
    }

    //Load File: the file type, then the file's element in the list (or its name typed), then Load
    static void LoadFile(Tuner tuner, string fileType, string name, bool typed = false)
    {
        tuner.Do("click tabMenu/Load File");
        // choose returns an empty string when the option was set, so any other reply fails the
        // step here.
        Assert.Equal("", tuner.Do("choose GridUI.FileBrowserScreen/fileTypeDropdown " + fileType));
        if (typed)
            tuner.Do("type GridUI.FileBrowserScreen/inputField " + name);
        else
        {
            Transform list = Commands.Find("GridUI.FileBrowserScreen/variableParent").transform;
            // Single fails the test unless exactly one listed element carries the name, so a
            // duplicate or an absent file stops here instead of loading something else.
            SaveElement element = Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).GetComponent<SaveElement>()).Single(e => e.nameText.text == name);
            element.button.onClick.Invoke();
            // Picking a list element is expected to copy its name into the input field before Load
            // is pressed.
            Assert.Equal(name, Text("GridUI.FileBrowserScreen/inputField"));
        }
        Assert.Equal("Load", Text("GridUI.FileBrowserScreen/buttonText"));
        tuner.Do("click GridUI.FileBrowserScreen/acceptButton");
        tuner.Frames(1);
        // The browser closes on the next frame even for the refused layout and for the typed name
        // with no file; the resulting messages are checked by the caller.
        Assert.False(Commands.Find("GridUI.FileBrowserScreen").activeSelf);
    }

    static void SaveFile(Tuner tuner, string fileType, string name)
    {
        tuner.Do("click tabMenu/Save File");
        Assert.Equal("", tuner.Do("choose GridUI.FileBrowserScreen/fileTypeDropdown " + fileType));
        // Save mode labels the accept button Save; unlike LoadFile, this helper does not check
        // that the browser closes.
        Assert.Equal("Save", Text("GridUI.FileBrowserScreen/buttonText"));
        tuner.Do("type GridUI.FileBrowserScreen/inputField " + name);
        tuner.Do("click GridUI.FileBrowserScreen/acceptButton");
        tuner.Frames(1);
    }

    static string Grids()
    {
        // Describes each grid as name:data|x steps|z steps, one line per grid, with an empty z
        // part where zStepArrayRaw is null. Two descriptions match only when names, order and raw
        // values all match.
        return string.Join("\n", GridManager.instance.grids.Select(g => g.gridName + ":" + string.Join(",", g.dataPointsRaw) + "|" + string.Join(",", g.xStepArrayRaw) + "|" + string.Join(",", g.zStepArrayRaw ?? new int[0])));
    }

    [Fact]
    public void ConfigFilesLoadOfflineAndBadOnesAreRefusedWithTheirMessages()
    {
        using (Tuner tuner = new Tuner())
        {
            // The ECU's own config with the teeth count set to 130, a value that later checks read
            // back.
            byte[] config = EcuConfig(tuner, c => SetShort(c, "ECUOptions", (int)VelroTroVariableType.ENG_NUM_TEETH, 130));
            WriteConfig(tuner, "teeth.augee", config);
            // The same array is changed again after teeth.augee is written, so old.augee carries
            // both the 130 teeth and layout version 6.
            SetShort(config, "configDataLayoutVersion", 0, 6);
            WriteConfig(tuner, "old.augee", config);
            Main main = tuner.Start();
            tuner.Accept();
            // Offline and before any load, there are no grids at all.
            Assert.Empty(GridManager.instance.grids);

            LoadFile(tuner, "AUGEE", "teeth.augee");
            // Loading the file alone gives 22 grids and an active grid, and the teeth count reads
            // back through the manager's ECU variables.
            Assert.Equal(22, GridManager.instance.grids.Count);
            Assert.True(GridManager.instance.IsGridActive());
            Assert.Equal(130, main.velrotroManager.GetECUVariableValues()[(int)VelroTroVariableType.ENG_NUM_TEETH]);
            Assert.Equal("AugEE config loaded.", Text("GridUI.MessageScreen/messageText"));

            //another layout: refused with a message to confirm, which waits for the first message to fade; the
            //loaded config stays
            LoadFile(tuner, "AUGEE", "old.augee");
            string refused = "The version of this config file does not match this 3D Tuner version. Contact Contoso Engineering for support.";
            CanvasGroup canvasGroup = Commands.Find("GridUI.MessageScreen/canvasGroup").GetComponent<CanvasGroup>();
            // Until polls for up to 5 s for the alpha to drop below 1; at that point the first
            // message is still the one showing.
            Assert.True(tuner.Until(() => canvasGroup.alpha < 1f, 5));
            Assert.Equal("AugEE config loaded.", Text("GridUI.MessageScreen/messageText"));
            // The failure text of this assert is the program's text log, which shows which
            // messages did appear.
            Assert.True(tuner.Until(() => Text("GridUI.MessageScreen/messageText") == refused, 3), tuner.output);
            Assert.Equal(1f, canvasGroup.alpha);
            Assert.Equal("OK", Text("GridUI.MessageScreen/button1Text"));
            Assert.True(Commands.Find("GridUI.MessageScreen/button1").activeSelf);
            Assert.False(Commands.Find("GridUI.MessageScreen/button2").activeSelf);
            // After the refusal, both the teeth count and the active layout version 7 stay as they
            // were.
            Assert.Equal(130, main.velrotroManager.GetECUVariableValues()[(int)VelroTroVariableType.ENG_NUM_TEETH]);
            Assert.Equal(7, main.velrotroManager.velroTroConfigDataHandler.GetActiveLayoutVersion());
            // The OK click dismisses the refusal before the next load.
            tuner.Do("click GridUI.MessageScreen/button1");

            //a file that is not there is named
            LoadFile(tuner, "AUGML", "gone.augml", typed: true);
            // The typed path skips the list, so a name with no file behind it reaches the loader,
            // and its failure message names the file.
            Assert.True(tuner.Until(() => tuner.output.Contains("messageText: Failed to load config from disk: gone.augml"), 8), tuner.output);
        }
    }

    [Fact]
    public void AConfigFileLoadedWhileConnectedIsSentToTheEcuUnlessItsLayoutDiffers()
    {
        using (Tuner tuner = new Tuner())
        {
            // Connect leaves exactly one automatic save of the config received from the ECU;
            // Single fails if there are none or several.
            Main main = EcuTests.Connect(tuner);
            byte[] received = File.ReadAllBytes(Directory.GetFiles(tuner.folder, "*Auto Save *.augee").Single());
            // Clones keep the files apart: teeth differs from the received config only in the
            // teeth count, and old adds layout 6 and 124 teeth.
            byte[] teeth = (byte[])received.Clone();
            SetShort(teeth, "ECUOptions", (int)VelroTroVariableType.ENG_NUM_TEETH, 130);
            WriteConfig(tuner, "teeth.augee", teeth);
            byte[] old = (byte[])teeth.Clone();
            SetShort(old, "configDataLayoutVersion", 0, 6);
            // 124 marks old.augee, so the check after its load can tell whether anything from it
            // reached the ECU variables.
            SetShort(old, "ECUOptions", (int)VelroTroVariableType.ENG_NUM_TEETH, 124);
            WriteConfig(tuner, "old.augee", old);

            LoadFile(tuner, "AUGEE", "old.augee");
            // While connected, a layout mismatch is refused with this message instead of the
            // offline one.
            Assert.True(tuner.Until(() => tuner.output.Contains("messageText: Config file layout does not match ECU firmware so cannot be loaded."), 20), tuner.output);
            Assert.NotEqual(124, main.velrotroManager.GetECUVariableValues()[(int)VelroTroVariableType.ENG_NUM_TEETH]);

            LoadFile(tuner, "AUGEE", "teeth.augee");
            // The ECU process is expected to log a single one-byte RAM write at the teeth offset,
            // so only the changed part of the config is sent.
            Assert.True(tuner.Until(() => tuner.ecuOutput.Contains("ECU: RAM write of 1 bytes at " + TeethOffset), 20), tuner.ecuOutput);
            Assert.Equal(130, main.velrotroManager.GetECUVariableValues()[(int)VelroTroVariableType.ENG_NUM_TEETH]);
            Assert.True(tuner.Until(() => tuner.output.Contains("messageText: Disk config loaded to VelroTro"), 20), tuner.output);
            // Once the load is reported, the interface's EEPROM copy holds 130 at the same offset.
            Assert.Equal(130, BitConverter.ToUInt16(main.velrotroManager.velroTroInterface.eeprom, TeethOffset));
        }
    }

    [Fact]
    public void SavedConfigFilesGetNewNamesAndLoadBackToTheSameGrids()
    {
        using (Tuner tuner = new Tuner())
        {
            EcuTests.Connect(tuner);
            // The grids built from the ECU's config are recorded for comparison after each reload.
            string grids = Grids();
            string eeprom = Path.Combine(tuner.folder, "eeprom");

            SaveFile(tuner, "AUGEE", "mine");
            // A second save under a name already taken is expected to create mine(0).augee instead
            // of overwriting mine.augee.
            SaveFile(tuner, "AUGEE", "mine");
            SaveFile(tuner, "AUGML", "mine");
            // Ordinal order puts mine(0).augee first, because '(' is 0x28 and sorts before '.' at
            // 0x2E.
            Assert.Equal(new[] { "mine(0).augee", "mine.augee", "mine.augml" }, Directory.GetFiles(eeprom).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // The saved AugEE bytes equal the automatic save of the received config, so saving
            // leaves the image unchanged.
            Assert.Equal(File.ReadAllBytes(Directory.GetFiles(tuner.folder, "*Auto Save *.augee").Single()), File.ReadAllBytes(Path.Combine(eeprom, "mine(0).augee")));
            // The AugML file is XML text with a ConfigData element.
            Assert.Contains("<ConfigData", File.ReadAllText(Path.Combine(eeprom, "mine.augml")));

            //offline, each file gives the grids back
            tuner.StopEcu();
            // Quit then Start gives a fresh program with no ECU, so the grids can only come from
            // the loaded file. No Accept is needed because the first start stored it.
            tuner.Quit();
            tuner.Start();
            LoadFile(tuner, "AUGML", "mine.augml");
            Assert.Equal(grids, Grids());
            tuner.Quit();
            tuner.Start();
            LoadFile(tuner, "AUGEE", "mine(0).augee");
            Assert.Equal(grids, Grids());
        }
    }

    [Fact]
    public void ADialShowsItsStreamAndFlashesOutsideItsAlarm()
    {
        using (Tuner tuner = new Tuner())
        {
            DynoTests.StartWithDyno(tuner);
            tuner.Do("click tabMenu/New Dial");
            Assert.True(Commands.Find("Canvas/Windows/Dial").activeSelf);
            Assert.Equal("", tuner.Do("choose Dial/dialSelectDropdown Dyno Speed"));
            tuner.Frames(1);
            // Before any sample, the dial shows No Data.
            Assert.Equal("No Data", Text("Dial/valueText"));

            // Send feeds JSON packets whose ES key drives Dyno Speed and EL drives Dyno Load, as
            // the values shown in these tests bear out.
            DynoTests.Send(tuner, "{\"ES\": 1000}");
            tuner.Frames(1);
            Assert.Equal("1000 RPM", Text("Dial/valueText"));
            // With dynamic min/max on, the first sample sets the min to 1000.0; after 1200
            // arrives, only the max moves.
            Assert.Equal("1000.0 RPM", Text("Dial/minText"));
            DynoTests.Send(tuner, "{\"ES\": 1200}");
            tuner.Frames(1);
            Assert.Equal("1200 RPM", Text("Dial/valueText"));
            Assert.Equal("1000.0 RPM", Text("Dial/minText"));
            Assert.Equal("1200.0 RPM", Text("Dial/maxText"));
            // Two samples give two points on the stream line.
            Assert.Equal(2, Commands.Find("Dial/streamLine").GetComponent<UILineRenderer>().Points.Length);
            tuner.Do("toggle Dial/dynamicMinMaxToggle off");
            tuner.Frames(1);
            // With dynamic min/max off, the dial falls back to a fixed range of 0–5000 RPM.
            Assert.Equal("0.0 RPM", Text("Dial/minText"));
            Assert.Equal("5000.0 RPM", Text("Dial/maxText"));

            //an alarm from 1500 to 3000 RPM: 1200 is outside it, and the warning flashes frame by frame
            tuner.Do("toggle Dial/alarmToggle on");
            Assert.True(Commands.Find("Dial/alarmParent").activeSelf);
            tuner.Do("type Dial/minInputField 1500");
            // An edited limit shows red until Set is clicked, which turns both fields green.
            Assert.Equal(Color.red, Colour("Dial/minBackground"));
            tuner.Do("type Dial/maxInputField 3000");
            tuner.Do("click Dial/setButton");
            Assert.Equal(Color.green, Colour("Dial/minBackground"));
            Assert.Equal(Color.green, Colour("Dial/maxBackground"));
            // Over ten frames, the warning is never white and takes more than five distinct
            // colours, so it changes every frame while 1200 RPM sits below the 1500 floor.
            List<Color> colours = new List<Color>();
            for (int i = 0; i < 10; i++)
            {
                tuner.Frames(1);
                colours.Add(Colour("Dial/warningImage"));
            }
            Assert.DoesNotContain(Color.white, colours);
            Assert.True(colours.Distinct().Count() > 5);

            DynoTests.Send(tuner, "{\"ES\": 2000}");
            tuner.Frames(2);
            // 2000 RPM lies inside 1500–3000, so within two frames the warning settles on white.
            Assert.Equal(Color.white, Colour("Dial/warningImage"));

            //the top of the alarm raised within the stream's range
            tuner.Do("type Dial/maxInputField 4000");
            tuner.Do("click Dial/setButton");
            Assert.Equal("4000", Text("Dial/maxInputField"));
            DynoTests.Send(tuner, "{\"ES\": 4500}");
            tuner.Frames(3);
            // 4500 is above the new top of 4000, so the warning leaves white again.
            Assert.NotEqual(Color.white, Colour("Dial/warningImage"));

            tuner.Do("click Dial/closeButton");
            tuner.Frames(1);
            // Closing destroys the dial, so Find returns null rather than an inactive object.
            Assert.Null(Commands.Find("Canvas/Windows/Dial"));
        }
    }

    [Fact]
    public void ALogBrowserShowsFourStreamsZoomsWhenFocusedAndPreviewsAClickedTime()
    {
        using (Tuner tuner = new Tuner())
        {
            DynoTests.StartWithDyno(tuner);
            tuner.Do("click tabMenu/New Log Browser");
            tuner.Frames(3);
            Assert.Equal("", tuner.Do("choose LogBrowser/streamDropdowns0 Dyno Speed"));
            Assert.Equal("", tuner.Do("choose LogBrowser/streamDropdowns3 Dyno Load"));
            DynoTests.Send(tuner, "{\"ES\": 1000, \"EL\": 10}");
            // Twenty frames between packets put the two samples at different times, and the
            // preview interpolation divides by that difference.
            tuner.Frames(20);
            DynoTests.Send(tuner, "{\"ES\": 2000, \"EL\": 30}");
            tuner.Frames(1);
            // speed[0] and speed[1] are the two Dyno Speed samples, 1000 and 2000.
            List<VelroTroLiveDataStreamItem> speed = DynoTests.Stream(LiveDataTypes.DynoRollerSpeed).streamItems;
            Assert.Equal("2000.0", Text("LogBrowser/streamCurrentText0"));
            Assert.Equal("1000.0", Text("LogBrowser/streamMinText0"));
            Assert.Equal("2000.0", Text("LogBrowser/streamMaxText0"));
            Assert.Equal("30.0", Text("LogBrowser/streamCurrentText3"));
            // Stream slot 1 has nothing chosen, so its texts stay empty.
            Assert.Equal("", Text("LogBrowser/streamCurrentText1"));
            // The end time shown is the last sample's time from start, to one decimal.
            Assert.Equal(string.Format("{0:0.0}", speed[1].timeFromStart), Text("LogBrowser/endTimeText"));
            tuner.Do("toggle LogBrowser/dynamicMinMaxToggle off");
            Assert.Equal("0.0", Text("LogBrowser/streamMinText0"));
            Assert.Equal("5000.0", Text("LogBrowser/streamMaxText0"));

            //a click in the log rect (100 wide, centred on the screen) previews the time under it, 46 - 0 pixels
            //of 92 from the end at 0.003 s a pixel; a click outside it does not
            tuner.Do("click LogBrowser");
            // The click first focuses the window; the mouse then goes 46 pixels right of the
            // screen centre, inside the 100-wide rect.
            Input.MoveMouse(new Vector3(Screen.width / 2f + 46, Screen.height / 2f, 0));
            Input.PressMouse(0);
            tuner.Frames(1);
            Assert.True(Commands.Find("LogBrowser/previewLine").activeSelf);
            // previewTime = end − (1 − 46/92) × 92 × 0.003 = end − 0.5 × 0.276 = end − 0.138 s,
            // and t places it between the two samples, with 0 at the first and 1 at the second.
            float previewTime = speed[1].timeFromStart + (1 - 46f / 92f) * -(92 * 0.003f);
            float t = (previewTime - speed[0].timeFromStart) / (speed[1].timeFromStart - speed[0].timeFromStart);
            // Selected values are linear between samples: speed 1000 + 1000t and load 10 + 20t,
            // each printed to one decimal.
            Assert.Equal(string.Format("{0:0.0}", 1000 + t * 1000), Text("LogBrowser/streamSelectedText0"));
            Assert.Equal(string.Format("{0:0.0}", 10 + t * 20), Text("LogBrowser/streamSelectedText3"));
            // While the preview shows, the log frame's alpha is 0.6.
            Assert.Equal(0.6f, Colour("LogBrowser/logFrame").a);
            tuner.Frames(1);
            // The preview lasts only the frame of the press; on the next frame the line is hidden.
            Assert.False(Commands.Find("LogBrowser/previewLine").activeSelf);
            // 200 pixels right of centre is outside the 100-wide rect, so no preview appears.
            Input.MoveMouse(new Vector3(Screen.width / 2f + 200, Screen.height / 2f, 0));
            Input.PressMouse(0);
            tuner.Frames(1);
            Assert.False(Commands.Find("LogBrowser/previewLine").activeSelf);

            //zoom: I and O only when the browser has the focus
            string scale = Text("LogBrowser/timeScaleText");
            Assert.Equal("0.1s", scale);
            UIController.instance.FocusWindow = null;
            tuner.Do("key I");
            tuner.Frames(2);
            Assert.Equal(scale, Text("LogBrowser/timeScaleText"));
            tuner.Do("click LogBrowser");
            tuner.Do("key I");
            tuner.Frames(2);
            Assert.Equal("0.13s", Text("LogBrowser/timeScaleText"));
            tuner.Do("key O");
            tuner.Frames(2);
            Assert.Equal("0.25s", Text("LogBrowser/timeScaleText"));

            tuner.Do("click LogBrowser/closeButton");
            tuner.Frames(1);
            // Closing destroys the browser's object as well.
            Assert.Null(Commands.Find("Canvas/Windows/LogBrowser"));
        }
    }

    [Fact]
    public void TheLogScreenFollowsItsStreamsInLiveModeAndZooms()
    {
        using (Tuner tuner = new Tuner())
        {
            DynoTests.StartWithDyno(tuner);
            tuner.Do("click tabMenu/Log Screen");
            Assert.True(Commands.Find("GridUI.LogScreen").activeSelf);
            // show lists a dropdown's options with the chosen one in angle brackets, so stream
            // slot 1 starts at <None>.
            Assert.Contains("<None>", tuner.Do("show GridUI.LogScreen/logViewers0/streamDropdowns1"));
            Assert.Equal("", tuner.Do("choose GridUI.LogScreen/logViewers0/streamDropdowns0 Dyno Speed"));
            for (int speed = 1000; speed <= 3000; speed += 1000)
            {
                DynoTests.Send(tuner, "{\"ES\": " + speed + "}");
                // Twenty frames per step spread the samples 1000, 2000 and 3000 over time.
                tuner.Frames(20);
            }
            string live = Text("GridUI.LogScreen/logViewers0/streamCurrentText0");
            // Whether the last packet has been drawn yet depends on the frame it lands in, so
            // either of the last two values is accepted.
            Assert.Contains(live, new[] { "2000.0", "3000.0" });

            tuner.Do("toggle GridUI.LogScreen/liveModeToggle off");
            DynoTests.Send(tuner, "{\"ES\": 4000}");
            tuner.Frames(20);
            // With live mode off, the view keeps its last value even after 4000 arrives.
            Assert.Equal(live, Text("GridUI.LogScreen/logViewers0/streamCurrentText0"));

            UILineRenderer line = Commands.Find("GridUI.LogScreen/logViewers0/streamLines0").GetComponent<UILineRenderer>();
            Vector2[] before = line.Points;
            Assert.NotEmpty(before);
            tuner.Do("key I");
            tuner.Frames(2);
            Assert.NotEqual(before, line.Points);
        }
    }

    [Fact]
    public void SummaryFaultSummaryAndScatterGraphShowTheLiveData()
    {
        using (Tuner tuner = new Tuner())
        {
            Main main = EcuTests.Connect(tuner);
            VelroTroLiveDataStream engineSpeed = DynoTests.Stream(LiveDataTypes.EngineSpeed);
            // Waits until engine speed samples from the ECU process have reached the stream.
            Assert.True(tuner.Until(() => engineSpeed.streamItems.Count > 0));

            tuner.Do("click tabMenu/Summary");
            tuner.Frames(1);
            List<Transform> rows = Children("GridUI.SummaryScreen/variableParent").ToList();
            Func<string, string, string> cell = (name, field) => ChildText(rows.Single(r => ChildText(r, "nameText") == name), field);
            // The summary has 16 rows; cell finds a row by its nameText and returns the text of
            // another named child.
            Assert.Equal(16, rows.Count);
            //what the window shows is set in its Update; the ECU's packets may come after it in the frame
            Func<VelroTroLiveDataStream, IEnumerable<VelroTroLiveDataStreamItem>> recent = stream => stream.streamItems.Skip(stream.streamItems.Count - 20);
            // The shown value must match one of those recent samples to one decimal.
            Assert.Contains(cell("Engine Speed", "valueText"), recent(engineSpeed).Select(item => item.liveDataValue.ToString("F1")));
            Assert.Equal("RPM", cell("Engine Speed", "unitText"));
            // Fixed limits are 10000.0 for engine speed and 65535.0 for position errors. Dynamic
            // mode replaces them with the range seen so far, which is 0.0 for position errors
            // here.
            Assert.Equal("10000.0", cell("Engine Speed", "maxText"));
            Assert.Equal("65535.0", cell("Position Errors", "maxText"));
            tuner.Do("toggle GridUI.SummaryScreen/dynamicMinMaxToggle on");
            Assert.Equal("0.0", cell("Position Errors", "maxText"));
            Assert.NotEqual("10000.0", cell("Engine Speed", "maxText"));
            tuner.Do("click GridUI.SummaryScreen/resetButton");
            tuner.Frames(1);
            // Reset puts the dynamic min back to 65535.0, and new samples bring it down to 0.0
            // within five seconds.
            Assert.Equal("65535.0", cell("Position Errors", "minText"));
            Assert.True(tuner.Until(() => cell("Position Errors", "minText") == "0.0", 5));
            Assert.True(tuner.Until(() => tuner.output.Contains("messageText: Reset Dynamic Min/Max Data")));

            //the fault summary names the ECU's 23 flags and shows each from the error flags of the live data
            tuner.Do("click tabMenu/Fault Summary");
            tuner.Frames(1);
            List<Transform> flags = Children("GridUI.FaultSummaryScreen/variableParent").ToList();
            // Row names must equal GetECUFaultList, in order.
            Assert.Equal(VelrotroGridDataConstructor_005.GetECUFaultList(), flags.Select(f => ChildText(f, "nameText")));
            VelroTroLiveDataStream errorFlags = DynoTests.Stream(LiveDataTypes.ErrorFlags);
            // Some recent error-flags item must match all 23 rows, where row i is TRUE exactly
            // when bit i of its raw value is set.
            Assert.Contains(recent(errorFlags), item => flags.Select(f => ChildText(f, "valueText")).SequenceEqual(Enumerable.Range(0, 23).Select(i => (item.rawValue & 1 << i) != 0 ? "TRUE" : "FALSE")));
            // The ECU process's flags have bit 0 clear and bit 11 set.
            Assert.Equal("FALSE", ChildText(flags[0], "valueText"));
            Assert.Equal("TRUE", ChildText(flags[11], "valueText"));

            //the scatter graph's two streams
            tuner.Do("click tabMenu/Scatter Graph");
            Assert.Equal("", tuner.Do("choose GridUI.ScatterGraphScreen/xDropDown Engine Speed"));
            Assert.Equal("", tuner.Do("choose GridUI.ScatterGraphScreen/yDropDown Manifold Pressure"));
            tuner.Frames(3);
            // With fixed ranges, x spans 0.0–10000.0 and the y top is 4000.0.
            Assert.Equal("0.0", Text("GridUI.ScatterGraphScreen/minXValueText"));
            Assert.Equal("10000.0", Text("GridUI.ScatterGraphScreen/maxXValueText"));
            Assert.Equal("4000.0", Text("GridUI.ScatterGraphScreen/maxYValueText"));
            tuner.Do("toggle GridUI.ScatterGraphScreen/dynamicMinMaxToggle on");
            VelroTroLiveDataStream map = DynoTests.Stream(LiveDataTypes.ManifoldPressure);
            // In dynamic mode, the y limits follow the stream's dataMin and dataMax to one
            // decimal; Until allows 10 s.
            Assert.True(tuner.Until(() => Text("GridUI.ScatterGraphScreen/minYValueText") == string.Format("{0:0.0}", map.dataMin) && Text("GridUI.ScatterGraphScreen/maxYValueText") == string.Format("{0:0.0}", map.dataMax), 10));
            // The manifold pressure minimum is above 0.0, so the y axis has left its fixed floor.
            Assert.NotEqual("0.0", Text("GridUI.ScatterGraphScreen/minYValueText"));
        }
    }

    [Fact]
    public void ALocalConfigUnlikeTheEcusWaitsForDownloadOrUploadAndUploadSendsIt()
    {
        using (Tuner tuner = new Tuner())
        {
            // The ECU process runs once before the program starts, only to provide its config;
            // teeth.augee differs from it only in the 130 teeth.
            WriteConfig(tuner, "teeth.augee", EcuConfig(tuner, config => SetShort(config, "ECUOptions", (int)VelroTroVariableType.ENG_NUM_TEETH, 130)));
            Main main = tuner.Start();
            tuner.Accept();
            LoadFile(tuner, "AUGEE", "teeth.augee");

            //the ECU's own config differs: the choice waits behind the connection message, which fades
            tuner.StartEcu();
            // Starting the ECU after the file is loaded makes the program find a config unlike its
            // own; Until allows 30 s for the connection message.
            Assert.True(tuner.Until(() => Text("GridUI.MessageScreen/messageText").StartsWith("Connected to VelroTro ECU"), 30), tuner.output);
            CanvasGroup canvasGroup = Commands.Find("GridUI.MessageScreen/canvasGroup").GetComponent<CanvasGroup>();
            string choice = "Existing config loaded in 3D Tuner\nDownload VelroTro -> 3D Tuner\nUpload 3D Tuner -> VelroTro";
            // The Download/Upload choice appears only after the connection message, at full alpha
            // and with both buttons.
            Assert.True(tuner.Until(() => Text("GridUI.MessageScreen/messageText") == choice, 10), tuner.output);
            Assert.Equal(1f, canvasGroup.alpha);
            Assert.True(Commands.Find("GridUI.MessageScreen/button1").activeSelf);
            Assert.True(Commands.Find("GridUI.MessageScreen/button2").activeSelf);
            Assert.Equal("Download", Text("GridUI.MessageScreen/button1Text"));
            Assert.Equal("Upload", Text("GridUI.MessageScreen/button2Text"));
            // Editing is shown as disabled while the choice is open.
            Assert.True(Commands.Find("GridUI.HudScreen/editDisabledImage").activeSelf);
            // Four seconds of game time pass, yet the choice neither fades nor changes.
            float later = Time.time + 4;
            tuner.Until(() => Time.time > later);
            Assert.Equal(choice, Text("GridUI.MessageScreen/messageText"));
            Assert.Equal(1f, canvasGroup.alpha);

            // Upload, button2, sends the local config: the ECU logs a RAM write and the
            // interface's EEPROM copy reads 130 at the teeth offset.
            tuner.Do("click GridUI.MessageScreen/button2");
            Assert.True(tuner.Until(() => tuner.ecuOutput.Contains("ECU: RAM write of "), 20), tuner.ecuOutput);
            Assert.True(tuner.Until(() => BitConverter.ToUInt16(main.velrotroManager.velroTroInterface.eeprom, TeethOffset) == 130, 20));
            Assert.Equal(130, main.velrotroManager.GetECUVariableValues()[(int)VelroTroVariableType.ENG_NUM_TEETH]);
            // Afterwards the message is either closed or showing something else.
            Assert.True(!Commands.Find("GridUI.MessageScreen").activeSelf || Text("GridUI.MessageScreen/messageText") != choice);
        }
    }

    [Fact]
    public void EachWindowOpensFromTheMenuInFrontAndClosesWithItsButton()
    {
        using (Tuner tuner = new Tuner())
        {
            tuner.Start();
            tuner.Accept();
            // Menu labels map to screen names by dropping spaces and adding Screen, so Fault
            // Summary opens GridUI.FaultSummaryScreen. Load File and Save File both open
            // GridUI.FileBrowserScreen.
            foreach (string window in new[] { "Comms", "Variables", "Summary", "Fault Summary", "Scatter Graph", "Ortho View", "About", "Load File", "Save File" })
            {
                string name = "GridUI." + (window == "Load File" || window == "Save File" ? "FileBrowser" : window.Replace(" ", "")) + "Screen";
                Assert.False(Commands.Find(name).activeSelf, name);
                tuner.Do("click tabMenu/" + window);
                tuner.Frames(1);
                GameObject screen = Commands.Find(name);
                Assert.True(screen.activeSelf, name);
                Transform windows = screen.transform.parent;
                // The opened screen becomes its parent's last child, which Unity UI draws in front
                // of its siblings.
                Assert.Equal(screen.transform, windows.GetChild(windows.childCount - 1));
                tuner.Do("click " + name + "/closeButton");
                tuner.Frames(1);
                Assert.False(screen.activeSelf, name);
            }
            // The log screen is checked only for opening.
            tuner.Do("click tabMenu/Log Screen");
            Assert.True(Commands.Find("GridUI.LogScreen").activeSelf);
        }
    }

    static void AssertAt(Vector2 position, Transform window)
    {
        // Local x and y are compared to two decimal places.
        Assert.Equal(position.x, window.localPosition.x, 2);
        Assert.Equal(position.y, window.localPosition.y, 2);
    }

    /// <summary>
    /// Calls the window's own pointer handlers with down, drag and up events, at its world position
    /// and then that position plus by, with no event system involved.
    /// </summary>
    static void Drag(GameWindow window, Vector2 by)
    {
        Vector2 at = new Vector2(window.transform.position.x, window.transform.position.y);
        Vector2 to = new Vector2(at.x + by.x, at.y + by.y);
        window.OnPointerDown(new PointerEventData { position = at });
        window.OnDrag(new PointerEventData { position = to });
        window.OnPointerUp(new PointerEventData { position = to });
    }

    [Fact]
    public void WindowsDialsAndLogBrowsersOpenAtQuitAreBackOnTheNextStart()
    {
        using (Tuner tuner = new Tuner())
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");     //a comma for the decimal point
            // A config is loaded first so that the grids exist to be zoomed and saved.
            WriteConfig(tuner, "ecu.augee", EcuConfig(tuner));
            tuner.Start();
            tuner.Accept();
            LoadFile(tuner, "AUGEE", "ecu.augee");
            tuner.Do("click tabMenu/Summary");
            // The summary is dragged by (200, −100), and the next start must restore that as its
            // local position.
            Drag(UIController.instance.Get<SummaryScreen>(), new Vector2(200, -100));
            tuner.Do("click tabMenu/About");
            tuner.Do("click tabMenu/New Dial");
            tuner.Do("choose Dial/dialSelectDropdown Engine Speed");
            tuner.Do("toggle Dial/graphToggle off");
            tuner.Do("toggle Dial/alarmToggle on");
            // Under de-DE, "1,5" is a decimal and must come back in the same text.
            tuner.Do("type Dial/minInputField 1,5");
            tuner.Do("click Dial/setButton");
            Drag(Commands.Find("Canvas/Windows/Dial").GetComponent<Dial>(), new Vector2(300, -150));
            tuner.Do("click tabMenu/New Log Browser");
            tuner.Do("choose LogBrowser/streamDropdowns1 Coolant Temperature");
            tuner.Frames(3);
            UIController.instance.FocusWindow = null;
            tuner.Do("key I");      //the shown grid's camera zooms in
            tuner.Frames(3);

            // The Quit menu item only requests a quit; tuner.Quit runs it, and only then is
            // Editor.json read.
            tuner.Do("click tabMenu/Quit");
            Assert.True(PlayerLoop.QuitRequested);
            tuner.Quit();
            EditorSaveData saved = JsonUtility.FromJson<EditorSaveData>(tuner.EditorJson);
            // One dial, one log browser and 22 grids are saved, and a Fuel Map camera distance
            // under 200 reflects the I-key zoom.
            Assert.Single(saved.dialData);
            Assert.Single(saved.logData);
            Assert.Equal(22, saved.gridData.Count);
            Assert.True(saved.gridData.Single(g => g.gridName == "Fuel Map").distance < 200);
            Assert.True(saved.windowData.Single(w => w.windowName == "GridUI.SummaryScreen").isActive);

            // The new start must restore the open windows, the dial's stream, position, hidden
            // graph and min text, and the log browser's stream choices.
            tuner.Start();
            Assert.True(UIController.instance.isOpen<SummaryScreen>());
            Assert.True(UIController.instance.isOpen<AboutScreen>());
            Assert.False(UIController.instance.isOpen<CommsScreen>());
            AssertAt(new Vector2(200, -100), UIController.instance.Get<SummaryScreen>().transform);
            GameObject dial = Commands.Find("Canvas/Windows/Dial");
            Assert.True(dial.activeSelf);
            Assert.Contains("<Engine Speed>", tuner.Do("show Dial/dialSelectDropdown"));
            AssertAt(new Vector2(300, -150), dial.transform);
            Assert.False(Commands.Find("Dial/graphParent").activeSelf);
            Assert.Equal("1,5", Text("Dial/minInputField"));
            Assert.True(Commands.Find("Canvas/Windows/LogBrowser").activeSelf);
            Assert.Contains("<Coolant Temperature>", tuner.Do("show LogBrowser/streamDropdowns1"));
            Assert.Contains("<None>", tuner.Do("show LogBrowser/streamDropdowns0"));
            CultureInfo.CurrentCulture = culture;
        }
    }

    //The live data packet's raw values as the streams show them (VelroTroRawValueConverter_001), with a config of
    //120 teeth (0.1875 degrees a step) and two injections a cycle
    [Fact]
    public void LiveDataPacketsBecomeHumanValues()
    {
        using (Tuner tuner = new Tuner())
        {
            // The ECU's config gets 120 teeth and 2 fuel pulses, which the angle and injector
            // figures depend on.
            WriteConfig(tuner, "ecu.augee", EcuConfig(tuner, c =>
            {
                SetShort(c, "ECUOptions", (int)VelroTroVariableType.ENG_NUM_TEETH, 120);
                SetShort(c, "ECUOptions", (int)VelroTroVariableType.NUM_FUEL_PULSES, 2);
            }));
            Main main = tuner.Start();
            // The config is loaded directly through the manager, without the licence screen or the
            // file browser.
            main.velrotroManager.LoadAugeeConfig(Path.Combine(tuner.folder, "eeprom", "ecu.augee"));
            VelroTroLiveDataManager liveData = main.velrotroManager.velroTroLiveDataManager;

            USARTLiveDataPacket_001 packet = new USARTLiveDataPacket_001();
            packet.sensor_values = new ushort[] { 141, 65, 455, 1200, 128, 1470, 0, 700 };
            packet.analogue_values = new byte[] { 255, 128, 0, 0, 250, 51, 0, 0 };
            packet.chargeTemp = 70;
            packet.targetAFR = 1330;
            packet.engineSpeed = 3000;
            packet.injectorDeadTime = 50;
            packet.fuelMapBaseValue = 2000;
            packet.cylinderRequiredFuel = 2500;
            packet.ignitionMapAdvance = 96;
            packet.ignitionCompensatedAdvance = 100;
            packet.ignitionCoolantTempAdvance = 120;
            packet.ignitionAirTempAdvance = 136;
            packet.dwellTime = 75;
            packet.runtime87hz = 8700;
            packet.pwmValveDuty = 90;
            packet.closedLoopFuelCorrection = 1005;
            packet.errorFlags = 1 << 11;
            // A single packet is processed, and each type's latest value is then read back.
            liveData.ProcessNewLiveDataPacket(packet);

            Func<LiveDataTypes, float> value = type => liveData.GetDataItemFromLiveDataType(type).liveDataValue;
            // Pairs the test pins: battery 141 → 14.1, throttle 455 → 45.5, AFR 1470 → 14.7,
            // target 1330 → 13.3, chargeTemp 70 → 30, runtime 8700 → 100 (divided by 87),
            // closed-loop 1005 → 100.5, and error flags 1 << 11 → 2048.
            Assert.Equal(14.1f, value(LiveDataTypes.BatteryVoltage));
            Assert.Equal(25f, value(LiveDataTypes.AirTemperature));
            Assert.Equal(30f, value(LiveDataTypes.ChargeTemperature));
            Assert.Equal(45.5f, value(LiveDataTypes.ThrottlePosition));
            Assert.Equal(1200f, value(LiveDataTypes.ManifoldPressure));
            Assert.Equal(88f, value(LiveDataTypes.CoolantTemperature));
            Assert.Equal(14.7f, value(LiveDataTypes.AirFuelRatio));
            Assert.Equal(13.3f, value(LiveDataTypes.TargetAFR));
            Assert.Equal(1f, value(LiveDataTypes.Lambda));
            Assert.Equal(700f, value(LiveDataTypes.ExternalThermocouple));
            Assert.Equal(3000f, value(LiveDataTypes.EngineSpeed));
            // Time fields: dead time 50 → 0.8 ms, base fuel 2000 → 8 ms, required fuel 2500 → 10
            // ms and dwell 75 → 3 ms.
            Assert.Equal(0.8f, value(LiveDataTypes.InjectorDeadTime), 4);
            Assert.Equal(8f, value(LiveDataTypes.BaseFuelTime));
            Assert.Equal(10f, value(LiveDataTypes.CompensatedFuelTime));
            // Advances at 0.1875° a step: 96 → 18 and 100 → 18.75, while the temperature trims fit
            // (raw − 128) × 0.1875, so 120 → −1.5 and 136 → 1.5.
            Assert.Equal(18f, value(LiveDataTypes.BaseIgnitionAdvance));
            Assert.Equal(18.75f, value(LiveDataTypes.CompensatedIgnitionAdvance));
            Assert.Equal(-1.5f, value(LiveDataTypes.IgnitionCoolantTempAdvance));
            Assert.Equal(1.5f, value(LiveDataTypes.IgnitionAirTempAdvance));
            Assert.Equal(3f, value(LiveDataTypes.CoilDwellTime));
            Assert.Equal(5f, value(LiveDataTypes.ADCBatteryVoltage));
            Assert.Equal(1f, value(LiveDataTypes.ADCAFR));
            Assert.Equal(1204f, value(LiveDataTypes.ADCAirTempSensor));
            Assert.Equal(500000f, value(LiveDataTypes.ADCCoolantSensor));
            Assert.Equal(100f, value(LiveDataTypes.Runtime));
            Assert.Equal(8700f, value(LiveDataTypes.Runtimeraw));
            Assert.Equal(50f, value(LiveDataTypes.PWMValveDuty));
            Assert.Equal(100.5f, value(LiveDataTypes.ClosedLoopFuelCorrection));
            Assert.Equal(2048f, value(LiveDataTypes.ErrorFlags));
            //10 ms of fuel at 50 revolutions a second, 40 ms between injections, dead time 0.8 ms x 2
            Assert.Equal(1000f, value(LiveDataTypes.FuelEconomy));
            Assert.Equal(29f, value(LiveDataTypes.InjectorDuty), 3);
            // 5.8 = 10 / 2 + 0.8, which fits the compensated time split over 2 pulses plus the
            // dead time.
            Assert.Equal(5.8f, value(LiveDataTypes.InjectorPulseLength), 4);
            Assert.Equal(5000f, value(LiveDataTypes.InjectorOpenTime));
        }
    }
}
