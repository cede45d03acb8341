using System.Runtime.InteropServices;

#pragma warning disable 649		//Get rid of 'Field Never Assigned To' warning
#pragma warning disable 612		//Get rid of 'TypeOrMemberis Obsolete warning'

//Used to read & write single select variables from RAM (not EEPROM) for debugging
[StructLayout(LayoutKind.Sequential, Pack=1)]
public struct USARTWriteToRamHeader_001 {
	/// <summary>
	/// Sequential layout with Pack=1 leaves no padding, so field order is the exact byte order on
	/// the wire. The 6-byte command header always comes first.
	/// </summary>
	public USARTCommandHeader_001 commandHeader;							//Packet header
	/// <summary>
	/// startByte and count are 16-bit, so each ranges over 0 to 65535.
	/// </summary>
	public ushort startByte;												//RAM byte to start at
	public ushort count;													//Number of bytes to read / write
}

//Live data packet
[StructLayout(LayoutKind.Sequential, Pack=1)]
public struct USARTLiveDataPacket_001 {
	public USARTCommandHeader_001 commandHeader;														//Packet header
	/// <summary>
	/// A ByValArray must hold exactly SizeConst elements when marshalled, or the marshaller throws.
	/// Here that is 8 bytes.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)] public byte[] analogue_values;					//(8)-Raw values from the 8 analogue sensor channels
	/// <summary>
	/// There are 8 ushorts, giving 16 bytes at offset 14, straight after the 6-byte header and 8
	/// analogue bytes.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)] public ushort[] sensor_values;					//(16)-Calculated sensor values
	public byte injectorDeadTime;																		//(8)-Injector dead time
	public ushort fuelMapBaseValue;																	//(16)-Fuel map value
	public ushort cylinderRequiredFuel;																//(16)-Cylinder required fuel
	public byte chargeTemp;																			//(8)-Temperature of charge before entering cylinder				
	public byte fuelAirTemperatureCompensation;														//(8)-Fuel correction temperature compensation factor
	public ushort startupEnrichment;																	// (16)-Startup enrichment value
	public ushort transientEnrichment;																// (16)-Transient enrichment value
	public byte ignitionMapAdvance;																	//(8)-Ignition timing degrees
	public byte ignitionAirTempAdvance;																// (8)-Ignition timing change from air temperature
	public byte ignitionCoolantTempAdvance;															// (8)-Ignition timing change from coolant temperature
	public byte ignitionCompensatedAdvance;															//(8)-Ignition timing degrees
	public byte dwellTime;																				//(8)-Ignition coil dwell time
	public byte boostDuty;																				//(8)-Boost control valve duty cycle
	public byte pwmValveDuty;																			// (8)-PWM valve duty cycle
	public ushort positionSensorErrors;																// (16)-Position sensor errors tracker
	public ushort engineSpeed;																			// (16)-Engine speed
	public short engineAcceleration;																	// (16)-Engine RPM rate of change
	public ushort engineRotations;																		// (16)-Number of engine rotations
	public short targetBoost;																			// (16)-Boost pressure target
	public ushort knockCount;																			// (16)-Number of times engine has knocked
	public ushort runtime87hz;																			//(16)-Time that program has been on
	public ushort closedLoopFuelCorrection;															// (16)-Fuel correction from closed loop control
	public ushort targetAFR;																			// (16)-Target AFR
	public byte airFlowApproximation;																	//(8)-approximation of air flow through engine
	/// <summary>
	/// With Pack=1 this 4-byte int is not aligned. It sits directly after the preceding byte.
	/// </summary>
	public int errorFlags;																				// (32)-Engine running error flags
	public byte eepromSent;																			//(8)-Set if EEPROM setting have been sent
}

/// <summary>
/// A 6-byte header plus five ushorts gives 16 bytes in total.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack=1)]
public struct USARTECUDataPacket_001 {
	public USARTCommandHeader_001 commandHeader;					//Packet header
	public ushort codeVersion;										//2 bytes
	public ushort codeTree;											//2 bytes
	public ushort configDataLayout;									//2 bytes
	public ushort sizeOfUsart;										//2 bytes
	public ushort sizeOfConfig;										//2 bytes
}
