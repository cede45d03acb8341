/*
 * Talks to an ECU over a serial port, one command at a time. Each request method builds a header
 * struct, and SendPacket stamps an LRC checksum into it, keeps a copy, writes it and marks a
 * command as in flight. The caller then polls ProcessIncomingData, which gathers reply bytes,
 * checks the size and LRC, and acts on the reply's command byte; a SetRAM reply triggers the next
 * UpdateConfigData round. Once serialPortError is set it stays set: every send refuses and each
 * poll reports failure. VelroTroInteropServices converts structs to bytes and back, and computes
 * the LRC.
 */
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using TMPro;

public class VelroTroInterface {
	private SerialPort serialPort;
	private int baudRate;
	private int serialRxBufferPosition = 0;
	/// <summary>
	/// Reassembly buffer for one reply; serialRxBufferPosition is the count of bytes in it, and
	/// filling all 4096 bytes is treated as an overflow error.
	/// </summary>
	private byte[] serialRxBuffer = new byte[ 4096 ];
	/// <summary>
	/// Local copy of the config as last received by GetEEPROM, header bytes included, and kept up
	/// to date by each acknowledged SetRAM write.
	/// </summary>
	public byte[] eeprom;
	/// <summary>
	/// Copy of the last packet written, kept for the timeout resend and for applying a SetRAM
	/// acknowledgement to eeprom.
	/// </summary>
	private byte[] serialTxPacket;
	private string serialPortName;
	private ushort txLRC;
	private ushort rxLRC;
	private ushort rxLRCReceived;

	public ushort crcECUFailValue;
	public ushort crcECUFailBytesReceived;

	public int sentBytes;
	private string serialPortErrorString = "No errors detected.";
	/// <summary>
	/// DateTime ticks of the last send or last received byte; the timeout in ProcessIncomingData is
	/// measured from it.
	/// </summary>
	private long commandStartTime;
	private int packetBytes;
	private uint packetCount;

	/// <summary>
	/// Timeouts in a row since the last good reply; a second one latches serialPortError.
	/// </summary>
	private int timeoutCount;

	private bool serialPortError = false;
	public bool SerialPortError {
		get { return serialPortError; }
	}

	public bool SerialPortIsOpen {
		get { return serialPort.IsOpen; }
	}
	private bool eepromReceived = false;

	public bool eepromReceivedPub;

	public bool EEPROMReceived {
		get { return eepromReceived; }
	}
	/// <summary>
	/// True from a successful write until a full reply or a timeout; all request methods refuse
	/// while it is set, so only one command is ever in flight.
	/// </summary>
	private bool ecuProcessingCommand = false;
	private bool commandHeaderReceived = false;
	private bool updatingConfigData = false;

	public long serialCloseTime;

	private bool ecuDataReceived = false;

	public bool ECUDataReceived {
		get { return ecuDataReceived; }
	}

	public bool autoFetchLiveData = false;
	public bool autoUpdateConfigData = false;
	public bool allowUpdate = false;
	/// <summary>
	/// Target config that UpdateConfigData keeps sending in chunks until eeprom matches it.
	/// </summary>
	private byte[] newEEPROMtoSend;
	

	public bool ECUProcessingCommand {
		get { return ecuProcessingCommand; }
	}

	public bool CommandHeaderReceived {
		get { return commandHeaderReceived; }
	}

	public int SerialRxBufferPosition {
		get { return serialRxBufferPosition; }
	}

	/// <summary>
	/// Overwritten both by request methods and by each parsed reply header, so its command byte is
	/// whichever of the two came last.
	/// </summary>
	private USARTCommandHeader_001 commandHeader;
	private USARTWriteToRamHeader_001 writeToRamHeader;
	private USARTLiveDataPacket_001 liveDataPacket;
	private USARTSecurityPacket_001 securityPacket;
	private USARTECUDataPacket_001 ecuDataPacket;

	public USARTCommandHeader_001 CommandHeader {
		get { return commandHeader; }
	}

	public string SerialPortErrorString {
		get { return serialPortErrorString; }
	}

	public string serialPortNamePublic;

