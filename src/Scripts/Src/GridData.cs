	/*
	 * Holds one editable table of ECU config values: the data points plus the x steps and, when
	 * present, the z steps that index them, each widened to int for editing. The constructor keeps
	 * references to the caller's original byte or ushort arrays. Update writes the edited int
	 * values back into those same arrays, narrowing each value to the original width. Each int
	 * array is filled from whichever typed source is non-null, with byte taking precedence.
	 * dataPointHumanReadableArray must be filled by other code before GetRawValueFromHumanReadable
	 * is used.
	 */
	using UnityEngine;

	public class GridData
	{
	    public string gridName;

	    /// <summary>
	    /// Working int copy of whichever typed source array was given; it stays null if both
	    /// sources were null.
	    /// </summary>
	    public int[] dataPointsRaw;
	    /// <summary>
	    /// The same array object the caller passed in, not a copy, so Update's writes are visible
	    /// to whoever owns it.
	    /// </summary>
	    private byte[] dataPointsByte;
	    private ushort[] dataPointsUshort;

	    public string dataPointsLabel;
	    public string dataPointsValueLabel;

	    public int minDataPointValueRaw;
	    public int maxDataPointValueRaw;

	    public float[] dataPointHumanReadableArray;

	    public LiveDataTypes rawDataPointLiveData;

	    public string xStepLabel;
	    public int[] xStepArrayRaw;
	    private byte[] xStepArrayRawByte;
	    private ushort[] xStepArrayRawUshort;
	    public float[] xStepArrayHumanReadable;
	    public int minXStepRaw;
	    public int maxXStepRaw;

	    public LiveDataTypes xStepLiveData;

	    public string zStepLabel;
	    public int[] zStepArrayRaw;
	    private byte[] zStepArrayRawByte;
	    private ushort[] zStepArrayRawUshort;
	    public float[] zStepArrayHumanReadable;
	    public int minZStepRaw;
	    public int maxZStepRaw;

	    public LiveDataTypes zStepLiveData;

	    public Color[] colors;

	    public float[] colourScalar;

	    public GridData(byte[] _dataPointsByte, ushort[] _dataPointsUshort, byte[] _xStepArrayRawByte, ushort[] _xStepArrayRawUshort, byte[] _zStepArrayRawByte, ushort[] _zStepArrayRawUshort, string _gridName, string _xStepLabel, string _zStepLabel, int _maxDataPointRaw, int _minDataPointRaw, int _minXStepRaw, int _maxXStepRaw, int _minZStepRaw, int _maxZStepRaw)
	    {
	        if (_dataPointsByte != null)
	        {
	            dataPointsRaw = new int[_dataPointsByte.Length];
	            // Array.Copy widens each byte to int, so 200 stays 200; after this the int copy is
	            // independent of the source until Update runs.
	            System.Array.Copy(_dataPointsByte, dataPointsRaw, dataPointsRaw.Length);
	        }
	        else if (_dataPointsUshort != null)
	        {
	            dataPointsRaw = new int[_dataPointsUshort.Length];
	            System.Array.Copy(_dataPointsUshort, dataPointsRaw, dataPointsRaw.Length);
	        }

	        if (_xStepArrayRawByte != null)
	        {
	            xStepArrayRaw = new int[_xStepArrayRawByte.Length];
	            System.Array.Copy(_xStepArrayRawByte, xStepArrayRaw, xStepArrayRaw.Length);
	        }
	        else if (_xStepArrayRawUshort != null)
	        {
	            xStepArrayRaw = new int[_xStepArrayRawUshort.Length];
	            System.Array.Copy(_xStepArrayRawUshort, xStepArrayRaw, xStepArrayRaw.Length);
	        }

	        if (_zStepArrayRawByte != null)
	        {
	            zStepArrayRaw = new int[_zStepArrayRawByte.Length];
	            System.Array.Copy(_zStepArrayRawByte, zStepArrayRaw, zStepArrayRaw.Length);
	        }
	        else if (_zStepArrayRawUshort != null)
	        {
	            zStepArrayRaw = new int[_zStepArrayRawUshort.Length];
	            System.Array.Copy(_zStepArrayRawUshort, zStepArrayRaw, zStepArrayRaw.Length);
	        }

	        gridName = _gridName;

	        xStepLabel = _xStepLabel;
	        zStepLabel = _zStepLabel;

	        maxDataPointValueRaw = _maxDataPointRaw;
	        minDataPointValueRaw = _minDataPointRaw;

	        maxXStepRaw = _maxXStepRaw;
	        minXStepRaw = _minXStepRaw;

	        maxZStepRaw = _maxZStepRaw;
	        minZStepRaw = _minZStepRaw;

	        zStepArrayRawByte = _zStepArrayRawByte;
	        zStepArrayRawUshort = _zStepArrayRawUshort;
	        xStepArrayRawByte = _xStepArrayRawByte;
	        xStepArrayRawUshort = _xStepArrayRawUshort;
	        dataPointsByte = _dataPointsByte;
	        dataPointsUshort = _dataPointsUshort;
	    }

	    /// <summary>
	    /// Returns the index of the first entry that reaches humanReadableValue, not a value from
	    /// dataPointsRaw. The array must be non-empty, since index 0 and the last index are read
	    /// first.
	    /// </summary>
	    public int GetRawValueFromHumanReadable(float humanReadableValue)
	    {
	        bool ascending = true;

	        bool match = true;

	        //determine if values increase or decrease in the array of human readable values
	        if (dataPointHumanReadableArray[0] > dataPointHumanReadableArray[dataPointHumanReadableArray.Length - 1])
	        {
	            ascending = false;
	        }

	        for (int x = 0; x < dataPointHumanReadableArray.Length; x++)
	        {
	            if (ascending)
	            {
	                if (ascending == match)
	                {
	                    // Example: entries [0, 10, 20, 30] and input 15 return index 2, the first
	                    // entry at or above 15.
	                    if (humanReadableValue <= dataPointHumanReadableArray[x])
	                    {
	                        AugDebug.Log("Raw Value: " + dataPointHumanReadableArray[x]);
	                        return x;
	                    }
	                }
	            }
	            else //descending
	            {
	                // Example: entries [30, 20, 10, 0] and input 15 return index 2, the first
	                // entry at or below 15.
	                if (humanReadableValue >= dataPointHumanReadableArray[x])
	                {
	                    AugDebug.Log("Raw Value: " + dataPointHumanReadableArray[x]);
	                    return x;
	                }
	            }
	        }

	        // Also reached in descending order when the input is below every entry, so -5 against
	        // [30, 20, 10, 0] returns 3.
	        return dataPointHumanReadableArray.Length - 1; //return max if user has entered a number larger than that defined by the max raw value for the step
	    }

	    #region Data value update

	    //Write new data back into the data structures that mirror the underlying config layout
	    //This occurs on modification of any single data value or on load of config from disk
	    public bool Update()
	    {
	        #region Update data points
	        // Byte storage is checked before ushort, matching the precedence the constructor used
	        // to fill dataPointsRaw.
	        if (dataPointsByte != null)
	        {
	            // A length mismatch returns false before any write in this section, leaving this
	            // typed array untouched.
	            if (dataPointsByte.Length != dataPointsRaw.Length)
	            {
	                return false;
	            }

	            for (int x = 0; x < dataPointsRaw.Length; x++)
	            {
	                // In the default unchecked context the cast keeps only the low 8 bits, so 300
	                // is stored as 44 and -1 as 255.
	                dataPointsByte[x] = (byte)dataPointsRaw[x];
	            }
	        }
	        else if (dataPointsUshort != null)
	        {
	            if (dataPointsUshort.Length != dataPointsRaw.Length)
	            {
	                return false;
	            }

	            for (int x = 0; x < dataPointsRaw.Length; x++)
	            {
	                // This cast likewise keeps the low 16 bits, so 70000 is stored as 4464.
	                dataPointsUshort[x] = (ushort)dataPointsRaw[x];
	            }
	        }
	        else
	        {
	            // With no typed data array there is nothing to write into, which counts as
	            // failure.
	            return false;
	        }
	        #endregion Update data points

	        #region Update X Steps
	        // Sections run in order and each failure returns at once, so a false from the x or z
	        // section leaves the earlier sections already written.
	        if (xStepArrayRawByte != null)
	        {
	            if (xStepArrayRawByte.Length != xStepArrayRaw.Length)
	            {
	                return false;
	            }

	            for (int x = 0; x < xStepArrayRaw.Length; x++)
	            {
	                xStepArrayRawByte[x] = (byte)xStepArrayRaw[x];
	            }
	        }
	        else if (xStepArrayRawUshort != null)
	        {
	            if (xStepArrayRawUshort.Length != xStepArrayRaw.Length)
	            {
	                return false;
	            }

	            for (int x = 0; x < xStepArrayRaw.Length; x++)
	            {
	                xStepArrayRawUshort[x] = (ushort)xStepArrayRaw[x];
	            }
	        }
	        else
	        {
	            return false;
	        }
	        #endregion Update X Steps

	        #region Update Z Steps
	        // A grid without z steps is complete once its data points and x steps are written.
	        if (zStepArrayRaw == null)
	        {
	            return true;
	        }

	        if (zStepArrayRawByte != null)
	        {
	            if (zStepArrayRawByte.Length != zStepArrayRaw.Length)
	            {
	                return false;
	            }

	            for (int x = 0; x < zStepArrayRaw.Length; x++)
	            {
	                zStepArrayRawByte[x] = (byte)zStepArrayRaw[x];
	            }
	        }
	        else if (zStepArrayRawUshort != null)
	        {
	            if (zStepArrayRawUshort.Length != zStepArrayRaw.Length)
	            {
	                return false;
	            }

	            for (int x = 0; x < zStepArrayRaw.Length; x++)
	            {
	                zStepArrayRawUshort[x] = (ushort)zStepArrayRaw[x];
	            }
	        }
	        else
	        {
	            // If z steps are present but neither typed z array exists, this also counts as
	            // failure.
	            return false;
	        }
	        #endregion Update Z Steps

	        return true;
	    }

	    #endregion Data value update

	}
