/*
 * Application entry component. Awake sets process options, loads or creates the editor settings
 * file, initialises the managers in a fixed order and selects grid 0. Start opens the optional
 * dyno UDP listener, schedules simulated and generic live-data processing, loads or writes the XML
 * tuner config, wires Glue events to screens, and opens the accept or HUD screen. A background
 * thread keeps only the newest UDP packet under a lock, and Update passes it to the live-data
 * manager on the main thread and tracks whether the dyno is still sending.
 */
using System;
using GridUI;
using UnityEngine;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;
using System.IO;


public class Main : MonoBehaviour
{
    public static Main instance;

    public VelroTroEngineSimulator_001 engineSimulator = new VelroTroEngineSimulator_001();
    public int port = 8001;
	
	public bool mapLoaded;

	public VelroTroManager velrotroManager;

    #region UDP_Stuff
    // Thread that receives the UDP packets and keeps a copy of the last one for processing in Update
    Thread receiveThread;
    private static object thisLock = new object();

    /// <summary>
    /// Each packet overwrites this; if several arrive between two frames, only the last is
    /// processed.
    /// </summary>
    public string lastReceivedUDPPacket = "";
    UdpClient client;
    bool runUDP = true;
    /// <summary>
    /// Set by the receive thread and cleared by Update, both under thisLock; it is volatile so
    /// Update's unlocked first check sees the change.
    /// </summary>
    volatile bool newUDPData = false;

    // just used for debugging and find out the status of the thread (Starting, running, closed, interupted, aborted)
    volatile int UDPRunning = 0;
    #endregion

    /// <summary>
    /// DateTime tick time of the last dyno packet; 0 means no dyno is currently treated as
    /// connected.
    /// </summary>
    long lastDynoPacketTime;

    #region Audio

    AudioClip mDynoAudio = null;
    AudioSource mDynoSource = null;
    
    #endregion

    #region Managers

    public UIController uiController;
    public CameraController cameraController;
    public ActionManager actionManager;
    public PrefabManager prefabManager;
    public SpriteManager spriteManager;
    public LogManager logManager;
    public GridManager gridManager;
    public DialManager dialManager;
    public MenuManager menuManager;

    #endregion

    #region SimulationData

    /// <summary>
    /// Runs every 0.05 s once Start enables simulation. Simulated packets are produced only while
    /// no real device is connected.
    /// </summary>
    void SimulateSerialData()
    {
        if(velrotroManager != null && GridFlags.simulateDataLogger)
        {
            if(!velrotroManager.IsConnected())
            {
                engineSimulator.SimulateEngine();

                velrotroManager.velroTroLiveDataManager.ProcessNewLiveDataPacket(engineSimulator.packet);
            }
        }
    }

    #endregion

    /// <summary>
    /// Runs on receiveThread. Receive blocks until a datagram arrives from any sender, and each
    /// datagram replaces the stored packet as UTF-8 text. Closing the client in OnApplicationQuit
    /// ends a blocked Receive with an exception, which lands in the general catch and sets status
    /// 4.
    /// </summary>
    void ReceiveData()
    {
        try
        {
            UDPRunning = 1;
            IPEndPoint ip = new IPEndPoint(IPAddress.Any, 0);

            while (runUDP)
            {
                byte[] data = client.Receive(ref ip);
                if (data != null)
                {
                    lock (thisLock)
                    {
                        lastReceivedUDPPacket = Encoding.UTF8.GetString(data);
                        newUDPData = true;
                        GridFlags.UDPPackets++;
                    }
                }
                

            }
            UDPRunning = 2;
        }
        catch (ThreadInterruptedException)
        {
            UDPRunning = 5;
        }
        catch
        {
            UDPRunning = 4;
        }
    }

    /// <summary>
    /// Clears runUDP so the loop exits after any pending Receive. Then it closes the socket to
    /// break a blocked Receive, logs the thread status and finally aborts the thread.
    /// </summary>
    void OnApplicationQuit()
    {
        runUDP = false;

        if (receiveThread != null)
        {
            receiveThread.Interrupt(); //<------ only resumes thread from states WaitSleepJoin
        }

        //close UDP client
        if (client!= null)
        {
            client.Close();
            AugDebug.Log("UDP client closed");

        }

        AugDebug.Log("UDP State: " + UDPRunning); // found out the status of the thread

        if (receiveThread != null)
        {
            receiveThread.Abort(); //<------ close the thread when the app is closed
        }  

    }