	public USARTECUDataPacket_001 ECUDataPacket {
		//just return a struct created of all the USART data. Don't want any references getting back...
		get { return (USARTECUDataPacket_001)VelroTroInteropServices.StructToStruct(ecuDataPacket, typeof( USARTECUDataPacket_001 ));}
	}
	
	public ushort TxLRC { //used only for post mortem checkups.
		get { return txLRC; }
	}

	public ushort RxLRC {
		get { return rxLRC; }
	}

	public ushort RxLRCReceived {
		get { return rxLRCReceived; }
	}

	private List<string> warningList = new List<string>();

	public List<string> WarningsList {
		get { return warningList; }
	}

	public bool UpdatingConfigData {
		get { return updatingConfigData; }
	}

	public uint GetPacketCount {
		get { return packetCount; }
	}


	/// <summary>
	/// Refuses big-endian machines because CalculateLRC and the struct marshalling read multi-byte
	/// values in host byte order, which must match the ECU's little-endian layout.
	/// </summary>
	public VelroTroInterface( string _serialPortName, int _baudRate ) {

		if( !BitConverter.IsLittleEndian) {
			serialPortError = true;
			serialPortErrorString = "This system is big endian, this is currently not supported.";
			AugDebug.Log("system big endian");
			return;
			}

		

		baudRate = _baudRate;
		serialPortError = false;
		eepromReceived = false;
		ecuProcessingCommand = false;
		commandHeaderReceived = false;
		try {

			// The Win32 device namespace prefix lets the port be opened by name, including ports
			// numbered above 9.
			serialPortName = @"\\.\" + _serialPortName;
			serialPort = new SerialPort( serialPortName, baudRate, Parity.None, 8, StopBits.One );
			serialRxBufferPosition = 0;
			// A 1 ms read timeout makes ReadByte throw almost at once when no data is waiting,
			// which is how ProcessIncomingData's read loop knows it has drained the port.
			serialPort.ReadTimeout = 1;
			serialPort.WriteTimeout = 1000;
			

			AugDebug.Log( "Serial port " + serialPortName + " - attempting to open port" );
			if( serialPort.IsOpen ) {
				serialPort.Close();
				}
			serialPort.Open();
			AugDebug.Log( "Serial port " + serialPortName + " opened" );
			serialPortError = false;
			serialPort.DiscardInBuffer();
			warningList.Add( "Serial port opened sucessfully." );

			//this will change to the PortName so it can display correctly.
			serialPortNamePublic = _serialPortName;
			// The first command asks the ECU for its identity data; the reply is handled later by
			// ProcessIncomingData.
			GetECUData();
			}
		catch {
			AugDebug.Log( "Failed to open serial port on " + serialPortName + "." );
			serialPortError = true;
			serialPortErrorString = "Failed to open serial port on " + serialPortName + ".";
			CloseSerialPort();
			}
		}

	/// <summary>
	/// Closes the port if it was ever created.
	/// </summary>
	~VelroTroInterface() {
		serialPort?.Close();
		}

