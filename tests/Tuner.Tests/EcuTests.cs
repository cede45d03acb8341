using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using GridUI;
using UnityEngine;
using Xunit;

public class EcuTests
{
    //Starts the program with the licence accepted and waits until the ECU's config is downloaded
    public static Main Connect(Tuner tuner, string ecuOptions = "")
    {
        tuner.StartEcu(ecuOptions);
        Main main = tuner.Start();
        tuner.Accept();
        Assert.True(tuner.Until(() => GridManager.instance.IsGridActive(), 30), tuner.output);
        return main;
    }

    static ConfigurationDataLayout_005 EcuEeprom(Tuner tuner)
    {
        // The EEPROM file's bytes are mapped onto the layout struct, so tests can read what the
        // ECU itself has stored.
        return (ConfigurationDataLayout_005)VelroTroInteropServices.BytesToStruct(File.ReadAllBytes(tuner.ecuEeprom), typeof(ConfigurationDataLayout_005));
    }

    [Fact]
    public void FindsTheEcuAndDownloadsItsConfig()
    {
        using (Tuner tuner = new Tuner())
        {
            Main main = Connect(tuner);
            string port = Environment.GetEnvironmentVariable("ECU_PORT");
            // Firmware 105, code tree 0 and layout 7 must all appear in the one message.
            Assert.True(tuner.Until(() => tuner.output.Contains("messageText: Connected to VelroTro ECU on: " + port + "\nFirmware: 105\nCode Tree: 0\nConfig layout version: 7")));
            Assert.Equal(22, GridManager.instance.grids.Count);
            Assert.Equal(68, main.velrotroManager.GetECUVariableValues().Length);
            // The download leaves an auto-save .augee file in the folder.
            Assert.NotEmpty(Directory.GetFiles(tuner.folder, "*Auto Save *.augee"));
            // Looked up while connected, so the later check reads this same object.
            GameObject disconnectedImage = Commands.Find("GridUI.HudScreen/ecuDisconnectedImage");

            tuner.Do("click tabMenu/About");
            // Gives the About screen time to fill its status text.
            tuner.Frames(70);
            string about = tuner.Do("show GridUI.AboutScreen/statusText");
            Assert.Contains("ECU Firmware: 105", about);
            Assert.Contains("COM Port: " + port, about);
            Assert.Contains("Local Config Layout: 7", about);
            Assert.Matches("Serial Packets: [1-9]", about);
            // The backreference \1 requires the stored CRC to equal the calculated one.
            Assert.Matches("EEPROM Calc CRC: (\\d+)\nEEPROM Stored CRC: \\1", about);

            tuner.StopEcu();
            // Either message is accepted, since stopping the ECU can surface as a read error or as
            // a lost connection.
            Assert.True(tuner.Until(() => tuner.output.Contains("Disconnected from VelroTro ECU due to error") || tuner.output.Contains("ECU Connection Lost"), 10), tuner.output);
            Assert.False(main.velrotroManager.IsConnected());
            Assert.True(tuner.Until(() => disconnectedImage.activeSelf || Commands.Find("GridUI.HudScreen/ecuSearchingImage").activeSelf, 10));
        }
    }

    [Fact]
    public void AnOptionChangedInVariablesReachesTheEcuAndIsSavedToItsEeprom()
    {
        using (Tuner tuner = new Tuner())
        {
            Connect(tuner);
            Assert.True(tuner.Until(() => tuner.output.Contains("Config loaded from VelroTro") || tuner.ecuOutput.Contains("config read")));
            // The stored tooth count must differ from 138, or the save checked at the end would
            // prove nothing.
            ushort teeth = EcuEeprom(tuner).ECUOptions[(int)VelroTroVariableType.ENG_NUM_TEETH];
            Assert.NotEqual(138, teeth);

            tuner.Do("click tabMenu/Variables");
            tuner.Frames(1);
            tuner.Do("type GridUI.VariablesScreen/variableParent/ShortElement/inputField 200");
            tuner.Do("click GridUI.VariablesScreen/variableParent/ShortElement/setButton");
            // After 200 is typed the field shows 138, so 138 is the value expected in the EEPROM
            // after the save.
            Assert.Contains("ShortElement/inputField: 138", tuner.output);
            int offset = (int)Marshal.OffsetOf(typeof(ConfigurationDataLayout_005), "ECUOptions");
            Assert.True(tuner.Until(() => tuner.ecuOutput.Contains(" bytes at " + offset + "\n")), tuner.ecuOutput);
            // The write went to RAM only, so the EEPROM file still holds the old count until the
            // save button is clicked.
            Assert.Equal(teeth, EcuEeprom(tuner).ECUOptions[(int)VelroTroVariableType.ENG_NUM_TEETH]);

            tuner.Do("click tabMenu/Comms");
            tuner.Do("click GridUI.CommsScreen/setEepRomButton");
            Assert.True(tuner.Until(() => tuner.output.Contains("messageText: VelroTro config data saved to EEPROM successfully")), tuner.output);
            Assert.Equal(138, EcuEeprom(tuner).ECUOptions[(int)VelroTroVariableType.ENG_NUM_TEETH]);
        }
    }

