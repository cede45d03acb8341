	public class ECUVariableInfo
	{
	    public string name;
	    public string variableUnit;
	    public bool variableIsBool;
	    public ushort minValue, maxValue;
	    public string tab;

	    public ECUVariableInfo(string _name, string _variableUnit, bool _variableIsBool, ushort _minValue, ushort _maxValue, string _tab = "Main")
	    {

	        name = _name;
	        variableUnit = _variableUnit;
	        variableIsBool = _variableIsBool;
	        minValue = _minValue;
	        maxValue = _maxValue;
	        tab = _tab;

	    }

	}
