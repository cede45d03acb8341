/*
 * Produces fake live-data packets so the tuner can run without an ECU. The constructor allocates
 * eight sensor and eight analogue slots and starts MAP at 1000. Each SimulateEngine call does
 * several things. It nudges MAP between its limits and moves engine speed according to MAP. It
 * refills the other sensors with random values and steps the analogue counters. It then returns
 * the packet field.
 */
using System.IO.Ports;
using UnityEngine;

public class VelroTroEngineSimulator_001
{
    public USARTLiveDataPacket_001 packet;

    //Simulation variables
    bool simMAPIncreasing;

    //
    //Internal vars
    //
    byte analogueCounter;

    public VelroTroEngineSimulator_001()
    {
        packet = new USARTLiveDataPacket_001();

        packet.analogue_values = new byte[8];
        packet.sensor_values = new ushort[8];

        packet.sensor_values[(int)SensorDataId.MAP] = 1000;
    }

    public USARTLiveDataPacket_001 SimulateEngine()
    {

        //Try to bounce between limits
        if (UnityEngine.Random.Range(0, 7000) > 6950)
            simMAPIncreasing = !simMAPIncreasing;

        // Integer Random.Range excludes its maximum, so 49 of 10000 values (9951 to 9999) pass,
        // giving about a 0.5% chance per call of resetting MAP to 1000 and climbing.
        if (UnityEngine.Random.Range(0, 10000) > 9950)
        {
            packet.sensor_values[(int)SensorDataId.MAP] = 1000;
            simMAPIncreasing = true;
        }

        // MAP rises by 0 to 19 only while below 950 and falls only while above 350.
        if (simMAPIncreasing && packet.sensor_values[(int)SensorDataId.MAP] < 950)
        {
            packet.sensor_values[(int)SensorDataId.MAP] += (ushort)UnityEngine.Random.Range(0, 20);
        }
        else if (!simMAPIncreasing && packet.sensor_values[(int)SensorDataId.MAP] > 350)
        {
            packet.sensor_values[(int)SensorDataId.MAP] -= (ushort)UnityEngine.Random.Range(0, 20);
        }

        //Simulate engine speed
        if (packet.sensor_values[(int)SensorDataId.MAP] > 700 && packet.engineSpeed < 6950)
        {
            packet.engineSpeed += (ushort)UnityEngine.Random.Range(0, 50);
        }
        else if(packet.sensor_values[(int)SensorDataId.MAP] < 700 && packet.engineSpeed > 900)
        {
            packet.engineSpeed -= (ushort)UnityEngine.Random.Range(0, 50);
        }

        // Reaching the speed ceiling forces MAP to 350, below 700, so later calls bring the speed
        // back down.
        if (packet.engineSpeed >= 6950)
        {
            packet.sensor_values[(int)SensorDataId.MAP] = 350;
        }

        //
        //Update sensor values
        //
        packet.sensor_values[(int)SensorDataId.COOLANT_TEMP] = (ushort)UnityEngine.Random.Range(120, 150);
        packet.sensor_values[(int)SensorDataId.TPS1] = (ushort)UnityEngine.Random.Range(1200, 1500);
        packet.sensor_values[(int)SensorDataId.INTAKE_AIR_TEMP] = (ushort)UnityEngine.Random.Range(80, 85);
        packet.sensor_values[(int)SensorDataId.AMBIENT_TEMP] = (ushort)UnityEngine.Random.Range(30, 35);
        packet.errorFlags = 32423;

        // analogueCounter is a byte, so the eight slots count upward and wrap from 255 to 0 across
        // calls.
        for(int i = 0; i < 8; i++)
            packet.analogue_values[i] = analogueCounter++;

        return packet;
    }
}
