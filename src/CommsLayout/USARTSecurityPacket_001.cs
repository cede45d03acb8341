/*
 * Lays out a byte-packed packet: the command header, then a four-byte key.
 */
using System.Runtime.InteropServices;

#pragma warning disable 169		//Get rid of 'Private Field Never Used' warning

[StructLayout(LayoutKind.Sequential, Pack=1)]
public struct USARTSecurityPacket_001 {
	public USARTCommandHeader_001 commandHeader;
	public uint userKey;
}