	/// <summary>
	/// Must be called repeatedly; each call handles timeouts, reads whatever bytes are waiting, and
	/// acts only once a complete packet has arrived.
	/// </summary>
	public void ProcessIncomingData( VelroTroLiveDataManager liveDataManager ) {
		// While the error is latched, each call closes the port if it is still open and reports
		// the task as failed.
		if( serialPortError ) {
			if( serialPort.IsOpen ) {
				AugDebug.Log( "Closing serial port:" + serialPortName );
				AugDebug.Log( serialPortErrorString );
				try {
					CloseSerialPort();
					Glue.ErrorMessage( string.Format( "ECU Connection Lost: {0} on port {1}", serialPortErrorString, serialPortName ) );
					
					}
				catch {
					AugDebug.Log( "Failed to close serial port: " + serialPortName );
					}
				}
			
			Glue.TaskFailed();
			return;
			}

		if( serialPort == null || !serialPort.IsOpen ) {
			return;
			}
		

		// Example: 20000000 ticks of 100 ns is 2 s; a SetEEPROM command gets five times that, 10
		// s.
		long serialTimeoutTime = 20000000; // ticks are 100ns: 2 seconds
		if( commandHeader.commandByte == (byte)USARTCommandTypes.SetEEPROM ) {
			AugDebug.Log( "Serial timeout increased to 10 seconds to allow for set EEPROM command" );
			serialTimeoutTime = 20000000 * 5;
			}
		
		if( ecuProcessingCommand ) {
			// The first timeout resends serialTxPacket and counts it; a second timeout in a row
			// latches the error. Clearing ecuProcessingCommand first is what lets SendPacket
			// accept the resend.
			if( System.DateTime.Now.Ticks - commandStartTime > serialTimeoutTime ) {
				ecuProcessingCommand = false;
				AugDebug.Log( "Serial: Command Timeout on port " + serialPortName );

				if( timeoutCount >= 1 ) {
					AugDebug.Log( serialPortName + " - too many timeouts" );
					serialPortError = true;
					serialPortErrorString = serialPortName + " - too many timeouts";
					}
				else {
					

					bool goodSend = SendPacket( serialTxPacket );
					timeoutCount++;
                    GridFlags.serialErrors += 1;
					if( !goodSend ) {
						AugDebug.Log( "Failed to resend packet after timeout on port " + serialPortName );
						serialPortError = true;
						serialPortErrorString = "Failed to resend packet after timeout on port " + serialPortName;
						}
					}
					Glue.TaskFailed();
				return;
				}
			}

		int bytesReceived = 0;
		try {
			// Reads until ReadByte throws on timeout, which is the normal way out; falling out of
			// the loop means 4096 bytes arrived without a pause.
			do {
				serialRxBuffer[ serialRxBufferPosition ] = (byte)serialPort.ReadByte();
				serialRxBufferPosition++;
				bytesReceived++;
				} while( serialRxBufferPosition < serialRxBuffer.Length );

			AugDebug.Log( "Serial: Incoming buffer overflow on port " + serialPortName );
			serialPortError = true;
			serialPortErrorString = "Incoming buffer overflow on port " + serialPortName;
			return;
			}
		catch {
			// No new bytes means nothing to do; if some bytes arrived, the exception just ends the
			// read.
			if( bytesReceived == 0 ) {
				return;
				}
			}
		packetBytes = packetBytes + bytesReceived;
		// Any received byte restarts the timeout window, so a slow but steady reply does not time
		// out.
		commandStartTime = System.DateTime.Now.Ticks;

		if( !commandHeaderReceived ) {
			// The header is parsed once, as soon as enough bytes are buffered, so packetSize is
			// known before the rest of the packet arrives.
			if( serialRxBufferPosition >= Marshal.SizeOf( commandHeader ) ) {
				byte[] headerBytes = new byte[ Marshal.SizeOf( commandHeader ) ];
				System.Array.Copy( serialRxBuffer, headerBytes, Marshal.SizeOf( commandHeader ) );
				commandHeader = (USARTCommandHeader_001)VelroTroInteropServices.BytesToStruct( headerBytes, typeof( USARTCommandHeader_001 ) );
				commandHeaderReceived = true;
				}
			}
		if( commandHeaderReceived ) {
			// Processes the packet only when the byte count matches packetSize exactly; fewer
			// bytes means waiting for more on the next call.
			if( commandHeader.packetHeader.packetSize == serialRxBufferPosition ) {
				//serialRxBuffer is probably 4kB in size, so will have trailing 0's. We're copying 1 packet.

				byte[] lrcBytes = new byte[ commandHeader.packetHeader.packetSize - Marshal.SizeOf( commandHeader.packetHeader.crcHeader ) ];
				// The LRC covers everything after crcHeader, so the crc16 field is not part of its
				// own checksum.
				System.Array.Copy( serialRxBuffer, Marshal.SizeOf( commandHeader.packetHeader.crcHeader ), lrcBytes, 0, lrcBytes.Length );

				rxLRC = VelroTroInteropServices.CalculateLRC( lrcBytes );
				rxLRCReceived = commandHeader.packetHeader.crcHeader.crc16;
				if( rxLRC != commandHeader.packetHeader.crcHeader.crc16 ) {
					serialPortError = true;
					GridFlags.serialErrors++;
					AugDebug.Log( "Data integrity failed on port " + serialPortName );
					serialPortErrorString = "Incoming serial data failed integrity check on port " + serialPortName;
					serialPort.Close();
					

					Glue.TaskFailed();

					Glue.ErrorMessage( "Data integrity check failed on port " + serialPortName);

					return;
					}

				ecuProcessingCommand = false;
				// The ECU reports that a packet it received failed its own check; in this reply,
				// count carries the bytes it got and startByte the value it computed.
				if( commandHeader.commandByte == (byte)USARTCommandTypes.USARTCommand_CRCFailure ) {

					byte[] crcFailureBytes = new byte[ commandHeader.packetHeader.packetSize ];

					System.Array.Copy( serialRxBuffer, crcFailureBytes, commandHeader.packetHeader.packetSize );

					USARTWriteToRamHeader_001 crcFailure = (USARTWriteToRamHeader_001)VelroTroInteropServices.BytesToStruct( crcFailureBytes, typeof( USARTWriteToRamHeader_001 ) );
					crcECUFailBytesReceived = crcFailure.count;
					crcECUFailValue = crcFailure.startByte;

					serialPortError = true;
					AugDebug.Log( "Data integrity failed 2 on port " + serialPortName );
					serialPortErrorString = serialPortName + " - Outgoing serial data failed integrity check. Bytes received: " + crcECUFailBytesReceived + " CRC Computed: " + crcECUFailValue;
					AugDebug.Log( serialPortErrorString );
					return;
					}

                


				// Only a packet that passed the checks and is not a CRC failure report counts as
				// good and clears the timeout run.
				packetCount++;
				timeoutCount = 0;


				if (commandHeader.commandByte == (byte)USARTCommandTypes.SecurityPacket)
				{
					AugDebug.Log("Serial: Security Response Packet Received on port " + serialPortName);

					byte[] newSecurityBytes = new byte[Marshal.SizeOf(securityPacket)];
					Array.Copy(serialRxBuffer, newSecurityBytes, newSecurityBytes.Length);
					securityPacket = (USARTSecurityPacket_001)VelroTroInteropServices.BytesToStruct(newSecurityBytes, typeof(USARTSecurityPacket_001));

					// Only key values 0 and 1 produce a callback; any other value is ignored.
					if (securityPacket.userKey == 0)
					{
						AugDebug.Log("Serial: Security Response Packet - Fail on port " + serialPortName);
						Glue.SecurityPacketRecieved(true); //incorrect key = bad.
					}
					if (securityPacket.userKey == 1) { 
						AugDebug.Log("Serial: Security Response Packet - OK on port " + serialPortName);
						Glue.SecurityPacketRecieved(false);
					}
						
				}
				if ( commandHeader.commandByte == (byte)USARTCommandTypes.GetEEPROM ) {



					AugDebug.Log( "Serial: EEPROM Received on port " + serialPortName );
					AugDebug.Log( "EEPROM CRC: " + commandHeader.packetHeader.crcHeader.crc16 );
					allowUpdate = false;

					// Stores the whole packet, header included, so offsets used later by
					// UpdateConfigData and SetRAM are offsets into this full packet.
					eeprom = new byte[ serialRxBufferPosition ];

					for( int e = 0; e < eeprom.Length; e++ ) {
						eeprom[ e ] = serialRxBuffer[ e ];
						}
                    eepromReceived = true;
                    eepromReceivedPub = true; //hack for error handling.



					//Autosave


					int day;
					day = DateTime.Now.Day;
					int month;
					month = DateTime.Now.Month;
					int year;
					year = DateTime.Now.Year;

					string eeName = ".augee";
                    // Builds a file name from the current day, month and year under the autosave
                    // folder. If that file exists, it tries "(0)", "(1)" and so on before the
                    // extension until a free name is found.
                    string saveDir = ".\\eeprom\\Auto Saves\\Auto Save " + day + "." + month + "." + year;
					int i = 0;
					string SaveName = saveDir + eeName;

					while (System.IO.File.Exists(SaveName))
					{
						SaveName = saveDir + "(" + i + ")" + eeName;
						i = i+1;
					}

					saveDir = SaveName;

					// A failed write, such as a missing folder, is reported but does not stop the
					// config from being accepted.
					try {
						System.IO.File.WriteAllBytes(saveDir, eeprom);

					} catch {
						
						AugDebug.Log("Failed to Autosave");
						Glue.ErrorMessage("Failed to autosave.");

					}


					Glue.ConfigRecievedFromVelroTro();

					}

				if( commandHeader.commandByte == (byte)USARTCommandTypes.SetRAM ) {

					byte[] writeToRamBytes = new byte[ Marshal.SizeOf( writeToRamHeader ) ];
					// Reads the header from the packet that was sent, not from the reply, because
					// the ECU's acknowledgement does not repeat which bytes were written.
					System.Array.Copy( serialTxPacket, writeToRamBytes, writeToRamBytes.Length );
					writeToRamHeader = (USARTWriteToRamHeader_001)VelroTroInteropServices.BytesToStruct( writeToRamBytes, typeof( USARTWriteToRamHeader_001 ) );

					//Copy the sent bytes to the EEPROM buffer.
					Array.Copy( serialTxPacket, Marshal.SizeOf( writeToRamHeader ), eeprom, writeToRamHeader.startByte, writeToRamHeader.count );
					Glue.ShowHideVelroTroConfigUpdatedIcon( true );
					// Clearing ecuProcessingCommand earlier lets this call send the next chunk at
					// once; when nothing differs any more, it ends the update.
					UpdateConfigData( newEEPROMtoSend ); //update any pending changes.
					

					}

				if( commandHeader.commandByte == (byte)USARTCommandTypes.GetData ) {

					byte[] liveDataBytes = new byte[ Marshal.SizeOf( liveDataPacket ) ];
					Array.Copy( serialRxBuffer, liveDataBytes, liveDataBytes.Length );
					liveDataPacket = (USARTLiveDataPacket_001)VelroTroInteropServices.BytesToStruct( liveDataBytes, typeof( USARTLiveDataPacket_001 ) );
					
					// A live data packet with eepromSent of 0 after the config was already fetched
					// means the ECU lost its state, so the link is failed.
					if( eepromReceived && liveDataPacket.eepromSent == 0 ) {
						AugDebug.Log( "ECU has reset" );
						serialPortError = true;
						serialPortErrorString = "ECU has reset unexpectidly";
						return;          //THIS IS WHERE SERIALPORTERROR GETS PUT UP. When you get one, Velrotro interface goes dead. It's triggerted by the ECU reseting.
						}
					
					liveDataManager.ProcessNewLiveDataPacket( liveDataPacket );
					
					}

				if( commandHeader.commandByte == (byte)USARTCommandTypes.GetECUData ) {

					byte[] ecuDataBytes = new byte[ Marshal.SizeOf( ecuDataPacket ) ];
					Array.Copy( serialRxBuffer, ecuDataBytes, ecuDataBytes.Length );
					ecuDataPacket = (USARTECUDataPacket_001)VelroTroInteropServices.BytesToStruct( ecuDataBytes, typeof( USARTECUDataPacket_001 ) );
					AugDebug.Log("ECU Data Packet Received. Code Version: " + ecuDataPacket.codeVersion + " Code Tree: " + ecuDataPacket.codeTree + " Config Layout: " + ecuDataPacket.configDataLayout);
					GridFlags.ECUCodeVersion = ecuDataPacket.codeVersion.ToString();
					GridFlags.ECUCodeTree = ecuDataPacket.codeTree.ToString();
					GridFlags.ECUConfigDataLayoutVersion = ecuDataPacket.configDataLayout.ToString();
					GridFlags.ECUCodeVersionInt = ecuDataPacket.codeVersion;
					GridFlags.ConfigSize = ecuDataPacket.sizeOfConfig;
					GridFlags.USARTSize = ecuDataPacket.sizeOfUsart;
					ecuDataReceived = true;
				}

				if( commandHeader.commandByte == (byte)USARTCommandTypes.SetEEPROM )
				{
						Glue.ConfigSavedToEEPROM();
						Glue.ShowHideVelroTroConfigUpdatedIcon(false ); //Saved to EPROM icon Off.
				}

				return;
				}
			else if( commandHeader.packetHeader.packetSize < serialRxBufferPosition ) {
				AugDebug.Log( "Too many bytes received on port " + serialPortName );
				ecuProcessingCommand = false;
				}
			}
		}