    /// <summary>
    /// Unity runs this before Start, so the managers are ready before Start wires events to them.
    /// The auto-save folder is relative to the working directory, not to appDirectory.
    /// Config/&lt;TunerVersion&gt;/Editor.json is written with defaults when it is missing or
    /// unreadable, so later loads find it.
    /// </summary>
    void Awake()
    {
        instance = this;
        Application.runInBackground = true;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 75;

        GridFlags.appDirectory = Path.GetDirectoryName(Application.dataPath);
        AugDebug.Log(Application.dataPath);
        AugDebug.Log(Path.GetDirectoryName(Application.dataPath));
        AugDebug.Log(Application.absoluteURL);
        string autoSavePath = ".\\eeprom\\Auto Saves\\";
        if (!Directory.Exists(autoSavePath))
            Directory.CreateDirectory(autoSavePath);

        // load tuner settings
        var gameSave = GameSave.Create();
        var loadedData = gameSave.Load<EditorSaveData>(string.Format("Config/{0}" , GridFlags.TunerVersion), "Editor.json");
        if (loadedData == null)
        {
            loadedData = new EditorSaveData();
            gameSave.Save(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json", loadedData);
        }

        GridFlags.userHasAccepted = loadedData.hasAccepted;

        // Order matters: ActionManager must exist before CameraController registers its keys, and
        // UIController is initialised before its screens are looked up below.
        velrotroManager.Inititalise();
        actionManager.Initialise(uiController);
        gridManager.Initialise();
        cameraController.Initialise();
        prefabManager.Initialise();
        spriteManager.Initialise();
        uiController.Initialise();
        menuManager.Initialise();
        dialManager.Initialise();
        logManager.Initialise();

        // Grid 0 is selected only after every manager has been initialised.
        gridManager.SetGrid(0);

        VariablesScreen varScreen = uiController.Get<VariablesScreen>();
        if (varScreen != null)
            varScreen.ReloadData();
    }

    void GenericLogData()
    {
        if (velrotroManager != null && velrotroManager.velroTroLiveDataManager != null)
        {
            velrotroManager.velroTroLiveDataManager.ProcessGenericLiveData();
        }
    }

    void Start()
    {
        if(GridFlags.dynoInterfaceEnabled)
        {
            try
            {
                // Binds the listening port (8001 unless changed in the Inspector); if the port is
                // already in use this throws into the catch below, and the app runs without the
                // dyno link.
                client = new UdpClient(port);
                receiveThread = new Thread(new ThreadStart(ReceiveData));
                // Marked as a background thread so it cannot keep the process alive on exit.
                receiveThread.IsBackground = true;
                receiveThread.Start();
                AugDebug.Log("UDP Open");
            }
            catch
            {
                AugDebug.Log("UDP Failed");
            }
        }
        else
            AugDebug.Log("UDP Disabled");

        // Must come before the simulateDataLogger check below, which schedules SimulateSerialData
        // at 20 Hz.
        if(Application.isEditor && GridFlags.enableSimulation)
        {
            GridFlags.simulateDataLogger = true;
            AugDebug.Log("Editor mode: simulation enabled");
        }

        if (Application.isEditor)
        {
            AugDebug.enabled = true;
        }

        if (GridFlags.simulateDataLogger)
        {
            InvokeRepeating("SimulateSerialData", 0, 0.05f);
        }

        // Processes generic live data once a second, for the whole session.
        InvokeRepeating("GenericLogData", 0, 1f);

        if(UDPRunning == 1)
            AugDebug.Log("UDP Running");

        // Expects at least one AudioSource on this object; the first one plays the dyno clip and
        // is stopped until a dyno connects.
        mDynoSource = GetComponents<AudioSource>()[0];
        mDynoAudio = Resources.Load("rollin") as AudioClip;
        mDynoSource.clip = mDynoAudio;
        mDynoSource.Stop();


        Glue.onShowDynoIcon += PlayDynoConnectedSound;

        try
        {
            // The config file sits beside the data folder, in appDirectory; any read or parse
            // failure is only logged.
            XmlSerializer XmlSer = new System.Xml.Serialization.XmlSerializer(typeof(TunerConfig));
            using (StreamReader fileStream = new StreamReader(GridFlags.appDirectory + "//3DTunerConfig.xml"))
                GridFlags.config = ((TunerConfig)XmlSer.Deserialize(fileStream));
            AugDebug.Log("Config file loaded");
        }
        catch
        {
            AugDebug.Log("Failed to read config file");
        }

        // If no config was loaded, the defaults (averagingSamples 10) are used and written out so
        // the file exists on the next run; a failed write is only logged.
        if (GridFlags.config == null)
        {
            GridFlags.config = new TunerConfig();
            try
            {
                XmlSerializer XmlSer = new System.Xml.Serialization.XmlSerializer(typeof(TunerConfig));
                FileStream fileStream = File.Create(GridFlags.appDirectory + "//3DTunerConfig.xml");
                XmlSer.Serialize(fileStream, GridFlags.config);
                fileStream.Close();
                AugDebug.Log("New config file loaded");
            }
            catch
            {
                AugDebug.Log("Failed to write new config file");
            }
        }

        // The handlers below are bound to these specific screen instances, so the screens must
        // already exist.
        VariablesScreen varScreen = UIController.instance.Get<VariablesScreen>();
        HudScreen hudScreen = UIController.instance.Get<HudScreen>();
        AboutScreen about = UIController.instance.Get<AboutScreen>();
        Glue.onSetECUFirmwareComPort += about.EcuConnected;
        Glue.onSetECUPacketsRecieved += about.EcuSendPackets;
        Glue.onErrorMessage += SetErrorMessage;
        Glue.onConfigLoaded += varScreen.ReloadData;
        Glue.onConfigLoaded += gridManager.NewConfigLoaded;
        Glue.onDisconnectedFromVelroTro += hudScreen.SetDisconnected;
        Glue.onSearchingForVelroTro += hudScreen.SetSearching;
        Glue.onConnectedToVelroTro += hudScreen.SetConnected;
        Glue.onShowHideVelroTroConfigUpdatedIcon += hudScreen.SetUnsavedChanges;
        Glue.onAddMessage += uiController.Get<GridUI.MessageScreen>().AddMessage;
        Glue.onSecurityPacketRecieved += hudScreen.SetLocked;
        Glue.onShowDynoIcon += hudScreen.SetDynoConnected;
        Glue.onShowFaultIcon += hudScreen.SetHasFault;
        Glue.onSetDataEditMode += varScreen.LockData;
        Glue.onSetDataEditMode += gridManager.LockData;
        Glue.onSetDataEditMode += hudScreen.SetEditMode;
        Glue.DisableDataEditing();

        CameraController.onCameraReposition += uiController.UpdateFloatingText;

        // Reads the same settings file as Awake, which has already created it if it was missing.
        var gameSave = GameSave.Create();
        var loadedData = gameSave.Load<EditorSaveData>(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json");
        if (loadedData == null)
        {
            loadedData = new EditorSaveData();
            gameSave.Save(string.Format("Config/{0}", GridFlags.TunerVersion), "Editor.json", loadedData);
        }

        if (!string.IsNullOrEmpty(loadedData.commPort))
            Glue.SetComPort(loadedData.commPort);

        GridFlags.labelAllPoints = loadedData.labelAllPoints;
        // A user who has not accepted sees AcceptScreen first; otherwise the HUD opens.
        if (!loadedData.hasAccepted)
            uiController.SetActive<AcceptScreen>(true);
        else
            uiController.SetActive<HudScreen>(true);
    }

    void SetErrorMessage(string messageText)
    {
        AugDebug.Log("Adding message: " + messageText);
        uiController.Get<GridUI.MessageScreen>().AddMessage(messageText);
    }

    /// <summary>
    /// Only a connect event plays the sound, and a sound that is already playing is not restarted.
    /// </summary>
    void PlayDynoConnectedSound(bool connected)
    {
        if (!connected)
            return;

        AugDebug.Log("Rolling Road Connected");

        if(!mDynoSource.isPlaying)
            mDynoSource.Play();
    }
    
    void Update()
    {
        gridManager.UpdateGrids();
        dialManager.CheckAlarms();

        #region UDP_Stuff
        // The flag is checked without the lock, but the copy and the clear happen under it. A
        // packet arriving in between sets the flag again for the next frame.
        if (newUDPData && GridFlags.dynoInterfaceEnabled)
        {
            string packet;
            lock (thisLock)
            {
                packet = lastReceivedUDPPacket;
                newUDPData = false;
            }
            // The second argument is true when no device is connected.
            velrotroManager.velroTroLiveDataManager.ProcessDynoDataPacket(packet, !(velrotroManager.IsConnected()));

            // The first packet after a period of silence announces the connection.
            if (lastDynoPacketTime == 0)
            {
                Glue.AddMessage("Dyno connected");
                Glue.ShowDynoIcon(true);
            }
            lastDynoPacketTime = System.DateTime.Now.Ticks;
        }
        // Five seconds is 50,000,000 ticks. After that long without a packet the dyno is reported
        // gone, and the timer is reset to 0 so the next packet reconnects.
        if ((System.DateTime.Now.Ticks - lastDynoPacketTime > (System.TimeSpan.TicksPerSecond * 5)) && lastDynoPacketTime != 0)
        {
            Glue.AddMessage("Dyno disconnected");
            Glue.ShowDynoIcon(false);
            lastDynoPacketTime = 0;
        }

        #endregion
    }

    void OnGUI()
    {
    }
}
