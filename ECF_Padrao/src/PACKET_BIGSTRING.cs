/*
 * Packet holding a long text string in a fixed-size buffer, with fields packed back to back for
 * raw byte conversion.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class PACKET_BIGSTRING
{
    public ushort Packet_Type;
    public uint idTo;
    public uint idFrom;
    public uint StringLength;
    public uint Extra;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1006)]
    public char[] sBigString = new char[1006];
}
