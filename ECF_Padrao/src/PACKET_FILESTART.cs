/*
 * Packet that opens a file transfer: ids, the file size, a fixed 98-character name buffer and a
 * 914-byte data buffer, packed without padding.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class PACKET_FILESTART
{
    public ushort Packet_Type;
    public ushort idTo;
    public ushort idFrom;
    public ushort FileID;
    public uint File_Size;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 98)]
    public char[] szFileName = new char[98];
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 914)]
    public byte[] FilePart1 = new byte[914];
}
