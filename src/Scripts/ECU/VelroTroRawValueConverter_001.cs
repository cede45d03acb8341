using System;
using UnityEngine;

/// <summary>
/// Worked values for the conversions below. Battery raw 125 gives 12.5. Temperature raw 130 gives
/// 90 and raw 40 gives 0.
/// </summary>
public static class VelroTroRawValueConverter_001
{
	public static float BatteryVoltageRawToHuman(int rawValue)
	{
		return (float)Math.Round(rawValue / 10.0f,1);
	}
	public static float TargetAFRRawToHuman(int rawValue)
	{
		return rawValue / 10.0f;
	}
	
	public static float AirTemperatureRawToHuman(int rawValue)
	{
		return rawValue - 40.0f;
	}
	public static float CoolantTemperatureRawToHuman(int rawValue)
	{
		return rawValue - 40.0f;
	}
	public static float ThrottlePositionRawToHuman(int rawValue)
	{
		return rawValue;
	}
	public static float ManifoldPressureRawToHuman(int rawValue)
	{
		return rawValue;
	}
	public static float AirFuelRatioRawToHuman(int rawValue)
	{
		return (float)Math.Round((rawValue / 100.0f),2);
	}
	
	public static float LambdaRawToHuman(int rawValue)
	{
		// Raw 1470 gives an AFR of 14.70, divided by 14.7 gives a lambda of 1.00.
		return (float)Math.Round(((rawValue / 100.0f) / 14.7f),2);
	}
	public static float ExternalADCRawToHuman(int rawValue)
	{
		// Scales 0..255 to 0..5, so raw 255 gives 5.00.
		return (float)Math.Round(rawValue * 0.0196078431f,2);
	}
	public static float ExternalThermocoupleRawToHuman(int rawValue)
	{
		return rawValue;
	}
	public static float EngineSpeedRawToHuman(int rawValue)
	{
		return rawValue;
	}

	public static float InjectorDeadTimeRawToHuman(int rawValue)
	{
		return (rawValue * 0.016f);
	}
	public static float FuelCoolantTemperatureCompensationRawToHuman(int rawValue)
	{
		return rawValue;
	}
	public static float FuelAirTemperatureCompensationRawToHuman(int rawValue)
	{
		return rawValue;
	}
	public static float IgnitionAdvanceRawToHuman(int rawValue)
	{
		// Any exception, such as the manager or handler not being set up yet, yields 0.
		try
		{
			float teethPerRevolution = 0;
			
			teethPerRevolution = VelroTroManager.instance.velroTroConfigDataHandler.GetTeethPerRevolution();
			// Each count is one sixteenth of a tooth angle. With 36 teeth that is 10/16 = 0.625
			// degrees per count, so raw 16 gives 10.0.
			return (float)Math.Round((rawValue * ((360f/teethPerRevolution)/16f) ),2);
		}
		catch(Exception)
		{
			return 0;
		}
	}
	public static float FuelTimeRawToHuman(int rawValue)
	{
		return (float)Math.Round((rawValue * 0.004f),3);
	}
	public static float OpenTimeRawToHuman(int rawValue)
	{
		return (float)Math.Round((rawValue * 4.0f),3);
	}
	
	public static float DwellTimeRawToHuman(int rawValue)
	{
		return (rawValue * 40.0f)/1000.0f;
	}
	
	public static float SensorResistanceRawToHuman(int adc)
	{
		float voltage = 0.019607843137254902f * adc;
		
		// adc 255 gives 5 V and a zero denominator, so r1 is infinite and the result below goes
		// negative and is clamped.
		float r1 = (1000 * voltage ) / ( 5.0f - voltage);
		
		// Removes a fixed parallel conductance from the measured value. This goes negative once
		// 1/r1 falls below that conductance.
		float parallelResistor = 1.0f/(1.0f/r1 - 0.0001615509f);
		//Sensor is an airflowmeter, but can share with the cat input and egt to enable
		//cat monitoring and EGT vauge readings
		
		//For a Mazda with no battery connect whilst no electrical power is being supplied to the MAF
		//the ECU will see an open circuit and set the max value on the gauge
		//something to avoid if planning to ignition valuecheck.
		if(parallelResistor < 0)
		{
			parallelResistor = 500000.0f;
		}
		return (float)Math.Round(parallelResistor);
	}
	
	public static float ADCVoltageRawToHuman(int rawValue)
	{
		return (float)Math.Round(rawValue * 0.0196078431f,2);
	}
	
	public static float IgnCompRawToHuman(int rawValue)
	{
		// The value is centred on 128. With 36 teeth, raw 112 gives -10.0, raw 144 gives +10.0,
		// and raw 128 gives 0.
		if(rawValue < 128)
		{
			return -IgnitionAdvanceRawToHuman(128 - rawValue);
		}
		else if(rawValue > 128)
		{
			return IgnitionAdvanceRawToHuman(rawValue - 128);
		}
		else
		{
			return IgnitionAdvanceRawToHuman(0);
		}
	}
}
