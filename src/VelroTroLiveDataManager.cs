/*
 * Collects engine and dyno telemetry into named, time-stamped streams, tracks each stream's
 * running minimum and maximum, and turns the latest values into CSV rows that are queued and then
 * appended to a log file. Initialise builds the fixed list of engine streams, and AddDynoStreams
 * can extend it; both sort the list by name, and that order sets both the order packets are
 * processed in and the column order of every CSV row. Engine packets arrive through
 * ProcessNewLiveDataPacket, dyno JSON through ProcessDynoDataPacket, and the laptop battery
 * reading through ProcessGenericLiveData; whichever of these runs first sets logStartTicks, and
 * the CSV time column counts from it. CreateLogString queues a row of the latest values in
 * logData, and SaveLogData later picks the file name, writes the header and flushes the queue in
 * batches. Initialise must run before any packet arrives, because the first-packet setup looks up
 * the laptop battery stream without a null check.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Schema;
using SimpleJSON;
using UnityEngine.UI;

/// <summary>
/// Not a Unity component; callers create an instance and drive it by calling Initialise, the packet
/// methods and SaveLogData.
/// </summary>
public class VelroTroLiveDataManager
{
	/// <summary>
	/// Each stream keeps its items in arrival order, so the last item is the latest value;
	/// Initialise and AddDynoStreams replace this list with a sorted copy, so any reference held to
	/// the old list goes stale.
	/// </summary>
	public List<VelroTroLiveDataStream> dataStreams = new List<VelroTroLiveDataStream>();

	/// <summary>
	/// Counts engine packets only; as a ushort it wraps from 65535 back to 0.
	/// </summary>
	public ushort liveDataPacketCount;
	/// <summary>
	/// Stays empty until the first SaveLogData call chooses a file name, and then stays fixed for
	/// the life of this instance.
	/// </summary>
	private string logPath = "";
	/// <summary>
	/// Queued CSV rows, one per CreateLogString call, which SaveLogData drains oldest first.
	/// </summary>
	public List<string> logData = new List<string>();
	/// <summary>
	/// Per-stream cap; trimming removes one item before each add, so a stream settles at 5001
	/// items: 5001 items, remove one to get 5000, add one to get 5001 again.
	/// </summary>
	private int maxStreamItems = 5000;

	/// <summary>
	/// Set at the end of Initialise so that a second call adds no duplicate streams.
	/// </summary>
	public bool mIsInitialised;
	public bool liveDataStarted;
		
	/// <summary>
	/// Builds the fixed engine stream list once; it must run before any packet method, because
	/// those methods look streams up by type.
	/// </summary>
	public void Initialise()
	{
		if (mIsInitialised) { return; }

		//add streams
		dataStreams.Add(new VelroTroLiveDataStream("Battery Voltage", "V", LiveDataTypes.BatteryVoltage, 0f, 20f));
		dataStreams.Add(new VelroTroLiveDataStream("Air Temperature", "°C", LiveDataTypes.AirTemperature, -40f, 120f));
		dataStreams.Add(new VelroTroLiveDataStream("Charge Temperature", "°C", LiveDataTypes.ChargeTemperature, -40f, 120f));
		dataStreams.Add(new VelroTroLiveDataStream("Throttle Position", "°", LiveDataTypes.ThrottlePosition, 0f, 100f));
		dataStreams.Add(new VelroTroLiveDataStream("Manifold Pressure", "mBar", LiveDataTypes.ManifoldPressure, 0f, 4000f));
		dataStreams.Add(new VelroTroLiveDataStream("Boost Target", "mBar", LiveDataTypes.TargetBoost, 0f, 4000f));
		dataStreams.Add(new VelroTroLiveDataStream("Coolant Temperature", "°C", LiveDataTypes.CoolantTemperature, -40f, 120f));
		dataStreams.Add(new VelroTroLiveDataStream("Air Fuel Ratio", ":1", LiveDataTypes.AirFuelRatio, 8f, 18f));
		dataStreams.Add(new VelroTroLiveDataStream("Air Fuel Ratio Target", ":1", LiveDataTypes.TargetAFR, 8f, 18f));
		dataStreams.Add(new VelroTroLiveDataStream("Lambda", "", LiveDataTypes.Lambda, 0f, 2f));
		dataStreams.Add(new VelroTroLiveDataStream("External Thermocouple", "°C", LiveDataTypes.ExternalThermocouple, 0f, 1000f));
		dataStreams.Add(new VelroTroLiveDataStream("Fuel Map Load", "", LiveDataTypes.FuelMapLoad, 0f, 6000f));
		dataStreams.Add(new VelroTroLiveDataStream("Knock Count", "", LiveDataTypes.KnockCount, 0f, 65535f));
		dataStreams.Add(new VelroTroLiveDataStream("Engine Speed", "RPM", LiveDataTypes.EngineSpeed, 0f, 10000f));
		dataStreams.Add(new VelroTroLiveDataStream("Engine Acceleration", "RPM/s", LiveDataTypes.EngineAcceleration, -10000f, 10000f));
		dataStreams.Add(new VelroTroLiveDataStream("Fuel Injector Dead Time", "ms", LiveDataTypes.InjectorDeadTime, 0f, 5f));
		dataStreams.Add(new VelroTroLiveDataStream("Air Flow Approximation", "", LiveDataTypes.AirFlowApproximation, 0f, 255f));
		dataStreams.Add(new VelroTroLiveDataStream("Fuel Air Temperature Compensation", "%", LiveDataTypes.FuelAirTempCompensation, 80f, 200f));
		dataStreams.Add(new VelroTroLiveDataStream("Fuel Transient Enrichment", "ms", LiveDataTypes.TransientFuelEnrichment, 0f, 16f));
		dataStreams.Add(new VelroTroLiveDataStream("Fuel Base Time", "ms", LiveDataTypes.BaseFuelTime, 0f, 40f));
		dataStreams.Add(new VelroTroLiveDataStream("Fuel Compensated Time", "ms", LiveDataTypes.CompensatedFuelTime, 0f, 200f));
		dataStreams.Add(new VelroTroLiveDataStream("Fuel Closed Loop Adj", "%", LiveDataTypes.ClosedLoopFuelCorrection, 50f, 150f));
		dataStreams.Add(new VelroTroLiveDataStream("Fuel Injector Duty", "%", LiveDataTypes.InjectorDuty, 0f, 100f));
		dataStreams.Add(new VelroTroLiveDataStream("Fuel Injector Pulse Length", "ms", LiveDataTypes.InjectorPulseLength, 0f, 200f));
		dataStreams.Add(new VelroTroLiveDataStream("Fuel Injector Open Time", "us", LiveDataTypes.InjectorOpenTime, 0f, 200000f));
		dataStreams.Add(new VelroTroLiveDataStream("Ignition Coil Dwell Time", "ms", LiveDataTypes.CoilDwellTime, 0f, 10f));
		dataStreams.Add(new VelroTroLiveDataStream("Ignition Coolant Temperature Advance", "°", LiveDataTypes.IgnitionCoolantTempAdvance, -15f, 15f));
		dataStreams.Add(new VelroTroLiveDataStream("Ignition Air Temperature Advance", "°", LiveDataTypes.IgnitionAirTempAdvance, -15f, 15f));
		dataStreams.Add(new VelroTroLiveDataStream("Ignition Base Advance", "°", LiveDataTypes.BaseIgnitionAdvance, -6f, 45f));
		dataStreams.Add(new VelroTroLiveDataStream("Ignition Compensated Advance", "°", LiveDataTypes.CompensatedIgnitionAdvance, -6f, 45f));
		dataStreams.Add(new VelroTroLiveDataStream("Boost Solenoid Duty", "%", LiveDataTypes.BoostDuty, 0f, 100f));
		dataStreams.Add(new VelroTroLiveDataStream("Position Errors", "", LiveDataTypes.PositionErrors, 0f, 65535f));
		dataStreams.Add(new VelroTroLiveDataStream("Fuel Startup Enrichment", "%", LiveDataTypes.StartupEnrichment, 100f, 3000f));
		dataStreams.Add(new VelroTroLiveDataStream("Engine Rotations", "", LiveDataTypes.EngineRotations, 0f, 65535f));
		dataStreams.Add(new VelroTroLiveDataStream("Idle PWM Valve Duty", "%", LiveDataTypes.PWMValveDuty, 0f, 100f));
		// 753.2759 equals 65535 divided by 87, the largest raw tick count converted to seconds at
		// the 87 Hz rate noted in the packet code.
		dataStreams.Add(new VelroTroLiveDataStream("Runtime", "s", LiveDataTypes.Runtime, 0f, 753.2759f));
		dataStreams.Add(new VelroTroLiveDataStream("RuntimeRaw", "87hz ticks", LiveDataTypes.Runtimeraw, 0f, 65535f));
		dataStreams.Add(new VelroTroLiveDataStream("Raw Air Temp Sensor", "Ω", LiveDataTypes.ADCAirTempSensor, 0f, 100000f));
		dataStreams.Add(new VelroTroLiveDataStream("Raw Coolant Temp Sensor", "Ω", LiveDataTypes.ADCCoolantSensor, 0f, 100000f));
		dataStreams.Add(new VelroTroLiveDataStream("Raw Battery Voltage", "V", LiveDataTypes.ADCBatteryVoltage, 0f, 5f));
		dataStreams.Add(new VelroTroLiveDataStream("Raw MAP Sensor", "V", LiveDataTypes.ADCMAPSensor, 0f, 5f));
		dataStreams.Add(new VelroTroLiveDataStream("Raw AFR Input", "", LiveDataTypes.ADCAFR, 0f, 5f));
		dataStreams.Add(new VelroTroLiveDataStream("Raw EGT Sensor", "", LiveDataTypes.ADCEGT, 0f, 5f));
		dataStreams.Add(new VelroTroLiveDataStream("Raw External ADC", "", LiveDataTypes.ADCExternal, 0f, 5f));
		dataStreams.Add(new VelroTroLiveDataStream("Raw TPS", "", LiveDataTypes.ADCTPS, 0f, 5f));
		dataStreams.Add(new VelroTroLiveDataStream("Fuel Usage", "ms/s", LiveDataTypes.FuelEconomy, 0f, 6000f));
		// Using float.MaxValue as the upper bound leaves the flag and error counts with no
		// practical upper limit.
		dataStreams.Add(new VelroTroLiveDataStream("Error Flags", "", LiveDataTypes.ErrorFlags, 0f, float.MaxValue));
		dataStreams.Add(new VelroTroLiveDataStream("Serial Errors", "", LiveDataTypes.SerialErrors, 0f, float.MaxValue));
		dataStreams.Add(new VelroTroLiveDataStream("Laptop Battery", "%", LiveDataTypes.LaptopBattery, 0f, 100f));

		// Sorting by name rather than by insertion order sets both the processing order in the
		// packet loops and the CSV column order; renaming a stream moves its column and can change
		// whether a dependent stream sees the current packet's value.
		dataStreams = dataStreams.OrderBy(d => d.streamName).ToList();

		mIsInitialised = true;
	}

	/// <summary>
	/// Has no guard, so a second call adds a second copy of each dyno stream, and the lookup
	/// helpers return only the first copy. Call it before SaveLogData writes the header, because
	/// rows take their columns from the current list while the header is written only once per
	/// file.
	/// </summary>
	public void AddDynoStreams()
	{
		dataStreams.Add(new VelroTroLiveDataStream("Dyno Speed", "RPM", LiveDataTypes.DynoRollerSpeed, 0f, 5000f));
		dataStreams.Add(new VelroTroLiveDataStream("Dyno Accel", "Rad/s^2", LiveDataTypes.DynoAccel, -1000f, 1000f));
		dataStreams.Add(new VelroTroLiveDataStream("Dyno Load", "Kg", LiveDataTypes.DynoRollerLoad, 0f, 500f));
		dataStreams.Add(new VelroTroLiveDataStream("Dyno Demand", "RPM", LiveDataTypes.DynoRollerDemand, 0f, 5000f));
		dataStreams.Add(new VelroTroLiveDataStream("Dyno Current", "Amps", LiveDataTypes.DynoBrakeCurrent, 0f, 50f));
		dataStreams.Add(new VelroTroLiveDataStream("Dyno/Engine Speed Ratio", "", LiveDataTypes.DynoRollerEngineSpeedRatio, 0f, 50f));
		dataStreams.Add(new VelroTroLiveDataStream("Dyno Torque", "ft lb", LiveDataTypes.DynoRollerTorque, 0f, 1000f));
		dataStreams.Add(new VelroTroLiveDataStream("Dyno Torque Averaged", "ft lb", LiveDataTypes.DynoRollerTorqueAveraged, 0f, 1000f));
		dataStreams.Add(new VelroTroLiveDataStream("Dyno Accel Torque", "ft lb", LiveDataTypes.DynoRollerAccelTorque, 0f, 1000f));
		dataStreams.Add(new VelroTroLiveDataStream("Flywheel Torque", "ft lb", LiveDataTypes.FlywheelTorque, 0f, 1000f));
		dataStreams.Add(new VelroTroLiveDataStream("Dyno Roller Power", "Hp", LiveDataTypes.DynoRollerPower, 0f, 1000f));
		dataStreams.Add(new VelroTroLiveDataStream("Dyno Roller Power Averaged", "Hp", LiveDataTypes.DynoRollerPowerAveraged, 0f, 1000f));
		dataStreams.Add(new VelroTroLiveDataStream("Dyno Control Input", "A", LiveDataTypes.DynoControlInput, 0f, 10f));
		dataStreams.Add(new VelroTroLiveDataStream("Dyno Control Output", "V", LiveDataTypes.DynoControlOutput, 0f, 5f));
		dataStreams.Add(new VelroTroLiveDataStream("Dyno Time Stamp", "s", LiveDataTypes.DynoTime, 0f, 5000000f));

		// Re-sorts so the dyno streams fall among the engine streams by name, which shifts the CSV
		// columns that follow them.
		dataStreams = dataStreams.OrderBy(d => d.streamName).ToList();
	}

	/// <summary>
	/// Adds only a laptop battery reading; it does not trim streams or queue a CSV row, but it can
	/// be the call that starts the log clock.
	/// </summary>
	public void ProcessGenericLiveData()
	{
		//used for ALL data connections
		if (logStartTicks == 0) { logStartTicks = System.DateTime.Now.Ticks; AugDebug.Log("logStartTicks ProcessGenericLiveData"); }
			
		// Any exception here is swallowed, so a failed battery read just skips this reading.
		try
		{
			//check stream items for laptop battery
			foreach (VelroTroLiveDataStream stream in dataStreams)
			{
				//Record laptop battery in live data / ensure recorded for non trionic modes
				if (stream.id == LiveDataTypes.LaptopBattery)
				{
					// Unity reports the charge as a fraction from 0 to 1, or -1 where the level
					// can't be read, and the -1 is clamped to 0.
					float BatteryLevel = SystemInfo.batteryLevel;
					if (BatteryLevel < 0) { BatteryLevel = 0f; }
					// Stored as a percentage, with the raw field set to the truncated fraction:
					// 0.73 gives 73 and raw 0, and only a full battery gives raw 1.
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(BatteryLevel * 100f, (int)(BatteryLevel), Time.time));

					// GetLatestDataItemFromStream returns the item just added, so this compares
					// the new reading against the stored range.
					try
					{
						//check for any data max min changes
						if (GetLatestDataItemFromStream(stream).liveDataValue > stream.dataMax)
						{
							stream.dataMax = GetLatestDataItemFromStream(stream).liveDataValue;
						}
						if (GetLatestDataItemFromStream(stream).liveDataValue < stream.dataMin)
						{
							stream.dataMin = GetLatestDataItemFromStream(stream).liveDataValue;
						}
					}
					catch { }
				}
			}
		}
		catch { }
	}

	/// <summary>
	/// Remembers whether a fault is being shown, so the icon and log message change only on
	/// transitions and not on every packet.
	/// </summary>
	private bool hasFault;

	/// <summary>
	/// Drives the fault icon from each engine packet's error flags; it is called before the streams
	/// are filled, so the icon updates even if a later step throws.
	/// </summary>
	private void ProcessVelroTroFaultBits(USARTLiveDataPacket_001 liveDataPacket)
	{
		//Settings for fault bits
		int errorFlags = liveDataPacket.errorFlags;

		//SET
		if (!hasFault)
		{
			// Only the two lowest bits count as a fault here, and other set bits neither raise nor
			// clear the icon: flags 4 leave the state unchanged, while flags 6 raise it through
			// bit 1.
			if ((errorFlags & 3) != 0)
			{
				Glue.ShowFaultIcon(true);
				AugDebug.Log("Fault(s) detected");
				hasFault = true;
			}
		}
		//CLEAR
		else if ((errorFlags & 3) == 0)
		{
			Glue.ShowFaultIcon(false);
			AugDebug.Log("Fault(s) cleared");
			hasFault = false;
		}
	}

	/// <summary>
	/// Turns one decoded engine packet into one new item for each engine stream it maps, then
	/// queues a CSV row; streams with no case here, such as the dyno and laptop battery streams,
	/// get no item from this call.
	/// </summary>
	public void ProcessNewLiveDataPacket(USARTLiveDataPacket_001 liveDataPacket)
	{
		//used for TRIONIC ONLY
		//check for first log start run
		if (logStartTicks == 0) {
			logStartTicks = System.DateTime.Now.Ticks;
			AugDebug.Log("logStartTicks ProcessNewLiveDataPacket");

			//clear and reset lap battery for trionic 8/nasaE8
			GetDataStreamFromLiveDataType(LiveDataTypes.LaptopBattery).streamItems.Clear();
			// On the first packet the laptop battery stream is emptied and its range set to 0 and
			// float.MaxValue, so the next reading replaces both bounds; this throws if Initialise
			// hasn't run, because the lookup returns null.
			GetDataStreamFromLiveDataType(LiveDataTypes.LaptopBattery).dataMax = 0f;
			GetDataStreamFromLiveDataType(LiveDataTypes.LaptopBattery).dataMin = float.MaxValue;
        }

        //increment packet count
        liveDataPacketCount++;

		//fault codes
		ProcessVelroTroFaultBits(liveDataPacket);

		//shared data
		float timestamp = Time.time;
        // Computed once per packet because several of the streams below share these values.
        float injectorDeadTime = VelroTroRawValueConverter_001.InjectorDeadTimeRawToHuman(liveDataPacket.injectorDeadTime);
        float injectorOpenTime = VelroTroRawValueConverter_001.FuelTimeRawToHuman(liveDataPacket.cylinderRequiredFuel);
        float engineSpeed = VelroTroRawValueConverter_001.EngineSpeedRawToHuman(liveDataPacket.engineSpeed);
		// At 3000 RPM this gives 2000 / 50 = 40. At 0 RPM the float division yields infinity
		// rather than throwing, so the cap below never applies and duty reads 0.
		float injectorMaxOpenTime = (2000.0f / (engineSpeed / 60.0f)); //2000m time between injections to shut down
		float injectionsPerCycle = 2.0f;
		try
        {
			// Falls back to 2 when the config handler or its data is unavailable, since any
			// exception is swallowed.
			injectionsPerCycle = VelroTroManager.instance.velroTroConfigDataHandler.GetInjectionsPerCycle();
		} catch { }
        // Dead time is added once per injection, so an open time of 10 plus a dead time of 1 at 2
        // injections gives 12, which is then capped at the maximum open time.
        float totalFuelTime = injectorOpenTime + (injectorDeadTime * injectionsPerCycle);
		if(totalFuelTime > injectorMaxOpenTime) { totalFuelTime = injectorMaxOpenTime; }
		
		//trim streams if greater than max
		foreach (VelroTroLiveDataStream stream in dataStreams)
		{
			// Only one item is dropped per packet; that holds a stream at the cap but can't shrink
			// a stream that is already well over it.
			if (stream.streamItems.Count > maxStreamItems)
			{
				stream.streamItems.RemoveAt(0);
			}
		}

		//log stream items from packet data
		foreach (VelroTroLiveDataStream stream in dataStreams)
		{
			// Each case reads its packet field, converts it to display units where a converter is
			// used, and stores both the display value and the raw value with the shared timestamp.
			switch (stream.id)
			{
				case LiveDataTypes.PositionErrors:
					// Counts like this one are stored unconverted, with the same number used as
					// value and raw.
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(liveDataPacket.positionSensorErrors, liveDataPacket.positionSensorErrors, timestamp));
					break;

				case LiveDataTypes.BatteryVoltage:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.BatteryVoltageRawToHuman(liveDataPacket.sensor_values[0]), liveDataPacket.sensor_values[0], timestamp));
					break;

				case LiveDataTypes.AirTemperature:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.AirTemperatureRawToHuman(liveDataPacket.sensor_values[(int)SensorDataId.INTAKE_AIR_TEMP]), liveDataPacket.sensor_values[(int)SensorDataId.INTAKE_AIR_TEMP], timestamp));
					break;

				case LiveDataTypes.ChargeTemperature:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.AirTemperatureRawToHuman(liveDataPacket.chargeTemp), liveDataPacket.chargeTemp, timestamp));
					break;

				case LiveDataTypes.ThrottlePosition:
					// The sensor value is in tenths, so 455 gives 45.5.
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(liveDataPacket.sensor_values[(int)SensorDataId.TPS1] / 10f, liveDataPacket.analogue_values[2], timestamp));
					break;

				case LiveDataTypes.ManifoldPressure:
					// Manifold pressure and fuel map load both store the MAP sensor value
					// unconverted.
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(liveDataPacket.sensor_values[(int)SensorDataId.MAP], liveDataPacket.sensor_values[(int)SensorDataId.MAP], timestamp));
					break;

				case LiveDataTypes.FuelMapLoad:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(liveDataPacket.sensor_values[(int)SensorDataId.MAP], liveDataPacket.sensor_values[(int)SensorDataId.MAP], timestamp));
					break;

				case LiveDataTypes.CoolantTemperature:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.CoolantTemperatureRawToHuman(liveDataPacket.sensor_values[(int)SensorDataId.COOLANT_TEMP]), liveDataPacket.sensor_values[(int)SensorDataId.COOLANT_TEMP], timestamp));
					break;

				case LiveDataTypes.AirFuelRatio:
					// Air fuel ratio and lambda are two conversions of the same sensor slot.
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.AirFuelRatioRawToHuman(liveDataPacket.sensor_values[5]), liveDataPacket.sensor_values[5], timestamp));
					break;

				case LiveDataTypes.TargetAFR:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.AirFuelRatioRawToHuman(liveDataPacket.targetAFR), liveDataPacket.targetAFR, timestamp));
					break;

				case LiveDataTypes.Lambda:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.LambdaRawToHuman(liveDataPacket.sensor_values[5]), liveDataPacket.sensor_values[5], timestamp));
					break;

				case LiveDataTypes.ExternalThermocouple:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.ExternalThermocoupleRawToHuman(liveDataPacket.sensor_values[7]), liveDataPacket.analogue_values[7], timestamp));
					break;

				case LiveDataTypes.EngineSpeed:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.EngineSpeedRawToHuman(liveDataPacket.engineSpeed), liveDataPacket.engineSpeed, timestamp));
					break;

				case LiveDataTypes.EngineAcceleration:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(liveDataPacket.engineAcceleration, liveDataPacket.engineAcceleration, timestamp));
					break;

				case LiveDataTypes.InjectorDeadTime:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.InjectorDeadTimeRawToHuman(liveDataPacket.injectorDeadTime), liveDataPacket.injectorDeadTime, timestamp));
					break;

				case LiveDataTypes.Runtime:
					//(16bit * 256) + 16bit where 16bit systick runs at 87hz
					int convertedRunTime = liveDataPacket.runtime87hz / 87;
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(convertedRunTime, convertedRunTime, timestamp));
					break;

				case LiveDataTypes.Runtimeraw:
					//(16bit * 256) + 16bit where 16bit systick runs at 87hz
					int convertedRunTime87hz = liveDataPacket.runtime87hz;
					// Keeps the undivided tick count, so it holds the precision the seconds stream
					// drops.
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(convertedRunTime87hz, convertedRunTime87hz, timestamp));
					break;

				case LiveDataTypes.AirFlowApproximation:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(liveDataPacket.airFlowApproximation, liveDataPacket.airFlowApproximation, timestamp));
					break;

				case LiveDataTypes.StartupEnrichment:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.FuelCoolantTemperatureCompensationRawToHuman(liveDataPacket.startupEnrichment), liveDataPacket.startupEnrichment, timestamp));
					break;

				case LiveDataTypes.FuelAirTempCompensation:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.FuelAirTemperatureCompensationRawToHuman(liveDataPacket.fuelAirTemperatureCompensation), liveDataPacket.fuelAirTemperatureCompensation, timestamp));
					break;

				case LiveDataTypes.BaseIgnitionAdvance:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.IgnitionAdvanceRawToHuman(liveDataPacket.ignitionMapAdvance), liveDataPacket.ignitionMapAdvance, timestamp));
					break;

				case LiveDataTypes.CompensatedIgnitionAdvance:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.IgnitionAdvanceRawToHuman(liveDataPacket.ignitionCompensatedAdvance), liveDataPacket.ignitionCompensatedAdvance, timestamp));
					break;

				case LiveDataTypes.BoostDuty:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(liveDataPacket.boostDuty, liveDataPacket.boostDuty, timestamp));
					break;

				case LiveDataTypes.BaseFuelTime:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.FuelTimeRawToHuman(liveDataPacket.fuelMapBaseValue), liveDataPacket.fuelMapBaseValue, timestamp));
					break;

				case LiveDataTypes.CompensatedFuelTime:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.FuelTimeRawToHuman(liveDataPacket.cylinderRequiredFuel), liveDataPacket.cylinderRequiredFuel, timestamp));
					break;

				case LiveDataTypes.CoilDwellTime:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.DwellTimeRawToHuman(liveDataPacket.dwellTime), liveDataPacket.dwellTime, timestamp));
					break;

				case LiveDataTypes.IgnitionCoolantTempAdvance:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.IgnCompRawToHuman(liveDataPacket.ignitionCoolantTempAdvance), liveDataPacket.ignitionCoolantTempAdvance, timestamp));
					break;

				case LiveDataTypes.IgnitionAirTempAdvance:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.IgnCompRawToHuman(liveDataPacket.ignitionAirTempAdvance), liveDataPacket.ignitionAirTempAdvance, timestamp));
					break;

				case LiveDataTypes.ADCAirTempSensor:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.SensorResistanceRawToHuman(liveDataPacket.analogue_values[1]), liveDataPacket.analogue_values[1], timestamp));
					break;

				case LiveDataTypes.ADCCoolantSensor:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.SensorResistanceRawToHuman(liveDataPacket.analogue_values[4]), liveDataPacket.analogue_values[4], timestamp));
					break;

				case LiveDataTypes.ADCBatteryVoltage:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.ADCVoltageRawToHuman(liveDataPacket.analogue_values[0]), liveDataPacket.analogue_values[0], timestamp));
					break;

				case LiveDataTypes.ADCMAPSensor:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.ADCVoltageRawToHuman(liveDataPacket.analogue_values[3]), liveDataPacket.analogue_values[3], timestamp));
					break;

				case LiveDataTypes.ADCEGT:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(liveDataPacket.analogue_values[7], liveDataPacket.analogue_values[7], timestamp));
					break;

                case LiveDataTypes.ADCAFR:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.ADCVoltageRawToHuman(liveDataPacket.analogue_values[5]), liveDataPacket.analogue_values[5], timestamp));
					break;

                case LiveDataTypes.ADCExternal:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.ADCVoltageRawToHuman(liveDataPacket.analogue_values[6]), liveDataPacket.analogue_values[6], timestamp));
					break;

				case LiveDataTypes.ADCTPS:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(liveDataPacket.analogue_values[2], liveDataPacket.analogue_values[2], timestamp));
					break;

				case LiveDataTypes.EngineRotations:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(liveDataPacket.engineRotations, liveDataPacket.engineRotations, timestamp));
					break;

				case LiveDataTypes.KnockCount:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(liveDataPacket.knockCount, liveDataPacket.knockCount, timestamp));
					break;

				case LiveDataTypes.FuelEconomy:
					// Multiplies the fuel time per cycle by twice the revolutions per second: 10
					// ms at 3000 RPM gives 10 × 100 = 1000 ms/s.
					float fuelValueHalf = VelroTroRawValueConverter_001.FuelTimeRawToHuman(liveDataPacket.cylinderRequiredFuel) * ((engineSpeed / 60.0f) * 2.0f); //ms per s needed
					
					//override so engine shutoff doesnt show small +ive fuel usage
					if (fuelValueHalf > 6000f) { fuelValueHalf = 6000f; }

					stream.streamItems.Add(new VelroTroLiveDataStreamItem(fuelValueHalf, (int)(fuelValueHalf), timestamp));
					break;

				case LiveDataTypes.PWMValveDuty:
					// The raw duty is on a 0 to 180 scale, so 90 gives 50%.
					stream.streamItems.Add(new VelroTroLiveDataStreamItem((liveDataPacket.pwmValveDuty / 180f) * 100f, liveDataPacket.pwmValveDuty, timestamp));
					break;

				case LiveDataTypes.TransientFuelEnrichment:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(VelroTroRawValueConverter_001.FuelTimeRawToHuman(liveDataPacket.transientEnrichment), liveDataPacket.transientEnrichment, timestamp));
					break;

				case LiveDataTypes.ErrorFlags:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(liveDataPacket.errorFlags, liveDataPacket.errorFlags, timestamp));
					break;

				case LiveDataTypes.ClosedLoopFuelCorrection:
					// The packet value is in tenths of a percent, so 1000 gives 100; the raw field
					// holds the truncated percentage, not the packet value.
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(liveDataPacket.closedLoopFuelCorrection / 10.0f, (int)(liveDataPacket.closedLoopFuelCorrection / 10.0f), timestamp));
					break;

				case LiveDataTypes.TargetBoost:
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(liveDataPacket.targetBoost, liveDataPacket.targetBoost, timestamp));
					break;

				case LiveDataTypes.InjectorDuty:
					// With the numbers above, 12 / 40 × 100 = 30%; because totalFuelTime is capped
					// at the maximum, the result stays at or below 100.
					float injectorDuty = ((totalFuelTime) / injectorMaxOpenTime) * 100f; //(base injector open time + dead time) / injector total max time 
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(injectorDuty, (int)(injectorDuty), timestamp));
					break;

				case LiveDataTypes.InjectorPulseLength:
					// Splits the total across injections: (10 + 1 × 2) / 2 = 6 per pulse, capped
					// at 40 / 2 = 20 at 3000 RPM.
					float fuelPulseLengthHalf = (injectorOpenTime + (injectorDeadTime * injectionsPerCycle)) / injectionsPerCycle; //normalize this for 2 pulses per cycle
					
					if(fuelPulseLengthHalf > (injectorMaxOpenTime / injectionsPerCycle)) { fuelPulseLengthHalf = (injectorMaxOpenTime / injectionsPerCycle); } //cap at max j/p length

					stream.streamItems.Add(new VelroTroLiveDataStreamItem(fuelPulseLengthHalf, (int)(fuelPulseLengthHalf), timestamp));
					break;

				case LiveDataTypes.InjectorOpenTime:
					// Dead time is left out here, unlike in the pulse length: 10 / 2 = 5 becomes
					// 5000 after the conversion below and is stored with raw 1250.
					float injectorOpenTimeUs = injectorOpenTime / injectionsPerCycle; //normalize this for 2 pulses per cycle

					if (injectorOpenTimeUs > (injectorMaxOpenTime / injectionsPerCycle)) { injectorOpenTimeUs = (injectorMaxOpenTime / injectionsPerCycle); } //cap at max j/p length

					injectorOpenTimeUs *= 1000f; //ms to us

					stream.streamItems.Add(new VelroTroLiveDataStreamItem((int)(injectorOpenTimeUs), (int)(injectorOpenTimeUs / 4), timestamp)); //scale for graph
					break;

				case LiveDataTypes.SerialErrors:
					// Copies a counter kept in GridFlags, so the value is whatever that counter
					// holds when the packet arrives.
					stream.streamItems.Add(new VelroTroLiveDataStreamItem(GridFlags.serialErrors, GridFlags.serialErrors, timestamp));
					break;
			}

			// Runs for every stream, including those that got no item from this packet; for those
			// it re-checks their last existing item, and an empty stream throws a
			// NullReferenceException that is swallowed.
			try
			{
				//check for any data max min changes (only triggered from 87hz packets)
				if (GetLatestDataItemFromStream(stream).liveDataValue > stream.dataMax)
				{
					stream.dataMax = GetLatestDataItemFromStream(stream).liveDataValue;
				}
				if (GetLatestDataItemFromStream(stream).liveDataValue < stream.dataMin)
				{
					stream.dataMin = GetLatestDataItemFromStream(stream).liveDataValue;
				}
			}
			catch { }
		}
		//stream data log
		CreateLogString();
	}

	/// <summary>
	/// Static, so every instance shares the same subscribers; the empty delegate lets it be invoked
	/// with none attached, without a null check.
	/// </summary>
	public static event Action<string> onErrorMessage = delegate { };

	/// <summary>
	/// Parses one dyno JSON message into items for the dyno streams, and queues a CSV row only when
	/// writeLogString is true. Any exception inside, including a parse failure, is logged and ends
	/// processing of that message, so streams earlier in the loop keep their new item and later
	/// ones get none.
	/// </summary>
	public void ProcessDynoDataPacket(string json, bool writeLogString)
	{
		//used for EDMX ONLY
        try
        {
			//check for first log start run
			if (logStartTicks == 0) {
				AugDebug.Log("logStartTicks ProcessDynoDataPacket");
				logStartTicks = System.DateTime.Now.Ticks;

				//clear and reset lap battery for NON trionic 8
				GetDataStreamFromLiveDataType(LiveDataTypes.LaptopBattery).streamItems.Clear();
				GetDataStreamFromLiveDataType(LiveDataTypes.LaptopBattery).dataMax = 0f;
				GetDataStreamFromLiveDataType(LiveDataTypes.LaptopBattery).dataMin = float.MaxValue;
			}

			JSONNode dynoData = JSON.Parse(json);

			float timestamp = Time.time;

			// Trimming and adding happen in the same loop here, so the cap is applied stream by
			// stream.
			foreach (VelroTroLiveDataStream stream in dataStreams)
			{
				//trim streams if greater than max
				if (stream.streamItems.Count > maxStreamItems)
				{
					stream.streamItems.RemoveAt(0);
				}

				switch (stream.id)
				{
					case LiveDataTypes.DynoControlInput:
						// CI, EAR and the other keys name fields in the dyno message; each field
						// is read once as a float for the value and once as an int for the raw
						// field.
						stream.streamItems.Add(new VelroTroLiveDataStreamItem(dynoData["CI"].AsFloat, dynoData["CI"].AsInt, timestamp));
						break;

					case LiveDataTypes.DynoAccel:
						stream.streamItems.Add(new VelroTroLiveDataStreamItem(dynoData["EAR"].AsFloat, dynoData["EAR"].AsInt, timestamp));
						break;

					case LiveDataTypes.FlywheelTorque:
						float flywheel_torque = 0f;
						try
						{
							// Flywheel Torque sorts after every stream whose name starts with
							// Dyno, so these reads see the torque and ratio already added from
							// this same message.
							float dyno_torque = GetDataItemFromLiveDataType(LiveDataTypes.DynoRollerTorque).liveDataValue;
							float dyno_to_egine_ratio = GetDataItemFromLiveDataType(LiveDataTypes.DynoRollerEngineSpeedRatio).liveDataValue;

							// The ratio case stores 0 when either speed is 0; a ratio of 0 leaves
							// the torque at 0 instead of dividing by zero.
							if (dyno_to_egine_ratio > 0)
							{
								flywheel_torque = dyno_torque / dyno_to_egine_ratio;
							}
						}
						catch { }
						// The item is stored even when the lookup failed, as 0, so this stream
						// still gets one item per message.
						stream.streamItems.Add(new VelroTroLiveDataStreamItem(flywheel_torque, (int)flywheel_torque, timestamp));
						break;

					case LiveDataTypes.DynoRollerAccelTorque:
						// 0.737562 scales the message value into the stream's ft lb unit; the same
						// factor is applied in the torque and power cases.
						float edmx_accel_torque = dynoData["ETA"].AsFloat * 0.737562f;
						stream.streamItems.Add(new VelroTroLiveDataStreamItem(edmx_accel_torque, (int)edmx_accel_torque, timestamp));
						break;

					case LiveDataTypes.DynoRollerSpeed:
						stream.streamItems.Add(new VelroTroLiveDataStreamItem(dynoData["ES"].AsFloat, dynoData["ES"].AsInt, timestamp));
						break;

					case LiveDataTypes.DynoRollerLoad:
						stream.streamItems.Add(new VelroTroLiveDataStreamItem(dynoData["EL"].AsFloat, dynoData["EL"].AsInt, timestamp));
						break;

					case LiveDataTypes.DynoRollerDemand:
						stream.streamItems.Add(new VelroTroLiveDataStreamItem(dynoData["ED"].AsFloat, dynoData["ED"].AsInt, timestamp));
						break;

					case LiveDataTypes.DynoBrakeCurrent:
						stream.streamItems.Add(new VelroTroLiveDataStreamItem(dynoData["EC"].AsFloat, dynoData["EC"].AsInt, timestamp));
						break;

					case LiveDataTypes.DynoRollerEngineSpeedRatio:
						float ratio = 0f;
						float engine_speed = 0f;
						float roller_speed = 0f;
						try
						{
							// Engine speed comes from the latest engine packet, not from this
							// message, so the ratio mixes two sources; a missing stream or empty
							// item leaves that speed at 0.
							engine_speed = GetDataItemFromLiveDataType(LiveDataTypes.EngineSpeed).liveDataValue;
							roller_speed = GetDataItemFromLiveDataType(LiveDataTypes.DynoRollerSpeed).liveDataValue;
						} catch { }

						if (engine_speed != 0 && roller_speed != 0)
						{
							// For example, 3000 engine RPM over 1000 roller RPM gives 3; the raw
							// field truncates the result.
							ratio = engine_speed / roller_speed;
						}
							
						stream.streamItems.Add(new VelroTroLiveDataStreamItem(ratio, (int)ratio, timestamp));
						break;

					case LiveDataTypes.DynoRollerTorque:
						float edmx_torque = dynoData["ETS"].AsFloat * 0.737562f;
						stream.streamItems.Add(new VelroTroLiveDataStreamItem(edmx_torque, (int)edmx_torque, timestamp));
						break;

					case LiveDataTypes.DynoRollerTorqueAveraged:
						// Averages the latest DynoRollerTorque items, which already include this
						// message's value because Dyno Torque sorts before Dyno Torque Averaged.
						// It then rounds to a whole number with decimal rounding, where midpoints
						// go to the even neighbour, so 2.5 gives 2.
						decimal averagedItemDecimal = Math.Round((decimal)GetAveragedLatestDataItemFromLiveDataType(LiveDataTypes.DynoRollerTorque, GridFlags.config.averagingSamples), 0);
						stream.streamItems.Add(new VelroTroLiveDataStreamItem((float)averagedItemDecimal, (int)averagedItemDecimal, timestamp));
						break;

					case LiveDataTypes.DynoRollerPower:
						float rollerSpeed = dynoData["ES"].AsFloat;
						float rollerTorque = dynoData["ETS"].AsFloat * 0.737562f;
						// The standard horsepower relation for torque in ft lb and speed in RPM:
						// 300 ft lb at 5252 RPM gives 300 hp.
						float power_in_hp = ((rollerSpeed * rollerTorque) / 5252.0f);
						stream.streamItems.Add(new VelroTroLiveDataStreamItem(power_in_hp, (int)power_in_hp, timestamp));
						break;
							
					case LiveDataTypes.DynoRollerPowerAveraged:
						// Same averaging and rounding as the torque average, applied to the power
						// item added just before it in sort order.
						decimal averagedItemDecimalPower = Math.Round((decimal)GetAveragedLatestDataItemFromLiveDataType(LiveDataTypes.DynoRollerPower, GridFlags.config.averagingSamples), 0);
						stream.streamItems.Add(new VelroTroLiveDataStreamItem((float)averagedItemDecimalPower, (int)averagedItemDecimalPower, timestamp));
						break;

					case LiveDataTypes.DynoControlOutput:
						stream.streamItems.Add(new VelroTroLiveDataStreamItem(dynoData["CO"].AsFloat, dynoData["CO"].AsInt, timestamp));
						break;

					case LiveDataTypes.DynoTime:
						stream.streamItems.Add(new VelroTroLiveDataStreamItem(dynoData["Time"].AsFloat, dynoData["Time"].AsInt, timestamp));
						break;

				}
			
			try
			{
				//check for any data max min changes
				if (GetLatestDataItemFromStream(stream).liveDataValue > stream.dataMax)
				{
					stream.dataMax = GetLatestDataItemFromStream(stream).liveDataValue;
				}
				if (GetLatestDataItemFromStream(stream).liveDataValue < stream.dataMin)
				{
					stream.dataMin = GetLatestDataItemFromStream(stream).liveDataValue;
				}
			}
			catch { }
			}

			if (writeLogString)
			{
				//stream data log
				CreateLogString();
			}
		}
		catch
		{
			// Catches every failure; the message is dropped with only this log line.
			AugDebug.Log("Dyno packet processing exception");
		}
	}

	/// <summary>
	/// Builds one CSV row from the latest item of each stream in list order, which matches the
	/// header SaveLogData writes, and queues it in logData; it also refreshes each stream's range
	/// and reports the longest stream length.
	/// </summary>
	public void CreateLogString()
	{
		// Once disk logging has failed, no rows are queued, so logData stops growing.
		if (loggingToDiskFailed) { return; }

		//add all items to a CSV string and put them in allLogData
		long ticks = System.DateTime.Now.Ticks - logStartTicks;
		TimeSpan time_since_log_start = new TimeSpan(ticks);
		// N2 with the invariant culture gives two decimals and comma thousands separators; the
		// separators are stripped so they don't split CSV fields, and 1234.567 seconds becomes
		// 1234.57.
		string logString = time_since_log_start.TotalSeconds.ToString("N2", System.Globalization.CultureInfo.InvariantCulture).Replace(",", string.Empty).Trim() + ",";
		
		//calc biggest current log string for graph scroller
		int currentLogLength = 0;

		foreach (VelroTroLiveDataStream stream in dataStreams)
		{

			try
			{
				// An empty stream makes the latest item null, so this throws and the catch writes
				// a placeholder instead.
				logString += GetLatestDataItemFromStream(stream).liveDataValue.ToString("N2", System.Globalization.CultureInfo.InvariantCulture).Replace(",", string.Empty).Trim() + ",";
				
				//This might be the best place to keep max/min up to date for all the stream loop
				if (GetLatestDataItemFromStream(stream).liveDataValue > stream.dataMax)
				{
					stream.dataMax = GetLatestDataItemFromStream(stream).liveDataValue;
				}
				if (GetLatestDataItemFromStream(stream).liveDataValue < stream.dataMin)
				{
					stream.dataMin = GetLatestDataItemFromStream(stream).liveDataValue;
				}

				//Calc biggest number of live data stream items currently logged
				if (stream.streamItems.Count > currentLogLength)
				{
					currentLogLength = stream.streamItems.Count;
				}
			}
			catch 
			{ 
				// Keeps the column count fixed, so later values stay under their own headers.
				logString += "0.0,";
			}	
		}

		if (logString != "")
		{
			logData.Add(logString);
		}

		// The graph scroller reads this as the largest item count among all streams.
		GridFlags.biggestLogString = currentLogLength;
	}

	/// <summary>
	/// Set when writing the header or flushing rows throws; nothing here clears it, so logging
	/// stays off for the life of the instance.
	/// </summary>
	private bool loggingToDiskFailed = false;

	/// <summary>
	/// DateTime ticks at which the current log began; 0 means no log has started.
	/// </summary>
	public long logStartTicks = 0;

	/// <summary>
	/// Returns 1 only when a batch of rows was written, and 0 otherwise, including when rows stay
	/// queued or logging has failed.
	/// </summary>
	public int SaveLogData()
	{
		//convert logString to bytes and append to disk on internal SSD
		
		if (loggingToDiskFailed)
		{
			// Discards queued rows, so nothing builds up while logging is off.
			logData.Clear();
			return 0;
		}

		//Trigger logPath based on log file setting
		if (logPath == "")
		{
			string fileExtension = ".csv";
			// The log folder sits under the app directory and is created on first use.
			string logDirectory = GridFlags.appDirectory + "//log//";

			if (!Directory.Exists(logDirectory))
			{
				Directory.CreateDirectory(logDirectory);
			}

			// Names the file day.month.year without zero padding; on a clash it tries (0), (1) and
			// so on until a name is free, so a second log on the same day gets the (0) suffix.
			string baseFileName = logDirectory + DateTime.Now.Day.ToString() + "." + DateTime.Now.Month.ToString() + "." + DateTime.Now.Year.ToString();
			int index = 0;
			string testFileName = baseFileName + fileExtension;
			while (File.Exists(testFileName))
			{
				testFileName = baseFileName + "(" + index.ToString() + ")" + fileExtension;
				index++;
			}

			logPath = testFileName;
		}

		//Trigger new CSV file
		if (!File.Exists(logPath) && logData.Count != 0)
		{
			AugDebug.Log("SaveLogData: Trigger new log file.");

			//Header
			string header = "Time (s), ";
			foreach (VelroTroLiveDataStream stream in dataStreams)
			{
				// Columns follow the same sorted stream order CreateLogString uses, with each unit
				// in brackets.
				header += stream.streamName + "(" + stream.streamUnitString + "), ";
			}

			//Write header
			try
			{
				File.WriteAllText(logPath, header + "\n");
			}
			catch
			{
				loggingToDiskFailed = true;

				Glue.ErrorMessage("WARNING: CSV logging failure.");
				onErrorMessage("WARNING: CSV logging failure.");
			}
			
			// Runs even after a failed header write; the failure flag then keeps every later call
			// from writing.
			logData.Clear();

			logStartTicks = DateTime.Now.Ticks;
		}

		//write lines
		if (File.Exists(logPath) && logData.Count > 10) //buffer log data out to disk
		{
			try
			{
				using (StreamWriter file = new StreamWriter(logPath, true))
				{
					// Removing from the front while writing keeps the rows in order; if a write
					// throws, rows already written have left the queue and the rest stay in it.
					while (logData.Count > 0)
					{
						file.WriteLine(logData[0]);
						logData.RemoveAt(0);
					}
				}
				return 1;
			}
			catch
			{
				loggingToDiskFailed = true;
				Glue.ErrorMessage("WARNING: CSV logging failure.");
				onErrorMessage("WARNING: CSV logging failure.");
				return 0;
			}
		}
		return 0;
	}

	/// <summary>
	/// Exact, case-sensitive match on the display name; returns the first match, or null if none
	/// matches.
	/// </summary>
	public VelroTroLiveDataStream GetStreamFromName(string name)
	{
		for (int i = 0; i < dataStreams.Count; i++)
		{
			if (dataStreams[i].streamName.Equals(name))
			{
				return dataStreams[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null instead of throwing on a null or empty stream; callers that read liveDataValue
	/// from the result without a check throw a NullReferenceException, which the try blocks in this
	/// class absorb.
	/// </summary>
	public VelroTroLiveDataStreamItem GetLatestDataItemFromStream(VelroTroLiveDataStream stream)
	{
		if (stream == null || stream.streamItems.Count == 0) { return null; }
		return stream.streamItems.ElementAt(stream.streamItems.Count - 1);
	}
	
	/// <summary>
	/// Linear search that returns the first stream with that id, or null.
	/// </summary>
	public VelroTroLiveDataStream GetDataStreamFromLiveDataType(LiveDataTypes liveDataType)
	{
		for (int i = 0; i < dataStreams.Count; i++)
		{
			if (dataStreams[i].id.Equals(liveDataType))
			{
				return dataStreams[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the latest item of the first matching stream, or null when the type is missing or
	/// its stream is empty.
	/// </summary>
	public VelroTroLiveDataStreamItem GetDataItemFromLiveDataType(LiveDataTypes liveDataType)
	{
		for (int i = 0; i < dataStreams.Count; i++)
		{
			if (dataStreams[i].id.Equals(liveDataType))
			{
				return GetLatestDataItemFromStream(dataStreams[i]);
			}
		}
		return null;
	}

	/// <summary>
	/// Returns 0 when the type is missing or its stream is empty, so a real reading of 0 and no
	/// reading look the same.
	/// </summary>
	public float GetLatestDataItemFromLiveDataType(LiveDataTypes liveDataType)
	{
		try
		{
			for (int i = 0; i < dataStreams.Count; i++)
			{
				if (dataStreams[i].id.Equals(liveDataType))
				{
					return GetLatestDataItemFromStream(dataStreams[i]).liveDataValue;
				}
			}
		}
		catch
		{ }

		return 0;
	}

	/// <summary>
	/// Returns the mean of the last samples items of the matching stream, or 0 if the type is
	/// missing.
	/// </summary>
	public float GetAveragedLatestDataItemFromLiveDataType(LiveDataTypes liveDataType, int samples)
	{
		try
		{
			for (int i = 0; i < dataStreams.Count; i++)
			{
				if (dataStreams[i].id.Equals(liveDataType))
				{
					//average over x samples
					double runningTotal = 0;

					// samples is capped at 1000 and at the item count, then raised to at least 1;
					// on an empty stream it becomes 1 and the loop starts at index -1, which
					// throws, and the catch returns 0.
					if (samples > 1000)
						samples = 1000;

					if (samples > dataStreams[i].streamItems.Count)
						samples = dataStreams[i].streamItems.Count;

					if (samples < 1)
						samples = 1;

					// For values 10, 20 and 30 with samples 2, this sums 20 + 30 and returns 25.
					for (int j = dataStreams[i].streamItems.Count - samples; j < dataStreams[i].streamItems.Count; j++)
					{
						runningTotal += dataStreams[i].streamItems[j].liveDataValue;
					}

					return (float)(runningTotal / (float)samples);
				}
			}
		}
		catch
		{ }

		return 0;
	}

	/// <summary>
	/// Sets each running maximum to the stream's min and each running minimum to its max, an
	/// inverted range, so the next value strictly between those bounds replaces both.
	/// </summary>
	public void ResetDataStreamStats()
	{
		foreach (VelroTroLiveDataStream dataStream in dataStreams)
		{
			dataStream.dataMax = dataStream.min;
			dataStream.dataMin = dataStream.max;
		}
	}
}