    [Fact]
    public void AnIncompatibleFirmwareIsRefused()
    {
        using (Tuner tuner = new Tuner())
        {
            tuner.StartEcu("--layout 6");
            Main main = tuner.Start();
            tuner.Accept();
            Assert.True(tuner.Until(() => tuner.output.Contains("messageText: The firmware of the connected VelroTro ECU is incompatible"), 30), tuner.output);
            Assert.False(main.velrotroManager.IsConnected());
            Assert.Empty(GridManager.instance.grids);
        }
    }

    [Fact]
    public void OnlyTheEcusOwnSecurityKeyUnlocksIt()
    {
        using (Tuner tuner = new Tuner())
        {
            Connect(tuner, "--key 4321");

            tuner.Do("click tabMenu/Security Key");
            tuner.Do("type GridUI.InputScreen/inputField 1234");
            Assert.True(tuner.Until(() => tuner.output.Contains("messageText: ECU security lock is enabled - may be immobilised")), tuner.output);
            Assert.True(Commands.Find("GridUI.HudScreen/lockedImage").activeSelf);

            tuner.Do("click tabMenu/Security Key");
            tuner.Do("type GridUI.InputScreen/inputField 4321");
            Assert.True(tuner.Until(() => tuner.output.Contains("messageText: Security Key Accepted")), tuner.output);
            Assert.False(Commands.Find("GridUI.HudScreen/lockedImage").activeSelf);
            Assert.Contains("ECU: security key refused", tuner.ecuOutput);
            Assert.Contains("ECU: security key accepted", tuner.ecuOutput);
        }
    }

    [Fact]
    public void TheComPortChosenInCommsIsSavedAndSearchedOnTheNextStart()
    {
        using (Tuner tuner = new Tuner())
        {
            string port = Environment.GetEnvironmentVariable("ECU_PORT");
            Connect(tuner);
            tuner.Do("click tabMenu/Comms");

            //the port is saved as the list showed it, though it has gone since
            string id = "/sys/class/tty/" + Path.GetFileName(port) + "/device/id";
            // Deleting the port's sysfs id removes the port after it was listed; choosing it must
            // still give no error.
            File.Delete(id);
            try
            {
                Assert.Equal("", tuner.Do("choose GridUI.CommsScreen/comDropdown " + port));
            }
            finally
            {
                // Written back empty in finally, so later starts can find the port even if the
                // assert fails.
                File.WriteAllText(id, "");
            }
            Assert.Contains("\"commPort\":\"" + port + "\"", tuner.EditorJson);

            tuner.Quit();
            // Cleared so the search message checked next can only come from the second start.
            tuner.output = "";
            tuner.Start();
            Assert.True(tuner.Until(() => tuner.output.Contains("messageText: Searching for VelroTro ECU on: " + port)), tuner.output);
            Assert.True(tuner.Until(() => GridManager.instance.IsGridActive(), 30));
        }
    }

    [Fact]
    public void LiveDataFillsTheStreamsTheLogFileAndTheFaultIcon()
    {
        using (Tuner tuner = new Tuner())
        {
            tuner.StartEcu();
            tuner.StopEcu();
            byte[] eeprom = File.ReadAllBytes(tuner.ecuEeprom);
            eeprom[(int)Marshal.OffsetOf(typeof(ConfigurationDataLayout_005), "configDataConfigured")] = 0;
            File.WriteAllBytes(tuner.ecuEeprom, eeprom);

            Main main = Connect(tuner);
            VelroTroLiveDataManager liveData = main.velrotroManager.velroTroLiveDataManager;
            Assert.True(tuner.Until(() => liveData.GetDataStreamFromLiveDataType(LiveDataTypes.EngineSpeed).streamItems.Count > 5));
            Assert.True(tuner.Until(() => Commands.Find("GridUI.HudScreen/faultImage").activeSelf, 5));
            // Exactly one CSV must exist in log/ and must pass 1000 bytes before its header is
            // read.
            Assert.True(tuner.Until(() => Directory.GetFiles(Path.Combine(tuner.folder, "log"), "*.csv").Length == 1 && new FileInfo(Directory.GetFiles(Path.Combine(tuner.folder, "log"), "*.csv")[0]).Length > 1000, 10));
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(tuner.folder, "log"), "*.csv")[0]);
            Assert.Contains("Engine Speed", log);

            //past 1000 s of logging the time column has no thousands separator
            liveData.logStartTicks -= TimeSpan.TicksPerSecond * 2000;
            // Taken once; the same log file keeps growing, and the regex waits for a row timed
            // past 2000 s, e.g. "2003.12," rather than "2,003.12,".
            string csv = Directory.GetFiles(Path.Combine(tuner.folder, "log"), "*.csv")[0];
            Assert.True(tuner.Until(() => Regex.IsMatch(File.ReadAllText(csv), "\n20\\d\\d\\.\\d\\d,"), 10));
        }
    }
}
