	using UnityEngine;

	public static class GridFlags
	{
	    /// <summary>
	    /// Static fields hold process-wide state and keep their values until something assigns
	    /// them.
	    /// </summary>
	    public static TunerConfig config;

	    public static bool tuningMode = true; //enable when the user is in the tune mode and not using the "Config" pane/helper application. Allows login and command reads etc
	    public static bool gridManipMode = false;
	    public static bool autoSelectMode = false;
	    /// <summary>
	    /// Read by Drag.Deselect and Drag.Lock to decide whether point labels stay visible.
	    /// </summary>
	    public static bool labelAllPoints = false;
	    public static bool gridDataChanged = false;
	    public static bool syncedWithECU = false; //eeprom and ecucache now the same
	    public static bool offlineMode = false;
	    public static bool playbackMode = false;
	    public static bool simulateDataLogger = false;

	    public static string ECUCodeVersion = "Not Connected";
	    public static string ECUCodeTree = "0";
	    public static string ECUConfigDataLayoutVersion = "0";
	    public static int ECUCodeVersionInt = 0;
	    public static string TunerVersion = "2.2"; //update on each release
	    public static int serialErrors = 0;

	    /// <summary>
	    /// Volatile so that reads on one thread see counts written on another.
	    /// </summary>
	    public static volatile int UDPPackets = 0;

	    public static bool dynoInterfaceEnabled = false;

	    public static string appDirectory = "";

	    public static int logFileLinesWritten = 0;
	    public static int biggestLogString = 0;

	    public static bool enableSimulation = false;

	    public static bool userHasAccepted = false;

	    public static int USARTSize = 0; //Set once at connect on real device
	    public static int ConfigSize = 0; //USARTSize once at connect on real device
	}
