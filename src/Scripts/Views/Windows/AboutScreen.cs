/*
 * Builds a fixed about text once and a status panel of connection and ECU details. Initialise
 * fills the about text and sets the timing baseline. UpdateStatus rebuilds the whole status text
 * from fields that EcuConnected and EcuSendPackets set, from GridFlags and from the
 * VelroTroManager singleton. Nothing here calls it per frame, so the panel refreshes only when one
 * of those three methods runs. The serial rate and frame rate are resampled at most once per
 * second of game time, and failed ECU reads drop lines or fall back to defaults rather than stop
 * the rebuild.
 */
using TMPro;
using System.Text;
using UnityEngine;

namespace GridUI
{
    public class AboutScreen : GameWindow
    {
        [SerializeField]
        TextMeshProUGUI aboutText;
        [SerializeField]
        TextMeshProUGUI statusText;

        /// <summary>
        /// Placeholders shown until EcuConnected and EcuSendPackets supply values. packetInfo must
        /// hold an integer string before a rate can be computed.
        /// </summary>
        string firmwareVersion = "?";
        string comPort = "?";
        string packetInfo = "?";
        /// <summary>
        /// Packets per second over the last sample window, rounded to a whole number.
        /// </summary>
        double serialDataRate;
        double lastTime;
        int lastSerialPacketCount;
        private int fps;

        public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
        {
            base.Initialise(prefabManager, spriteManager);

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Garriren Automotive Ltd 3D Tuning Software");
            builder.AppendLine("Created by Jane Doe & John Roe 2012");
            builder.AppendLine(string.Format("3D Tuner Version: {0}", GridFlags.TunerVersion));

            aboutText.text = builder.ToString();

            // Runs before the baseline below is set. With packetInfo still "?", the parse throws
            // and the rate stays 0.
            UpdateStatus();

            lastSerialPacketCount = 0;
            lastTime = Time.time;
        }

        public void UpdateStatus()
        {
            StringBuilder builder = new StringBuilder();

            if (GridFlags.dynoInterfaceEnabled)
            {
                builder.AppendLine(string.Format("UDP Packets: {0}", GridFlags.UDPPackets.ToString()));

            }

            try
            {
                // Sampling only after more than a second keeps the divisor above 1. For example,
                // packetInfo "500", lastSerialPacketCount 300 and 2 s elapsed give (500 − 300) / 2
                // = 100 hz.
                if ((Time.time - lastTime) > 1)
                {
                    serialDataRate = System.Math.Round((System.Int32.Parse(packetInfo) - lastSerialPacketCount) / (Time.time - lastTime), 0);

                    lastSerialPacketCount = System.Int32.Parse(packetInfo);
                    lastTime = Time.time;

                    // Rate of the last frame only, truncated: a deltaTime of 0.016 s gives 62.
                    fps = (int)(1 / Time.deltaTime);
                }
            }
            catch
            {
                // A non-numeric packetInfo, such as the initial "?", lands here, and the baseline
                // count and time are left unchanged.
                serialDataRate = 0;
            }

            string activeLayoutVersion = "None";

            try
            {
                // A layout version of 0 shows as "None", and so does any exception along the
                // manager chain.
                if (VelroTroManager.instance.velroTroConfigDataHandler.GetActiveLayoutVersion() != 0)
                {
                    activeLayoutVersion = VelroTroManager.instance.velroTroConfigDataHandler.GetActiveLayoutVersion().ToString();
                }
            }
            catch
            {

            }

            builder.AppendLine(string.Format("ECU Firmware: {0}", firmwareVersion));
            builder.AppendLine(string.Format("ECU Code Tree: {0}", GridFlags.ECUCodeTree));
            builder.AppendLine(string.Format("ECU Config Layout: {0}", GridFlags.ECUConfigDataLayoutVersion));
            builder.AppendLine(string.Format("Local Config Layout: {0}", activeLayoutVersion));
            builder.AppendLine(string.Format("COM Port: {0}", comPort));
            builder.AppendLine(string.Format("Serial Packets: {0}", packetInfo));
            builder.AppendLine(string.Format("Serial Data Rate: {0} hz", serialDataRate));
            builder.AppendLine(string.Format("Current FPS: {0}", fps));
            builder.AppendLine(string.Format("Config Size: {0}", GridFlags.ConfigSize));
            builder.AppendLine(string.Format("USART Packet Size: {0}", GridFlags.USARTSize));

            try
            {
                // The CRC covers the 2045 bytes after the first three of the eeprom buffer. If the
                // buffer is shorter than 3 + 2045 bytes, Array.Copy throws and both CRC lines are
                // left out.
                byte[] rawdata = new byte[2045];


                // Copy to a new array starting from the fourth byte of the eeprom buffer
                System.Array.Copy(VelroTroManager.instance.velroTroInterface.eeprom, 3, rawdata, 0, rawdata.Length);

                ushort crcValue = VelroTroInteropServices.CalculateLRC(rawdata);

                // The stored CRC is read from the header of the struct mapped onto the buffer from
                // offset 0, so the two lines can be compared by eye.
                ConfigurationDataLayout_005 storedConfig = (ConfigurationDataLayout_005)VelroTroInteropServices.BytesToStruct(VelroTroManager.instance.velroTroInterface.eeprom, typeof(ConfigurationDataLayout_005));


                builder.AppendLine(string.Format("EEPROM Calc CRC: {0}", crcValue));
                builder.AppendLine(string.Format("EEPROM Stored CRC: {0}", storedConfig.commandHeader.packetHeader.crcHeader.crc16));

            }
            catch
            {

            }

            statusText.text = builder.ToString();
        }

        /// <summary>
        /// The values persist and appear in every later rebuild.
        /// </summary>
        public void EcuConnected(string firmwareVersion, string comPort)
        {
            this.firmwareVersion = firmwareVersion;
            this.comPort = comPort;

            UpdateStatus();
        }

        /// <summary>
        /// packetInfo is a running count, and the data rate is the change in it between samples.
        /// </summary>
        public void EcuSendPackets(string packetInfo)
        {
            this.packetInfo = packetInfo;

            UpdateStatus();
        }
    }
}
