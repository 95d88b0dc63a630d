using System.Resources;
using System.Runtime.CompilerServices;

namespace MicroDisplaySettings.Properties
{
    public class Resources
    {
        private static readonly ResourceManager manager = new ResourceManager("MicroDisplaySettings.Properties.Resources", typeof(Resources).Assembly);

        private static string Get([CallerMemberName] string name = null) => manager.GetString(name);

        public static string SerialPort => Get();
        public static string Connect => Get();
        public static string Disconnect => Get();
        public static string Language => Get();
        public static string ExtraScreen => Get();
        public static string Read => Get();
        public static string Write => Get();
        public static string ReadingParameters => Get();
        public static string UploadFirmware => Get();
        public static string MicroDisplaySettings => Get();
        public static string FwUpdateHelp => Get();
        public static string BootloaderPackage => Get();
        public static string RequestingBootloader => Get();
        public static string BootRequestFailed => Get();
        public static string PortIsNotSelected => Get();
        public static string ErrorFirmwareVersion => Get();
        public static string IsDifferentFromApplicationVersion => Get();
    }
}
