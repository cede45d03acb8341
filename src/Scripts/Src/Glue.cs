	/*
	 * Static event hub that lets code raise application notifications without knowing who handles
	 * them. These cover connection status, config load and save results, icon visibility and user
	 * messages. Each event is paired with a static method that raises it. Every event starts with
	 * an empty handler, so raising one with no subscribers does nothing instead of throwing.
	 * Handlers run synchronously on the raising thread in subscription order, and an exception
	 * from one of them propagates to the caller and skips the rest.
	 */
	using System;

	public static class Glue
	{
	    /// <summary>
	    /// Optional parameters on the delegate let AddMessage forward a plain message or one with
	    /// up to two buttons, each with its own callback.
	    /// </summary>
	    public delegate void AddMessageDelegate(String message, String button1Text = null, Action onButton1 = null, String button2Text = null, Action onButton2 = null);

	    /// <summary>
	    /// The empty lambda stays subscribed for good: code outside this class can only add or
	    /// remove handlers, and it has no reference to this anonymous lambda to remove it.
	    /// </summary>
	    public static event Action<string> onErrorMessage = (a) => { };
	    public static void ErrorMessage(string message)
	    {

	        onErrorMessage(message);

	    }

	    public static event Action onConfigDatachangedByFileLoad = () => { };
	    public static void ChangeToConfigData()
	    {

	        onConfigDatachangedByFileLoad();

	    }

	    public static event Action onConfigDataNotChangedByFileLoad = () => { };
	    public static void NoChangeToConfigData()
	    {

	        onConfigDataNotChangedByFileLoad();

	    }

	    public static event Action onConfigSavedToEEPROM = () => { };
	    public static void ConfigSavedToEEPROM()
	    {

	        onConfigSavedToEEPROM();
	    }

	    public static event Action onTaskFailed = () => { };
	    public static void TaskFailed()
	    {

	        onTaskFailed();
	    }

	    public static event Action onConfigLoaded = () => { };
	    public static void ConfigLoaded()
	    {

	        onConfigLoaded();
	    }

	    public static event Action onSearchingForVelroTro = () => { };
	    public static void SearchingForVelroTro()
	    {

	        onSearchingForVelroTro();

	    }

	    public static event Action onSearchingButNotFoundVelroTro = () => { };
	    public static void SearchingButNotFoundVelroTro()
	    {

	        onSearchingButNotFoundVelroTro();

	    }

	    public static event Action onConnectedToVelroTro = () => { };
	    public static void ConnectedToVelroTro()
	    {

	        onConnectedToVelroTro();

	    }

	    public static event Action onDisconnectedFromVelroTro = () => { };
	    public static void DisconnectedFromVelroTro()
	    {

	        onDisconnectedFromVelroTro();

	    }

	    public static event Action onConfigReceivedFromVelroTro = () => { };
	    public static void ConfigRecievedFromVelroTro()
	    {

	        onConfigReceivedFromVelroTro();

	    }

	    public static event Action onConfigLoadedToVelroTroFromDiskOK = () => { };
	    public static void ConfigLoadedToVelroTroFromDiskOK()
	    {

	        onConfigLoadedToVelroTroFromDiskOK();

	    }

	    public static event Action onConfigSavedToDisk = () => { };
	    public static void ConfigSavedToDisk()
	    {

	        onConfigSavedToDisk();

	    }

	    public static event Action onFailedToSaveConfigToDisk = () => { };
	    public static void FailedToSaveConfigToDisk()
	    {

	        onFailedToSaveConfigToDisk();

	    }

	    public static event Action onFailedToLoadConfigFromDisk = () => { };
	    public static void FailedToLoadConfigFromDisk()
	    {

	        onFailedToLoadConfigFromDisk();

	    }

	    /// <summary>
	    /// One event carries both edit states. The bool is true for disabled and false for enabled,
	    /// so handlers must read it as a disable flag.
	    /// </summary>
	    public static event Action<bool> onSetDataEditMode = (a) => { };
	    public static void DisableDataEditing()
	    {

	        onSetDataEditMode(true);

	    }
	    public static void EnableDataEditing()
	    {

	        onSetDataEditMode(false);

	    }

	    public static event Action<bool> onShowHideVelroTroConfigUpdatedIcon = (a) => { };
	    public static void ShowHideVelroTroConfigUpdatedIcon(bool show)
	    {

	        onShowHideVelroTroConfigUpdatedIcon(show);

	    }

	    public static event Action<string, string> onSetECUFirmwareComPort = (a, b) => { };
	    public static void SetECUFirmwareComPort(string firmware, string comport)
	    {

	        onSetECUFirmwareComPort(firmware, comport);
	    }

	    public static event Action<string> onSetECUPacketsRecieved = (a) => { };
	    public static void SetECUPacketsRecieved(string packetsLabel)
	    {

	        onSetECUPacketsRecieved(packetsLabel);
	    }

	    public static event Action<bool> onSecurityPacketRecieved = (a) => { };
	    public static void SecurityPacketRecieved(bool ECUisProtected)
	    {

	        onSecurityPacketRecieved(ECUisProtected);
	    }

	    /// <summary>
	    /// The lambda declares all five parameters to match AddMessageDelegate; AddMessage supplies
	    /// null defaults and always passes every argument through.
	    /// </summary>
	    public static event AddMessageDelegate onAddMessage = (String a, String b, Action c, String d, Action g) => { };
	    public static void AddMessage(String message, String button1Text = null, Action onButton1 = null, String button2Text = null, Action onButton2 = null)
	    {

	        onAddMessage(message, button1Text, onButton1, button2Text, onButton2);

	    }

	    public static event Action<bool> onShowDynoIcon = (a) => { };
	    public static void ShowDynoIcon(bool show)
	    {

	        onShowDynoIcon(show);

	    }

	    public static event Action<bool> onShowFaultIcon = (a) => { };
	    public static void ShowFaultIcon(bool show)
	    {

	        onShowFaultIcon(show);

	    }

	    /// <summary>
	    /// SetComPort and SetECUFirmwareComPort are separate events, and raising one does not
	    /// notify subscribers of the other.
	    /// </summary>
	    public static event Action<string> onSetCOMPort = (a) => { };
	    public static void SetComPort(String comPort)
	    {

	        onSetCOMPort(comPort);

	    }

	    public static event Action<bool> onGridManipulationModeEnabled = (a) => { };
	    public static void GridManipulationModeEnabled(bool enabled)
	    {

	        onGridManipulationModeEnabled(enabled);

	    }

	    /// <summary>
	    /// The array reference is handed to handlers as is, so a handler that changes its elements
	    /// also changes the caller's array.
	    /// </summary>
	    public static event Action<string[]> onSetFaultSummaryElements = (a) => { };
	    public static void SetFaultSummaryElements(String[] elements)
	    {

	        onSetFaultSummaryElements(elements);

	    }

	}
