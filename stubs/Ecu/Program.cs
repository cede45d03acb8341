// Stand-in for the VelroTro ECU device. It plays the ECU on a serial device (the slave end of a pty, see
// stubs/with-ecu.sh) and answers every USART packet the tuner sends, framed and LRC-checked as VelroTroInterface frames
// them: ECU data, config read, RAM write, save to EEPROM, live data and security key, and the CRC-failure answer to a
// packet whose LRC is wrong. It holds the 2048-byte ConfigurationDataLayout_005 in RAM and in its EEPROM file (made
// with a default config when missing), and computes live data from that config and from the project's own
// VelroTroEngineSimulator_001, run in real time.
//
// usage: dotnet Ecu.dll DEVICE [--eeprom PATH] [--layout N] [--firmware N] [--key N]
//   --eeprom PATH   EEPROM file (default velrotro.eeprom in the working directory)
//   --layout N      config layout version the firmware reports (default 7; another plays an incompatible firmware)
//   --firmware N    firmware number (codeVersion) it reports (default 105)
//   --key N         security key it accepts (default 0)

using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;

public static class Program
{
    const int ConfigSize = 2048;
    const int MaxPacket = 256;                                   // the ECU's USART buffer: the tuner sends no more
    const double QuietSeconds = 0.1;                             // an unfinished packet this long quiet is judged as it is
    const double SimulatorStep = 0.05;                           // the simulator runs 20 steps a second, as Main runs it

    static readonly int HeaderSize = Marshal.SizeOf(typeof(USARTCommandHeader_001));
    static readonly int WriteHeaderSize = Marshal.SizeOf(typeof(USARTWriteToRamHeader_001));

    static string eepromPath = "velrotro.eeprom";
    static ushort layout = 7;
    static ushort firmware = 105;
    static uint key = 0;

    static SerialPort port;
    static byte[] ram;
    static bool configSent;
    static bool unlocked;

    // engine state
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static readonly VelroTroEngineSimulator_001 simulator = new VelroTroEngineSimulator_001();
    static double simulatedSeconds;
    static double lastSeconds;
    static double lastRpm;
    static double lastMap;
    static double rotations;
    static double closedLoopPercent = 100;
    static int knocks;

