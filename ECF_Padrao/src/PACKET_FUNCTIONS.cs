/*
 * Converts packet objects to raw byte arrays and back by copying through a temporary block of
 * unmanaged memory, sized from the marshaled layout.
 */
using System;
using System.Runtime.InteropServices;

public static class PACKET_FUNCTIONS
{
    public enum PACKET_TYPE : ushort
    {
        PING_PONG = 1
    }

    /// <summary>
    /// Data_Type of a PING_PONG packet: the server's ping, and the client's answer.
    /// </summary>
    public enum PING_TYPE : ushort
    {
        PingToClient = 1,
        PingResponse = 2
    }

    public static byte[] StructureToByteArray(object obj)
    {
        int len = Marshal.SizeOf(obj);
        IntPtr ptr = Marshal.AllocHGlobal(len);
        // The last argument is false because the freshly allocated block holds no earlier
        // structure to release.
        Marshal.StructureToPtr(obj, ptr, false);

        byte[] array = new byte[len];
        Marshal.Copy(ptr, array, 0, len);
        Marshal.FreeHGlobal(ptr);

        return array;
    }

    public static object ByteArrayToStructure(byte[] rawdatas, Type anytype)
    {
        int len = Marshal.SizeOf(anytype);
        // Input shorter than the marshaled size returns null instead of a partial object; longer
        // input is read only up to that size.
        if (len > rawdatas.Length)
        {
            return null;
        }
        else
        {
            IntPtr buffer = Marshal.AllocHGlobal(len);
            Marshal.Copy(rawdatas, 0, buffer, len);
            object mObject = Marshal.PtrToStructure(buffer, anytype);
            Marshal.FreeHGlobal(buffer);

            return mObject;
        }
    }
}
