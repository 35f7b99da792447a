using System.Runtime.InteropServices;

/// <summary>
/// Marshals to 1024 bytes: a 24-byte header (types, size, addressing, one long value), then 1000 data
/// bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class PACKET_DATA
{
    public ushort Packet_Type;
    public ushort Packet_Size;
    public ushort Data_Type;
    public ushort maskTo;
    public uint idTo;
    public uint idFrom;
    public long DataLong1;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
    public byte[] Data = new byte[1000];
}
