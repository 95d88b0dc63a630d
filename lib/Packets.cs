/*
 * Converts the fixed-size packet structs to and from raw bytes by copying their memory. Pack = 1
 * leaves no padding, so pktConfig is 4 bytes and pktParams is 3. FromBytes throws if given fewer
 * bytes than the struct needs.
 */
using System.Runtime.InteropServices;

namespace MicroDisplayPacket
{
    public static class Packet
    {
        public static byte[] ToBytes<T>(T packet) where T : struct
        {
            var data = new byte[Marshal.SizeOf<T>()];
            MemoryMarshal.Write(data, in packet);
            return data;
        }

        public static T FromBytes<T>(byte[] data) where T : struct => MemoryMarshal.Read<T>(data);
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct pktConfig
    {
        public byte VersionMajor, VersionMinor;
        /// <summary>
        /// Multi-byte fields use the machine's byte order: build 300 is the bytes 2C 01 on a
        /// little-endian host.
        /// </summary>
        public ushort VersionBuild;

        public string GetVersionString() => VersionMajor + "." + VersionMinor + "." + VersionBuild;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct pktParams
    {
        public byte Brightness, Contrast, Rotation;
    }
}
