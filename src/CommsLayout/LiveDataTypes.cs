/// <summary>
/// Names the live data channels by number, grouped by their comments into raw ADC readings, sensor
/// values, fuel, ignition, timing, diagnostics and dynamometer values. Every member has an explicit
/// value, and they run without gaps from 0 to 64. A new member therefore needs its own unused
/// number and cannot rely on its position in the list.
/// </summary>
public enum LiveDataTypes
{
	//RAW ADC VALUES
	ADCBatteryVoltage = 0,
	ADCCoolantSensor = 1,
	ADCAirTempSensor = 2,
	ADCMAPSensor = 3,

	/// <summary>
	/// The raw ADC channels take values 0 to 7, eight in all.
	/// </summary>
	ADCAFR = 4,
	ADCTPS = 5,
	ADCEGT = 6,
	ADCExternal = 7,

	//SENSOR VALUES
	BatteryVoltage = 8,
	AirTemperature = 9,
	ChargeTemperature = 10,
	ThrottlePosition = 11,
	
	ManifoldPressure = 12,
	CoolantTemperature = 13,
	AirFuelRatio = 14,
	TargetAFR = 15,
	Lambda = 16,
	
	ExternalThermocouple = 17,

	//FUEL VALUES
	FuelMapLoad = 18,
	EngineSpeed = 19,
	EngineAcceleration = 20,
	InjectorDeadTime = 21,
	AirFlowApproximation = 22,
	FuelAirTempCompensation = 23,
	
	//IGNITION VALUES
	BaseIgnitionAdvance = 24,
	CompensatedIgnitionAdvance = 25,

	TransientFuelEnrichment = 26,

	//TIMES
	BaseFuelTime = 27,
	CoilDwellTime = 28,

	IgnitionCoolantTempAdvance = 29,
	IgnitionAirTempAdvance = 30,

	//PWM DUTY / DIAGNOSTICS
	PWMValveDuty = 31,
	PositionErrors = 32,
	CompensatedFuelTime = 33,

	//Startup enrichment
	StartupEnrichment = 34,

	EngineRotations = 35,
	KnockCount = 36,
	FuelEconomy = 37,
	ErrorFlags = 38,

	ClosedLoopFuelCorrection = 39,

	TargetBoost = 40,

	InjectorDuty = 41,
	InjectorPulseLength = 42,
	InjectorOpenTime = 43,

	SerialErrors = 44,

	BoostDuty = 45,

	Runtime = 46,
	Runtimeraw = 47,

	//DYNAMOMETER VALUES
	DynoRollerSpeed = 48,
	DynoRollerDemand = 49,
	DynoRollerLoad = 50,
	DynoBrakeCurrent = 51,
	DynoRollerEngineSpeedRatio = 52,
	DynoRollerTorque = 53,
	DynoRollerTorqueAveraged = 54,
	DynoRollerPower = 55,
	DynoRollerPowerAveraged = 56,
	DynoControlOutput = 57,
	DynoTime = 58,
	DynoRollerAccelTorque = 59,
	FlywheelTorque = 60,
	DynoAccel = 61,
	DynoControlInput = 62,

	LaptopBattery = 63,

	/// <summary>
	/// None is the last and highest value, 64, one past LaptopBattery.
	/// </summary>
	None = 64
}