	/// <summary>
	/// Records when the port was closed; any exception while closing is swallowed.
	/// </summary>
	public void CloseSerialPort() {
		try {
			serialPort.Close();
			serialCloseTime = System.DateTime.Now.Ticks;
			AugDebug.Log( "Serial port closed: " + serialPort.PortName );
			}
		catch {}
		}

	/// <summary>
	/// Returns false without sending if the link is in error, a command is in flight, or the packet
	/// exceeds 256 bytes. It writes the LRC into sendData itself, so the caller's array is changed.
	/// </summary>
	private bool SendPacket( byte[] sendData ) {
		if( serialPortError || ECUProcessingCommand ) {
			return false;
			}

		if( sendData.Length > 256 ) {
			return false;
			}

		

		byte[] lrcBytes = new byte[ sendData.Length - Marshal.SizeOf( commandHeader.packetHeader.crcHeader ) ];
		Array.Copy( sendData, Marshal.SizeOf( commandHeader.packetHeader.crcHeader ), lrcBytes, 0, lrcBytes.Length );

		ushort lrc = VelroTroInteropServices.CalculateLRC( lrcBytes );
		txLRC = lrc;


		// The header is round-tripped through its struct so crc16 can be set by field rather than
		// by byte offset.
		byte[] newCommandBytes = new byte[ Marshal.SizeOf( commandHeader ) ];
		Array.Copy( sendData, newCommandBytes, newCommandBytes.Length );
		USARTCommandHeader_001 newCommandHeader = (USARTCommandHeader_001)VelroTroInteropServices.BytesToStruct( newCommandBytes, typeof( USARTCommandHeader_001 ) );
		newCommandHeader.packetHeader.crcHeader.crc16 = lrc;
		newCommandBytes = VelroTroInteropServices.StructToBytes( newCommandHeader );

		Array.Copy( newCommandBytes, sendData, newCommandBytes.Length );

		serialTxPacket = (byte[])sendData.Clone();
		
		sentBytes = serialTxPacket.Length;

		// Tries the write up to three times, discarding the output buffer after each failure.
		// After the third failure it latches the error and closes the port.
		for( int i = 0; i < 3; i++ ) {
			try {
				serialPort.Write( serialTxPacket, 0, serialTxPacket.Length );

				ecuProcessingCommand = true;
				commandStartTime = System.DateTime.Now.Ticks;

				// Resets receive state only after a successful write, so leftover bytes from an
				// earlier exchange cannot be mistaken for this reply.
				commandHeaderReceived = false;
				serialRxBufferPosition = 0;
				packetBytes = 0;


				return true;

				}
			catch {
				AugDebug.Log( serialPortName + " - Serial Packet Failed to send. Attempt: " + i );
				try {
				serialPort.DiscardOutBuffer();
					}
				catch {
					AugDebug.Log("Failed to discard out buffer on port " + serialPortName);
					}
				continue;
				}

			}

		AugDebug.Log( "Failed to send serial packet. Closing serial port " + serialPortName );
		serialPortError = true;
		try {
			
			serialPort.Close();
			}
		catch {
			AugDebug.Log( "Failed to close serial port " + serialPortName );
			}
		return false;
		}

