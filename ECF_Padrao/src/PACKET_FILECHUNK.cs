/*
 * Packet carrying one piece of a file: five ushort fields, a uint count, then a fixed 1010-byte
 * data buffer, all packed without padding.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public class PACKET_FILECHUNK {
    public ushort Packet_Type;
    public ushort idTo;
    public ushort idFrom;
    public ushort FileID;
    public ushort Chunk_Size;
    public uint ChunkCount;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1010)]
    public byte[] FilePartChunk = new byte[1010];
}
