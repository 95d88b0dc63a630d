/*
 * Wraps SerialPort with byte-array writes, and with reads that block until the full count arrives.
 * On a half-duplex line, Write swallows its own echo, so the next Read sees only the other side's
 * reply.
 */
using System.IO.Ports;

namespace InventSerialPorts
{
    public class PortDesc
    {
        public string Name { get; set; }
        public string Desc { get; set; }
    }

    public class InventSerialPort
    {
        private readonly SerialPort port = new SerialPort();

        public bool IsOpen => port.IsOpen;
        public bool IsFullDuplex { get; set; } = true;
        public int ReadTimeout { get => port.ReadTimeout; set => port.ReadTimeout = value; }

        public static List<PortDesc> GetPortsList(bool sorted)
        {
            var ports = SerialPort.GetPortNames().Select(n => new PortDesc { Name = n, Desc = n });
            // Desc repeats the port name. Sorting is by string, so COM10 comes before COM2.
            return (sorted ? ports.OrderBy(p => p.Name) : ports).ToList();
        }

        // SerialPort's defaults are 8N1 without handshake.
        public void Open(string name, int baud)
        {
            port.PortName = name;
            port.BaudRate = baud;
            port.Open();
        }

        public void Close() => port.Close();

        public void Write(byte[] data)
        {
            port.Write(data, 0, data.Length);
            // A half-duplex line hands back every byte sent.
            if (!IsFullDuplex) Read(data.Length);
        }

        public byte[] Read(int count)
        {
            var data = new byte[count];
            // SerialPort.Read may return fewer bytes than asked, hence the loop. It throws
            // TimeoutException once ReadTimeout passes with no data, and under SerialPort's
            // default infinite timeout it waits forever.
            for (int n = 0; n < count;) n += port.Read(data, n, count - n);
            return data;
        }
    }
}