	/// <summary>
	/// Requests the full config; the reply is stored in eeprom and autosaved by
	/// ProcessIncomingData.
	/// </summary>
	public bool GetConfigData() {
		
		if( serialPortError || ecuProcessingCommand ) {
			return false;
			}

		commandHeader = new USARTCommandHeader_001();
		commandHeader.commandByte = (byte)USARTCommandTypes.GetEEPROM;
		commandHeader.packetHeader.crcHeader.startZeroByte = 0;
		commandHeader.packetHeader.packetSize = (ushort)Marshal.SizeOf( commandHeader );
		AugDebug.Log( "Fetching EEPROM" );
		return SendPacket( VelroTroInteropServices.StructToBytes( commandHeader ) );
		}

	//New Security Stuff, allows a single packet to be sent for the key, then returns TRUE or FALSE with security packet receive.
	public bool SendSecurityKey(uint key)
	{
		
		if (serialPortError || ecuProcessingCommand)
		{
			AugDebug.Log("Failed sending security key");
			return false;
		}

		// The header goes inside securityPacket, so the commandHeader field keeps its previous
		// value.
		securityPacket.commandHeader = new USARTCommandHeader_001();
		securityPacket.commandHeader.commandByte = (byte)USARTCommandTypes.SecurityPacket;

		securityPacket.commandHeader.packetHeader.crcHeader.startZeroByte = 0;
		securityPacket.commandHeader.packetHeader.packetSize = (ushort)Marshal.SizeOf(securityPacket); //We're sending this much data in this packet.
		securityPacket.userKey = key; 
		AugDebug.Log("Sending security key");
		return SendPacket(VelroTroInteropServices.StructToBytes(securityPacket));

	}

