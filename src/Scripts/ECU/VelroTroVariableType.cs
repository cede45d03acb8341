//Index of each ECU option in ConfigurationDataLayout_005.ECUOptions, as VelrotroGridDataConstructor_005.BuildVariableInfo names them
public enum VelroTroVariableType
{
    /// <summary>
    /// These values are array indexes into ECUOptions, so renumbering them changes which option is
    /// read.
    /// </summary>
    ENG_NUM_TEETH = 0,
    NUM_FUEL_PULSES = 37
}
