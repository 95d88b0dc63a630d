/*
 * Builds temporary zip packages and uploads them through Bootloader to a MicroDisplayDevice opened
 * by DeviceTests.Open. The tests check which image arrives, and that a missing language fails
 * before anything is sent.
 */
using System.IO.Compression;
using MicroDisplayLoader;
using MicroDisplayProtocol;
using Xunit;

public class BootloaderTests
{
    private static string WritePackage(params (string name, byte[] data)[] images)
    {
        string path = Path.GetTempFileName();
        // GetTempFileName creates the file, and ZipFile.Open in Create mode refuses an existing
        // file, so it is deleted first.
        File.Delete(path);
        // The using declaration disposes the archive when the method returns, which writes the zip
        // out before its path is used.
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var (name, data) in images)
        {
            using var s = zip.CreateEntry(name).Open();
            s.Write(data);
        }
        return path;
    }

    [Fact]
    public async Task UploadTakesTheChosenLanguage()
    {
        byte[] en = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
        byte[] ru = Enumerable.Range(0, 333).Select(i => (byte)(i * 7)).ToArray();
        var device = new MicroDisplayDevice("1.0.0");
        var sp = DeviceTests.Open(device);
        await new Protocol(sp).RequestBoot();
        // "RU" is lowercased to ru.bin, so the 333-byte image is sent and en.bin is ignored.
        await new Bootloader(sp).UploadFile(WritePackage(("en.bin", en), ("ru.bin", ru)), "RU");
        Assert.Equal(ru, device.Firmware);
        sp.Close();
    }

    [Fact]
    public async Task PackageWithoutTheLanguageThrowsBeforeSending()
    {
        var device = new MicroDisplayDevice("1.0.0");
        var sp = DeviceTests.Open(device);
        // ThrowsAsync matches only the exact type Exception, which the missing entry raises. The
        // message keeps the caller's uppercase "UK".
        var ex = await Assert.ThrowsAsync<Exception>(() => new Bootloader(sp).UploadFile(WritePackage(("en.bin", new byte[200])), "UK"));
        Assert.Contains("UK", ex.Message);
        Assert.Null(device.Firmware);
        sp.Close();
    }
}