	public bool SaveConfigDataToEEPROM() { //save RAM to EEPROM.
		if (serialPortError || ecuProcessingCommand)
		{
			return false;
		}
		AugDebug.Log("Save EEPROM request serial handler.");
		commandHeader = new USARTCommandHeader_001();
		commandHeader.commandByte = (byte)USARTCommandTypes.SetEEPROM;
		commandHeader.packetHeader.crcHeader.startZeroByte = 0;
		commandHeader.packetHeader.packetSize = (ushort)Marshal.SizeOf(commandHeader);
		return SendPacket(VelroTroInteropServices.StructToBytes(commandHeader));
	}  

	/// <summary>
	/// Expects eeprom to be set and at least as long as the new data, since both are indexed
	/// together. Each call sends one SetRAM packet covering the first through last differing byte.
	/// Unchanged bytes in between are sent too.
	/// </summary>
	public bool UpdateConfigData( byte[] _newEEPROMtoSend ) {
		if( serialPortError || ecuProcessingCommand ) {
			return false;
			}

		newEEPROMtoSend = _newEEPROMtoSend;
		byte[] newEEPROM = newEEPROMtoSend;

		int firstChangedByte = 0;
		int lastChangedByte = 0;
		bool foundChange = false;
		bool anyChange = false;

		USARTWriteToRamHeader_001 usartWrite = new USARTWriteToRamHeader_001();

		//This for loop aims to find if there's any data that differs between the EEPROM and updated data.
		for( int e = 0; e < newEEPROM.Length; e++ ) {
			if( eeprom[ e ] != newEEPROM[ e ] ) {
				if( !foundChange ) { //only the first difference sets the start, anyChange will be true if ANYTHING has changed.
					firstChangedByte = e;
					foundChange = true;
					}
				lastChangedByte = e;
				anyChange = true;
				}
			}

		if( !anyChange ) {
			// When no bytes differ, a call made during an update means the previous chunks
			// finished the job, so a change is reported. Otherwise there was nothing to change.
			if( !updatingConfigData ) //if we're updating configuration data (applying changes) then need this second instance of NoChange...
			{
				Glue.NoChangeToConfigData();
			} else
			{
				Glue.ChangeToConfigData();
			}
			AugDebug.Log("No EEPROM Data Changed");
            updatingConfigData = false;
            GridFlags.syncedWithECU = true;
            return true;
			}

        AugDebug.Log("EEPROM Changed. Updating.");
        GridFlags.syncedWithECU = false;

        int count = lastChangedByte - firstChangedByte + 1;
		// Caps the payload so header plus data fit SendPacket's 256-byte limit. Example:
		// differences at offsets 0 and 999 give a count of 1000, cut to 256 minus the header size;
		// the rest goes in later rounds started by the SetRAM reply.
		if( count > 256 - Marshal.SizeOf( usartWrite ) ) { //if the total ammount of data is greater than 256 bytes + size of writeRAM then we're only going to send to the max serial limit.
			count = 256 - Marshal.SizeOf( usartWrite );
			}

		byte[] data = new byte[ count + Marshal.SizeOf( usartWrite ) ];
		usartWrite.commandHeader.packetHeader.crcHeader.startZeroByte = 0;
		usartWrite.commandHeader.packetHeader.packetSize = (ushort)data.Length;
		usartWrite.commandHeader.commandByte = (byte)USARTCommandTypes.SetRAM; //send a write to RAM command
		usartWrite.startByte = (ushort)firstChangedByte;
		usartWrite.count = (ushort)count;

		byte[] packHeader = VelroTroInteropServices.StructToBytes( usartWrite );

		Array.Copy( packHeader, 0, data, 0, packHeader.Length );
		Array.Copy( newEEPROM, firstChangedByte, data, packHeader.Length, count );

		if( SendPacket( data ) ) {
			updatingConfigData = true;
			return true;
			}

		return false;
		}

