/// <summary>
/// One-byte command codes of the serial link, with 0xFF as the reply to a bad CRC; the final six
/// names are aliases.
/// </summary>
internal enum USARTCommandTypes : byte {
	USARTCommand_SaveConfigToEEPROM = 0,
	USARTCommand_SendLiveDataPacket = 1,
	USARTCommand_SendConfigData = 2,
	USARTCommand_UpdateConfigData = 3,

	USARTCommand_SendECUData = 4,

	USARTCommand_StartBootloader = 5,
	USARTCommand_StartMainProgram = 6,

	USARTCommand_ProgramFlashPage = 7,
	USARTCommand_GetBootloaderStatus = 8,
	USARTCommand_PingBootloader = 9,

	USARTCommand_Android = 20,
	USARTCommand_Security = 21,

	USARTCommand_CRCFailure = 0xFF,		//Response sent when CRC is incorrect

	/// <summary>
	/// An alias equals its target's byte, so ToString on such a value may give either name.
	/// </summary>
	SetEEPROM = USARTCommand_SaveConfigToEEPROM,
	GetData = USARTCommand_SendLiveDataPacket,
	GetEEPROM = USARTCommand_SendConfigData,
	SetRAM = USARTCommand_UpdateConfigData,
	GetECUData = USARTCommand_SendECUData,
	SecurityPacket = USARTCommand_Security
}
