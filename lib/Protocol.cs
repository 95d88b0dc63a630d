/*
 * Sends framed commands to the display and checks its replies. Each public method wraps one
 * Exchange in Task.Run and decodes the reply payload into a packet struct. Exchange writes and
 * then reads the same port without a lock, so one call must finish before the next starts.
 */
using InventSerialPorts;
using MicroDisplayPacket;

namespace MicroDisplayProtocol
{
    public class Protocol
    {
        private readonly InventSerialPort sp;

        public Protocol(InventSerialPort sp)
        {
            this.sp = sp;
        }

        public Task<pktConfig> ReadConfig() => Task.Run(() => Packet.FromBytes<pktConfig>(Exchange(0x01, [])));

        public Task<pktParams> ReadParams() => Task.Run(() => Packet.FromBytes<pktParams>(Exchange(0x02, [])));

        public Task WriteParams(pktParams p) => Task.Run(() => Exchange(0x03, Packet.ToBytes(p)));

        public Task RequestBoot() => Task.Run(() => Exchange(0x04, []));

        // Frame: 0x55, cmd, len, payload, low byte of cmd + len + payload. Returns the reply's payload.
        internal byte[] Exchange(byte cmd, byte[] payload)
        {
            byte[] frame = [0x55, cmd, (byte)payload.Length, .. payload, 0];
            // The checksum covers cmd, len and payload but not the 0x55 start byte. For example,
            // cmd 0x02 with no payload gives 55 02 00 02.
            frame[^1] = Sum(frame);
            sp.Write(frame);
            byte[] head = sp.Read(3);
            // head[2] is the reply's payload length, and one more byte is read for its checksum.
            byte[] reply = [.. head, .. sp.Read(head[2] + 1)];
            if (head[0] != 0x55 || head[1] != cmd || reply[^1] != Sum(reply))
                throw new Exception("Bad reply to command " + cmd);
            return reply[3..^1];
        }

        private static byte Sum(byte[] frame) => (byte)frame[1..^1].Sum(b => b);
    }
}