	/// <summary>
	/// Asks for one live data packet, which ProcessIncomingData hands to the live data manager.
	/// </summary>
	public bool GetLiveData() {
		if( serialPortError || ecuProcessingCommand ) {
			return false;
			}

		commandHeader = new USARTCommandHeader_001();
		commandHeader.commandByte = (byte)USARTCommandTypes.GetData;
		commandHeader.packetHeader.crcHeader.startZeroByte = 0;
		commandHeader.packetHeader.packetSize = (ushort)Marshal.SizeOf( commandHeader );
		
		return SendPacket( VelroTroInteropServices.StructToBytes( commandHeader ) );
		}

	/// <summary>
	/// Asks for the ECU's version and size data, which ProcessIncomingData copies into GridFlags.
	/// </summary>
	public bool GetECUData() {
		if( serialPortError || ecuProcessingCommand ) {
			return false;
			}

		commandHeader = new USARTCommandHeader_001();
		commandHeader.commandByte = (byte)USARTCommandTypes.GetECUData;
		commandHeader.packetHeader.crcHeader.startZeroByte = 0;
		commandHeader.packetHeader.packetSize = (ushort)Marshal.SizeOf(commandHeader);
		AugDebug.Log("Fetching ECU Data");
		return SendPacket(VelroTroInteropServices.StructToBytes( commandHeader ) );
		}
	}

	//Probably can be ineffecient, but from online sources - as this is used VERY frequently. 
