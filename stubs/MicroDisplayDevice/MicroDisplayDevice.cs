// Stand-in for the MicroDisplay display device, which this machine does not have: it serves the
// device's wire protocol on a pseudo-terminal (Linux) that the program opens like a serial port.
using System.Runtime.InteropServices;

/// <summary>
/// Opens a pseudo-terminal, prints its path, and on a background thread echoes every byte it reads
/// while parsing frames of 0x55, command, length, payload and a one-byte sum checksum; each valid
/// frame gets a reply frame, covering version bytes, stored parameters, and a firmware upload
/// checked by size and byte sum.
/// </summary>
public class MicroDisplayDevice
{
    [DllImport("libc")] private static extern int posix_openpt(int flags);
    [DllImport("libc")] private static extern int grantpt(int fd);
    [DllImport("libc")] private static extern int unlockpt(int fd);
    [DllImport("libc")] private static extern IntPtr ptsname(int fd);
    [DllImport("libc")] private static extern nint read(int fd, byte[] buf, nint count);
    [DllImport("libc")] private static extern nint write(int fd, byte[] buf, nint count);

    private readonly int master;
    private readonly byte[] config;
    private byte[] parameters = [80, 50, 0];

    public string PortName { get; }
    public List<byte> Firmware { get; private set; }

    public MicroDisplayDevice(string version)
    {
        var v = version.Split('.').Select(ushort.Parse).ToArray();
        config = [(byte)v[0], (byte)v[1], (byte)v[2], (byte)(v[2] >> 8)];
        master = posix_openpt(0x102); // O_RDWR | O_NOCTTY
        grantpt(master);
        unlockpt(master);
        PortName = Marshal.PtrToStringAnsi(ptsname(master));
        new Thread(Serve) { IsBackground = true }.Start();
    }

    // Every byte is written straight back, as on the display's half-duplex line.
    private byte ReadByte()
    {
        var b = new byte[1];
        // The read fails while the port is not open: wait for it to open again.
        while (read(master, b, 1) != 1) Thread.Sleep(20);
        write(master, b, 1);
        return b[0];
    }

    private void Serve()
    {
        int size = 0;
        while (true)
        {
            if (ReadByte() != 0x55) continue;
            byte cmd = ReadByte(), len = ReadByte();
            var payload = new byte[len];
            for (int i = 0; i < len; i++) payload[i] = ReadByte();
            if (ReadByte() != (byte)(cmd + len + payload.Sum(b => b))) continue;
            byte[] reply = [];
            switch (cmd)
            {
                case 0x01: reply = config; break;
                case 0x02: reply = parameters; break;
                case 0x03:
                    parameters = payload;
                    Console.WriteLine("Params written: " + string.Join(", ", payload));
                    break;
                case 0x10: size = BitConverter.ToInt32(payload); Firmware = []; break;
                case 0x11: Firmware.AddRange(payload); break;
                case 0x12:
                    bool ok = Firmware.Count == size && BitConverter.ToUInt32(payload) == (uint)Firmware.Sum(b => b);
                    reply = [(byte)(ok ? 0 : 1)];
                    Console.WriteLine("Firmware upload of " + Firmware.Count + " bytes " + (ok ? "finished" : "failed"));
                    break;
            }
            byte[] frame = [0x55, cmd, (byte)reply.Length, .. reply, (byte)(cmd + reply.Length + reply.Sum(b => b))];
            write(master, frame, frame.Length);
        }
    }

    public static void Main(string[] args)
    {
        Console.WriteLine(new MicroDisplayDevice(args.Length > 0 ? args[0] : "1.0.0").PortName);
        Thread.Sleep(Timeout.Infinite);
    }
}
