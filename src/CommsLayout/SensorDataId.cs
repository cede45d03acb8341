//Index of each calculated sensor value in USARTLiveDataPacket_001.sensor_values, as VelroTroLiveDataManager reads them
public enum SensorDataId
{
	INTAKE_AIR_TEMP = 1,
	TPS1 = 2,
	MAP = 3,
	COOLANT_TEMP = 4,
	AMBIENT_TEMP = 6
}