//Ideally this should be handled within the interface to save the conversion statement every time.
public static class VelroTroInteropServices {
	/// <summary>
	/// Pins a new array of the struct's marshalled size and writes the struct into it.
	/// </summary>
	public static byte[] StructToBytes( object sourceStruct ) {
		byte[] arr = new byte[ Marshal.SizeOf( sourceStruct ) ];
		GCHandle h = GCHandle.Alloc( arr, GCHandleType.Pinned );
		Marshal.StructureToPtr( sourceStruct, h.AddrOfPinnedObject(), false );
		h.Free();
		return arr;
		}

	/// <summary>
	/// Reads Marshal.SizeOf(t) bytes from the start of the array, so the array must be at least
	/// that long; extra bytes are ignored.
	/// </summary>
	public static object BytesToStruct( byte[] bytes, Type t ) {
		GCHandle h = GCHandle.Alloc( bytes, GCHandleType.Pinned );
		object obj = Marshal.PtrToStructure( h.AddrOfPinnedObject(), t );
		h.Free();
		return obj;
		}

	/// <summary>
	/// Round trip through bytes, returning a struct with no shared references to the source.
	/// </summary>
	public static object StructToStruct( object sourceStruct, Type t ) {
		return BytesToStruct( StructToBytes( sourceStruct ), t );
		}

	/// <summary>
	/// Pads an odd length with a zero byte, adds the data as 16-bit words in host byte order with
	/// wraparound, and returns the two's complement, so the words plus the result sum to 0 mod
	/// 65536. Example: bytes 01 00 02 give words 0x0001 and 0x0002, sum 3, result 0xFFFD.
	/// </summary>
	public static ushort CalculateLRC( byte[] bytes ) {
		byte[] tByte;
		if( bytes.Length % 2 != 0 ) {
			tByte = new byte[ bytes.Length + 1 ];
			Array.Copy( bytes, tByte, bytes.Length );
			tByte[ tByte.Length - 1 ] = 0;
			}
		else {
			tByte = bytes;
			}
		ushort[] ushortBytes = new ushort[ tByte.Length / 2 ];
		Buffer.BlockCopy( tByte, 0, ushortBytes, 0, tByte.Length );

		ushort sum = 0;
		foreach( ushort b in ushortBytes ) {
			sum += b;
			}
		return (ushort)( ~sum + 1 ); //two's complement
		}
	}
