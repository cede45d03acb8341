/*
 * Turns one ConfigurationDataLayout_005 into tuning grids for display, and supplies fixed label
 * tables for ECU faults and scalar variables. BuildTuningDataFromConfigData calls one private
 * builder per map. Each builder reads that map's value and site arrays from the config and runs
 * the Check helpers on them. The helpers can clamp or regenerate entries in place, so the same
 * repaired arrays go into the new GridData. Each builder also fills lookup tables with one float
 * per raw value from 0 to the grid's max, converted through VelroTroRawValueConverter_001 or
 * copied as is. It then sets labels, live-data sources and a three-colour scale. The helpers share
 * no state; the only order that matters is that validation runs before the GridData is
 * constructed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// The class is static and has no fields, so nothing is kept between calls and every result is
/// rebuilt from the arguments given.
/// </summary>
public static class VelrotroGridDataConstructor_005  {

    /// <summary>
    /// Returns 23 labels, indices 0 through 22, in a fixed order. Each call allocates a new array,
    /// so a caller may change its copy without affecting later calls. Any code that reads these
    /// labels by position will see every later label shift if an entry is inserted or removed here.
    /// </summary>
    public static string[]  GetECUFaultList()
    {
        return new string[] {
            "Config Error",
            "Limp Mode",
            "Security Enabled",
            "Throttle is Closed",
            "Boost Control Active",
            "Closed Loop Fueling Active",
            "Fuel Cut Active",
            "Engine Stable",
            "Engine at Idle",
            "Manifold Pressure Stable",
            "ECU Watchdog Reset",
            "ECU Power on Reset",
            "Misfire Detection Active",
            "Misfire Detected Cylinder 1",
            "Misfire Detected Cylinder 2",
            "Misfire Detected Cylinder 3",
            "Misfire Detected Cylinder 4",
            "Reference Sensor Detected",
            "Speed Sensor Functional",
            "AFR Sensor Operational",
            "Perimit Boost Scram",
            "Boost Scram Active",
            "Overboost Protection Triggered"
        };
    }

    /// <summary>
    /// Builds the metadata for 68 scalar settings, one object per index from 0 to 67. Every slot is
    /// assigned exactly once, so the returned array holds no null entries.
    /// </summary>
    public static ECUVariableInfo[] BuildVariableInfo()
    {
        // The length must equal the highest index used plus one. Adding entry 68 without growing
        // the array throws IndexOutOfRangeException. Growing it without filling the new slot
        // leaves a null in the result.
        ECUVariableInfo[] info = new ECUVariableInfo[68];

        // Each entry passes a display name, a unit string (sometimes empty), false, two integers
        // and a group name. In every entry the first integer is smaller than the second, for
        // example 116 and 138 here.
        info[0] = new ECUVariableInfo("Teeth Per Revolution", "teeth", false, 116, 138, "Triggering");
        info[1] = new ECUVariableInfo("Stroke tooth on ref pulse", "", false, 0, 70, "Triggering");
        info[2] = new ECUVariableInfo("Rotation tooth on ref pulse", "", false, 0, 138, "Triggering");
        info[3] = new ECUVariableInfo("Cylinder Banks", "", false, 2, 3, "Triggering");
        info[4] = new ECUVariableInfo("Cylinder pair 1 TDC tooth", "", false, 0, 132, "Triggering");
        info[5] = new ECUVariableInfo("Cylinder pair 2 TDC tooth", "", false, 0, 132, "Triggering");
        info[6] = new ECUVariableInfo("Cylinder pair 3 TDC tooth", "", false, 0, 132, "Triggering");
        info[7] = new ECUVariableInfo("Wasted spark mode", "", false, 0, 2, "Ignition");
        info[8] = new ECUVariableInfo("Cranking RPM Threshold", "RPM", false, 0, 1000, "Cranking");
        info[9] = new ECUVariableInfo("Cranking Dwell Teeth", "teeth", false, 5, 100, "Cranking");
        info[10] = new ECUVariableInfo("Rev Limit", "RPM", false, 0, 8000, "Rev Limit");
        info[11] = new ECUVariableInfo("Limp Mode Rev Limit", "RPM", false, 0, 4000, "Rev Limit");
        info[12] = new ECUVariableInfo("Idle Target", "RPM", false, 0, 2000, "Idle Control");
        // A unit of "0/1" marks a two-state setting, and the matching integers are 0 and 1. Index
        // 44 uses "0/1/2" with 0 and 2 in the same way.
        info[13] = new ECUVariableInfo("Idle Ignition Advance Mode", "0/1", false, 0, 1, "Idle Control");
        info[14] = new ECUVariableInfo("Idle Disable Transient Fuel", "0/1", false, 0, 1, "Idle Control");
        info[15] = new ECUVariableInfo("Idle PWM Integral Gain", "error/x", false, 0, 500, "Idle Control");
        info[16] = new ECUVariableInfo("Idle PWM Max Int Gain", "", false, 0, 100, "Idle Control");
        info[17] = new ECUVariableInfo("Idle PWM Integral Frequency", "87hz Ticks", false, 0, 100, "Idle Control");
        info[18] = new ECUVariableInfo("Idle PWM Slow Rate Threshold", "rpm", false, 50, 500, "Idle Control");
        info[19] = new ECUVariableInfo("Idle PWM Slow Rate Counter", "", false, 0, 20, "Idle Control");
        // Entries that share a group are not always adjacent. Index 20 belongs to Cranking while
        // its neighbours are in Idle Control, and indices 48 and 49 go back to Idle Control after
        // the Fuel block.
        info[20] = new ECUVariableInfo("Idle Valve Afterstart Boost", "raw", false, 0, 100, "Cranking");
        info[21] = new ECUVariableInfo("Idle/Stable Fuel Filter Constant", "beta", false, 0, 20, "Fuel");
        info[22] = new ECUVariableInfo("EGT ADC channel source", "", false, 0, 7, "Sensors");
        info[23] = new ECUVariableInfo("MAP Sensor Min Value", "mBar", false, 0, 2000, "Sensors");
        info[24] = new ECUVariableInfo("MAP Sensor Max Value", "mBar", false, 0, 4000, "Sensors");
        info[25] = new ECUVariableInfo("MAP Sensor Min Offset", "10-bit", false, 0, 1024, "Sensors");
        info[26] = new ECUVariableInfo("MAP Sensor Max Offset", "10-bit", false, 0, 1024, "Sensors");
        info[27] = new ECUVariableInfo("MAP Low  Error Filter", "beta", false, 0, 20, "Sensors");
        info[28] = new ECUVariableInfo("MAP Filter Constant", "", false, 1, 50, "Sensors");
        info[29] = new ECUVariableInfo("MAP Filter 1500rpm Min Threshold", "mbar", false, 0, 200, "Sensors");
        info[30] = new ECUVariableInfo("MAP Filter 3000rpm Min Threshold", "mbar", false, 0, 200, "Sensors");
        info[31] = new ECUVariableInfo("Wideband Min", "AFR * 100", false, 0, 4000, "Sensors");
        info[32] = new ECUVariableInfo("Wideband Max", "AFR * 100", false, 0, 4000, "Sensors");
        info[33] = new ECUVariableInfo("Wideband Min Offset", "8-bit", false, 0, 255, "Sensors");
        info[34] = new ECUVariableInfo("Wideband Max Offset", "8-bit", false, 0, 255, "Sensors");
        info[35] = new ECUVariableInfo("TPS Closed ADC", "", false, 0, 1024, "Sensors");
        info[36] = new ECUVariableInfo("TPS Fully Open ADC", "", false, 0, 1024, "Sensors");
        info[37] = new ECUVariableInfo("Injections/4 Stroke Cycle", "", false, 1, 2, "Fuel");
        info[38] = new ECUVariableInfo("Closed Loop Fueling Enabled", "0/1", false, 0, 1, "Fuel");
        info[39] = new ECUVariableInfo("Closed Loop Fueling Int Gain L", "", false, 0, 500, "Fuel");
        info[40] = new ECUVariableInfo("Closed Loop Fueling Int Gain H", "", false, 0, 500, "Fuel");
        info[41] = new ECUVariableInfo("Closed Loop Fueling Prop Gain L", "", false, 0, 500, "Fuel");
        info[42] = new ECUVariableInfo("Closed Loop Fueling Prop Gain H", "", false, 0, 500, "Fuel");
        info[43] = new ECUVariableInfo("Closed Loop Max Correction", "%", false, 5, 50, "Fuel");
        info[44] = new ECUVariableInfo("Batch Injection Strategy", "0/1/2", false, 0, 2, "Fuel");
        info[45] = new ECUVariableInfo("Transient Pool Percentage", "", false, 0, 300, "Fuel");
        info[46] = new ECUVariableInfo("Transient Recovery Percentage", "", false, 0, 100, "Fuel");
        info[47] = new ECUVariableInfo("Enable Engine Stable Fuel Filter", "0/1", false, 0, 1, "Fuel");

        // The unit "rpm/s*-1" is a display string only; nothing in this method converts or uses
        // units.
        info[48] = new ECUVariableInfo("Coastdown Deccel Accel Trigger", "rpm/s*-1", false, 0, 5000, "Idle Control");
        info[49] = new ECUVariableInfo("Coastdown Deccel Idle Valve Boost", "%", false, 0, 100, "Idle Control");
        info[50] = new ECUVariableInfo("Coasting fuel cut enabled", "", false, 0, 1, "Fuel");
        info[51] = new ECUVariableInfo("Coasting fuel cut RPM limit", "RPM", false, 1000, 2000, "Fuel");
        info[52] = new ECUVariableInfo("EBC Freq", "87hz Ticks", false, 0, 100, "Boost Control");
        info[53] = new ECUVariableInfo("EBC MAP Trigger", "mBar", false, 0, 4000, "Boost Control");
        info[54] = new ECUVariableInfo("EBC TPS Control Enabled", "0/1", false, 0, 1, "Boost Control");
        info[55] = new ECUVariableInfo("EBC TPS Threshold", "%", false, 0, 100, "Boost Control");
        info[56] = new ECUVariableInfo("EBC Integral Gain Low", "", false, 0, 500, "Boost Control");
        info[57] = new ECUVariableInfo("EBC Integral Gain High", "", false, 0, 500, "Boost Control");
        info[58] = new ECUVariableInfo("EBC Prop Gain Low", "", false, 0, 500, "Boost Control");
        info[59] = new ECUVariableInfo("EBC Prop Gain High", "", false, 0, 500, "Boost Control");
        info[60] = new ECUVariableInfo("EBC Max Correction", "%", false, 1, 50, "Boost Control");
        info[61] = new ECUVariableInfo("EBC Permit Boost Scram", "0/1", false, 0, 1, "Boost Control");
        // The six Test-group entries span 0 to 65535, the full range of a 16-bit unsigned value.
        info[62] = new ECUVariableInfo("Debug", "", false, 0, 65535, "Test");
        info[63] = new ECUVariableInfo("Test Mode", "", false, 0, 65535, "Test");
        info[64] = new ECUVariableInfo("Test 1", "", false, 0, 65535, "Test");
        info[65] = new ECUVariableInfo("Test 2", "", false, 0, 65535, "Test");
        info[66] = new ECUVariableInfo("Test 3", "", false, 0, 65535, "Test");
        info[67] = new ECUVariableInfo("Test 4", "", false, 0, 65535, "Test");

        return info;
    }

    /// <summary>
    /// Builds 22 grids in a fixed order, each from one map in configData. Each builder may clamp or
    /// regenerate the arrays it reads before wrapping them, so after this call those arrays hold
    /// the checked values. A null configData throws NullReferenceException in the first builder.
    /// </summary>
    public static List<GridData> BuildTuningDataFromConfigData(ConfigurationDataLayout_005 configData)
    {
        List<GridData> data = new List<GridData>(){};

        // The list was just created empty, so this Clear removes nothing.
        data.Clear();

        // The order of these Add calls fixes each grid's index in the result: the fuel map is at
        // 0, the ignition map at 1, and TargetAFR at 21.
        data.Add(FuelMapData(configData));
        data.Add(IgnitionMapData(configData));
        data.Add(FuelAirTempCompensation(configData));
        data.Add(ChargeTemperatureFactor(configData));
        data.Add(CrankingFuelTime(configData));
        data.Add(CrankingIgnitionAdvance(configData));
        data.Add(StartupEnrichment(configData));
        data.Add(TransientEnrichment(configData));
        data.Add(IgnitionAirTempCompensation(configData));
        data.Add(IgnitionCoolantTempCompensation(configData));
        data.Add(ThrottleClosedIgnitionAdvance(configData));
        data.Add(AirTempSensorConversion(configData));
        data.Add(CoolantTempSensorConversion(configData));
        data.Add(BatteryVoltageConversion(configData));
        data.Add(InjectorDeadTime(configData));
        data.Add(InjectorLinearisation(configData));
        data.Add(DwellTimeConversion(configData));
        data.Add(MinPWMValveDuty(configData));
        data.Add(BoostSolenoidDuty(configData));
        data.Add(OverBoost(configData));
        data.Add(TargetBoost(configData));
        data.Add(TargetAFR(configData));
        return data;
    }

    // ascendingValues - true = numbers increasing, false = numbers decreasing

    static bool CheckByteStepsArray(byte[] array, int min, int max, bool ascendingValues, string name)
    {
        // A null array, which is how a builder marks an unused axis, returns false at once and
        // changes nothing.
        if (array == null)
        {
            return false;
        }
        // Collects any failed rule in one flag, so the repair below runs once per array rather
        // than once per bad element.
        bool error = false;

        // Ascending mode requires every value to be within [min, max], each value to be strictly
        // greater than the one before it, and the last value to be at least max/10.
        if (ascendingValues)
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] > max)
                {
                    error = true;
                }
                if (array[i] < min)
                {
                    error = true;
                }
            }

            // Equal neighbours also fail: [0, 40, 40, 200] is rejected because 40 is not greater
            // than 40.
            for (int i = 1; i < array.Length; i++)
            {
                if (array[i] <= array[i - 1])
                {
                    error = true;
                }
            }
            // Rejects an axis whose top is too low, even if it is in range and strictly
            // increasing. With max 255, max/10 is 25 by integer division, so [0, 5, 10, 20] is
            // regenerated. An empty array throws IndexOutOfRangeException here, because
            // array.Length - 1 is -1.
            if (array[array.Length - 1] < max / 10)
            {
                error = true;
            }
            if (error)
            {
                AugDebug.Log("Error in byte step array " + name);
            }
            if (error)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    // On any error the whole array is replaced by evenly spaced steps of
                    // max/Length, starting at 0. For max 255 and 8 elements the step is 31, giving
                    // 0, 31, 62, 93, 124, 155, 186, 217. The top step stays below max, because the
                    // last element is step × (Length - 1).
                    array[i] = (byte)(((ushort)max / (ushort)array.Length) * (ushort)i);
                }
            }
            // Without an error every value already passed the range check, so these two clamps
            // change nothing. After a regeneration only the first element, which is 0, can be
            // raised, and only when min is above 0. Later elements are not checked against min
            // again.
            if (array[array.Length - 1] > max)
            {
                array[array.Length - 1] = (byte)max;
            }
            if (array[0] < min)
            {
                array[0] = (byte)min;
            }
        }
        else
        {
            // Descending mode checks the same range but requires each value to be strictly less
            // than the one before it. It has no max/10 rule.
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] > max)
                {
                    error = true;
                }
                if (array[i] < min)
                {
                    error = true;
                }
            }

            // [200, 150, 150, 10] fails because 150 is not less than 150.
            for (int i = 1; i < array.Length; i++)
            {
                if (array[i] >= array[i - 1])
                {
                    error = true;
                }
            }

            if (error)
            {
                AugDebug.Log("Error in byte step array " + name);
            }
            if (error)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    // Regeneration counts down from max in steps of max/Length. For max 255 and 8
                    // elements this gives 255, 224, 193, 162, 131, 100, 69, 38.
                    array[i] = (byte)(max - ((max / array.Length) * i));
                }
            }
            // An empty array throws IndexOutOfRangeException here. A non-empty array is only
            // changed when its last element is below min, since a regenerated first element
            // already equals max.
            if (array[array.Length - 1] < min)
            {
                array[array.Length - 1] = (byte)min;
            }
            if (array[0] > max)
            {
                array[0] = (byte)max;
            }
        }
        // Returns true only when the array passed every rule unchanged, and false after a repair
        // or for null input.
        if (error)
        {
            return false;
        }
        return true;
    }

    // ascendingValues - true = numbers increasing, false = numbers decreasing

    static bool CheckUshortStepsArray(ushort[] array, int min, int max, bool ascendingValues, string name)
    {
        // The 16-bit counterpart of the byte version, with the same rules, but its return value is
        // reversed: it returns true when a repair happened. Null still returns false.
        if (array == null)
        {
            return false;
        }
        bool error = false;

        // Ascending mode again requires values within [min, max], strictly increasing, with the
        // last value at least max/10.
        if (ascendingValues)
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] > max)
                {
                    error = true;
                }
                if (array[i] < min)
                {
                    error = true;
                }
            }

            for (int i = 1; i < array.Length; i++)
            {
                if (array[i] <= array[i - 1])
                {
                    error = true;
                }
            }
            // With max 10000 the last site must be at least 1000. With max 65535, used by the
            // startup runtime axis, it must be at least 6553, or the whole axis is regenerated.
            if (array[array.Length - 1] < max / 10)
            {
                error = true;
            }
            if (error)
            {
                AugDebug.Log("Error in increasing ushort step array " + name);
            }
            if (error)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    // With max 10000 and 16 sites the step is 625, giving 0, 625, … 9375. With 10
                    // sites it gives 0, 1000, … 9000.
                    array[i] = (ushort)(((ushort)max / (ushort)array.Length) * (ushort)i);
                }
            }
            // These clamps only matter after a regeneration with min above 0; otherwise the range
            // check has already guaranteed the bounds. An empty array throws here.
            if (array[array.Length - 1] > max)
            {
                array[array.Length - 1] = (ushort)max;
            }
            if (array[0] < min)
            {
                array[0] = (ushort)min;
            }
        }
        else
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] > max)
                {
                    error = true;
                }
                if (array[i] < min)
                {
                    error = true;
                }
            }

            // Descending mode needs each value strictly below the previous one, and nothing is
            // required of the last value beyond the range check.
            for (int i = 1; i < array.Length; i++)
            {
                if (array[i] >= array[i - 1])
                {
                    error = true;
                }
            }

            if (error)
            {
                AugDebug.Log("Error in decreasing ushort step array " + name);
            }
            if (error)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    // For max 255 and 5 sites the step is 51, giving 255, 204, 153, 102, 51.
                    array[i] = (ushort)(max - ((max / array.Length) * i));
                }
            }
            if (array[array.Length - 1] < min)
            {
                array[array.Length - 1] = (ushort)min;
            }
            if (array[0] > max)
            {
                array[0] = (ushort)max;
            }
        }
        // Returns true when the array failed a rule and was rewritten, and false when it was valid
        // or null.
        return error;
    }

    /// <summary>
    /// Clamps each map value into [min, max] individually instead of regenerating the array, so
    /// valid neighbours keep their values. A null array returns false. An empty array returns false
    /// without logging.
    /// </summary>
    static bool CheckByteDataPoints(byte[] dataPoints, int min, int max, string name)
    {
        if (dataPoints == null)
        {
            return false;
        }
        bool error = false;

        for (int i = 0; i < dataPoints.Length; i++)
        {
            // The upper bound is tested first, then the lower. With min 100, a stored 90 becomes
            // 100. With max 255 on a byte array, the upper branch can never fire.
            if (dataPoints[i] > max)
            {
                error = true;
                dataPoints[i] = (byte)max;
            }
            if (dataPoints[i] < min)
            {
                error = true;
                dataPoints[i] = (byte)min;
            }
        }

        // Logs once per array, however many elements were clamped.
        if (error)
        {
            AugDebug.Log("Error in data points byte array for " + name);
        }
        // Returns true when at least one element was changed.
        return error;
    }

    /// <summary>
    /// The 16-bit version of the clamp, with the same order, null handling and return meaning as
    /// the byte version.
    /// </summary>
    static bool CheckUshortDataPoints(ushort[] dataPoints, int min, int max, string name)
    {
        if (dataPoints == null)
        {
            return false;
        }
        bool error = false;

        for (int i = 0; i < dataPoints.Length; i++)
        {
            // With max 7000, a stored 7200 becomes 7000. With min 1000, a stored 800 becomes 1000.
            if (dataPoints[i] > max)
            {
                error = true;
                dataPoints[i] = (ushort)(max);
            }
            if (dataPoints[i] < min)
            {
                error = true;
                dataPoints[i] = (ushort)(min);
            }
        }

        if (error)
        {
            AugDebug.Log("Error in data points ushort array for " + name);
        }
        return error;
    }

    /// <summary>
    /// The fuel map is 2-D, with 16-bit values and 16-bit speed and load axes. The byte slots stay
    /// null, so the byte checks return at once and GridData gets null for byte data and both byte
    /// axes.
    /// </summary>
    static GridData FuelMapData(ConfigurationDataLayout_005 configData)
    {
        ushort[] swDataPoints = configData.fuelMap;
        byte[] swXArray = null;
        ushort[] swXArray16 = configData.fuelMapSpeedSites;
        byte[] swZArray = null;
        ushort[] swZArray16 = configData.fuelMapLoadSites;

        string titleName = "Fuel Map";

        string xArrayLabel = "Engine Speed (RPM)";
        string zArrayLabel = "Fuel Map Load";

        // Values are held to 0–7000, speed sites to 0–10000 and load sites to 0–6000. These same
        // bounds size the lookup tables below.
        int dataMax = 7000;
        int dataMin = 0;

        int xMin = 0;
        int xMax = 10000;

        int zMin = 0;
        int zMax = 6000;

        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        // Both 16-bit axes must rise strictly. A last speed site under 1000, or a last load site
        // under 600, causes that axis to be regenerated.
        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        // The byte data array is null for this map, so this call does nothing. The clamping is
        // done by the 16-bit call that follows.
        CheckByteDataPoints(null, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints, dataMin, dataMax, titleName);

        GridData GD = new GridData(null, swDataPoints, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.rawDataPointLiveData = LiveDataTypes.BaseFuelTime;
        GD.xStepLiveData = LiveDataTypes.EngineSpeed;
        GD.zStepLiveData = LiveDataTypes.FuelMapLoad;
        GD.dataPointsValueLabel = "ms";
        GD.dataPointsLabel = "Injector Time";

        // Each table has max+1 entries, one for every raw value from 0 to max. Because the checks
        // keep every stored value within that range, each stored raw value falls inside its table.
        // The sizes here are 7001, 10001 and 6001 floats.
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        GD.zStepArrayHumanReadable = new float[zMax+1];

        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.FuelTimeRawToHuman(i);
        }
        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.EngineSpeedRawToHuman(i);
        }
        for (int i = 0; i < GD.zStepArrayHumanReadable.Length; i++)
        {
            // The load axis is labelled "Fuel Map Load", but it is converted with the manifold
            // pressure conversion over its 6001 raw values.
            GD.zStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.ManifoldPressureRawToHuman(i);
        }

        // The three colours pair with colourScalar by index, at 0, 0.5 and 1, so both arrays must
        // keep the same length.
        GD.colors = new Color[] { Color.green, Color.white, Color.blue };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// The ignition map is 2-D, with byte advance values over 16-bit speed and load axes. The load
    /// axis is capped at 4000, compared with 6000 on the fuel map.
    /// </summary>
    static GridData IgnitionMapData(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = configData.ignitionMap;
        ushort[] swDataPoints16 = null;
        byte[] swXArray = null;
        ushort[] swXArray16 = configData.ignitionMapSpeedSites;
        byte[] swZArray = null;
        ushort[] swZArray16 = configData.ignitionMapLoadSites;

        string titleName = "Ignition Map";

        string xArrayLabel = "Engine Speed (RPM)";
        string zArrayLabel = "Engine Load (mBar)";

        int dataMax = 255;
        int dataMin = 0;

        int xMin = 0;
        int xMax = 10000;

        int zMin = 0;
        int zMax = 4000;

        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        // Since the bounds are 0–255 and the values are bytes, this clamp cannot change anything.
        // The 16-bit data call after it gets null and returns at once.
        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.rawDataPointLiveData = LiveDataTypes.BaseIgnitionAdvance;
        GD.xStepLiveData = LiveDataTypes.EngineSpeed;
        GD.zStepLiveData = LiveDataTypes.ManifoldPressure;

        // The tables cover 256 advance values, 10001 speed values and 4001 pressure values.
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        GD.zStepArrayHumanReadable = new float[zMax+1];

        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.IgnitionAdvanceRawToHuman(i);
        }
        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.EngineSpeedRawToHuman(i);
        }
        for (int i = 0; i < GD.zStepArrayHumanReadable.Length; i++)
        {
            GD.zStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.ManifoldPressureRawToHuman(i);
        }
        GD.dataPointsValueLabel = "°";
        GD.dataPointsLabel = "Ignition Advance";

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D table with byte values over byte sites. The sites are checked with ascendingValues
    /// false, so they must fall strictly from first to last.
    /// </summary>
    static GridData AirTempSensorConversion(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = configData.airTemperatureConversionValues;
        ushort[] swDataPoints16 = null;
        byte[] swXArray = configData.airTemperatureConversionSites;
        ushort[] swXArray16 = null;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Air Temperature Sensor Conversion";

        string xArrayLabel = "Resistance (Ohms)";
        string zArrayLabel = "";

        int dataMax = 190;
        int dataMin = 0;

        int xMin = 0;
        int xMax = 255;

        int zMin = 0;
        int zMax = 0;

        // If the site order or range check fails, the sites are rebuilt counting down from 255,
        // for example 255, 224, … 38 for 8 sites. The z calls get null arrays and return at once.
        CheckByteStepsArray(swXArray, xMin, xMax, false, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, false, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, false, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, false, titleName);

        // Values are held to 0–190, so the temperature table built below needs 191 entries.
        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        // No z-axis table is allocated, because this map has no second axis.
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];

        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.AirTemperatureRawToHuman(i);
        }
        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.SensorResistanceRawToHuman(i);
        }

        GD.xStepLabel = xArrayLabel;
        GD.dataPointsValueLabel = "°C";
        GD.dataPointsLabel = "Temperature";
        // Only the x axis gets a live-data source; rawDataPointLiveData is left unset here.
        GD.xStepLiveData = LiveDataTypes.ADCAirTempSensor;

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// Built the same way as the air sensor table: byte values from 0 to 190 over byte sites that
    /// must strictly decrease, with the x axis shown as resistance.
    /// </summary>
    static GridData CoolantTempSensorConversion(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = configData.coolantTemperatureConversionValues;
        ushort[] swDataPoints16 = null;
        byte[] swXArray = configData.coolantTemperatureConversionSites;
        ushort[] swXArray16 = null;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Coolant Temperature Sensor Conversion";

        string xArrayLabel = "Resistance (Ohms)";
        string zArrayLabel = "";

        int dataMax = 190;
        int dataMin = 0;

        int xMin = 0;
        int xMax = 255;

        int zMin = 0;
        int zMax = 0;

        // An increasing or out-of-range site list is replaced by a descending sequence starting at
        // 255.
        CheckByteStepsArray(swXArray, xMin, xMax, false, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, false, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, false, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, false, titleName);

        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        // Values are turned into text through the coolant conversion, and sites through the same
        // resistance conversion the air sensor uses.
        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.CoolantTemperatureRawToHuman(i);
        }
        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.SensorResistanceRawToHuman(i);
        }
        GD.dataPointsLabel = "Temperature";
        GD.dataPointsValueLabel = "°C";
        GD.xStepLabel = xArrayLabel;
        GD.xStepLiveData = LiveDataTypes.ADCCoolantSensor;

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 2-D map with byte values over a 16-bit runtime axis and a 16-bit coolant axis. Values
    /// below 100 are raised to 100.
    /// </summary>
    static GridData StartupEnrichment(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = configData.startupEnrichmentMap;
        ushort[] swDataPoints16 = null;
        byte[] swXArray = null;
        ushort[] swXArray16 = configData.startupEnrichmentRuntimeSites;
        byte[] swZArray = null;
        ushort[] swZArray16 = configData.startupEnrichmentCoolantTempSites;

        string titleName = "Startup Enrichment";

        string xArrayLabel = "Runtime (s)";
        string zArrayLabel = "Coolant Temperature";

        int dataMax = 255;
        int dataMin = 100;

        int xMin = 0;
        int xMax = 65535;

        int zMin = 0;
        int zMax = 255;

        // Both axes must increase strictly. The runtime axis, with max 65535, must end at or above
        // 6553, which is about 75.3 s at 87 counts per second. The coolant axis must end at or
        // above 25.
        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        // dataMin is 100, so every stored value under 100 is raised to 100. The byte type already
        // caps the top at 255.
        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.rawDataPointLiveData = LiveDataTypes.StartupEnrichment;
        GD.xStepLiveData = LiveDataTypes.Runtimeraw;
        GD.zStepLiveData = LiveDataTypes.CoolantTemperature;

        GD.dataPointHumanReadableArray = new float[dataMax+1];
        // The runtime table has 65536 entries, one for every possible 16-bit raw value.
        GD.xStepArrayHumanReadable = new float[xMax+1];
        GD.zStepArrayHumanReadable = new float[zMax+1];

        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.FuelCoolantTemperatureCompensationRawToHuman(i);
        }
        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            // Runtime is shown as raw counts divided by 87. For example, raw 870 is shown as 10.0
            // and raw 65535 as about 753.3.
            GD.xStepArrayHumanReadable[i] = i / 87f;
        }
        for (int i = 0; i < GD.zStepArrayHumanReadable.Length; i++)
        {
            GD.zStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.CoolantTemperatureRawToHuman(i);
        }
        GD.dataPointsValueLabel = "%";
        GD.dataPointsLabel = "Startup Enrichment";

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D byte table with both values and sites allowed the full 0–255 range. In practice only
    /// the ordering rules and the max/10 rule on the sites can force a change.
    /// </summary>
    static GridData BatteryVoltageConversion(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = configData.batteryVoltageConversionValues;
        ushort[] swDataPoints16 = null;
        byte[] swXArray = configData.batteryVoltageConversionSites;
        ushort[] swXArray16 = null;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Battery Voltage Scaling";

        string xArrayLabel = "ADC Voltage (V)";
        string zArrayLabel = "";

        int dataMax = 255;
        int dataMin = 0;

        int xMin = 0;
        int xMax = 255;

        int zMin = 0;
        int zMax = 0;

        // The sites must increase strictly and end at 25 or above. Otherwise they are rebuilt as
        // 0, 31, 62, … for 8 sites.
        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        // Values go through the battery voltage conversion, and sites through the ADC voltage
        // conversion. Each table has 256 entries.
        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.BatteryVoltageRawToHuman(i);
        }
        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.ADCVoltageRawToHuman(i);
        }
        GD.xStepLabel = xArrayLabel;
        GD.dataPointsValueLabel = "V";
        GD.dataPointsLabel = "Battery Voltage";
        GD.xStepLiveData = LiveDataTypes.ADCBatteryVoltage;

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D byte table of dead times indexed by battery voltage. Every value is allowed from 0 to
    /// 255, so the value clamp has no effect.
    /// </summary>
    static GridData InjectorDeadTime(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = configData.injectorDeadTimeValues;
        ushort[] swDataPoints16 = null;
        byte[] swXArray = configData.injectorDeadTimeSites;
        ushort[] swXArray16 = null;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Injector Dead Time Compensation";

        string xArrayLabel = "Battery Voltage (V)";
        string zArrayLabel = "";

        int dataMax = 255;
        int dataMin = 0;

        int xMin = 0;
        int xMax = 255;

        int zMin = 0;
        int zMax = 0;

        // The voltage sites must increase strictly and end at 25 or more, or they are regenerated.
        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.dataPointsLabel = "Injector Dead Time";
        GD.dataPointsValueLabel = "ms";
        GD.xStepLabel = xArrayLabel;
        // Both tables are allocated before the live-data assignment and filled after it, since
        // only their sizes are needed up front.
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        GD.xStepLiveData = LiveDataTypes.BatteryVoltage;

        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.InjectorDeadTimeRawToHuman(i);
        }

        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            // The x axis uses the battery voltage conversion, the same conversion the battery
            // scaling map uses for its values.
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.BatteryVoltageRawToHuman(i);
        }

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D map with 16-bit cranking fuel values over 16-bit coolant sites. The values may reach
    /// 50000, so this builder allocates 50001 entries for its value table.
    /// </summary>
    static GridData CrankingFuelTime(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = null;
        ushort[] swDataPoints16 = configData.crankingEnrichmentValues;
        byte[] swXArray = null;
        ushort[] swXArray16 = configData.crankingEnrichmentSites;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Cranking Fuel Time";

        string xArrayLabel = "Coolant Temperature (°C)";
        string zArrayLabel = "";

        int dataMax = 50000;
        int dataMin = 0;

        int xMin = 0;
        int xMax = 255;

        int zMin = 0;
        int zMax = 0;

        // With xMax 255 the coolant sites must end at 25 or above. Otherwise they are regenerated
        // as max/Length steps from 0.
        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        // Values above 50000 are clamped to 50000. Below 0 cannot occur for an unsigned type.
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.dataPointsLabel = "Cranking Fuel Time";
        GD.dataPointsValueLabel = "ms";
        GD.xStepLabel = xArrayLabel;
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        GD.xStepLiveData = LiveDataTypes.CoolantTemperature;

        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            // This uses the same fuel time conversion as the main fuel map, so both grids show a
            // given raw value as the same milliseconds.
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.FuelTimeRawToHuman(i);
        }

        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.CoolantTemperatureRawToHuman(i);
        }

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D 16-bit map of target pressure over 16-bit speed sites. dataMin 1000 means any stored
    /// target under 1000 is raised to 1000.
    /// </summary>
    static GridData TargetBoost(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = null;
        ushort[] swDataPoints16 = configData.targetBoostValues;
        byte[] swXArray = null;
        ushort[] swXArray16 = configData.targetBoostSites;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Target Boost Pressure";

        string xArrayLabel = "Engine Speed (Rpm)";
        string zArrayLabel = "";

        int dataMax = 3000;
        int dataMin = 1000;

        int xMin = 0;
        int xMax = 10000;

        int zMin = 0;
        int zMax = 0;

        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        // The speed sites must rise strictly and end at 1000 or above. Otherwise they become
        // max/Length steps up from 0.
        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.dataPointsLabel = "Manifold Pressure";
        GD.dataPointsValueLabel = "mBar";
        GD.xStepLabel = xArrayLabel;
        GD.xStepLiveData = LiveDataTypes.EngineSpeed;

        // The value table has 3001 entries and the speed table 10001.
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];

        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            // No conversion is applied: raw value i is shown as i, in the mBar unit set above. The
            // speed axis below is shown raw the same way.
            GD.dataPointHumanReadableArray[i] = i;
        }

        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = i;
        }

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D 16-bit map of pulse width scaling over 16-bit open-time sites. Values are held to
    /// 0–300, and sites to 0–2000.
    /// </summary>
    static GridData InjectorLinearisation(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = null;
        ushort[] swDataPoints16 = configData.injectorLinearSpeedValues;
        byte[] swXArray = null;
        ushort[] swXArray16 = configData.injectorLinearSpeedSites;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Injector Linearisation";

        string xArrayLabel = "Injector Open Time (us)";
        string zArrayLabel = "";

        int dataMax = 300;
        int dataMin = 0;

        int xMin = 0;
        int xMax = 2000;

        int zMin = 0;
        int zMax = 0;

        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        // The open-time sites must end at 200 or more, which is 2000/10, or be regenerated.
        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.dataPointsLabel = "Pulse Width Scaling";
        GD.dataPointsValueLabel = "%";
        GD.xStepLabel = xArrayLabel;
        GD.xStepLiveData = LiveDataTypes.InjectorOpenTime;

        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];

        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            // Values are shown unconverted, with raw i as i%. Only the x axis goes through a
            // converter.
            GD.dataPointHumanReadableArray[i] = i;
        }

        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.OpenTimeRawToHuman(i);
        }

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D 16-bit duty map over 16-bit speed sites. Values are held between 15 and 85, so any
    /// stored 0 is raised to 15 and any stored 90 is lowered to 85.
    /// </summary>
    static GridData BoostSolenoidDuty(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = null;
        ushort[] swDataPoints16 = configData.boostSolenoidDutyValues;
        byte[] swXArray = null;
        ushort[] swXArray16 = configData.boostSolenoidDutySites;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Boost Solenoid Duty";

        string xArrayLabel = "Engine Speed (RPM)";
        string zArrayLabel = "";

        int dataMax = 85;
        int dataMin = 15;

        int xMin = 0;
        int xMax = 10000;

        int zMin = 0;
        int zMax = 0;

        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.dataPointsLabel = "Duty Cycle";
        GD.dataPointsValueLabel = "%";
        GD.xStepLabel = xArrayLabel;
        // The value table has 86 entries. Entries 0–14 exist in it, though the clamp keeps stored
        // values from using them.
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        GD.xStepLiveData = LiveDataTypes.EngineSpeed;

        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            // Duty is shown as the raw number, so raw 50 is shown as 50%.
            GD.dataPointHumanReadableArray[i] = i;
        }

        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.EngineSpeedRawToHuman(i);
        }

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D 16-bit pressure limit map over 16-bit speed sites, with limits held to 0–4000.
    /// </summary>
    static GridData OverBoost(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = null;
        ushort[] swDataPoints16 = configData.overBoostLimitValues;
        byte[] swXArray = null;
        ushort[] swXArray16 = configData.overBoostLimitSites;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Over Boost Limit";

        string xArrayLabel = "Engine Speed (RPM)";
        string zArrayLabel = "";

        int dataMax = 4000;
        int dataMin = 0;

        int xMin = 0;
        int xMax = 10000;

        int zMin = 0;
        int zMax = 0;

        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        // With xMax 10000 the speed sites must end at 1000 or above, or be regenerated.
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.dataPointsLabel = "Manifold Pressure";
        GD.dataPointsValueLabel = "mBar";
        GD.xStepLabel = xArrayLabel;
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        GD.xStepLiveData = LiveDataTypes.EngineSpeed;

        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            // Limits are shown unconverted, so raw 2500 is shown as 2500 mBar. Speed sites go
            // through the engine speed conversion.
            GD.dataPointHumanReadableArray[i] = i;
        }

        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.EngineSpeedRawToHuman(i);
        }

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D 16-bit map of fuel clamp percentages, 0–100, over 16-bit sites limited to 0–255.
    /// </summary>
    static GridData TransientEnrichment(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = null;
        ushort[] swDataPoints16 = configData.transientFuelAccelClampValues;
        byte[] swXArray = null;
        ushort[] swXArray16 = configData.transientFuelAccelClampSites;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Transient Fuel Clamp";

        string xArrayLabel = "Air Flow Approximation";
        string zArrayLabel = "";

        int dataMax = 100;
        int dataMin = 0;

        int xMin = 0;
        int xMax = 255;

        int zMin = 0;
        int zMax = 0;


        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        // The sites must increase strictly and end at 25 or more, because 255/10 is 25.
        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.dataPointsLabel = "Percent Fuel Time";
        GD.dataPointsValueLabel = "%";
        GD.xStepLabel = xArrayLabel;
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        // The x axis takes its live value from AirFlowApproximation, while its table below is
        // filled through EngineSpeedRawToHuman.
        GD.xStepLiveData = LiveDataTypes.AirFlowApproximation;

        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            // Percentages are shown as raw numbers, 0 to 100.
            GD.dataPointHumanReadableArray[i] = i;
        }

        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.EngineSpeedRawToHuman(i);
        }

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D 16-bit advance map over 16-bit speed sites. Values are limited to 0–255 even though
    /// they are stored as 16-bit.
    /// </summary>
    static GridData ThrottleClosedIgnitionAdvance(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = null;
        ushort[] swDataPoints16 = configData.throttleClosedIgnValues;
        byte[] swXArray = null;
        ushort[] swXArray16 = configData.throttleClosedIgnSites;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Throttle Closed Ignition Advance";

        string xArrayLabel = "Engine Speed (RPM)";
        string zArrayLabel = "";

        int dataMax = 255;
        int dataMin = 0;

        int xMin = 0;
        int xMax = 10000;

        int zMin = 0;
        int zMax = 0;

        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        // Any stored value above 255 is clamped to 255. That keeps it within the 256-entry advance
        // table built below.
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.dataPointsLabel = "Ignition Advance";
        GD.dataPointsValueLabel = "°";
        GD.xStepLabel = xArrayLabel;
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        GD.xStepLiveData = LiveDataTypes.EngineSpeed;

        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.IgnitionAdvanceRawToHuman(i);
        }

        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            // Speed sites are shown as raw numbers, unlike the ignition map, which converts its
            // speed axis.
            GD.xStepArrayHumanReadable[i] = i;
        }

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D byte map of dwell values over byte battery-voltage sites. Both cover 0–255, so only
    /// the site ordering and max/10 rules can alter data.
    /// </summary>
    static GridData DwellTimeConversion(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = configData.dwellTimeValues;
        ushort[] swDataPoints16 = null;
        byte[] swXArray = configData.dwellTimeSites;
        ushort[] swXArray16 = null;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Ignition Coil Dwell Compensation";

        string xArrayLabel = "Battery Voltage (V)";
        string zArrayLabel = "";

        int dataMax = 255;
        int dataMin = 0;

        int xMin = 0;
        int xMax = 255;

        int zMin = 0;
        int zMax = 0;

        // The sites must rise strictly to at least 25, or they are rebuilt as even steps from 0.
        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.dataPointsLabel = "Dwell Time";
        GD.dataPointsValueLabel = "ms";
        GD.xStepLabel = xArrayLabel;
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        GD.xStepLiveData = LiveDataTypes.BatteryVoltage;

        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            // Both tables have 256 entries. Dwell goes through its own conversion, and the voltage
            // axis through the battery voltage conversion.
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.DwellTimeRawToHuman(i);
        }

        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.BatteryVoltageRawToHuman(i);
        }

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D byte map of fuel compensation over byte air temperature sites. Values are held between
    /// 80 and 200.
    /// </summary>
    static GridData FuelAirTempCompensation(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = configData.fuelAirTempCompensationValues;
        ushort[] swDataPoints16 = null;
        byte[] swXArray = configData.fuelAirTempCompensationSites;
        ushort[] swXArray16 = null;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Fuel Air Temperature Compensation";

        string xArrayLabel = "Air Temperature (°C)";
        // zArrayLabel is null here, while the earlier 1-D builders pass an empty string. Both are
        // passed straight to GridData.
        string zArrayLabel = null;


        int dataMax = 200;
        int dataMin = 80;

        int xMin = 0;
        int xMax = 255;

        int zMin = 0;
        int zMax = 0;
        
        // The air temperature sites must increase strictly and end at 25 or above.
        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        // Stored values below 80 are raised to 80, and values above 200 are lowered to 200. Either
        // change is logged once for this map.
        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.rawDataPointLiveData = LiveDataTypes.FuelAirTempCompensation;
        GD.xStepLiveData = LiveDataTypes.AirTemperature;
        // The value table has 201 entries, covering raw 0–200, including the range below 80 that
        // the clamp keeps unused.
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.FuelAirTemperatureCompensationRawToHuman(i);
        }
        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.AirTemperatureRawToHuman(i);
        }
        GD.dataPointsValueLabel = "%";
        GD.dataPointsLabel = "Fuel Enrichment";

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D byte map of factors from 0 to 100 over byte sites from 0 to 255. Values above 100 are
    /// lowered to 100.
    /// </summary>
    static GridData ChargeTemperatureFactor(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = configData.chargeTemperatureFactorValues;
        ushort[] swDataPoints16 = null;
        byte[] swXArray = configData.chargeTemperatureFactorSites;
        ushort[] swXArray16 = null;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Charge Temperature Factor";

        string xArrayLabel = "Gas Flow Approximation";
        string zArrayLabel = null;


        int dataMax = 100;
        int dataMin = 0;

        int xMin = 0;
        int xMax = 255;

        int zMin = 0;
        int zMax = 0;
        
        // The sites must increase strictly and end at 25 or above, or they are regenerated.
        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        // The data points are tagged with the AirTemperature live value, and the x axis with
        // AirFlowApproximation.
        GD.rawDataPointLiveData = LiveDataTypes.AirTemperature;
        GD.xStepLiveData = LiveDataTypes.AirFlowApproximation;
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        // Neither table converts anything: value i and site i are each shown as i.
        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            GD.dataPointHumanReadableArray[i] = i;
        }
        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = i;
        }
        GD.dataPointsValueLabel = "%";
        GD.dataPointsLabel = "Charge Temperature Factor";

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D byte map of minimum valve duty over byte coolant sites. Values are held between 10 and
    /// 170.
    /// </summary>
    static GridData MinPWMValveDuty(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = configData.MinPWMDutyValues;
        ushort[] swDataPoints16 = null;
        byte[] swXArray = configData.minPWMDutySites;
        ushort[] swXArray16 = null;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Minimum Idle PWM Valve Duty";

        string xArrayLabel = "Coolant Temperature (°C)";
        string zArrayLabel = null;

        int dataMax = 170;
        int dataMin = 10;

        int xMin = 0;
        int xMax = 255;

        int zMin = 0;
        int zMax = 0;

        // The coolant sites must increase strictly and end at 25 or above.
        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        // A stored 5 is raised to 10, and a stored 200 is lowered to 170.
        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.xStepLiveData = LiveDataTypes.CoolantTemperature;
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            // Raw duty is shown as a percentage of 180. Raw 90 is shown as 50%, raw 170 (the max)
            // as about 94.4%, and raw 10 (the min) as about 5.6%.
            GD.dataPointHumanReadableArray[i] = (i / 180f) * 100;
        }
        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.CoolantTemperatureRawToHuman(i);
        }
        GD.dataPointsValueLabel = "%";
        GD.dataPointsLabel = "Duty Cycle";

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D byte advance map over byte coolant sites. Values cover the full 0–255, so the value
    /// clamp changes nothing.
    /// </summary>
    static GridData CrankingIgnitionAdvance(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = configData.crankingIgnitionValues;
        ushort[] swDataPoints16 = null;
        byte[] swXArray = configData.crankingIgnitionSites;
        ushort[] swXArray16 = null;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Cranking Ignition Advance";

        string xArrayLabel = "Coolant Temperature (°C)";
        string zArrayLabel = null;

        int dataMax = 255;
        int dataMin = 0;

        int xMin = 0;
        int xMax = 255;

        int zMin = 0;
        int zMax = 0;

        // Only the sites can be altered here: they must increase strictly and end at 25 or above.
        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.xStepLiveData = LiveDataTypes.CoolantTemperature;
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            // Values use the same advance conversion as the main ignition map, so a given raw
            // value reads the same in both.
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.IgnitionAdvanceRawToHuman(i);
        }
        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.CoolantTemperatureRawToHuman(i);
        }
        GD.dataPointsValueLabel = "°";
        GD.dataPointsLabel = "Ignition Advance";

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 1-D byte map of ignition changes over byte air temperature sites. Values are held between
    /// 64 and 192.
    /// </summary>
    static GridData IgnitionAirTempCompensation(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = configData.ignitionAirTempCompensationValues;
        ushort[] swDataPoints16 = null;
        byte[] swXArray = configData.ignitionAirTempCompensationSites;
        ushort[] swXArray16 = null;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Ignition Air Temperature Compensation";

        string xArrayLabel = "Air Temperature (°C)";
        string zArrayLabel = null;


        int dataMax = 192;
        int dataMin = 64;

        int xMin = 0;
        int xMax = 255;

        int zMin = 0;
        int zMax = 0;

        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        // A stored 40 is raised to 64, and a stored 220 is lowered to 192.
        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.rawDataPointLiveData = LiveDataTypes.IgnitionAirTempAdvance;
        GD.xStepLiveData = LiveDataTypes.AirTemperature;
        // The value table has 193 entries and goes through IgnCompRawToHuman. The coolant
        // compensation map below uses the same conversion.
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.IgnCompRawToHuman(i);
        }
        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.AirTemperatureRawToHuman(i);
        }
        GD.dataPointsValueLabel = "°C";
        GD.dataPointsLabel = "Ignition Change";

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// Matches the air temperature compensation map, with byte values from 64 to 192 and the same
    /// conversion, but its x axis is coolant temperature.
    /// </summary>
    static GridData IgnitionCoolantTempCompensation(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = configData.ignitionCoolantTempCompensationValues;
        ushort[] swDataPoints16 = null;
        byte[] swXArray = configData.ignitionCoolantTempCompensationSites;
        ushort[] swXArray16 = null;
        byte[] swZArray = null;
        ushort[] swZArray16 = null;

        string titleName = "Ignition Coolant Temperature Compensation";

        string xArrayLabel = "Coolant Temperature (°C)";
        string zArrayLabel = null;

        int dataMax = 192;
        int dataMin = 64;

        int xMin = 0;
        int xMax = 255;

        int zMin = 0;
        int zMax = 0;

        // The coolant sites must increase strictly and end at 25 or above, or they are regenerated
        // as even steps from 0.
        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.rawDataPointLiveData = LiveDataTypes.IgnitionCoolantTempAdvance;
        GD.xStepLiveData = LiveDataTypes.CoolantTemperature;
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            // Both compensation maps share IgnCompRawToHuman, so a raw value shows the same change
            // in either grid.
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.IgnCompRawToHuman(i);
        }
        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.CoolantTemperatureRawToHuman(i);
        }
        GD.dataPointsValueLabel = "°";
        GD.dataPointsLabel = "Ignition Change";

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }

    /// <summary>
    /// A 2-D map with byte target values over 16-bit speed and load axes. Values are held between
    /// 100 and 160.
    /// </summary>
    static GridData TargetAFR(ConfigurationDataLayout_005 configData)
    {
        byte[] swDataPoints = configData.targetAFRValues;
        ushort[] swDataPoints16 = null;
        byte[] swXArray = null;
        ushort[] swXArray16 = configData.targetAFRSpeedSites;
        byte[] swZArray = null;
        ushort[] swZArray16 = configData.targetAFRLoadSites;

        string titleName = "Target AFR";

        string xArrayLabel = "Engine Speed (RPM)";
        string zArrayLabel = "Engine Load (mBar)";

        int dataMax = 160;
        int dataMin = 100;

        int xMin = 0;
        int xMax = 10000;

        int zMin = 0;
        int zMax = 4000;

        CheckByteStepsArray(swXArray, xMin, xMax, true, titleName);
        CheckByteStepsArray(swZArray, zMin, zMax, true, titleName);

        // The speed axis must end at 1000 or above and the load axis at 400 or above, or that axis
        // is regenerated.
        CheckUshortStepsArray(swXArray16, xMin, xMax, true, titleName);
        CheckUshortStepsArray(swZArray16, zMin, zMax, true, titleName);

        // A stored 90 is raised to 100, and a stored 170 is lowered to 160.
        CheckByteDataPoints(swDataPoints, dataMin, dataMax, titleName);
        CheckUshortDataPoints(swDataPoints16, dataMin, dataMax, titleName);

        GridData GD = new GridData(swDataPoints, swDataPoints16, swXArray, swXArray16, swZArray, swZArray16, titleName, xArrayLabel, zArrayLabel, dataMax, dataMin, xMin, xMax, zMin, zMax);
        GD.rawDataPointLiveData = LiveDataTypes.AirFuelRatio;
        GD.xStepLiveData = LiveDataTypes.EngineSpeed;
        GD.zStepLiveData = LiveDataTypes.ManifoldPressure;
        // The tables hold 161 AFR values, 10001 speed values and 4001 pressure values. Every raw
        // value the checks allow has an entry.
        GD.dataPointHumanReadableArray = new float[dataMax+1];
        GD.xStepArrayHumanReadable = new float[xMax+1];
        GD.zStepArrayHumanReadable = new float[zMax+1];
        for (int i = 0; i < GD.dataPointHumanReadableArray.Length; i++)
        {
            GD.dataPointHumanReadableArray[i] = VelroTroRawValueConverter_001.TargetAFRRawToHuman(i);
        }
        for (int i = 0; i < GD.xStepArrayHumanReadable.Length; i++)
        {
            GD.xStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.EngineSpeedRawToHuman(i);
        }
        for (int i = 0; i < GD.zStepArrayHumanReadable.Length; i++)
        {
            GD.zStepArrayHumanReadable[i] = VelroTroRawValueConverter_001.ManifoldPressureRawToHuman(i);
        }
        GD.dataPointsValueLabel = ":1";
        GD.dataPointsLabel = "Target AFR";

        GD.colors = new Color[] { Color.green, Color.yellow, Color.red };
        GD.colourScalar = new float[] { 0, 0.5f, 1 };

        return GD;
    }
}
