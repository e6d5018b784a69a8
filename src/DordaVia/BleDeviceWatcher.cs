/*
 * Keeps one process-wide BLE advertisement scanner that collects nearby devices into a dictionary
 * keyed by Bluetooth address. StartWatch starts active scanning and a one-shot timer, and when the
 * timer fires StopWatch ends the scan, so each start gives one timed scan window. Received events
 * update the dictionary under a lock, and GetBleDevices and GetBleDeviceNames read a sorted
 * snapshot of it. Callers should therefore read after the window has ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Bluetooth.Advertisement;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Timers;
using System.Windows;


namespace DordaVia
{
    class BleDeviceWatcher
    {
        /// <summary>
        /// Created once when the class is first used; the private constructor means every caller
        /// shares this scanner and its device list.
        /// </summary>
        private static readonly BleDeviceWatcher _Instance = new BleDeviceWatcher();

        private readonly BluetoothLEAdvertisementWatcher _Watcher;

        public static BleDeviceWatcher GetInstance()
        {
            return _Instance;
        }

        readonly private System.Timers.Timer _Timer = new System.Timers.Timer();
        /// <summary>
        /// Keyed by the raw address so repeated advertisements from one device update a single
        /// entry. Locked on itself because watcher events, the timer and UI callers can run on
        /// different threads.
        /// </summary>
        readonly private Dictionary<ulong, BleScanDeviceInfo> _DeviceList = new Dictionary<ulong, BleScanDeviceInfo>();

        private BleDeviceWatcher()
        {
            _Watcher = new BluetoothLEAdvertisementWatcher
            {
                ScanningMode = BluetoothLEScanningMode.Active
            };

            _Watcher.Received += Watcher_Received;
            _Watcher.Stopped += Watcher_Stopped;

            // One-shot: the timer fires once per StartWatch, and that firing stops the scan.
            _Timer.AutoReset = false;
            _Timer.Elapsed += Timer_Elapsed;
        }

        public void StartWatch(int milliseconds = 5000, bool clearBeforeStart = true)
        {
            // With clearBeforeStart false, devices from earlier scans stay listed and the new scan
            // only adds or refreshes entries.
            if (clearBeforeStart)
            {
                lock (_DeviceList)
                {
                    _DeviceList.Clear();
                }
            }

            // The watcher is started only if it is not already running, so calling StartWatch
            // during a scan just sets the timer again with the new duration.
            if (_Watcher.Status != BluetoothLEAdvertisementWatcherStatus.Started)
            {
                _Watcher.Start();
            }

            _Timer.Interval = milliseconds;
            _Timer.Start();
        }

        public void StopWatch()
        {
            _Timer.Stop();

            if (_Watcher.Status == BluetoothLEAdvertisementWatcherStatus.Started)
            {
                _Watcher.Stop();
            }
        }

        private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
           StopWatch();
        }

        private void Watcher_Stopped(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementWatcherStoppedEventArgs args)
        {
         }

        private void Watcher_Received(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            var name = args.Advertisement.LocalName ?? "";

            lock (_DeviceList)
            {
                // An advertisement without a local name keeps the name seen earlier for the same
                // address, so a named device does not drop out of name-filtered lists when a
                // nameless packet arrives later.
                if (string.IsNullOrWhiteSpace(name)
                    && _DeviceList.ContainsKey(args.BluetoothAddress)
                    && !string.IsNullOrWhiteSpace(_DeviceList[args.BluetoothAddress].Name))
                {
                    name = _DeviceList[args.BluetoothAddress].Name;
                }

                // Each packet replaces the whole entry, so Rssi and LastSeenUtc always reflect the
                // latest packet.
                _DeviceList[args.BluetoothAddress] = new BleScanDeviceInfo()
                {
                    BluetoothAddress = args.BluetoothAddress,
                    Name = name,
                    Rssi = args.RawSignalStrengthInDBm,
                    LastSeenUtc = DateTime.UtcNow,
                };
            }
        }

        public List<BleScanDeviceInfo> GetBleDevices(bool includeNameless = false)
        {
            lock (_DeviceList)
            {
                var q = _DeviceList.Values.AsEnumerable();

                if (!includeNameless)
                {
                    q = q.Where(x => !string.IsNullOrWhiteSpace(x.Name));
                }

                // ToList inside the lock hands the caller a copy that later packets cannot change;
                // the copy is ordered by name, then by MAC text.
                return q.OrderBy(x => x.Name).ThenBy(x => x.MacAddress).ToList();
            }
        }

        // デバイス名だけ返す
        public List<string> GetBleDeviceNames()
        {
            // Distinct collapses devices that share a name, so this list can be shorter than the
            // one from GetBleDevices.
            return GetBleDevices(includeNameless: false)
                    .Select(x => x.Name)
                    .Distinct()
                    .ToList();
        }
    }

    class BleScanDeviceInfo
    {
        public ulong BluetoothAddress { get; set; }

        public string MacAddress => FormatBluetoothAddress(BluetoothAddress);

        public string Name { get; set; } = "";

        public short Rssi { get; set; }

        public DateTime LastSeenUtc { get; set; }

        public static string FormatBluetoothAddress(ulong address)
        {
            // 6byte想定（MAC）。上位2byteが0のことが多いので取り回しやすい形に。
            var bytes = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                // Takes the low six bytes, least significant first, and drops any bits above 48.
                // Example: 0x112233445566 gives bytes 66,55,44,33,22,11, which are reversed and
                // joined as 11:22:33:44:55:66.
                bytes[i] = (byte)((address >> (8 * i)) & 0xFF);
            }
            Array.Reverse(bytes); // 表示順をMACっぽく
            return string.Join(":", bytes.Select(b => b.ToString("X2")));
        }
    }
}
