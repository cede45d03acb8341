/*
 * Checks the licence gate on a first start through the Tuner harness. A fresh HOME shows only the
 * accept screen and stores hasAccepted false. Accepting it brings up the HUD and starts the ECU
 * search, and declining it asks to quit.
 */
using System.IO;
using GridUI;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartShowsTheLicenceAndAcceptingItShowsTheHud()
    {
        using (Tuner tuner = new Tuner())
        {
            Main main = tuner.Start();
            Assert.True(File.Exists(Path.Combine(tuner.folder, "3DTunerConfig.xml")));
            Assert.Contains("\"hasAccepted\":false", tuner.EditorJson);
            Assert.True(main.uiController.isOpen<AcceptScreen>());
            Assert.False(main.uiController.isOpen<HudScreen>());

            tuner.Accept();

            Assert.Contains("\"hasAccepted\":true", tuner.EditorJson);
            Assert.True(main.uiController.isOpen<HudScreen>());
            Assert.False(main.uiController.isOpen<AcceptScreen>());
            Assert.True(tuner.Until(() => tuner.output.Contains("MessageScreen/messageText: Searching for VelroTro ECU on all ports"), 10));

            tuner.Quit();
            // A second start in the same folder reads the stored acceptance and opens the HUD
            // directly.
            main = tuner.Start();
            Assert.True(main.uiController.isOpen<HudScreen>());
            Assert.False(main.uiController.isOpen<AcceptScreen>());
        }
    }

    [Fact]
    public void DecliningTheLicenceQuits()
    {
        using (Tuner tuner = new Tuner())
        {
            tuner.Start();
            tuner.Do("click GridUI.AcceptScreen/declineButton");
            // One frame lets the decline click take effect before the quit flag is read.
            tuner.Frames(1);
            Assert.True(UnityEngine.PlayerLoop.QuitRequested);
            Assert.Contains("\"hasAccepted\":false", tuner.EditorJson);
        }
    }
}
