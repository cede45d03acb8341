	using System;
	using System.Runtime.InteropServices;

	public static class VelrotroInteropServices
	{
	    public static byte[] StructToBytes(object sourceStruct)
	    {
	        byte[] destinationArray = new byte[Marshal.SizeOf(sourceStruct)];
	        GCHandle pinnedArray = GCHandle.Alloc(destinationArray, GCHandleType.Pinned);
	        Marshal.StructureToPtr(sourceStruct, pinnedArray.AddrOfPinnedObject(), false);
	        pinnedArray.Free();
	        return destinationArray;
	    }

	    public static object BytesToStruct(byte[] bytes, System.Type t)
	    {
	        GCHandle pinnedArray = GCHandle.Alloc(bytes, GCHandleType.Pinned);
	        object destinationStruct = Marshal.PtrToStructure(pinnedArray.AddrOfPinnedObject(), t);
	        pinnedArray.Free();
	        return destinationStruct;
	    }
	}
