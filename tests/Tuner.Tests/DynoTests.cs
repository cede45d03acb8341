/*
 * Checks that JSON dyno packets sent over UDP turn into the dyno live-data streams, switch the
 * HUD's dyno icon on, are counted on the About screen, and that the dyno is reported disconnected
 * once packets stop. StartWithDyno must run first, because Send reads the live-data manager and
 * waits on the DynoTime stream to grow by one item. Latest reads the newest item of a stream, so
 * each check sees the last packet's values.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Xunit;

public class DynoTests
{
    //Starts the program with samstuner.txt in its folder (the dyno interface on) and the licence accepted
    internal static Main StartWithDyno(Tuner tuner)
    {
        // Written before Start so the file already exists when the program starts; its contents
        // are empty.
        File.WriteAllText(Path.Combine(tuner.folder, "samstuner.txt"), "");
        Main main = tuner.Start();
        tuner.Accept();
        return main;
    }

    //Sends one dyno packet to Main's UDP port, as stubs/dyno.py does, and waits until it has become stream values
    internal static void Send(Tuner tuner, string json)
    {
        // The count is taken before sending, so the wait below can tell this packet's sample from
        // earlier ones.
        VelroTroLiveDataStream time = Stream(LiveDataTypes.DynoTime);
        int count = time.streamItems.Count;
        using (UdpClient client = new UdpClient())
        {
            byte[] packet = Encoding.UTF8.GetBytes(json);
            // Loopback port 8001; the client is disposed right after the send.
            client.Send(packet, packet.Length, "127.0.0.1", 8001);
        }
        // The failure message carries the JSON, so a dropped packet can be named.
        Assert.True(tuner.Until(() => time.streamItems.Count > count, 5), "the dyno packet was not taken: " + json);
    }

    internal static VelroTroLiveDataStream Stream(LiveDataTypes type)
    {
        return VelroTroManager.instance.velroTroLiveDataManager.GetDataStreamFromLiveDataType(type);
    }

    internal static float Latest(LiveDataTypes type)
    {
        return Stream(type).streamItems.Last().liveDataValue;
    }

    [Fact]
    public void DynoPacketsBecomeDynoStreamsUntilTheDynoFallsSilent()
    {
        using (Tuner tuner = new Tuner())
        {
            StartWithDyno(tuner);
            // No packet has arrived yet, so the dyno icon is hidden.
            Assert.False(Commands.Find("GridUI.HudScreen/dynoImage").activeSelf);

            // Field mapping checked below: ES is roller speed, ED demand, EL load, EC brake
            // current, EAR acceleration, Time the dyno time, ETS and ETA the torques in Nm.
            Send(tuner, "{\"ES\": 1000, \"ED\": 1200, \"EL\": 20.5, \"EC\": 5.25, \"ETS\": 100, \"ETA\": 10, \"EAR\": 2.5, \"CI\": 3, \"CO\": 1.5, \"Time\": 1}");
            Assert.True(tuner.Until(() => tuner.output.Contains("messageText: Dyno connected")), tuner.output);
            Assert.True(Commands.Find("GridUI.HudScreen/dynoImage").activeSelf);
            // ETS rises from 100 to 200, so the averaged torque mixes one 73.76 ft lb sample with
            // two of 147.51.
            Send(tuner, "{\"ES\": 1000, \"ED\": 1200, \"EL\": 20.5, \"EC\": 5.25, \"ETS\": 200, \"ETA\": 10, \"EAR\": 2.5, \"CI\": 3, \"CO\": 1.5, \"Time\": 1.2}");
            Send(tuner, "{\"ES\": 1000, \"ED\": 1200, \"EL\": 20.5, \"EC\": 5.25, \"ETS\": 200, \"ETA\": 10, \"EAR\": 2.5, \"CI\": 3, \"CO\": 1.5, \"Time\": 1.4}");

            Assert.Equal(1000f, Latest(LiveDataTypes.DynoRollerSpeed));
            Assert.Equal(1200f, Latest(LiveDataTypes.DynoRollerDemand));
            Assert.Equal(20.5f, Latest(LiveDataTypes.DynoRollerLoad));
            Assert.Equal(5.25f, Latest(LiveDataTypes.DynoBrakeCurrent));
            Assert.Equal(2.5f, Latest(LiveDataTypes.DynoAccel));
            Assert.Equal(1.4f, Latest(LiveDataTypes.DynoTime));
            //Nm to ft lb
            Assert.Equal(147.5124f, Latest(LiveDataTypes.DynoRollerTorque), 3);
            // ETA 10 Nm × 0.737562 = 7.37562 ft lb.
            Assert.Equal(7.37562f, Latest(LiveDataTypes.DynoRollerAccelTorque), 4);
            //hp = RPM x ft lb / 5252
            Assert.Equal(1000f * 147.5124f / 5252f, Latest(LiveDataTypes.DynoRollerPower), 3);
            //averages over the last (up to) 10 samples, rounded: (73.76 + 147.51 + 147.51) / 3 = 122.9
            Assert.Equal(123f, Latest(LiveDataTypes.DynoRollerTorqueAveraged));
            // Power per packet is 14.04, 28.09 and 28.09 hp, a mean of 23.41 that rounds to 23.
            // With three samples, the mean of the whole stream equals the last-ten average. The
            // next check keeps a zero on both sides from passing.
            Assert.Equal((float)Math.Round(Stream(LiveDataTypes.DynoRollerPower).streamItems.Average(item => item.liveDataValue)), Latest(LiveDataTypes.DynoRollerPowerAveraged));
            Assert.NotEqual(0f, Latest(LiveDataTypes.DynoRollerPowerAveraged));

            tuner.Do("click tabMenu/About");
            // Until calls show again on each try until the status text counts all three packets.
            Assert.True(tuner.Until(() => tuner.Do("show GridUI.AboutScreen/statusText").Contains("UDP Packets: 3\n")));

            // No packet is sent after the third, so the disconnect message must appear within the
            // limit of 8, and the icon is hidden again.
            Assert.True(tuner.Until(() => tuner.output.Contains("messageText: Dyno disconnected"), 8), tuner.output);
            Assert.False(Commands.Find("GridUI.HudScreen/dynoImage").activeSelf);
        }
    }
}
