using System;
using System.IO;
using GridUI;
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

    [Fact]
    public void FindsTheEcuAndDownloadsItsConfig()
    {
        using (Tuner tuner = new Tuner())
        {
            Main main = Connect(tuner);
            Assert.True(tuner.Until(() => tuner.output.Contains("messageText: Connected to VelroTro ECU on: " + Environment.GetEnvironmentVariable("ECU_PORT"))));
            Assert.Equal(22, GridManager.instance.grids.Count);
            Assert.Equal(68, main.velrotroManager.GetECUVariableValues().Length);
            Assert.NotEmpty(Directory.GetFiles(tuner.folder, "*Auto Save *.augee"));
        }
    }
}
