using System.Runtime.InteropServices;

#pragma warning disable 169		//Get rid of 'Private Field Never Used' warning

//Start byte and crc at start of packet to check data is valid
[StructLayout(LayoutKind.Sequential, Pack=1)]
public struct USARTCRCHeader_001 {
	/// <summary>
	/// 1 start byte plus a 2-byte crc makes 3 bytes with no padding.
	/// </summary>
	public byte startZeroByte;
	public ushort crc16;
}

//Header which includes the crc header, then the 2 byte 'packet length'
[StructLayout(LayoutKind.Sequential, Pack=1)]
public struct USARTPacketHeader_001 {
	public USARTCRCHeader_001 crcHeader;
	/// <summary>
	/// packetSize is at offset 3, so this header is 5 bytes.
	/// </summary>
	public ushort packetSize;
}

//1 byte command after header
[StructLayout(LayoutKind.Sequential, Pack=1)]
public struct USARTCommandHeader_001 {
	public USARTPacketHeader_001 packetHeader;
	/// <summary>
	/// commandByte is at offset 5. The 6-byte result is the first field of every packet struct.
	/// </summary>
	public byte commandByte;
}
