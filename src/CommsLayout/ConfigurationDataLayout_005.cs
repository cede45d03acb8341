using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

#pragma warning disable 169		//Get rid of 'Private Field Never Used' warning
#pragma warning disable 649		//Get rid of 'Field Never Assigned To' warning

/// <summary>
/// Size=2048 fixes the marshalled size. The fields end at byte 1613 (6 + 15 + 510 + 285 + 60 + 40 +
/// 80 + 77 + 80 + 40 + 20 + 20 + 40 + 40 + 40 + 60 + 64 + 136), so the last 435 bytes are padding.
/// Growing the fields past 2048 enlarges the struct.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack=1, Size=2048)]
[XmlRoot("ConfigData")]
public struct ConfigurationDataLayout_005 {
    //MUST BE AT BEGINNING OF STRUCTURE
    public USARTCommandHeader_001 commandHeader;					//Packet header

    //Byte aligned variables for easy reading.
    public ushort codeVersion;						//2 bytes
    /// <summary>
    /// XmlSerializer takes element names from field names as written. Renaming a field stops older
    /// ConfigData XML from loading into it.
    /// </summary>
    public ushort codeTree;							//2 bytes
    public ushort configDataLayoutVersion;			//2 bytes
    /// <summary>
    /// configDataConfigured is at offset 12. The uint after it starts at odd offset 13 because
    /// Pack=1 adds no alignment.
    /// </summary>
    public byte configDataConfigured;				//Indicator of whether the data has been loaded onto the ECU before
    public uint bootloader;							//Bootloader write variable to access bootloader
    /// <summary>
    /// uniqueID ends at offset 21, where the fuel map sites begin.
    /// </summary>
    public uint uniqueID;							//PCB unique ID

    //Fuel map
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]     public ushort[] fuelMapSpeedSites;			//15 x site speeds, 30 bytes
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]							public ushort[] fuelMapLoadSites;				//15 x site loads, 30 bytes
    /// <summary>
    /// 225 entries equal 15 speed sites times 15 load sites. Both site arrays must stay 15 long for
    /// the grid to match.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 225)]										public ushort[] fuelMap;					//15x15 grid of fuel values, 450 bytes

    //Ignition map
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]				public ushort[] ignitionMapSpeedSites;		//15 x site speeds, 30 bytes
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]					public ushort[] ignitionMapLoadSites;			//15 x site loads, 30 bytes
    /// <summary>
    /// hexBinary makes XmlSerializer write the byte array as one hex string instead of the default
    /// base64.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 225), XmlElement(DataType = "hexBinary")]							public byte[]   ignitionMap;				//15x15 grid of ignition advance values, 225 bytes

    //Temperature Conversions
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]				public byte[]   airTemperatureConversionSites;		//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]			public byte[]   airTemperatureConversionValues;		//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]			public byte[]   coolantTemperatureConversionSites;		//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]			public byte[]   coolantTemperatureConversionValues;	//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]				public byte[]   batteryVoltageConversionSites;		//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]			public byte[]   batteryVoltageConversionValues;		//10 bytes

    //Injector dead time
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]	public byte[]   injectorDeadTimeSites;			//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]				public byte[]   injectorDeadTimeValues;			//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]	public byte[]   dwellTimeSites;			//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]				public byte[]   dwellTimeValues;			//10 bytes

    //Fuel / ignition correction tables
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]                        public byte[]   fuelAirTempCompensationSites;			//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]                     public byte[]   fuelAirTempCompensationValues;			//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]		                    public byte[]   chargeTemperatureFactorSites;			//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]		    public byte[]   chargeTemperatureFactorValues;			//10 bytes

    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]                  public byte[]   ignitionAirTempCompensationSites;			//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]               public byte[]   ignitionAirTempCompensationValues;		//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]               public byte[]   ignitionCoolantTempCompensationSites;		//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]           public byte[]   ignitionCoolantTempCompensationValues;	//10 bytes

    //Startup enrichment
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]                        public ushort[] startupEnrichmentRuntimeSites;			//14 bytes
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]         public ushort[] startupEnrichmentCoolantTempSites;		//14 bytes
    /// <summary>
    /// 49 entries equal 7 runtime sites times 7 coolant temperature sites.
    /// </summary>
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 49)]                                                 public byte[]   startupEnrichmentMap;					//7x7 grid, 49 bytes

    //Over boost protection
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]                                                       public ushort[] overBoostLimitSites;					//20 bytes
    /// <summary>
    /// Each Sites array and its Values array have the same length, 10 ushorts or 20 bytes each.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]                                                                          public ushort[] overBoostLimitValues;					//20 bytes
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]                                               public ushort[] boostSolenoidDutySites;					//20 bytes
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]                                                                          public ushort[] boostSolenoidDutyValues;				//20 bytes

    //Transient acceleration fuel control.
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]                                        public ushort[] transientFuelAccelClampSites;			//20 bytes
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]                                                                          public ushort[] transientFuelAccelClampValues;			//20 bytes

    //Minimum PWM duty cycle
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]			                                                        public byte[]   minPWMDutySites;                        //10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]			                                                        public byte[]   MinPWMDutyValues;                     //10 bytes

    //Cranking advance table
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]			public byte[]   crankingIgnitionSites;				//10 bytes
    [XmlElement(DataType = "hexBinary"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]		public byte[]   crankingIgnitionValues;				//10 bytes

    //Throttle closed ignition control
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]		public ushort[] throttleClosedIgnSites;				//20 bytes
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]	public ushort[] throttleClosedIgnValues;			//20 bytes

    //Cranking enrichment table
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]				public ushort[] crankingEnrichmentSites;			//20 bytes
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]		public ushort[] crankingEnrichmentValues;			//20 bytes

    //Closed loop boost control table
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]	public ushort[] targetBoostSites;					//20 bytes
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]						public ushort[] targetBoostValues;					//20 bytes

    //Target air fuel ratio
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]				public ushort[] targetAFRSpeedSites;				//12 bytes
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]					public ushort[] targetAFRLoadSites;					//12 bytes
    /// <summary>
    /// This byte array has no hexBinary attribute, so XML stores it as base64, unlike the other
    /// byte tables. 36 equals 6 speed sites times 6 load sites.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]	public byte[]   targetAFRValues;					//36 bytes

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]		public ushort[] injectorLinearSpeedSites;			//32 bytes
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]			public ushort[] injectorLinearSpeedValues;			//32 bytes

    //ECU option flags
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 68)]						public ushort[] ECUOptions;							//136 bytes
}
