// Stands in for the phone's Bluetooth LE radio (Plugin.BLE's CrossBluetoothLE and its adapter). The
// readers "in range" are the door reader stand-ins' BLE endpoints on this machine: a list of host:port
// taken from ReaderEndpoints (the phone stand-in or a test sets it) or else from the environment
// variable BRILERIX_BLE_READERS ("127.0.0.1:5001,127.0.0.1:5002"). A scan probes each endpoint for its
// advertisement; a connection is a socket to the endpoint (ReaderLink), bonded with the passkey the app gives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        static Lazy<BluetoothLE> _current = new Lazy<BluetoothLE>(() => new BluetoothLE());

        public static IBluetoothLE Current => _current.Value;

        /// <summary>The radio itself, for the phone stand-in to switch it on and off.</summary>
        public static BluetoothLE Radio => _current.Value;

        /// <summary>A new process of the app gets a new Plugin.BLE object: the old process's links drop with it and its
        /// handlers no longer hear the radio.</summary>
        public static void Reset()
        {
            var old = _current;
            _current = new Lazy<BluetoothLE>(() => new BluetoothLE());
            if (old.IsValueCreated)
                old.Value.BleAdapter.DropAll();
        }

        /// <summary>host:port of every reader BLE endpoint the radio can reach.</summary>
        public static List<string> ReaderEndpoints { get; set; } =
            (Environment.GetEnvironmentVariable("BRILERIX_BLE_READERS") ?? "")
                .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    public class BluetoothLE : IBluetoothLE
    {
        BluetoothState _state = BluetoothState.On;

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public BluetoothState State
        {
            get => _state;
            set
            {
                if (_state == value) return;
                _state = value;
                if (value != BluetoothState.On)
                    BleAdapter.DropAll();
                StateChanged?.Invoke(this, new BluetoothStateChangedArgs(value));
            }
        }

        public bool IsOn => _state == BluetoothState.On;

        public IAdapter Adapter => BleAdapter;

        internal BleAdapter BleAdapter { get; } = new BleAdapter();
    }

    public class BleAdapter : IAdapter
    {
        readonly List<BleDevice> _connected = new List<BleDevice>();
        CancellationTokenSource _scanCts;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public bool IsScanning => _scanCts != null;
        public int ScanTimeout { get; set; } = 10000;

        /// <summary>
        /// Probes every endpoint once (each answers with its advertisement), reports each reader
        /// found, then keeps the scan open until ScanTimeout or StopScanningForDevicesAsync.
        /// </summary>
        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            if (!CrossBluetoothLE.Current.IsOn || _scanCts != null) return;
            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            _scanCts = cts;
            try
            {
                var started = DateTime.UtcNow;
                foreach (var endpoint in CrossBluetoothLE.ReaderEndpoints.ToList())
                {
                    if (cts.IsCancellationRequested) break;
                    var advert = await ReaderLink.ProbeAsync(endpoint, cts.Token);
                    if (advert == null) continue;
                    var device = new BleDevice(endpoint, advert);
                    if (deviceFilter != null && !deviceFilter(device)) continue;
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                }
                var left = ScanTimeout - (int)(DateTime.UtcNow - started).TotalMilliseconds;
                if (left > 0)
                    await Task.Delay(left, cts.Token);
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                _scanCts = null;
                cts.Dispose();
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            try { _scanCts?.Cancel(); } catch (ObjectDisposedException) { }
            return Task.CompletedTask;
        }

        public async Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default)
        {
            var bleDevice = (BleDevice)device;
            if (!CrossBluetoothLE.Current.IsOn)
                throw new DeviceConnectionException(device.Id, device.Name, "Bluetooth is off");
            try
            {
                await bleDevice.ConnectAsync(cancellationToken);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                throw new DeviceConnectionException(device.Id, device.Name, ex.Message);
            }
            lock (_connected) _connected.Add(bleDevice);
        }

        /// <summary>Pairs with a connected reader, Android's pairing request answered with the passkey (as
        /// BluetoothDevice.SetPin does); the reader keeps the bond only for its own password.</summary>
        public Task<bool> BondAsync(IDevice device, string passkey) => ((BleDevice)device).BondAsync(passkey);

        public Task DisconnectDeviceAsync(IDevice device)
        {
            var bleDevice = (BleDevice)device;
            lock (_connected) _connected.Remove(bleDevice);
            // the link ends a moment later, when the radio tells of it (Android's connection-state callback)
            return Task.Run(bleDevice.Close);
        }

        internal void ConnectionLost(BleDevice device)
        {
            bool was;
            lock (_connected) was = _connected.Remove(device);
            if (was)
                DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device });
        }

        /// <summary>The radio went off: scans end and every link drops.</summary>
        internal void DropAll()
        {
            StopScanningForDevicesAsync();
            List<BleDevice> all;
            lock (_connected) all = _connected.ToList();
            foreach (var d in all)
            {
                d.Close();
                ConnectionLost(d);
            }
        }
    }
}
