/*
 * Keeps a single link to a VelroTro ECU over a serial device and coordinates config and live-data
 * traffic with it. Inititalise builds the config handler and live-data manager, subscribes to Glue
 * events, starts a background disk-logging thread and schedules ManageSerialConnection every 0.01
 * s. Update starts a search with one thread per candidate port; the first thread whose test
 * interface receives ECU data claims velroTroInterface under a lock, and Update then checks
 * firmware. While connected, each tick sends at most one of: disconnect, security key, config
 * fetch, config upload, EEPROM save, otherwise a live-data request. Public UI methods mostly just
 * set flags that the tick consumes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;
using System;
using System.IO;

/// <summary>
/// One named live-data channel with its display range, optional alarm thresholds and recorded
/// samples.
/// </summary>
public class VelroTroLiveDataStream
{
	public string					streamName;
	public string					streamUnitString;
	public List<VelroTroLiveDataStreamItem> streamItems = new List<VelroTroLiveDataStreamItem>();
	public LiveDataTypes			id;
	public float					min;
	public float					max;
	public float					alarmMin;
	public float					alarmMax;
	/// <summary>
	/// dataMin and dataMax start at opposite extremes, min above max, so a running comparison takes
	/// any first sample within ±1,000,000 as both minimum and maximum.
	/// </summary>
	public float					dataMin = 1000000.0f;
	public float					dataMax = -1000000.0f;
	public bool 					mAlarmEnabled = false;
	public bool						mAlarmSilenced = false;
	
	public VelroTroLiveDataStream(string _streamName, string _streamUnitString, LiveDataTypes _id, float _min, float _max)
	{
		streamName = _streamName;
		streamUnitString = _streamUnitString;
		id = _id;
		min = _min;
		max = _max;
	}
	
	/// <summary>
	/// Silencing is kept in a separate flag that EnableAlarm and DisableAlarm never touch, so a
	/// silenced alarm stays silenced when re-enabled.
	/// </summary>
	public void EnableAlarm(float _alarmMin, float _alarmMax)
	{
		alarmMin = _alarmMin;
		alarmMax = _alarmMax;
		mAlarmEnabled = true;
	}
	
	public void DisableAlarm()
	{
		mAlarmEnabled = false;
	}
	
	public void SilenceAlarm()
	{
		mAlarmSilenced = true;
	}
	
	public void UnSilenceAlarm()
	{
		mAlarmSilenced = false;
	}
}

/// <summary>
/// One sample of a stream, holding the converted value, the raw integer it came from and its time
/// offset.
/// </summary>
public class VelroTroLiveDataStreamItem
{
	public float					liveDataValue;
	public int						rawValue;
	public float					timeFromStart;
	public VelroTroLiveDataStreamItem(float _liveDataValue, int _rawValue, float _timeFromStart)
	{
		liveDataValue = _liveDataValue;
		rawValue = _rawValue;
		timeFromStart = _timeFromStart;
	}
}

public class VelroTroManager : MonoBehaviour
{
	/// <summary>
	/// Static lock that serialises search threads when they claim velroTroInterface, so only one
	/// found ECU is kept.
	/// </summary>
	private	static object	thisLock = new object();
	/// <summary>
	/// Set in Inititalise, so it is null until then; IgnitionAdvanceRawToHuman reaches the config
	/// handler through it and returns 0 if that throws.
	/// </summary>
	public	static VelroTroManager	instance = null;
	
	private bool					automaticConnectMode = true;
	/// <summary>
	/// Empty means every device is searched; otherwise only the device with this name. Also
	/// overwritten by a successful search thread.
	/// </summary>
	private string					serialPortName = "";
	
	public	VelroTroInterface velroTroInterface;
	public VelrotroConfigDataHandler velroTroConfigDataHandler;
	public VelroTroLiveDataManager velroTroLiveDataManager;
	private	bool					isSearching = false;
	/// <summary>
	/// Set on a search thread and consumed in Update, so the connection message and firmware check
	/// run in Update rather than on the search thread.
	/// </summary>
	private	bool					velrotroJustFound = false;
	/// <summary>
	/// These request flags are set by public methods and cleared by ManageSerialConnection once it
	/// has sent the matching command.
	/// </summary>
	private	bool					sendLocalConfigToVelroTro = false;
	private	bool					saveConfigDataToEEPROM = false;
	private	bool					disconnect = false;
	private bool					isInitialised = false;
	/// <summary>
	/// A non-zero key is sent once on the next free tick and then reset to 0.
	/// </summary>
	public uint						velrotroKey;
	
	private bool 					runLogThread = true;
	
	private List<Thread>				searchThreads = null;
	
	private Thread					logToDiskThread = null;
	
	private bool displaySearchMessage = true;
	
	/// <summary>
	/// Stays 0 until the first search finishes; Update starts a new automatic search only when more
	/// than 5 s have passed since it.
	/// </summary>
	float							lastSearchTime = 0.0f;
	/// <summary>
	/// Limits automatic config uploads to one per 0.5 s.
	/// </summary>
	float							lastUpdateTime = 0.0f;
	
	/// <summary>
	/// Repeat calls return at once. The UI is told it is disconnected before any search starts, and
	/// the log thread is a background thread so it does not keep the process alive on exit.
	/// </summary>
	public void Inititalise()
	{
		if(isInitialised)
			return;
		
		VelroTroManager.instance = this;
		velroTroConfigDataHandler = new VelrotroConfigDataHandler();
		velroTroLiveDataManager = new VelroTroLiveDataManager();
		velroTroLiveDataManager.Initialise();
		
		// Dyno streams and the dyno flag are enabled only when this file exists in the app
		// directory.
		if(File.Exists(GridFlags.appDirectory + "//samstuner.txt"))
		{
			GridFlags.dynoInterfaceEnabled = true;
		
			velroTroLiveDataManager.AddDynoStreams();
			AugDebug.Log("Dyno interface enabled");
		}
		else
		{
			AugDebug.Log("Dyno interface disabled");
		}
		
		isInitialised = true;	
		
		Glue.onConfigReceivedFromVelroTro += NewConfigReceivedFromVelroTro;
		
		Glue.DisconnectedFromVelroTro();
		Glue.onConfigSavedToEEPROM += TellUserConfigWasSavedToEEPROM;
		
		Glue.onSecurityPacketRecieved += SecurityPacketRecieved;
		
		Glue.onSetCOMPort += SetSerialPortName;
		
		logToDiskThread = new Thread(SaveLogData);
		logToDiskThread.IsBackground = true;
    	logToDiskThread.Start();
		
		Glue.onGridManipulationModeEnabled += SetGridManipulationMode;
		
		InvokeRepeating("ManageSerialConnection", 0.0f, 0.01f);
	}
	
	/// <summary>
	/// While the lock flag is true, ManageSerialConnection skips the config fetch, upload and save
	/// branches and only sends the key or polls live data.
	/// </summary>
	void SecurityPacketRecieved(bool _ECUisLocked)
	{
		if(_ECUisLocked == true)
		{
			Glue.ErrorMessage("ECU security lock is enabled - may be immobilised");
		}
		ECUisLocked = _ECUisLocked;
	}
	
	/// <summary>
	/// One-shot handler added after a key is sent; it removes itself on the first security packet
	/// whatever that packet says.
	/// </summary>
	void ECUUnlocked(bool _ECUisLocked)
	{
		if(!_ECUisLocked)
		{
			Glue.ErrorMessage("Security Key Accepted");
		}
		Glue.onSecurityPacketRecieved -= ECUUnlocked;
	}
	
	/// <summary>
	/// Runs until OnApplicationQuit clears runLogThread, so exit can take up to one 500 ms sleep.
	/// Any exception other than an interrupt reports once and ends the thread, so CSV logging stays
	/// off for the rest of the session.
	/// </summary>
	void SaveLogData()
	{
		try
		{
			while(runLogThread == true)
			{
				GridFlags.logFileLinesWritten += velroTroLiveDataManager.SaveLogData();
				Thread.Sleep(500);
			}
			
		}
		catch(ThreadInterruptedException)
		{

		}
		catch(Exception)
		{
			Glue.ErrorMessage("WARNING: CSV logging failure.");
		}
	}
	
	bool ECUisLocked = false;
	
	void ManageSerialConnection()
	{
		if(!isInitialised)
			return;
		
		if(IsConnected())
		{
			// Incoming data is processed first so the checks below see the interface state from
			// this tick.
			velroTroInterface.ProcessIncomingData(velroTroLiveDataManager);
			
			if(velroTroInterface.allowUpdate && !inGridManipulationMode)
			{
				//Send config to tuner if it has been altered locally
				if(!CompareConfigData(velroTroConfigDataHandler.GetEEPROM(), velroTroInterface.eeprom))
				{
					// Example: a change found at 10.2 s after an upload at 10.0 s waits until a
					// tick after 10.5 s.
					if(Time.realtimeSinceStartup - lastUpdateTime > 0.5f)
					{
						AugDebug.Log("Config change auto detected.");
						lastUpdateTime = Time.realtimeSinceStartup;
						SendLocalConfigToVelroTro();
					}
				}
			}
			
			//Ignore all messages if we have a pending command from the ECU
			if(velroTroInterface.ECUProcessingCommand == false)
			{
				// A requested disconnect is held until the ECU has no pending command; it closes
				// the port and clears the interface, which lets Update search again.
				if(disconnect == true)
				{
					AugDebug.Log("User requested disconnect");
					disconnect = false;
					//Close serial port and free garbage.
					velroTroInterface.CloseSerialPort();
					velroTroInterface = null;
					Glue.DisconnectedFromVelroTro();
					return;
				}
				else
				{
					//automatically send key if we have one.
					if(velrotroKey != 0)
					{
						AugDebug.Log("Sending Security Key");
						velroTroInterface.SendSecurityKey(velrotroKey);
						Glue.onSecurityPacketRecieved += ECUUnlocked;
						velrotroKey = 0;
						
						return;
					}
					else if(velroTroInterface.EEPROMReceived == false && ECUisLocked == false)
					{
						//Send command to get EEPROM data from ECU
						velroTroInterface.GetConfigData();
						AugDebug.Log("Fetching config data");
						return;
					}
					else if(sendLocalConfigToVelroTro == true && ECUisLocked == false)
					{
						AugDebug.Log("Rarra sending config");
						// allowUpdate is turned on so later local edits are picked up by the
						// automatic comparison above.
						velroTroInterface.allowUpdate = true;
						//Send config data to ECU
						velroTroInterface.UpdateConfigData(velroTroConfigDataHandler.GetEEPROM());
						Glue.EnableDataEditing();
						sendLocalConfigToVelroTro = false;
						return;
					}
					else if(saveConfigDataToEEPROM == true && ECUisLocked == false)
					{
						//Save data to EEPROM if we can.
						velroTroInterface.SaveConfigDataToEEPROM();
						saveConfigDataToEEPROM = false;
						return;
					}
					//Grab live data from VelroTro
					velroTroInterface.GetLiveData();
				}
			
			}
		}
		else
		{
			//try restarting serial interface.
			if(velroTroInterface != null)
			{
				// Reached when the port reports an error or is closed. Clearing the interface
				// makes this report happen once, and Update can then start a new search.
				AugDebug.Log("Resetting velrotro interface");
				velroTroInterface.CloseSerialPort();
				velroTroInterface = null;
				Glue.ErrorMessage("Disconnected from VelroTro ECU due to error");
				Glue.DisconnectedFromVelroTro();
				
				Glue.SetFaultSummaryElements(new string []{"ECU not connected."});
			}
		}
	}
	
	private bool					inGridManipulationMode = false;
	
	/// <summary>
	/// While enabled, the automatic upload of local config changes is skipped.
	/// </summary>
	public void SetGridManipulationMode(bool enabled)
	{
		inGridManipulationMode = enabled;
	}
	
	/// <summary>
	/// True while a Download/Upload prompt is open; Update starts no automatic search until
	/// LoadVelroTroConfig or SendLocalConfigToVelroTro clears it.
	/// </summary>
	private bool					waitingForUserInput = false;
	 
	/// <summary>
	/// Returns false on the guards or on a failure while starting threads; returns true otherwise,
	/// including when no device name matched and no thread started, in which case isSearching stays
	/// false.
	/// </summary>
	bool SearchForVelroTro()
	{
		if(!isInitialised)
			return false;
		
		if(BitConverter.IsLittleEndian == false)
		{
			AugDebug.Log("System is big endian!!! This is bad. I think.");
			Glue.ErrorMessage("System is big endian and is not compatible with 3D Tuner.");
			return false;
		}
		
		if(isSearching == true)
		{
			Glue.ErrorMessage("Already searching for VelroTro ECU");
			return false;
		}
		
		// A stale disconnect request must not close the interface the new search may find.
		disconnect = false;
		
		//get serial port names
		string[]	comPortNames = VelroTroCommsAbstractionLayer.getCommunicationDevices();
		
		if(comPortNames == null || comPortNames.Length == 0)
			return false;
		
		searchThreads = new List<Thread>();
		
		try
		{
			foreach(string portName in comPortNames)
			{
				// Example: with serialPortName empty every listed device gets a thread; with it
				// set, only the equal name does.
				if(serialPortName.Equals("") || portName.Equals(serialPortName))
				{
					AugDebug.Log("Starting thread for device: " + portName);
					Thread newThread = new Thread(CheckCommunicationDeviceForVelroTro);
					try
					{
						newThread.Start(portName);
						searchThreads.Add(newThread);
						
						if(isSearching == false)
						{
							isSearching = true;
						}
					}
					catch
					{
						Glue.ErrorMessage("Failed to search for VelroTro on: " + portName);
					}
					// Runs on the caller's thread, so starting the threads blocks it for about 10
					// ms per matching device.
					Thread.Sleep(10);
				}	
			}
			
			if(isSearching == true)
			{
				Glue.SearchingForVelroTro();
				AugDebug.Log("Searching for VelroTro");
			}
		}
		catch
		{
			Glue.ErrorMessage("Failed to search for VelroTro.");
			searchThreads = null;
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Runs on its own thread for one device: it opens a test interface with 19200 as the rate and
	/// processes data until a port error or ECU data arrives.
	/// </summary>
	void CheckCommunicationDeviceForVelroTro(object data)
	{
		VelroTroInterface	tester = null;
		try
		{

			AugDebug.Log("Searching for VelroTro on device: " + data);
			tester = new VelroTroInterface(data.ToString(), 19200);
			
			while(tester.SerialPortError == false && tester.ECUDataReceived == false)
			{
				tester.ProcessIncomingData(velroTroLiveDataManager);
				
				if(tester.ECUDataReceived == true)
				{
					// The first thread to get ECU data keeps its interface; later ones only log,
					// and their port is closed in finally.
					lock(thisLock)
					{
						if(velroTroInterface == null)
						{
							velroTroInterface = tester;
							velrotroJustFound = true;
							serialPortName = velroTroInterface.serialPortNamePublic;
							AugDebug.Log("VelroTro ECU connected: " + data);
						}
						else
						{
							AugDebug.Log("Multiple VelroTro ECU's found");
						}
					}
				}
				if(tester.SerialPortError == true)
				{
					AugDebug.Log("Failed to contact VelroTro ECU on: " + data);
				}
			}
			
			return;
		}
		catch(ThreadInterruptedException)
		{
			// An abort from OnApplicationQuit is caught below and reset, so the thread ends
			// through finally like any other exit.
			AugDebug.Log("ThreadInterruptedException - No idea why this would happen...");
			return;
		}
		catch(ThreadAbortException)
		{
			AugDebug.Log("ThreadAbortException");
			Thread.ResetAbort();
			return;
		}
		catch
		{
			AugDebug.Log("Excepction in thread searching for VelroTro on: " + data + ".");
			return;
		}
		finally
		{
			// Closes the test port unless this thread's interface became the shared one.
			if(tester != null && tester != velroTroInterface)
			{
				tester.CloseSerialPort();
			}
			AugDebug.Log("Thread " + data + "says - Bye!");
		}
	}
	
	/// <summary>
	/// Runs only after the user has accepted; drives automatic search, handles a new connection,
	/// detects the end of a search and shows the packet count.
	/// </summary>
	void Update()
	{
		if(!isInitialised)
			return;
		
		if(GridFlags.userHasAccepted)
		{
			//Search for velrotro if we're in online mode and not connected to one.
			if(!waitingForUserInput && automaticConnectMode && velroTroInterface == null && !isSearching)
			{
				if(Time.realtimeSinceStartup - lastSearchTime > 5.0f)
				{
					// The search message shows once, before the first finished search, and again
					// only after SetSerialPortName resets displaySearchMessage.
					if(lastSearchTime == 0f && displaySearchMessage)
					{
						displaySearchMessage = false;
						if(serialPortName.Equals(""))
						{
							Glue.ErrorMessage("Searching for VelroTro ECU on all ports");
						}
						else
						{
							Glue.ErrorMessage("Searching for VelroTro ECU on: " + serialPortName);
						}
					}
					
					SearchForVelroTro();
				}
			}
			
			if(velrotroJustFound)
			{
				velrotroJustFound = false;
				Glue.ErrorMessage("Connected to VelroTro ECU on: " + 	velroTroInterface.serialPortNamePublic +
					"\nFirmware: " + velroTroInterface.ECUDataPacket.codeVersion +
					"\nCode Tree: " + velroTroInterface.ECUDataPacket.codeTree +
					"\nConfig layout version: " + velroTroInterface.ECUDataPacket.configDataLayout);
				Glue.SetECUFirmwareComPort(velroTroInterface.ECUDataPacket.codeVersion.ToString(),velroTroInterface.serialPortNamePublic);
				// On incompatible firmware the port is closed and the interface cleared, so in
				// automatic mode a new search starts 5 s after the last one ended.
				if(velroTroConfigDataHandler.ECUFirmwareIsSupported(velroTroInterface.ECUDataPacket.codeVersion,
					velroTroInterface.ECUDataPacket.codeTree,
					velroTroInterface.ECUDataPacket.configDataLayout))
				{
					AugDebug.Log("Firmware compatible");
					Glue.ConnectedToVelroTro();
				}
				else
				{
					AugDebug.Log("Firmware incompatible");
					AugDebug.Log(velroTroInterface.ECUDataPacket.configDataLayout + " " + velroTroInterface.ECUDataPacket.codeTree);
					Glue.ErrorMessage("The firmware of the connected VelroTro ECU is incompatible");
					velroTroInterface.CloseSerialPort();
					velroTroInterface = null;
				}
			}
			
			if(isSearching && searchThreads != null)
			{
				bool searchFinished = true;
				
				// The search ends only when every search thread has stopped.
				foreach(Thread thread in searchThreads)
				{
					if(thread.IsAlive)
					{
						searchFinished = false;
					}
				}
				
				if(searchFinished)
				{
					isSearching = false;
					lastSearchTime = Time.realtimeSinceStartup;
					
					// The failure message is shown only in manual mode, since automatic mode
					// retries.
					if(!IsConnected() && !automaticConnectMode)
					{
						Glue.ErrorMessage("Failed to connect to an VelroTro ECU");
						Glue.DisconnectedFromVelroTro();
					}
				}
			}
		
			if(velroTroInterface != null)
			{
				Glue.SetECUPacketsRecieved(velroTroInterface.GetPacketCount.ToString());
			}
			else
			{
				Glue.SetECUPacketsRecieved("Not connected");
			}
		}
	}
	
	/// <summary>
	/// Stops the log loop by flag, closes the open port and stops any search thread still running.
	/// </summary>
	void OnApplicationQuit()
	{
		AugDebug.Log("Quit");
		runLogThread = false;
		
		if(velroTroInterface != null)
		{
			AugDebug.Log("Closing communications device");
			velroTroInterface.CloseSerialPort();
		}
		
		if(searchThreads != null)
		{
			foreach(Thread thread in searchThreads)
			{
				if(thread.IsAlive)
				{
					thread.Abort();
					thread.Interrupt();
					AugDebug.Log("Interrupting live thread");
				}
			}
		}
	} 
	
	/// <summary>
	/// When disconnected, editing is re-enabled and nothing is queued; when connected, the upload
	/// is sent on a later tick.
	/// </summary>
	public void LocalVelroTroConfigChanged()
	{
		AugDebug.Log("Local Velrotro config changed.");
		
		if(!isInitialised)
			return;
		
		if(!IsConnected())
		{
			Glue.EnableDataEditing();
			return;
		}
		sendLocalConfigToVelroTro = true;
	}
	
	public void SaveConfigToEEPROM()
	{
		if(!isInitialised)
			return;
		
		if(!IsConnected())
		{
			Glue.EnableDataEditing();
			return;
		}
		saveConfigDataToEEPROM = true;
	}
	
	/// <summary>
	/// Returns the manager's own list, so callers see later changes to it.
	/// </summary>
	public List<VelroTroLiveDataStream> GetLiveDataStreams()
	{
		if(!isInitialised)
			return null;
		
		if(velroTroLiveDataManager != null)
			return velroTroLiveDataManager.dataStreams;
		else
			return null;
	}
	
	public bool HasLiveDataManager()
	{
		if(!isInitialised)
			return false;
		
		if(velroTroLiveDataManager != null)
			return true;
		else
			return false;
	}
	
	
	public bool HasSerialHandler()
	{	
		if(!isInitialised)
			return false;
		
		if(velroTroInterface != null)
			return true;
		else
			return false;
	}
	
	public bool HasLiveDataStreams()
	{
		if(!isInitialised)
			return false;
		
		if(velroTroLiveDataManager == null)
			return false;
		
		
		if(velroTroLiveDataManager.dataStreams != null && velroTroLiveDataManager.dataStreams.Count > 0)
			return true;
		else
			return false;
	}
	
	public bool HasECUData()
	{
		if(!isInitialised)
			return false;
		
		List<GridData> data = GetGridData();
		
		if(data!= null && data.Count > 0)
			return true;
		
		return false;
	}
	
	
	public List<GridData> GetGridData()
	{
		if(!isInitialised)
			return null;
		
		if(velroTroConfigDataHandler != null)
			return velroTroConfigDataHandler.activeDataGridList;
		else
			return null;
	}
	
	public ECUVariableInfo [] GetECUVariableInfo()
	{
		if(!isInitialised)
			return null;
		
		if(velroTroConfigDataHandler != null)
			return velroTroConfigDataHandler.velrotroVariablesDescription;
		else
			return null;
	}
	
	public ushort [] GetECUVariableValues()
	{
		if(!isInitialised)
			return null;
		
		if(velroTroConfigDataHandler != null)
			return velroTroConfigDataHandler.velroTroVariables;
		else
			return null;
	}
	
	/// <summary>
	/// Null before initialisation and an empty string when no interface exists.
	/// </summary>
	public string GetSerialPortName()
	{
		if(!isInitialised)
			return null;
		
		if(velroTroInterface != null)
			return velroTroInterface.serialPortNamePublic;
		else
			return "";
	}
	
	public uint GetSerialPacketCount()
	{
		if(!isInitialised)
			return 0;
		
		if(velroTroInterface != null)
			return velroTroInterface.GetPacketCount;
		else
			return 0;
	}
	
	/// <summary>
	/// True only with an interface whose port is open and has no error.
	/// </summary>
	public bool IsConnected()
	{
		if(!isInitialised)
			return false;
		
		if(velroTroInterface == null)
			return false;
		
		if(velroTroInterface.SerialPortError == true)
		{
			AugDebug.Log("Not connected : serialporterror");
		
			return false;
		}
		
		if(velroTroInterface.SerialPortIsOpen == false)
		{
			return false;
		}
		
		return true;
	}
	
	public bool GetAutomaticConnectMode()
	{
		return automaticConnectMode;
	}
	
	public void Connect()
	{
		if(!isInitialised)
			return;
		
		if(!IsConnected())
		{
			SearchForVelroTro();
			// serialPortName is empty here when all devices are searched.
			Glue.ErrorMessage("Connecting to VelroTro ECU on: " + serialPortName);
		}
	}
	
	public void Disconnect()
	{
		if(!isInitialised)
			return;
		
		if(IsConnected())
		{
			// The close itself happens in ManageSerialConnection once no ECU command is pending.
			disconnect = true;
		}
	}
	
	public void SetAutomaticConnectMode(bool _online)
	{
		automaticConnectMode = _online;
	}
	
	/// <summary>
	/// Choosing a different device while connected queues a disconnect; the next automatic search
	/// then uses the new name.
	/// </summary>
	public void SetSerialPortName(string _serialPortName)
	{
		if(IsConnected())
		{
			if(!_serialPortName.Equals(serialPortName))
			{
				disconnect = true;
			}
		}
		
		
		AugDebug.Log("Serial Port Selected: " + _serialPortName);
		serialPortName = _serialPortName;
		displaySearchMessage = true;
	}
	
	/// <summary>
	/// An empty local config is replaced by the ECU's; a matching one is loaded and editing
	/// enabled; otherwise the user is asked, with an upload option only when the local layout
	/// version equals the handler's active one.
	/// </summary>
	public void NewConfigReceivedFromVelroTro()
	{
		if(!isInitialised)
			return;
		
		AugDebug.Log("New velrotro config loaded");
		
		//if the 3d tuner config is empty load velrotro config
		if(velroTroConfigDataHandler != null && velroTroConfigDataHandler.activeDataGridList.Count == 0)
		{
			AugDebug.Log("Auto loading as we don't have a config");
			LoadVelroTroConfig();
			velroTroInterface.allowUpdate = true;
			Glue.EnableDataEditing();
		}
		else
		{
			if(CompareConfigData(velroTroInterface.eeprom,velroTroConfigDataHandler.GetEEPROM()))
			{
				AugDebug.Log("VelroTro config matches 3D Tuner");
				Glue.ErrorMessage("VelroTro config matches 3D Tuner");
				LoadVelroTroConfig();
				velroTroInterface.allowUpdate = true;
				Glue.EnableDataEditing();
			}
			else
			{
				if(GridFlags.ECUConfigDataLayoutVersion == 
					velroTroConfigDataHandler.GetActiveLayoutVersion().ToString())
				{
					AugDebug.Log("Ask user what we want to do");
					Glue.AddMessage("Existing config loaded in 3D Tuner\nDownload VelroTro -> 3D Tuner\nUpload 3D Tuner -> VelroTro",
									"Download" ,LoadVelroTroConfig,
									"Upload", SendLocalConfigToVelroTro);
									Glue.DisableDataEditing();
					waitingForUserInput = true;
				}
				else
				{
					AugDebug.Log("Ask user what we want to do");
					Glue.AddMessage("Local config version does not match VelroTro firmware. Config cannot be uploaded to VelroTro.",null,null,null,null);
					Glue.AddMessage("Existing config loaded in 3D Tuner\nDownload VelroTro -> 3D Tuner\n",
									"Download" ,LoadVelroTroConfig,
									null, null);
									Glue.DisableDataEditing();
					waitingForUserInput = true;
				}
			}
		}
		Glue.ShowHideVelroTroConfigUpdatedIcon(false);
	}
	
	/// <summary>
	/// Example: two 5-byte arrays that differ only at index 1 are equal here; a difference at index
	/// 4 returns false and logs "Byte different: 4".
	/// </summary>
	private bool CompareConfigData(byte [] aBytes, byte [] bBytes)
	{
		//skip version header
		if(aBytes.Length != bBytes.Length)
		{
			return false;
		}
		
		for(int i = 3; i < aBytes.Length; i ++)
		{
			if(aBytes[i] != bBytes[i])
			{
				AugDebug.Log("Byte different: " + i);
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// waitingForUserInput is cleared before any check, so dismissing the prompt re-enables
	/// automatic search even if the load fails.
	/// </summary>
	public void LoadVelroTroConfig()
	{
		waitingForUserInput = false;
		
		if(!isInitialised)
			return;
		
		if(!IsConnected())
		{
			AugDebug.Log("Failed to load VelroTro config due to disconnection");
			Glue.AddMessage("Failed to load VelroTro config due to disconnection",null,null,null,null);
			return;
		}
		
		if(velroTroConfigDataHandler != null)
		{
			AugDebug.Log("Loading VelroTro config");
			if(velroTroConfigDataHandler.GetDataGridsFromSerialConfigData(velroTroInterface.eeprom))
			{
				Glue.SetFaultSummaryElements(velroTroConfigDataHandler.GetFaultList());
				Glue.EnableDataEditing();
				velroTroInterface.allowUpdate = true;
				Glue.AddMessage("Config loaded from VelroTro",null,null,null,null);
			}
			else
			{
				Glue.ErrorMessage("Error loading config from VelroTro");
			}
		}
	}
	
	/// <summary>
	/// Needs a connection and at least one local data grid; it only sets the flag, and the tick
	/// sends the data and turns on allowUpdate.
	/// </summary>
	public void SendLocalConfigToVelroTro()
	{
		waitingForUserInput = false;
		
		if(!isInitialised)
			return;
		
		if(!IsConnected())
		{
			AugDebug.Log("Failed to send VelroTro config due to disconnection");
			Glue.AddMessage("Failed to send VelroTro config due to disconnection",null,null,null,null);
			return;
		}
		
		if(velroTroConfigDataHandler == null || velroTroConfigDataHandler.activeDataGridList.Count == 0)
		{
			Glue.AddMessage("Invalid VelroTro Config Data",null,null,null,null);
			return;
		}
		
		AugDebug.Log("Sending local config to VelroTro");
		sendLocalConfigToVelroTro = true;
	}
	
	/// <summary>
	/// These two handlers are one-shot: whichever fires removes both.
	/// </summary>
	private void ConfigWasChangedByFileLoad()
	{
		if(!isInitialised)
			return;
		
		Glue.ErrorMessage("Disk config loaded to VelroTro");
		RemoveLoadFileCallbacks();
	}
	private void ConfigWasNotChangedByFileLoad()
	{
		if(!isInitialised)
			return;
		
		Glue.ErrorMessage("Disk config matched VelroTro config");
		RemoveLoadFileCallbacks();
	}
	
	/// <summary>
	/// A successful load marks the config changed, which queues an upload when connected, and then
	/// waits for one file-load result event.
	/// </summary>
	public void LoadAugeeConfig(string filename)
	{
		if(!isInitialised)
			return;
		
		if(velroTroConfigDataHandler != null && velroTroConfigDataHandler.GetDataGridsFromDiskConfigData(filename))
		{
			Glue.AddMessage("AugEE config loaded.",null,null,null,null);
			LocalVelroTroConfigChanged();
			
			if(IsConnected())
			{
				AddLoadFileCallbacks();
			}
		}
	}
	
	public void LoadAugmlConfig(string filename)
	{
		if(!isInitialised)
			return;
		
		if(velroTroConfigDataHandler != null && velroTroConfigDataHandler.GetDataGridsFromDiskConfigDataXML(filename))
		{
			Glue.AddMessage("AugML config loaded.",null,null,null,null);
			LocalVelroTroConfigChanged();
			
			if(IsConnected())
			{
				AddLoadFileCallbacks();
			}
		}
	}
	
	/// <summary>
	/// Added only while connected, because the result events follow an upload to the ECU.
	/// </summary>
	private void AddLoadFileCallbacks()
	{
		if(!isInitialised)
			return;
		
		Glue.onConfigDataNotChangedByFileLoad += ConfigWasNotChangedByFileLoad;
		Glue.onConfigDatachangedByFileLoad += ConfigWasChangedByFileLoad;
	}
	
	private void RemoveLoadFileCallbacks()
	{
		if(!isInitialised)
			return;
		
		Glue.onConfigDataNotChangedByFileLoad -= ConfigWasNotChangedByFileLoad;
		Glue.onConfigDatachangedByFileLoad -= ConfigWasChangedByFileLoad;
	}
	
	/// <summary>
	/// Returns the handler's result, or false before initialisation.
	/// </summary>
	public bool SaveAugeeConfig(string filename)
	{
		if(!isInitialised)
			return false;
		
		if(velroTroConfigDataHandler != null)
		{
			return velroTroConfigDataHandler.SaveActiveConfigData(filename);
		}
		return false;
	}
	
	public bool SaveAugmlConfig(string filename)
	{
		if(!isInitialised)
			return false;
		
		if(velroTroConfigDataHandler != null)
		{
			return velroTroConfigDataHandler.SaveActiveConfigDataXML(filename);
		}
		return false;
	}
	
	public void TellUserConfigWasSavedToEEPROM()
	{
		Glue.ErrorMessage("VelroTro config data saved to EEPROM successfully");
	}
}