    public static int Main(string[] args)
    {
        string device = null;
        try
        {
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--eeprom": eepromPath = args[++i]; break;
                    case "--layout": layout = ushort.Parse(args[++i]); break;
                    case "--firmware": firmware = ushort.Parse(args[++i]); break;
                    case "--key": key = uint.Parse(args[++i]); break;
                    default:
                        if (device != null || args[i].StartsWith("--"))
                        {
                            throw new ArgumentException(args[i]);
                        }
                        device = args[i];
                        break;
                }
            }
            if (device == null)
            {
                throw new ArgumentException("no device");
            }
        }
        catch (Exception)
        {
            Console.Error.WriteLine("usage: Ecu DEVICE [--eeprom PATH] [--layout N] [--firmware N] [--key N]");
            return 2;
        }

        ram = LoadEeprom();
        port = new SerialPort(device, 19200, Parity.None, 8, StopBits.One);
        port.ReadTimeout = 20;
        port.Open();
        port.DiscardInBuffer();
        Console.WriteLine("ECU: firmware " + firmware + ", code tree 0, config layout " + layout + ", EEPROM " + eepromPath + ", on " + device);
        Serve();
        return 0;
    }

    static byte[] LoadEeprom()
    {
        if (File.Exists(eepromPath))
        {
            byte[] eeprom = File.ReadAllBytes(eepromPath);
            if (eeprom.Length != ConfigSize)
            {
                throw new InvalidDataException(eepromPath + " holds " + eeprom.Length + " bytes, not " + ConfigSize);
            }
            return eeprom;
        }
        byte[] made = VelroTroInteropServices.StructToBytes(DefaultConfig());
        File.WriteAllBytes(eepromPath, made);
        Console.WriteLine("ECU: made a default config in " + eepromPath);
        return (byte[])made.Clone();
    }

    // Reads the line and answers each packet; bytes that make no packet are answered as one bad packet once the line
    // has gone quiet.
    static void Serve()
    {
        byte[] rx = new byte[4096];
        int count = 0;
        double lastByte = 0;
        while (true)
        {
            try
            {
                count += port.Read(rx, count, rx.Length - count);
                lastByte = clock.Elapsed.TotalSeconds;
            }
            catch (TimeoutException)
            {
            }

            bool quiet = clock.Elapsed.TotalSeconds - lastByte > QuietSeconds || count == rx.Length;
            while (count > 0)
            {
                int used = TakePacket(rx, count, quiet);
                if (used == 0)
                {
                    break;
                }
                Array.Copy(rx, used, rx, 0, count - used);
                count -= used;
            }
        }
    }

    static int TakePacket(byte[] rx, int count, bool quiet)
    {
        if (count >= HeaderSize)
        {
            USARTCommandHeader_001 header = (USARTCommandHeader_001)VelroTroInteropServices.BytesToStruct(Slice(rx, 0, HeaderSize), typeof(USARTCommandHeader_001));
            int size = header.packetHeader.packetSize;
            bool framed = header.packetHeader.crcHeader.startZeroByte == 0 && size >= HeaderSize && size <= MaxPacket;
            if (framed && count >= size)
            {
                Answer(Slice(rx, 0, size), header);
                return size;
            }
        }
        if (!quiet)
        {
            return 0;
        }
        SendCrcFailure(Lrc(Slice(rx, 0, count)), count);
        return count;
    }

    static void Answer(byte[] packet, USARTCommandHeader_001 header)
    {
        ushort lrc = Lrc(packet);
        if (lrc != header.packetHeader.crcHeader.crc16)
        {
            SendCrcFailure(lrc, packet.Length);
            return;
        }

        switch ((USARTCommandTypes)header.commandByte)
        {
            case USARTCommandTypes.GetECUData:
                USARTECUDataPacket_001 ecuData = new USARTECUDataPacket_001();
                ecuData.codeVersion = firmware;
                ecuData.codeTree = 0;
                ecuData.configDataLayout = layout;
                ecuData.sizeOfUsart = (ushort)Marshal.SizeOf(typeof(USARTLiveDataPacket_001));
                ecuData.sizeOfConfig = ConfigSize;
                Console.WriteLine("ECU: ECU data");
                Send(VelroTroInteropServices.StructToBytes(ecuData), header.commandByte);
                break;

            case USARTCommandTypes.GetEEPROM:
                Console.WriteLine("ECU: config read");
                Send(ram, header.commandByte);
                configSent = true;
                break;

            case USARTCommandTypes.SetRAM:
                USARTWriteToRamHeader_001 write = (USARTWriteToRamHeader_001)VelroTroInteropServices.BytesToStruct(Slice(packet, 0, WriteHeaderSize), typeof(USARTWriteToRamHeader_001));
                int count = Math.Min(write.count, Math.Min(packet.Length - WriteHeaderSize, ConfigSize - write.startByte));
                if (count > 0)
                {
                    Array.Copy(packet, WriteHeaderSize, ram, write.startByte, count);
                }
                Console.WriteLine("ECU: RAM write of " + Math.Max(count, 0) + " bytes at " + write.startByte);
                Send(new byte[HeaderSize], header.commandByte);
                break;

            case USARTCommandTypes.SetEEPROM:
                File.WriteAllBytes(eepromPath, ram);
                Console.WriteLine("ECU: RAM saved to EEPROM " + eepromPath);
                Send(new byte[HeaderSize], header.commandByte);
                break;

            case USARTCommandTypes.GetData:
                Send(VelroTroInteropServices.StructToBytes(LiveData()), header.commandByte);
                break;

            case USARTCommandTypes.SecurityPacket:
                USARTSecurityPacket_001 security = (USARTSecurityPacket_001)VelroTroInteropServices.BytesToStruct(Slice(packet, 0, Marshal.SizeOf(typeof(USARTSecurityPacket_001))), typeof(USARTSecurityPacket_001));
                bool accepted = security.userKey == key;
                unlocked |= accepted;
                security.userKey = accepted ? 1u : 0u;
                Console.WriteLine("ECU: security key " + (accepted ? "accepted" : "refused"));
                Send(VelroTroInteropServices.StructToBytes(security), header.commandByte);
                break;

            default:
                Console.WriteLine("ECU: command " + header.commandByte + " not handled by this firmware");
                Send(new byte[HeaderSize], header.commandByte);
                break;
        }
    }

    static void SendCrcFailure(ushort computed, int received)
    {
        USARTWriteToRamHeader_001 failure = new USARTWriteToRamHeader_001();
        failure.startByte = computed;
        failure.count = (ushort)received;
        Console.WriteLine("ECU: CRC failure, computed " + computed + " over " + received + " bytes");
        Send(VelroTroInteropServices.StructToBytes(failure), (byte)USARTCommandTypes.USARTCommand_CRCFailure);
    }

    // Frames a packet in place (start byte, LRC, size, command) and writes it to the line.
    static void Send(byte[] packet, byte command)
    {
        USARTCommandHeader_001 header = new USARTCommandHeader_001();
        header.commandByte = command;
        header.packetHeader.packetSize = (ushort)packet.Length;
        Array.Copy(VelroTroInteropServices.StructToBytes(header), packet, HeaderSize);
        header.packetHeader.crcHeader.crc16 = Lrc(packet);
        Array.Copy(VelroTroInteropServices.StructToBytes(header), packet, HeaderSize);
        port.Write(packet, 0, packet.Length);
    }

    // The LRC over all bytes after the 3-byte crc header, as VelroTroInterface computes it.
    static ushort Lrc(byte[] packet)
    {
        int crcHeaderSize = Marshal.SizeOf(typeof(USARTCRCHeader_001));
        return VelroTroInteropServices.CalculateLRC(Slice(packet, crcHeaderSize, Math.Max(0, packet.Length - crcHeaderSize)));
    }

    static byte[] Slice(byte[] bytes, int start, int length)
    {
        byte[] slice = new byte[length];
        Array.Copy(bytes, start, slice, 0, Math.Min(length, Math.Max(0, bytes.Length - start)));
        return slice;
    }

    // Live data from the simulator's engine speed, manifold pressure and air temperatures, run through the RAM config.
    static USARTLiveDataPacket_001 LiveData()
    {
        ConfigurationDataLayout_005 c = (ConfigurationDataLayout_005)VelroTroInteropServices.BytesToStruct(ram, typeof(ConfigurationDataLayout_005));
        ushort[] option = c.ECUOptions;
        double now = clock.Elapsed.TotalSeconds;
        while (simulatedSeconds + SimulatorStep <= now)
        {
            simulator.SimulateEngine();
            simulatedSeconds += SimulatorStep;
        }
        double dt = Math.Max(now - lastSeconds, 0.001);

        USARTLiveDataPacket_001 p = new USARTLiveDataPacket_001();
        p.analogue_values = new byte[8];
        p.sensor_values = new ushort[8];

        double rpm = simulator.packet.engineSpeed;
        double map = simulator.packet.sensor_values[(int)SensorDataId.MAP];
        double air = simulator.packet.sensor_values[(int)SensorDataId.INTAKE_AIR_TEMP];
        double coolant = 40 + 20 + 68 * (1 - Math.Exp(-now / 150));            // warms from 20 to 88 C
        double throttle = Clamp((map - 350) / 6.0, 0, 100);
        double battery = rpm > 300 ? 141 - map / 1000 + (int)(now * 3) % 3 - 1 : 124;
        bool throttleClosed = throttle < 2;
        bool fuelCut = rpm > option[10] || (option[50] == 1 && throttleClosed && rpm > option[51]);
        p.runtime87hz = (ushort)(long)(now * 87);

        p.sensor_values[0] = (ushort)battery;
        p.sensor_values[(int)SensorDataId.INTAKE_AIR_TEMP] = (ushort)air;
        p.sensor_values[(int)SensorDataId.TPS1] = (ushort)(throttle * 10);
        p.sensor_values[(int)SensorDataId.MAP] = (ushort)map;
        p.sensor_values[(int)SensorDataId.COOLANT_TEMP] = (ushort)coolant;
        p.sensor_values[(int)SensorDataId.AMBIENT_TEMP] = simulator.packet.sensor_values[(int)SensorDataId.AMBIENT_TEMP];
        p.sensor_values[7] = (ushort)(250 + rpm * 0.1 + map * 0.15);             // exhaust gas temperature, C
        p.engineSpeed = (ushort)rpm;
        p.engineAcceleration = (short)Clamp((rpm - lastRpm) / dt, short.MinValue, short.MaxValue);
        rotations += rpm / 60 * dt;
        p.engineRotations = (ushort)(long)rotations;

        // air fuel ratio: a drifting mixture error that closed loop fueling trims out
        double targetAfr = Lookup(c.targetAFRSpeedSites, c.targetAFRLoadSites, c.targetAFRValues, rpm, map) * 10;
        double mixtureError = 0.04 * Math.Sin(0.5 * now) + 0.02 * Math.Sin(2.3 * now);
        double afr = targetAfr * (1 + mixtureError) * 100 / closedLoopPercent;
        bool closedLoop = option[38] == 1 && coolant > 100 && !fuelCut && throttle < 80;
        closedLoopPercent = closedLoop
            ? Clamp(closedLoopPercent + (afr / targetAfr - 1) * 100 * 2 * dt, 100 - option[43], 100 + option[43])
            : closedLoopPercent + (100 - closedLoopPercent) * Math.Min(1, dt);
        p.targetAFR = (ushort)targetAfr;
        p.sensor_values[5] = (ushort)afr;
        p.closedLoopFuelCorrection = (ushort)(closedLoopPercent * 10);

        // fueling
        p.airFlowApproximation = (byte)Clamp(rpm * map / 80000, 0, 255);
        p.chargeTemp = (byte)(air + (coolant - air) * Lookup(c.chargeTemperatureFactorSites, c.chargeTemperatureFactorValues, p.airFlowApproximation) / 100);
        p.fuelMapBaseValue = (ushort)Lookup(c.fuelMapSpeedSites, c.fuelMapLoadSites, c.fuelMap, rpm, map);
        p.fuelAirTemperatureCompensation = (byte)Lookup(c.fuelAirTempCompensationSites, c.fuelAirTempCompensationValues, air);
        p.startupEnrichment = (ushort)Lookup(c.startupEnrichmentRuntimeSites, c.startupEnrichmentCoolantTempSites, c.startupEnrichmentMap, Math.Min(now * 87, 65535), coolant);
        double mapRate = (map - lastMap) / dt;
        double transientClamp = p.fuelMapBaseValue * Lookup(c.transientFuelAccelClampSites, c.transientFuelAccelClampValues, rpm / 40) / 100;
        p.transientEnrichment = (ushort)Clamp(mapRate * 0.8, 0, transientClamp);
        p.injectorDeadTime = (byte)Lookup(c.injectorDeadTimeSites, c.injectorDeadTimeValues, battery);
        p.cylinderRequiredFuel = fuelCut ? (ushort)0 : (ushort)Clamp(p.fuelMapBaseValue * p.fuelAirTemperatureCompensation / 100.0
            * p.startupEnrichment / 100.0 * closedLoopPercent / 100 + p.transientEnrichment, 0, 65535);

        // ignition
        p.ignitionMapAdvance = (byte)Lookup(c.ignitionMapSpeedSites, c.ignitionMapLoadSites, c.ignitionMap, rpm, map);
        p.ignitionAirTempAdvance = (byte)Lookup(c.ignitionAirTempCompensationSites, c.ignitionAirTempCompensationValues, air);
        p.ignitionCoolantTempAdvance = (byte)Lookup(c.ignitionCoolantTempCompensationSites, c.ignitionCoolantTempCompensationValues, coolant);
        double baseAdvance = throttleClosed ? Lookup(c.throttleClosedIgnSites, c.throttleClosedIgnValues, rpm) : p.ignitionMapAdvance;
        p.ignitionCompensatedAdvance = (byte)Clamp(baseAdvance + p.ignitionAirTempAdvance - 128 + p.ignitionCoolantTempAdvance - 128, 0, 255);
        double degreesPerStep = 360.0 / (option[0] > 0 ? option[0] : 120) / 16;
        if (p.ignitionCompensatedAdvance * degreesPerStep > 36 && map > 900)
        {
            knocks++;
        }
        p.knockCount = (ushort)knocks;
        p.dwellTime = (byte)Lookup(c.dwellTimeSites, c.dwellTimeValues, battery);

        // boost and idle valve
        bool boostControl = map > option[53];
        p.targetBoost = (short)Lookup(c.targetBoostSites, c.targetBoostValues, rpm);
        p.boostDuty = boostControl ? (byte)Lookup(c.boostSolenoidDutySites, c.boostSolenoidDutyValues, rpm) : (byte)0;
        double idleValve = Lookup(c.minPWMDutySites, c.MinPWMDutyValues, coolant) + (throttleClosed ? Clamp((option[12] - rpm) / 10, 0, 60) : 0);
        p.pwmValveDuty = (byte)Clamp(idleValve, 0, 180);

        // raw 8-bit ADC readings behind the sensor values
        p.analogue_values[0] = (byte)Lookup(c.batteryVoltageConversionValues, c.batteryVoltageConversionSites, battery);
        p.analogue_values[1] = (byte)Lookup(c.airTemperatureConversionValues, c.airTemperatureConversionSites, air);
        p.analogue_values[2] = (byte)Clamp((option[35] + (option[36] - option[35]) * throttle / 100) / 4, 0, 255);
        p.analogue_values[3] = (byte)Clamp((option[25] + (option[26] - option[25]) * (map - option[23]) / Math.Max(1, option[24] - option[23])) / 4, 0, 255);
        p.analogue_values[4] = (byte)Lookup(c.coolantTemperatureConversionValues, c.coolantTemperatureConversionSites, coolant);
        p.analogue_values[5] = (byte)Clamp(option[33] + (option[34] - option[33]) * (afr - option[31]) / Math.Max(1, option[32] - option[31]), 0, 255);
        p.analogue_values[7] = (byte)Clamp(p.sensor_values[7] / 4, 0, 255);

        // error flags, bit n as VelrotroGridDataConstructor_005.GetECUFaultList names them
        bool configError = c.configDataConfigured == 0;
        int flags = 0;
        flags |= configError ? 1 << 0 : 0;                                       // config error
        flags |= configError ? 1 << 1 : 0;                                       // limp mode
        flags |= key != 0 && !unlocked ? 1 << 2 : 0;                             // security enabled
        flags |= throttleClosed ? 1 << 3 : 0;
        flags |= boostControl ? 1 << 4 : 0;
        flags |= closedLoop ? 1 << 5 : 0;
        flags |= fuelCut ? 1 << 6 : 0;
        flags |= Math.Abs(p.engineAcceleration) < 300 ? 1 << 7 : 0;             // engine stable
        flags |= throttleClosed && rpm < option[12] + 300 ? 1 << 8 : 0;         // at idle
        flags |= Math.Abs(mapRate) < 200 ? 1 << 9 : 0;                           // manifold pressure stable
        flags |= 1 << 11;                                                        // reset cause: power on
        flags |= rpm > 0 ? 1 << 17 | 1 << 18 : 0;                                // reference and speed sensors
        flags |= now > 10 ? 1 << 19 : 0;                                         // AFR sensor warmed up
        flags |= option[61] == 1 ? 1 << 20 : 0;                                  // permit boost scram
        flags |= map > Lookup(c.overBoostLimitSites, c.overBoostLimitValues, rpm) ? 1 << 22 : 0;
        p.errorFlags = flags;
        p.eepromSent = configSent ? (byte)1 : (byte)0;

        lastSeconds = now;
        lastRpm = rpm;
        lastMap = map;
        return p;
    }

    static double Clamp(double value, double min, double max)
    {
        return Math.Max(min, Math.Min(max, value));
    }

    static double Value(Array array, int index)
    {
        return Convert.ToDouble(array.GetValue(index));
    }

    // Fractional index of x among ascending or descending sites, held at the ends.
    static double Position(Array sites, double x)
    {
        int last = sites.Length - 1;
        double direction = Value(sites, last) >= Value(sites, 0) ? 1 : -1;
        if (direction * (x - Value(sites, 0)) <= 0)
        {
            return 0;
        }
        for (int i = 1; i <= last; i++)
        {
            double a = Value(sites, i - 1);
            double b = Value(sites, i);
            if (direction * (x - b) <= 0)
            {
                return i - 1 + (b == a ? 0 : (x - a) / (b - a));
            }
        }
        return last;
    }

    // A table value at x, interpolated between its sites.
    static double Lookup(Array sites, Array values, double x)
    {
        double position = Position(sites, x);
        int i = (int)position;
        int next = Math.Min(i + 1, values.Length - 1);
        return Value(values, i) + (Value(values, next) - Value(values, i)) * (position - i);
    }

    // A map value at (x, z), interpolated between its sites; the map is stored row by row of x, one row per z site.
    static double Lookup(Array xSites, Array zSites, Array map, double x, double z)
    {
        double px = Position(xSites, x);
        double pz = Position(zSites, z);
        int x0 = (int)px;
        int z0 = (int)pz;
        int x1 = Math.Min(x0 + 1, xSites.Length - 1);
        int z1 = Math.Min(z0 + 1, zSites.Length - 1);
        int width = xSites.Length;
        double low = Value(map, z0 * width + x0) + (Value(map, z0 * width + x1) - Value(map, z0 * width + x0)) * (px - x0);
        double high = Value(map, z1 * width + x0) + (Value(map, z1 * width + x1) - Value(map, z1 * width + x0)) * (px - x0);
        return low + (high - low) * (pz - z0);
    }

    static byte[] Bytes(int first, int step, int count, Func<int, int, double> value = null)
    {
        byte[] array = new byte[count];
        for (int i = 0; i < count; i++)
        {
            array[i] = (byte)Math.Round(value == null ? first + step * i : value(i, first + step * i));
        }
        return array;
    }

    static ushort[] Ushorts(int first, int step, int count, Func<int, int, double> value = null)
    {
        ushort[] array = new ushort[count];
        for (int i = 0; i < count; i++)
        {
            array[i] = (ushort)Math.Round(value == null ? first + step * i : value(i, first + step * i));
        }
        return array;
    }

    // A plausible first config, as the firmware writes it to a blank EEPROM: every table within the ranges and site
    // orders VelrotroGridDataConstructor_005 checks, and ECU options within BuildVariableInfo's ranges.
    static ConfigurationDataLayout_005 DefaultConfig()
    {
        ConfigurationDataLayout_005 c = new ConfigurationDataLayout_005();
        c.codeVersion = firmware;
        c.codeTree = 0;
        c.configDataLayoutVersion = 7;                          // the layout of this struct, whatever --layout reports
        c.configDataConfigured = 1;
        c.uniqueID = 0x56540001;

        ushort[] options =
        {
            120, 10, 20, 2, 10, 70, 0, 1, 400, 20,                  // triggering, cranking
            7000, 3000, 900, 1, 1, 50, 30, 10, 150, 5,              // rev limits, idle control
            20, 4, 7, 100, 3000, 41, 983, 2, 8, 30,                 // MAP sensor
            50, 735, 2205, 0, 255, 102, 922, 2, 1, 20,              // wideband, TPS, injections, closed loop
            40, 10, 20, 15, 1, 100, 30, 1, 1500, 15,                // closed loop, transient, coastdown
            1, 1500, 10, 1100, 1, 60, 30, 60, 20, 40,               // fuel cut, boost control
            20, 0, 0, 0, 0, 0, 0, 0                                 // boost scram, debug and tests
        };
        c.ECUOptions = options;
        double degreesPerStep = 360.0 / options[0] / 16;

        // 15 x 15 fuel and ignition maps over 500..7500 RPM and 200..3000 mBar
        c.fuelMapSpeedSites = Ushorts(500, 500, 15);
        c.fuelMapLoadSites = Ushorts(200, 200, 15);
        c.ignitionMapSpeedSites = Ushorts(500, 500, 15);
        c.ignitionMapLoadSites = Ushorts(200, 200, 15);
        c.fuelMap = new ushort[225];
        c.ignitionMap = new byte[225];
        for (int z = 0; z < 15; z++)
        {
            for (int x = 0; x < 15; x++)
            {
                double rpm = c.fuelMapSpeedSites[x];
                double load = c.fuelMapLoadSites[z];
                double efficiency = 0.8 + 0.2 * Math.Sin(Math.PI * rpm / 7500);
                c.fuelMap[z * 15 + x] = (ushort)Math.Round(200 + load * 1.8 * efficiency);
                double advance = 8 + 24 * Math.Min(rpm, 4500) / 4500 + 4 * Math.Max(0, 1000 - load) / 800 - 10 * Math.Max(0, load - 1000) / 1000;
                c.ignitionMap[z * 15 + x] = (byte)Math.Round(Clamp(advance, 2, 40) / degreesPerStep);
            }
        }

        // sensor conversions: ADC sites to temperature (C + 40) and to battery voltage (V x 10)
        c.airTemperatureConversionSites = Bytes(240, -25, 10);
        c.airTemperatureConversionValues = new byte[] { 10, 28, 40, 52, 64, 75, 88, 105, 130, 180 };
        c.coolantTemperatureConversionSites = Bytes(240, -25, 10);
        c.coolantTemperatureConversionValues = new byte[] { 10, 28, 40, 52, 64, 75, 88, 105, 130, 180 };
        c.batteryVoltageConversionSites = Bytes(25, 25, 10);
        c.batteryVoltageConversionValues = Bytes(25, 25, 10, (i, site) => site * 0.784);

        // over battery voltage: injector dead time (x 16 us) and coil dwell (x 40 us)
        c.injectorDeadTimeSites = new byte[] { 60, 80, 100, 110, 120, 130, 140, 150, 160, 180 };
        c.injectorDeadTimeValues = new byte[] { 125, 100, 82, 74, 67, 61, 56, 52, 48, 42 };
        c.dwellTimeSites = new byte[] { 60, 80, 100, 110, 120, 130, 140, 150, 160, 180 };
        c.dwellTimeValues = new byte[] { 125, 110, 95, 88, 80, 74, 68, 63, 59, 52 };

        // over air temperature, air flow and coolant temperature
        c.fuelAirTempCompensationSites = Bytes(10, 20, 10);
        c.fuelAirTempCompensationValues = Bytes(10, 20, 10, (i, site) => Clamp(100 - (site - 60) * 0.2, 80, 200));
        c.chargeTemperatureFactorSites = Bytes(10, 25, 10);
        c.chargeTemperatureFactorValues = new byte[] { 90, 80, 70, 60, 50, 42, 35, 28, 22, 18 };
        c.ignitionAirTempCompensationSites = Bytes(10, 20, 10);
        c.ignitionAirTempCompensationValues = new byte[] { 136, 134, 132, 130, 128, 126, 122, 118, 112, 104 };
        c.ignitionCoolantTempCompensationSites = Bytes(10, 20, 10);
        c.ignitionCoolantTempCompensationValues = new byte[] { 140, 136, 132, 130, 128, 128, 128, 124, 118, 110 };

        // startup enrichment (%) over 0..100 s of runtime (87 Hz ticks) and -20..100 C of coolant
        c.startupEnrichmentRuntimeSites = new ushort[] { 0, 870, 1740, 2610, 4350, 6090, 8700 };
        c.startupEnrichmentCoolantTempSites = Ushorts(20, 20, 7);
        c.startupEnrichmentMap = new byte[49];
        for (int z = 0; z < 7; z++)
        {
            for (int x = 0; x < 7; x++)
            {
                c.startupEnrichmentMap[z * 7 + x] = (byte)Math.Round(100 + (140 - c.startupEnrichmentCoolantTempSites[z]) * (1 - x / 6.0));
            }
        }

        // boost: over-boost limit, solenoid duty and closed loop target over 1000..7300 RPM
        c.overBoostLimitSites = Ushorts(1000, 700, 10);
        c.overBoostLimitValues = Ushorts(2800, -20, 10);
        c.boostSolenoidDutySites = Ushorts(1000, 700, 10);
        c.boostSolenoidDutyValues = Ushorts(30, 3, 10);
        c.targetBoostSites = Ushorts(1000, 700, 10);
        c.targetBoostValues = Ushorts(1000, 150, 10, (i, value) => Math.Min(value, 2200));

        c.transientFuelAccelClampSites = Ushorts(20, 25, 10);
        c.transientFuelAccelClampValues = Ushorts(80, -6, 10);
        c.minPWMDutySites = Bytes(10, 20, 10);
        c.MinPWMDutyValues = Bytes(150, -12, 10);

        // cranking (over coolant temperature) and closed throttle ignition (over RPM)
        c.crankingIgnitionSites = Bytes(10, 20, 10);
        c.crankingIgnitionValues = Bytes(48, 1, 10);
        c.throttleClosedIgnSites = Ushorts(500, 500, 10);
        c.throttleClosedIgnValues = Ushorts(64, 4, 10);
        c.crankingEnrichmentSites = Ushorts(10, 20, 10);
        c.crankingEnrichmentValues = Ushorts(6000, -550, 10);

        // target air fuel ratio (x 10) over RPM and load: lean in vacuum, richer under boost and at high RPM
        c.targetAFRSpeedSites = new ushort[] { 1000, 2500, 4000, 5000, 6000, 7000 };
        c.targetAFRLoadSites = new ushort[] { 300, 700, 1000, 1500, 2000, 2500 };
        c.targetAFRValues = new byte[36];
        for (int z = 0; z < 6; z++)
        {
            for (int x = 0; x < 6; x++)
            {
                double load = c.targetAFRLoadSites[z];
                double afr = load <= 700 ? 147 : load <= 1000 ? 135 : 125 - 3 * (z - 3);
                c.targetAFRValues[z * 6 + x] = (byte)(afr - 2 * Math.Max(0, x - 2));
            }
        }

        // injector linearisation (%) over open time (x 4 us)
        c.injectorLinearSpeedSites = Ushorts(25, 25, 16);
        c.injectorLinearSpeedValues = Ushorts(0, 1, 16, (i, value) => 100 + 60 * Math.Exp(-i / 2.5));
        return c;
    }
}
