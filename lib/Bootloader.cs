/*
 * Uploads one language's firmware image from a zip package to the display. It sends command 0x10
 * with the image length, then 0x11 frames carrying 128-byte chunks, then 0x12 with a byte sum; the
 * display must answer the last one with 0. The work runs on a thread-pool thread and shares the
 * port with any Protocol on it.
 */
using System.IO.Compression;
using InventSerialPorts;
using MicroDisplayProtocol;

namespace MicroDisplayLoader
{
    public class Bootloader
    {
        private readonly Protocol protocol;

        public Bootloader(InventSerialPort sp)
        {
            protocol = new Protocol(sp);
        }

        // A package (.ibp) is a zip holding one image per display language: en.bin, ru.bin, uk.bin.
        public Task UploadFile(string path, string lang) => Task.Run(() =>
        {
            var image = new MemoryStream();
            using (var zip = ZipFile.OpenRead(path))
            {
                // Lowercasing lets "RU" select ru.bin. A missing entry throws here, before any
                // frame is sent.
                var entry = zip.GetEntry(lang.ToLower() + ".bin") ?? throw new Exception("The package holds no firmware for language " + lang);
                using var stream = entry.Open();
                stream.CopyTo(image);
            }
            byte[] data = image.ToArray();
            protocol.Exchange(0x10, BitConverter.GetBytes(data.Length));
            // A 333-byte image goes out as chunks of 128, 128 and 77 bytes, and each of these fits
            // the frame's one-byte length field.
            for (int i = 0; i < data.Length; i += 128)
                protocol.Exchange(0x11, data[i..Math.Min(i + 128, data.Length)]);
            if (protocol.Exchange(0x12, BitConverter.GetBytes((uint)data.Sum(b => b)))[0] != 0)
                throw new Exception("The display refused the firmware");
        });
    }
}
