/*
 * Holds the display's firmware version and its brightness, contrast and rotation as bindable
 * properties, raising PropertyChanged for each change. SetConfig and SetParams copy in packets
 * read from the device, and GetParams packs the current values back into a pktParams for writing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MicroDisplayPacket;

namespace MicroDisplayParams
{
    public class DisplayParams : INotifyPropertyChanged
    {
        private byte brightness, contrast, rotation;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FirmwareVersion { get; private set; }
        /// <summary>
        /// Each setter raises PropertyChanged even when the value is unchanged, and
        /// CallerMemberName supplies the property's own name.
        /// </summary>
        public byte Brightness { get => brightness; set { brightness = value; OnPropertyChanged(); } }
        public byte Contrast { get => contrast; set { contrast = value; OnPropertyChanged(); } }
        public byte Rotation { get => rotation; set { rotation = value; OnPropertyChanged(); } }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void SetConfig(pktConfig conf)
        {
            FirmwareVersion = conf.GetVersionString();
            OnPropertyChanged(nameof(FirmwareVersion));
        }

        /// <summary>
        /// This raises three notifications, in the order Brightness, Contrast, Rotation.
        /// </summary>
        public void SetParams(pktParams p)
        {
            Brightness = p.Brightness;
            Contrast = p.Contrast;
            Rotation = p.Rotation;
        }

        public pktParams GetParams() => new pktParams { Brightness = Brightness, Contrast = Contrast, Rotation = Rotation };
    }
}
