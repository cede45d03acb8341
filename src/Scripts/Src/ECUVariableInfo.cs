	/// <summary>
	/// Describes one ECU variable: its name, unit, boolean flag, bounds and tab (default "Main").
	/// The int bounds are cast to ushort, so values outside 0–65535 wrap.
	/// </summary>
	public class ECUVariableInfo
	{
	    public string name;
	    public string variableUnit;
	    public bool variableIsBool;
	    public ushort minValue, maxValue;
	    public string tab;

	    public ECUVariableInfo(string _name, string _variableUnit, bool _variableIsBool, int _minValue, int _maxValue, string _tab = "Main")
	    {

	        name = _name;
	        variableUnit = _variableUnit;
	        variableIsBool = _variableIsBool;
	        minValue = (ushort)_minValue;
	        maxValue = (ushort)_maxValue;
	        tab = _tab;

	    }

	}
