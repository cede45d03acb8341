/*
 * Holds the ECU configuration being edited, as a layout-7 struct, together with the tuning grids
 * and variable lists built from it. The configuration can be loaded from serial bytes, a binary
 * file or an XML file. Each successful load replaces the struct and sets activeLayoutVersion. It
 * then rebuilds activeDataGridList, velrotroVariablesDescription and velroTroVariables, and calls
 * Glue.ConfigLoaded. The active struct can be returned as bytes or saved in either format.
 * activeLayoutVersion stays 0 until a load succeeds, and methods that switch on it treat any value
 * other than 7 as nothing loaded.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

public class VelrotroConfigDataHandler
{
    //
    //Public properties for accessing the variables
    //
    public List<GridData> activeDataGridList = new List<GridData>();
    /// <summary>
    /// After a load this is the same array object as activeConfigData_005.ECUOptions, so writes
    /// here change the struct and what GetEEPROM and the save methods output.
    /// </summary>
    public ushort[] velroTroVariables;
    public ECUVariableInfo[] velrotroVariablesDescription;

    //
    //Internal variables
    //

    //The config layout assigned to the current config
    int activeLayoutVersion = 0;
    /// <summary>
    /// Only meaningful while activeLayoutVersion is 7.
    /// </summary>
    ConfigurationDataLayout_005 activeConfigData_005;

    public string[] GetFaultList()
    {
        // Both paths return VelrotroGridDataConstructor_005's list, so every version string gives
        // the same result.
        string configVersion = GridFlags.ECUConfigDataLayoutVersion;

        switch(configVersion)
        {
            case "7":
                return VelrotroGridDataConstructor_005.GetECUFaultList();
        }

        return VelrotroGridDataConstructor_005.GetECUFaultList();
    }

    //Nb. does not call glue
    private bool SetEEPROM(byte[] newEEPROM)
    {
        // Parses a copy of the input. The layout comes from GridFlags, not from the bytes. Any
        // version string other than "7" returns false and leaves the active config unchanged.
        byte[] newBytes = new byte[newEEPROM.Length];
        for(int i = 0; i < newEEPROM.Length; i++)
            newBytes[i] = newEEPROM[i];

        string configVersion = GridFlags.ECUConfigDataLayoutVersion;

        switch (configVersion)
        {
           case "7":
                activeConfigData_005 = (ConfigurationDataLayout_005)VelroTroInteropServices.BytesToStruct(newBytes, typeof(ConfigurationDataLayout_005));
                activeLayoutVersion = 7;
                return true;
        }

        return false;
    }

    public byte[] GetEEPROM()
    {
        // Returns null until a layout-7 config has been loaded.
        switch (activeLayoutVersion)
        {
            case 7:
                return VelroTroInteropServices.StructToBytes(activeConfigData_005);
        }

        return null;      
    }

    public bool GetDataGridsFromSerialConfigData(byte[] newEEPROM)
    {
        AugDebug.Log("Creating grids from serial data");

        // On failure the earlier grids and config are kept, because the list is cleared only after
        // this succeeds.
        if (!SetEEPROM(newEEPROM))
            return false;

        //Clear active list
        activeDataGridList.Clear();

        switch (activeLayoutVersion)
        {
            case 7:
                //Make sure the version matches the firmware
                if(activeConfigData_005.configDataLayoutVersion != 7)
                {
                    // A mismatch is only reported; loading continues with the received data.
                    AugDebug.Log("Layout: " + activeConfigData_005.configDataLayoutVersion);
                    AugDebug.Log("The config layout value in the retreved config does not match the VelroTro firmware version.");
                    Glue.AddMessage("The config layout value in the retreved config does not match the VelroTro firmware version. Contact Contoso Engineering for support.", "OK");
                }
                List<GridData> newGrids = VelrotroGridDataConstructor_005.BuildTuningDataFromConfigData(activeConfigData_005);

                //Build the new grids on the window
                foreach (GridData newGrid in newGrids)
                {
                    //Copy new grid into active grid list
                    activeDataGridList.Add(newGrid);                 
                }

                // BuildVariableInfo takes no config input, so the descriptions are the same for
                // every layout-7 load.
                velrotroVariablesDescription = VelrotroGridDataConstructor_005.BuildVariableInfo();
                velroTroVariables = activeConfigData_005.ECUOptions;
                break;
            default:
                return false;
        }
        
        // Called only once the grids and variables are in place, so listeners see the new data.
        Glue.ConfigLoaded();
        return true;
    }

    //Public functions
    public bool GetDataGridsFromDiskConfigDataXML(string filename)
    {
        ConfigurationDataLayout_005 newConfigData;

        try
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationDataLayout_005));
            FileStream myFileStream = new FileStream(filename, FileMode.Open);
            // DTDs are prohibited and no resolver is set, so a file with a DOCTYPE fails into the
            // catch; CloseInput closes the file stream when the reader is disposed.
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, CloseInput = true };
            using (XmlReader reader = XmlReader.Create(myFileStream, readerSettings))
                newConfigData = (ConfigurationDataLayout_005)serializer.Deserialize(reader);
            myFileStream.Close();
        }
        catch (Exception e)
        {
            // Any read or parse failure returns false and leaves the active config untouched.
            AugDebug.Log("Failed to load XML: " + e.Message);
            Glue.ErrorMessage("Failed to load augml file");
            Glue.FailedToLoadConfigFromDisk();
            return false;
        }

        //Check that the configData needs to be loaded: if the ECU is connected then check version
        if (VelroTroManager.instance.IsConnected())
        {
            // Example: a file with layout 7 becomes "7" and must equal the firmware's layout
            // string; when no ECU is connected this check is skipped and any layout reaches the
            // switch.
            if (newConfigData.configDataLayoutVersion.ToString() != GridFlags.ECUConfigDataLayoutVersion)
            {
                Glue.ErrorMessage("Config file layout does not match ECU firmware so cannot be loaded.");
                // Rejected before anything is replaced, so the previous config stays active.
                return false;
            }
        }

        // Only layout 7 is accepted; any other layout shows a message and returns false with state
        // unchanged.
        switch (newConfigData.configDataLayoutVersion)
        {
            case 7:
                //Update stored data
                activeConfigData_005 = newConfigData;
                activeLayoutVersion = 7;

                //Clear grids and refill from file
                activeDataGridList.Clear();
                List<GridData> newGrids = VelrotroGridDataConstructor_005.BuildTuningDataFromConfigData(activeConfigData_005);

                //Build the new grids on the window
                foreach (GridData newGrid in newGrids)
                {
                    //Copy new grid into active grid list
                    activeDataGridList.Add(newGrid);
                }

                velrotroVariablesDescription = VelrotroGridDataConstructor_005.BuildVariableInfo();
                velroTroVariables = activeConfigData_005.ECUOptions;
                break;
            default:
                AugDebug.Log("Config data version does not match 3D Tuner");
                Glue.AddMessage("The version of this config file does not match this 3D Tuner version. Contact Contoso Engineering for support.", "OK");
                return false;
        }


        Glue.ConfigLoaded();
        return true;
    }

    public bool GetDataGridsFromDiskConfigData(string filename)
    {
        byte[] bytes;
        try
        {
            // A read error notifies Glue and returns false without touching state.
            bytes = File.ReadAllBytes(filename);
        }
        catch
        {
            Glue.ErrorMessage("Failed to load augee file");
            Glue.FailedToLoadConfigFromDisk();
            return false;
        }

        // Parsed here only to read the layout version for the checks below.
        ConfigurationDataLayout_005 newConfigData = (ConfigurationDataLayout_005)VelroTroInteropServices.BytesToStruct(bytes, typeof(ConfigurationDataLayout_005));

        //Check that the configData needs to be loaded: if the ECU is connected then check version
        if (VelroTroManager.instance.IsConnected())
        {
            if (newConfigData.configDataLayoutVersion.ToString() != GridFlags.ECUConfigDataLayoutVersion)
            {
                Glue.ErrorMessage("Config file layout does not match ECU firmware so cannot be loaded.");
                return false;
            }
        }

        //Rebuild config struct from bytes
        switch (newConfigData.configDataLayoutVersion)
        {
            // The active struct is parsed a second time from the same bytes before the grids are
            // rebuilt.
            case 7:
                //Update stored data
                activeConfigData_005 = (ConfigurationDataLayout_005)VelroTroInteropServices.BytesToStruct(bytes, typeof(ConfigurationDataLayout_005));
                activeLayoutVersion = 7;

                //Clear grids and refill from file
                activeDataGridList.Clear();
                List<GridData> newGrids = VelrotroGridDataConstructor_005.BuildTuningDataFromConfigData(activeConfigData_005);

                //Build the new grids on the window
                foreach (GridData newGrid in newGrids)
                {
                    //Copy new grid into active grid list
                    activeDataGridList.Add(newGrid);
                }

                velrotroVariablesDescription = VelrotroGridDataConstructor_005.BuildVariableInfo();
                velroTroVariables = activeConfigData_005.ECUOptions;
                break;
            default:
                AugDebug.Log("Config data version does not match 3D Tuner");
                Glue.AddMessage("The version of this config file does not match this 3D Tuner version. Contact Contoso Engineering for support.", "OK");
                return false;
        }


        Glue.ConfigLoaded();
        return true;
    }

    //Writes the currently active config data to *.augee file.
    public bool SaveActiveConfigData(string path)
    {
        // Only a loaded layout-7 config can be written; otherwise the save-failed notification
        // fires and false is returned.
        switch (activeLayoutVersion)
        {
            case 7:
                if (activeConfigData_005.Equals(null) || path == null)
                {
                    AugDebug.Log("Failed to write .augee");
                    Glue.FailedToSaveConfigToDisk();
                    return false;
                }
                try
                {
                    // Writes the raw struct bytes, the format GetDataGridsFromDiskConfigData reads
                    // back.
                    File.WriteAllBytes(path, VelroTroInteropServices.StructToBytes(activeConfigData_005));
                    Glue.ConfigSavedToDisk();
                }
                catch
                {
                    Glue.FailedToSaveConfigToDisk();
                    return false;
                }
                break;
            default:
                AugDebug.Log("Failed to write .augee");
                Glue.FailedToSaveConfigToDisk();
                return false;
        }

        return true;
    }

    public bool SaveActiveConfigDataXML(string path)
    {
        switch (activeLayoutVersion)
        {
            case 7:
                if (activeConfigData_005.Equals(null) || path == null)
                {
                    AugDebug.Log("Failed to write .augml");
                    Glue.FailedToSaveConfigToDisk();
                    return false;
                }
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationDataLayout_005));
                    // FileMode.Create overwrites any existing file at path.
                    FileStream myFileStream = new FileStream(path, FileMode.Create);
                    // This XML form is what GetDataGridsFromDiskConfigDataXML reads back.
                    serializer.Serialize(myFileStream, activeConfigData_005);
                    myFileStream.Close();

                    AugDebug.Log("Save XML complete");
                    Glue.ConfigSavedToDisk();
                }
                catch
                {
                    AugDebug.Log("Failed to write .augml");
                    Glue.FailedToSaveConfigToDisk();
                    return false;
                }
                break;
            default:
                AugDebug.Log("Failed to write .augee");
                Glue.FailedToSaveConfigToDisk();
                return false;
        }

        return true;
    }

    public int GetInjectionsPerCycle()
    {
        // Indexes the options array by VelroTroVariableType; after a load this is the same array
        // as velroTroVariables.
        return activeConfigData_005.ECUOptions[(int)VelroTroVariableType.NUM_FUEL_PULSES];
    }

    public int GetTeethPerRevolution()
    {
        return activeConfigData_005.ECUOptions[(int)VelroTroVariableType.ENG_NUM_TEETH];
    }

    public int GetActiveLayoutVersion()
    {
        return activeLayoutVersion;
    }

    /// <summary>
    /// True only for code tree 0 with config layout 7; ECUVersion does not change the result.
    /// </summary>
    public bool ECUFirmwareIsSupported(int ECUVersion, int ECUCodeTree, int configLayout)
    {
        if (ECUCodeTree == 0 && configLayout == 7)
            return true;

        return false;
    }
}
