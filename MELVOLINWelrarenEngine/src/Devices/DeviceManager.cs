/*
 * Finds a supported device on a serial COM port, connects to it, and carries request/reply traffic
 * over one shared SerialPort. Candidate ports come from a WMI query of Plug and Play entities
 * whose caption names a COM port and whose name a MEF-imported ProtocolHelper accepts. ScanDevice
 * probes such a port with each helper, then picks a matching imported DeviceBase and opens it.
 * Connection is kept current by WMI USB arrival and removal watchers and by a background loop that
 * every three seconds ticks the connected device or scans for one. InvokeCommand and the tick both
 * hold LockObject, so they never use the port at the same time, and connection events are posted
 * through _context.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace MELVOLIN.Welraren.Engine.Devices
{
    /// <summary>
    /// Single instance reached through Instance; it is also the ICommandInvoker handed to protocol
    /// helpers while probing and to devices in Open.
    /// </summary>
    public class DeviceManager : ICommandInvoker
    {
        /// <summary>
        /// One COM port found by GetSerialPortInfos: Port is the COM name taken from the caption,
        /// Name the whole caption, and Driver the PNPDeviceID used to match WMI USB events.
        /// </summary>
        private class SerialPortInfo
        {
            public string Port { get; set; }
            public string Name { get; set; }
            public string Driver { get; set; }

            public SerialPortInfo(string port, string name, string driver)
            {
                Port = port;
                Name = name;
                Driver = driver;
            }
        }

        /// <summary>
        /// Held by InvokeCommand for a whole exchange and only tried by TryTick, so a tick never
        /// interleaves with a command on the port.
        /// </summary>
        private static readonly object LockObject = new object();
        private static readonly object SyncObject = new object();

        private static DeviceManager _instance;
        /// <summary>
        /// The one port object; GetSerialAndDeviceType sets its name and opens it, and every read
        /// and write goes through it.
        /// </summary>
        private readonly SerialPort _serialPort;
        /// <summary>
        /// Events are posted here; a plain SynchronizationContext queues each callback to the
        /// thread pool, so handlers run asynchronously on a pool thread unless this public field is
        /// replaced.
        /// </summary>
        public SynchronizationContext _context;
        /// <summary>
        /// Set by the last scan that chose a port; DeviceDisconnected compares removed USB devices
        /// against its Driver.
        /// </summary>
        private SerialPortInfo _connectedSerialPortInfo;
        /// <summary>
        /// Time of the last reply InvokeCommand recognised; the watcher loop skips both tick and
        /// scan for three seconds after it.
        /// </summary>
        private DateTime _lastPeakTime;
        private ManagementEventWatcher _arrivalWatcher;
        private ManagementEventWatcher _removalWatcher;

        public static DeviceManager Instance
        {
            get
            {
                if(_instance == null)
                    _instance = new DeviceManager();

                return _instance;
            }
        }

        /// <summary>
        /// Filled by MEF composition in the constructor with the DeviceBase exports of this
        /// assembly; ScanDevice picks from it.
        /// </summary>
        [ImportMany(typeof(DeviceBase))]
        public List<DeviceBase> Devices { get; set; } 

        /// <summary>
        /// Also filled by composition; its order decides which helper is asked first when probing a
        /// port and when parsing replies.
        /// </summary>
        [ImportMany(typeof(ProtocolHelper))]
        public List<ProtocolHelper> ProtocolHelpers { get; private set; }

        public DeviceBase ConnectedDevice { get; private set; }

        /// <summary>
        /// False until a caller sets it, and while false ScanDevice returns at once, so no device
        /// gets connected.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Runs the WMI query on each read; true when more than one COM port is accepted by some
        /// helper.
        /// </summary>
        public bool HasMultipleDevices { get { return GetAvailablePorts().Count() > 1; } }

        /// <summary>
        /// Composition runs before the watchers and the background task start, because both reach
        /// ScanDevice, which reads ProtocolHelpers and Devices.
        /// </summary>
        private DeviceManager()
        {
            _serialPort = new SerialPort();
            var catalog = new AssemblyCatalog(Assembly.GetExecutingAssembly());
            var container = new CompositionContainer(catalog);
            container.ComposeParts(this);
            _context = new SynchronizationContext();
            InitializeUsbWatchers();
            InitializeDeviceWatcherTask();
        }

        private bool _isScanning = false;

        /// <summary>
        /// Returns false only when a connected device's Tick fails or throws. If another thread
        /// holds the lock, as during a command, the tick is skipped and true is returned, so the
        /// loop goes on to ScanDevice, which does nothing while a device is connected.
        /// </summary>
        private bool TryTick()
        {
            if (Monitor.TryEnter(LockObject))
            {
                try
                {
                    if (ConnectedDevice != null && !ConnectedDevice.Tick())
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    Monitor.Exit(LockObject);
                }
            }

            return true;
        }

        /// <summary>
        /// Runs for the life of the process. A reply within the last three seconds counts as proof
        /// the link is alive: a reply at 10.0 s and a pass at 12.5 s gives 2.5 &lt; 3, so that pass
        /// does nothing.
        /// </summary>
        private void InitializeDeviceWatcherTask()
        {
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    try
                    {
                        Thread.Sleep(3000);

                        if ((DateTime.Now - _lastPeakTime).TotalSeconds < 3)
                            continue;

                        if (!TryTick())
                        {
                            // A failed tick drops the device and closes the port; a later pass
                            // then scans again.
                            OnDisconnected(ConnectedDevice);
                            continue;
                        }

                        ScanDevice();
                    }
                    catch (Exception)
                    { 
                        // An exception escaping the pass drops any connected device so the loop
                        // can start over.
                        if (ConnectedDevice != null)
                        {
                            OnDisconnected(ConnectedDevice);
                        }
                    }

                }
            });
        }

        /// <summary>
        /// First imported instance of type T, or null when none was composed; GetDevice does the
        /// same over Devices.
        /// </summary>
        public ProtocolHelper GetProtocolHelper<T>() where T : ProtocolHelper
        {
            return ProtocolHelpers.OfType<T>().FirstOrDefault();
        }

        public DeviceBase GetDevice<T>() where T : DeviceBase
        {
            return this.Devices.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Asks each helper in turn to pull a complete reply out of the text read so far; the text
        /// goes by reference so a helper can change it, and the first non-empty reply wins. Returns
        /// empty while the port is closed or no helper recognises a reply yet.
        /// </summary>
        private string PeakMessage(ref string messageQueue)
        {
            if (!_serialPort.IsOpen) return String.Empty;

            foreach (var protocol in ProtocolHelpers)
            {
                var message = protocol.TakeMessage(ref messageQueue);
                if (!string.IsNullOrEmpty(message))
                {
                    return message;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Writes command and reads until a helper recognises a reply. Returns empty when the port
        /// is closed or closes, when time runs out, or when anything throws, including the
        /// TimeoutException Read raises when no byte arrives within ReadTimeout.
        /// </summary>
        public string InvokeCommand(string command, int timeout = 1000)
        {
            Monitor.Enter(LockObject);

            try
            {
                if(!_serialPort.IsOpen) return String.Empty;

                _serialPort.ReadTimeout = timeout;
                var start = DateTime.Now;
                _serialPort.BaseStream.Flush();
                _serialPort.Write(command);
                Console.WriteLine(">>" + command);
                string message = null;

                byte[] buffer = new byte[128];
                string peakString = string.Empty;
                do
                {
                    // The elapsed check runs only before each read, so with timeout 1000 a read
                    // started at 950 ms may still block up to another 1000 ms before the call
                    // gives up.
                    if ((DateTime.Now - start).TotalMilliseconds > timeout)
                    {
                        return string.Empty;
                    }

                    var length = _serialPort.Read(buffer, 0, buffer.Length);

                    if (length == 0)
                    {
                        Console.WriteLine("Empty Buffer");
                    }

                    // Text accumulates across reads, so a reply split over several reads is found
                    // once its last part arrives.
                    peakString += Encoding.ASCII.GetString(buffer, 0, length);
                    Console.WriteLine("\t<<" + peakString);
                    message = PeakMessage(ref peakString);

                    if (!string.IsNullOrEmpty(message))
                    {
                        // Marks the link as alive for the watcher loop.
                        _lastPeakTime = DateTime.Now;
                        return message;
                    }

                    Thread.Sleep(100);
                }
                while (_serialPort.IsOpen);

                return string.Empty;
            }
            catch (Exception)
            {
                return String.Empty;
            }
            finally
            {
                Monitor.Exit(LockObject);
            }
        }

        public event DeviceConnectingHandler Connecting;
        public event DeviceConnectionHandler Connected;
        public event DeviceConnectingHandler Disconnecting;
        public event DeviceConnectionHandler Disconnected;
        public event DeviceConnectionFailHandler ConnectionFail;

        /// <summary>
        /// Lists only devices without a configuration error whose caption holds a COM name in
        /// parentheses; with the greedy prefix the last such group is taken, so a caption "USB
        /// Serial Device (COM3)" gives Port COM3. The sequence is lazy, so WMI is queried again on
        /// each enumeration.
        /// </summary>
        private static IEnumerable<SerialPortInfo> GetSerialPortInfos()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0"))
            {
                foreach (var manageObj in searcher.Get().OfType<ManagementObject>())
                {
                    var captionObj = manageObj["Caption"] as string;

                    if (string.IsNullOrEmpty(captionObj)) continue;

                    var match = Regex.Match(captionObj, @".*\((COM\d+)\)");

                    if (!match.Success) continue;

                    yield return new SerialPortInfo(match.Groups[1].Value, captionObj, manageObj["PNPDeviceID"] as string);
                }
            }
        }

        /// <summary>
        /// Handles a new Win32_USBControllerDevice association. Its Dependent path has doubled
        /// backslashes; halving them lets it be matched against each COM port's PNPDeviceID. A
        /// match posts a scan through _context instead of scanning on the WMI thread.
        /// </summary>
        private void DeviceConnected(object sender, EventArgs e)
        {
            var args = e as EventArrivedEventArgs;
            if (args == null) return;

            var targetInstance = args.NewEvent.Properties["TargetInstance"].Value as ManagementBaseObject;
            if (targetInstance == null) return;

            var dependent = targetInstance.Properties["Dependent"].Value as string;
            if (dependent == null) return;

            var deviceId = dependent.Replace("\\\\", @"\");

            if (GetSerialPortInfos().Any(s => deviceId.Contains(s.Driver)))
            {
                _context.Post(o => ScanDevice(), null);
            }
        }

        /// <summary>
        /// Drops the connected device when the removed USB device is the one behind its port,
        /// raising Disconnecting with the port caption before Disconnected.
        /// </summary>
        private void DeviceDisconnected(object sender, EventArgs e)
        {
            if (ConnectedDevice == null) return;

            var args = e as EventArrivedEventArgs;
            if (args == null) return;

            var targetInstance = args.NewEvent.Properties["TargetInstance"].Value as ManagementBaseObject;
            if (targetInstance == null) return;

            var dependent = targetInstance.Properties["Dependent"].Value as string;
            if (dependent == null) return;

            var deviceId = dependent.Replace("\\\\", @"\");
            if (_connectedSerialPortInfo == null) return;

            // With no Driver recorded, any USB removal is taken as the connected device's.
            if (string.IsNullOrEmpty(_connectedSerialPortInfo.Driver) || deviceId.Contains(_connectedSerialPortInfo.Driver))
            {
                OnDisconnecting(_connectedSerialPortInfo.Name);
                OnDisconnected(ConnectedDevice);
            }
        }

        /// <summary>
        /// Keeps only ports whose caption some helper accepts through CheckDriverName;
        /// GetAvailablePort takes the first in WMI order.
        /// </summary>
        private IEnumerable<SerialPortInfo> GetAvailablePorts()
        {
            return GetSerialPortInfos()
                .Where(s => ProtocolHelpers.Any(p => p.CheckDriverName(s.Name)));
        }

        private SerialPortInfo GetAvailablePort()
        {
            return GetAvailablePorts().FirstOrDefault();
        }

        /// <summary>
        /// Connects only when enabled, not already scanning and no device is connected. It takes
        /// the first accepted port, raises Connecting, and probes it; an imported device that
        /// IsAvailable for the reported type and serial is preferred over the probing helper's
        /// DefaultDevice. An empty type or a null DefaultDevice ends in ConnectionFail.
        /// </summary>
        public void ScanDevice()
        {
            if(!IsEnabled) return;
            // Keeps a watcher-posted scan and the loop's scan from overlapping.
            if (_isScanning) return;

            SerialPortInfo serialPortInfo = null;
            try
            {
                _isScanning = true;
                if (ConnectedDevice == null)
                {
                    serialPortInfo = GetAvailablePort();
                    if (serialPortInfo != null && !string.IsNullOrEmpty(serialPortInfo.Port))
                    {
                        string deviceType;
                        string serial;
                        _connectedSerialPortInfo = serialPortInfo;
                        OnConnecting(serialPortInfo.Name);
                        DeviceBase defaultDevice;
                        GetSerialAndDeviceType(serialPortInfo.Port, out serial, out deviceType, out defaultDevice);
                        if (!string.IsNullOrEmpty(deviceType) && defaultDevice != null)
                        {
                            var device =
                                this.Devices.FirstOrDefault(d => d.IsAvailable(deviceType, serial));

                            if (device == null)
                                device = defaultDevice;

                            OnConnected(device);
                        }
                        else
                        {
                            OnConnectionFail(deviceType, String.Empty);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A port that does not open, or a query that throws, fails the connection begun
                // above, and a device half set up is let go.
                SerialPortSafeClose();
                if (ConnectedDevice != null)
                    ConnectedDevice.Close();
                ConnectedDevice = null;
                // ConnectionFail is raised only once a port was chosen, so a failed WMI lookup
                // ends without an event.
                if (serialPortInfo != null)
                    OnConnectionFail(String.Empty, String.Empty);
            }
            finally
            {
                _isScanning = false;
            }
        }

        /// <summary>
        /// Watches USB arrival and removal through WMI; where WMI is missing nothing is watched.
        /// </summary>
        private void InitializeUsbWatchers()
        {
            try
            {
                _arrivalWatcher = new ManagementEventWatcher("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBControllerDevice'");
                _arrivalWatcher.EventArrived += DeviceConnected;
                _arrivalWatcher.Start();
                _removalWatcher = new ManagementEventWatcher("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBControllerDevice'");
                _removalWatcher.EventArrived += DeviceDisconnected;
                _removalWatcher.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Discards pending bytes before closing, and swallows errors so callers on cleanup paths
        /// get no exception from it.
        /// </summary>
        private void SerialPortSafeClose()
        {
            try
            {
                if (_serialPort.IsOpen)
                {
                    _serialPort.DiscardInBuffer();
                    _serialPort.DiscardOutBuffer();
                    _serialPort.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Swallows open errors; callers check IsOpen afterwards.
        /// </summary>
        private void SerialPortSafeOpen()
        {
            try
            {
                if (!_serialPort.IsOpen) _serialPort.Open();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes port and device and clears ConnectedDevice at once on the calling thread; only
        /// the Disconnected event is posted. device must not be null.
        /// </summary>
        private void OnDisconnected(DeviceBase device)
        {            
            SerialPortSafeClose();
            device.Close();
            ConnectedDevice = null;
            
            _context.Post(o =>
            {
                if (Disconnected != null)
                    Disconnected(this, device);
            }, null);
        }

        /// <summary>
        /// Posts Connecting with the port caption; OnDisconnecting and OnConnectionFail post their
        /// events the same way.
        /// </summary>
        private void OnConnecting(string driver)
        {
            _context.Post(o =>
            {
                if (Connecting != null)
                    Connecting(this, driver);
            }, null);
        }

        private void OnDisconnecting(string driver)
        {
            _context.Post(o =>
            {
                if (Disconnecting != null)
                    Disconnecting(this, driver);
            }, null);
        }

        private void OnConnected(DeviceBase device)
        {
            // Needed because GetSerialAndDeviceType leaves the port closed. A port that does not
            // open fails the connection in ScanDevice.
            SerialPortSafeOpen();
            if (!_serialPort.IsOpen)
                throw new InvalidOperationException(_serialPort.PortName);

            device.Open(this);

            // Set before the queries below so that if one throws, ScanDevice's catch closes this
            // device and clears it.
            ConnectedDevice = device;

            device.FirmwareVersion = device.GetFirmwareVersion();
            device.DeviceType = device.GetDeviceType();
            device.DeviceStatus = device.GetDeviceStatus();
            device.SerialNumber = device.GetDeviceSerialnumber();
            device.DataCount = device.GetCountOfDatas();
            device.Picture = device.GetPicture();


            // Connected is posted only after every property above was read.
            _context.Post(o =>
            {
                if (Connected != null)
                    Connected(this, device);
            }, null);
        }

        private void OnConnectionFail(string deviceType, string serial)
        {
            _context.Post(o =>
            {
                if (ConnectionFail != null)
                    ConnectionFail(this, deviceType, serial);
            }, null);
        }

        /// <summary>
        /// Tries each helper in turn: opens the port, asks for the device type up to three times,
        /// and once a type comes back waits 500 ms and asks for the serial. The first helper that
        /// returns both sets defaultDevice and returns; a type without a serial counts as a failed
        /// try. The finally closes the port after each helper, even on that return.
        /// </summary>
        private void GetSerialAndDeviceType(string port, out string serial, out string deviceType, out DeviceBase defaultDevice)
        {
            serial = string.Empty;
            deviceType = string.Empty;
            defaultDevice = null;

            _serialPort.PortName = port;
            foreach (var protocol in ProtocolHelpers)
            {
                try
                {
                    _serialPort.Open();
                    for (int i = 0; i < 3; i++)
                    {
                        deviceType = protocol.GetDeviceType(this);
                        if (!string.IsNullOrEmpty(deviceType))
                        {
                            Thread.Sleep(500);
                            serial = protocol.GetSerial(this);
                            if (!string.IsNullOrEmpty(serial))
                            {
                                defaultDevice = protocol.DefaultDevice;
                                return;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Rethrown after the finally closes the port, so one helper's exception stops
                    // the probe and later helpers are not tried.
                    throw;
                }
                finally
                {
                    SerialPortSafeClose();
                }
            }
            // Clears a type left by a helper that gave no serial, so the caller sees failure as an
            // empty type.
            deviceType = string.Empty;
        }
    }
}
