// Stands in for a door reader as the phone's Bluetooth LE radio sees it (Plugin.BLE's IDevice,
// IService, ICharacteristic): one GATT service with a write characteristic (each WriteAsync is one
// frame to the reader) and a notify characteristic (each frame from the reader is one notification).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public class BleDevice : IDevice
    {
        readonly string _endpoint;
        readonly BleService _service;
        ReaderLink _link;
        int _mtu = 23;

        internal BleDevice(string endpoint, ReaderLink.Advertisement advert)
        {
            _endpoint = endpoint;
            Id = advert.Id;
            Name = advert.Name;
            Rssi = advert.Rssi;
            _service = new BleService(this);
        }

        public Guid Id { get; }
        public string Name { get; }
        public int Rssi { get; }
        public DeviceState State { get; private set; } = DeviceState.Disconnected;

        internal async Task ConnectAsync(CancellationToken token)
        {
            State = DeviceState.Connecting;
            try
            {
                _link = await ReaderLink.ConnectAsync(_endpoint, token);
            }
            catch
            {
                State = DeviceState.Disconnected;
                throw;
            }
            State = DeviceState.Connected;
            var link = _link;
            _ = Task.Run(async () =>
            {
                try
                {
                    byte[] frame;
                    while ((frame = await link.ReadNotificationAsync()) != null)
                        _service.Notify.Deliver(frame);
                }
                catch (Exception)
                {
                    // the link broke: the same as the reader hanging up
                }
                if (_link == link)
                {
                    State = DeviceState.Disconnected;
                    _link = null;
                    CrossBluetoothLE.Radio.BleAdapter.ConnectionLost(this);
                }
            });
        }

        internal void Close()
        {
            var link = _link;
            _link = null;
            State = DeviceState.Disconnected;
            link?.Dispose();
        }

        internal Task<bool> BondAsync(string passkey) => _link?.BondAsync(passkey) ?? Task.FromResult(false);

        internal async Task<bool> WriteAsync(byte[] data, CancellationToken token)
        {
            var link = _link;
            if (link == null || data.Length > _mtu - 3) return false;
            await link.WriteAsync(data, token);
            return true;
        }

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        {
            IReadOnlyList<IService> services = State == DeviceState.Connected ? new IService[] { _service } : new IService[0];
            return Task.FromResult(services);
        }

        /// <summary>
        /// Agrees the ATT MTU with the reader (23-517, the Bluetooth limits); the reader then cuts its
        /// notifications to MTU - 3 bytes, and writes may be as long.
        /// </summary>
        public async Task<int> RequestMtuAsync(int requestValue)
        {
            var link = _link;
            if (link == null) return _mtu;
            _mtu = await link.ExchangeMtuAsync(Math.Max(23, Math.Min(requestValue, 517)));
            return _mtu;
        }

        public void Dispose() => Close();
    }

    public class BleService : IService
    {
        internal BleService(BleDevice device)
        {
            Device = device;
            Write = new BleCharacteristic(this, canWrite: true);
            Notify = new BleCharacteristic(this, canWrite: false);
        }

        internal BleDevice Device { get; }
        internal BleCharacteristic Write { get; }
        internal BleCharacteristic Notify { get; }

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
        {
            IReadOnlyList<ICharacteristic> list = new ICharacteristic[] { Write, Notify };
            return Task.FromResult(list);
        }

        public void Dispose() { }
    }

    public class BleCharacteristic : ICharacteristic
    {
        readonly BleService _service;
        bool _updates;

        internal BleCharacteristic(BleService service, bool canWrite)
        {
            _service = service;
            CanWrite = canWrite;
        }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        public byte[] Value { get; private set; } = new byte[0];
        public bool CanWrite { get; }
        public bool CanUpdate => !CanWrite;

        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            // A characteristic that cannot be written gives false here without writing, unlike
            // Plugin.BLE, which throws InvalidOperationException when CanWrite is false.
            if (!CanWrite) return Task.FromResult(false);
            return _service.Device.WriteAsync(data, cancellationToken);
        }

        public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
        {
            // Only a flag is set, and nothing is sent to the reader; on the notify characteristic
            // this starts Deliver raising ValueUpdated. On a characteristic that cannot update,
            // this stub quietly turns updates off, unlike Plugin.BLE, which throws
            // InvalidOperationException when CanUpdate is false.
            _updates = CanUpdate;
            return Task.CompletedTask;
        }

        public Task StopUpdatesAsync(CancellationToken cancellationToken = default)
        {
            _updates = false;
            return Task.CompletedTask;
        }

        internal void Deliver(byte[] value)
        {
            if (!_updates) return;
            Value = value;
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
        }
    }
}
