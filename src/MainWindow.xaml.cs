/*
 * Provides the main window of a tool that configures a display device over a serial port. It picks
 * the UI language from stored user settings, lists the ports, opens one, reads the device
 * configuration and parameters into a property grid, writes them back, and uploads bootloader
 * packages. The port, the protocol wrapper and the parameter object are static fields created once
 * in the constructor and shared by every click handler. The read, write and upload paths open the
 * port themselves when it is closed. Changing the language saves it and restarts the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using InventSerialPorts;
using Microsoft.Win32;
using MicroDisplayLoader;
using MicroDisplayParams;
using MicroDisplayProtocol;
using MicroDisplaySettings.Properties;
using MicroDisplaySettings;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Globalization;
using System.Runtime.CompilerServices;
using MicroDisplayPacket;

namespace MicroDisplaySettings
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned once in the constructor, after InitializeComponent has run.
        /// </summary>
        public static MainWindow AppWindow;
        /// <summary>
        /// The one shared port: Protocol and each Bootloader built in UploadButton_Click wrap this
        /// same instance, so all their traffic goes over one connection.
        /// </summary>
        public static InventSerialPort sp;
        /// <summary>
        /// Shown in PropertyGrid, filled by LoadButton_Click and read back by SaveButton_Click.
        /// </summary>
        public static DisplayParams param;
        public static Protocol protocol;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Order matters: entry 0 (EN) is the fallback for an unknown stored language, and the
        /// lower-cased entries ("en", "ru", "uk") are used as culture names.
        /// </summary>
        public ObservableCollection<string> LangList { get; } = new ObservableCollection<string>(new string[]{ "EN", "RU", "UK"});
        /// <summary>
        /// The constructor writes this backing field directly, because the SelectedLang setter
        /// would save the setting and restart the application.
        /// </summary>
        private string _SelectedLang = "";

        public MainWindow()
        {
            try
            {
                // If reading the setting or looking up the culture throws, the catch leaves
                // _SelectedLang as "" and the UI culture unchanged.
                string lang = MicroDisplaySettings.Properties.Settings.Default.Lang.ToUpper();
                Console.WriteLine("LANG read: " + lang);
                // Contains is case-sensitive, so the stored value is upper-cased to match an entry
                // (the default "ru" is RU). Anything else falls back to the first entry, EN.
                if (!LangList.Contains(lang)) lang = LangList[0];
                _SelectedLang = lang;
                OnPropertyChanged(nameof(SelectedLang));
                // Set before InitializeComponent, so the XAML and the resource strings read in
                // this constructor use the chosen language.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(lang.ToLower());
            } catch
            {
                // ignored
            }

            // Set before InitializeComponent so the bindings to LangList and SelectedLang resolve
            // against this window.
            DataContext = this;

            InitializeComponent();
            AppWindow = this;
            AppWindow.Title = MicroDisplaySettings.Properties.Resources.MicroDisplaySettings + " " + GetAppVersion();
            TextBox.Text = MicroDisplaySettings.Properties.Resources.FwUpdateHelp;
            sp = new InventSerialPort();
            // Wraps the port without opening it; it is opened later by OpenPort.
            protocol = new Protocol(sp);

            param = new DisplayParams();
            // Parameter changes are only echoed to the console.
            param.PropertyChanged += Param_PropertyChanged;
            PropertyGrid.SelectedObject = param;
        }

        private void Param_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Console.WriteLine(e);
        }

        public string GetAppVersion()
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return info.FileMajorPart + "." + info.FileMinorPart + "." + info.FileBuildPart;
        }

        private void PortsListCombo_DropDownOpened(object sender, EventArgs e)
        {
            // Rebuilt each time the list opens so current ports appear. Key (port name) is the
            // SelectedValue that OpenPort uses, and Value (description) is what the list shows.
            PortsListCombo.Items.Clear();
            PortsListCombo.SelectedValuePath = "Key";
            PortsListCombo.DisplayMemberPath = "Value";
            var ports = InventSerialPort.GetPortsList(true);
            foreach (PortDesc p in ports)
            {
                PortsListCombo.Items.Add(new KeyValuePair<string, string>(p.Name, p.Desc));
            }
        }

        public void ClearLog()
        {
            TextBox.Text = "";
        }

        public void Log(string text)
        {
           TextBox.Text += text + "\n";
        }

        /// <summary>
        /// Unlike Log, adds no newline, so later text continues the same line.
        /// </summary>
        public void LogEx(string text)
        {
            TextBox.Text += text;
        }

        /// <summary>
        /// Starts at the executable's folder and then follows the last chosen package, so the
        /// dialog reopens there.
        /// </summary>
        private static string lastDir = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

        private async void UploadButton_Click(object sender, RoutedEventArgs e)
        {
            ClearLog();
            UploadButton.IsEnabled = false;
            ConnectButton.IsEnabled = false;
            // Records whether this handler opened the port, so that finally closes only a port it
            // opened itself.
            bool portForceOpened = false;

            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = MicroDisplaySettings.Properties.Resources.BootloaderPackage + " (*.ibp)|*.ibp|All files (*.*)|*.*";
                dialog.InitialDirectory = lastDir;

                if (dialog.ShowDialog() == true)
                {
                    lastDir = Path.GetDirectoryName(dialog.FileName);

                    if (!sp.IsOpen)
                    {
                        // в случае, если порт не был открыт, то открываем его сами.
                        portForceOpened = true;
                        OpenPort();
                    } else
                    {
                        // если всё нормально и устройство работает, а порт был открыт ранее, то просим устройство
                        // перейти в бутлоадер обычным способом.
                        try
                        {
                            Log(MicroDisplaySettings.Properties.Resources.RequestingBootloader);
                            await protocol.RequestBoot();
                        }
                        catch
                        {
                            Log(MicroDisplaySettings.Properties.Resources.BootRequestFailed);
                        }
                        // Waits 1.7 s before the bootloader transfer whether or not the boot
                        // request succeeded.
                        await System.Threading.Tasks.Task.Delay(1700);
                    }

                    Bootloader loader = new Bootloader(sp);
                    // The current language code, e.g. "RU", goes to the loader along with the
                    // package path.
                    await loader.UploadFile(dialog.FileName, SelectedLang);
                }
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
            finally
            {
                UploadButton.IsEnabled = true;
                ConnectButton.IsEnabled = true;
                if (portForceOpened) sp.Close();
            }
        }


        /// <summary>
        /// Throws when no port is selected; the caller's catch turns that into a log line or a
        /// message box.
        /// </summary>
        private void OpenPort()
        {
            if (PortsListCombo.SelectedItem == null)
                throw new Exception(MicroDisplaySettings.Properties.Resources.PortIsNotSelected);

            sp.Open(PortsListCombo.SelectedValue.ToString(), 19200);
            sp.IsFullDuplex = false;
            sp.ReadTimeout = 500;
        }

        /// <summary>
        /// Chooses between connecting and disconnecting by comparing the button text with the
        /// localized Connect string. The closing lines derive the button text and control states
        /// from sp.IsOpen, so a failed open leaves the label as Connect.
        /// </summary>
        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            if (ConnectButton.Content.ToString() == MicroDisplaySettings.Properties.Resources.Connect)
            {
                try
                {
                    ConnectButton.IsEnabled = false;
                    OpenPort();
                } catch { 
                    Log("Can't connect to COM port");
                }
                finally
                {
                    ConnectButton.IsEnabled = true;
                }
            } else
            {
                sp.Close();
                PortsListCombo.IsEnabled = true;
            }

            ConnectButton.Content = sp.IsOpen ? MicroDisplaySettings.Properties.Resources.Disconnect : MicroDisplaySettings.Properties.Resources.Connect;
            PortsListCombo.IsEnabled = !sp.IsOpen;
            LoadButton.IsEnabled = sp.IsOpen;
        }

        private async void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadButton.IsEnabled = false;
                if (!sp.IsOpen) OpenPort();
                // The configuration is read first. On a version mismatch the exception skips the
                // parameter read and leaves the grid hidden, but param already holds the
                // configuration.
                MicroDisplayPacket.pktConfig conf = await protocol.ReadConfig();
                param.SetConfig(conf);
                // For example, application 1.2.3 with firmware "1.2.4" raises the error; the
                // strings must match exactly.
                if (conf.GetVersionString() != GetAppVersion())
                {
                    throw new Exception(MicroDisplaySettings.Properties.Resources.ErrorFirmwareVersion + " "
                        + conf.GetVersionString() + " " + MicroDisplaySettings.Properties.Resources.IsDifferentFromApplicationVersion);
                }

                pktParams p = await protocol.ReadParams();
                param.SetParams(p);

                LabelConnectAndRead.Visibility = System.Windows.Visibility.Hidden;
                PropertyGrid.Visibility = System.Windows.Visibility.Visible;
                SaveButton.IsEnabled = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                LoadButton.IsEnabled = true;
            }
        }

        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveButton.IsEnabled = false;
                if (!sp.IsOpen) OpenPort();

                // Sends the whole parameter set built from the current grid values.
                await protocol.WriteParams(param.GetParams());

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                SaveButton.IsEnabled = true;
            }
        }

        public string SelectedLang {
            get
            {
                return _SelectedLang;
            }

            set
            {
                // Only a real change saves and restarts. Forms Restart launches a new instance,
                // which reads the saved language at startup, and WPF Shutdown ends this one.
                if (_SelectedLang != value) { 

                    _SelectedLang = value;
                    OnPropertyChanged(nameof(SelectedLang));

                    Console.WriteLine("LANG set to: " + _SelectedLang);

                    MicroDisplaySettings.Properties.Settings.Default.Lang = _SelectedLang;
                    MicroDisplaySettings.Properties.Settings.Default.Save();

                    System.Windows.Forms.Application.Restart();
                    System.Windows.Application.Current.Shutdown();
                }
            }
        }

        private void PortsListCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a port re-enables Connect.
            if (!ConnectButton.IsEnabled)
            {
                ConnectButton.IsEnabled = true;
            }
        }
    }
}
