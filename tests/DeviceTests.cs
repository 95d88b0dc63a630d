/*
 * Exercises Protocol and DisplayParams end to end against a MicroDisplayDevice. The test reads the
 * version and the stored parameters, changes two properties while checking their notifications,
 * then reads the written values back.
 */
using InventSerialPorts;
using MicroDisplayParams;
using MicroDisplayProtocol;
using Xunit;

public class DeviceTests
{
    // Opens the stand-in's port as MainWindow.OpenPort does.
    internal static InventSerialPort Open(MicroDisplayDevice device)
    {
        var sp = new InventSerialPort();
        sp.Open(device.PortName, 19200);
        // Half-duplex makes Write discard the echo of each frame. The 500 ms timeout turns a
        // silent device into a TimeoutException instead of a hang.
        sp.IsFullDuplex = false;
        sp.ReadTimeout = 500;
        return sp;
    }

    [Fact]
    public async Task ReadAndWriteParams()
    {
        var device = new MicroDisplayDevice("1.2.300");
        var sp = Open(device);
        var protocol = new Protocol(sp);
        var param = new DisplayParams();
        Assert.Equal("1.2.300", (await protocol.ReadConfig()).GetVersionString());
        param.SetParams(await protocol.ReadParams());
        Assert.Equal(80, param.Brightness);

        var changed = new List<string>();
        // Subscribing after SetParams keeps its three notifications out of the list.
        param.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
        param.Brightness = 30;
        param.Rotation = 2;
        Assert.Equal(["Brightness", "Rotation"], changed);
        await protocol.WriteParams(param.GetParams());

        var read = await protocol.ReadParams();
        // Contrast stays at the 50 read earlier, because GetParams sends all three values.
        Assert.Equal((30, 50, 2), (read.Brightness, read.Contrast, read.Rotation));
        sp.Close();
    }
}
