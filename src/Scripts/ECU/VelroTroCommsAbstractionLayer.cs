using UnityEngine;
using System.IO.Ports;

public static class VelroTroCommsAbstractionLayer
{
    /// <summary>
    /// Get the name of any port on the system that looks like it could be a serial port
    /// Is a wrapper so that any serial port API can be used - e.g. USB
    /// </summary>
    /// <returns> An array of the names of any ports that are connected on the system </returns>
    public static string[] getCommunicationDevices()
    { 
        try {
            return SerialPort.GetPortNames();
        }
        catch {
            // Any exception yields null rather than an empty array, so callers must check for
            // null.
            return null;
        }
    }
}
