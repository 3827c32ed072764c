/*
 * The BLE manager: App creates it on StartBTManager and disposes it in StopBLEConnection. It scans
 * for readers on ScanBTDevices and hands each scan's readers to App as BTDevicesList, connects on
 * ConnectToBleDevice (bonding with the reader's password as the passkey; the pairing states go out as BTEvent) and
 * disconnects on DisconnectBleDevice or StopBTManager. While a reader is
 * connected, every PacketRequest meant for BLE is written to it in MtuSize chunks, and its
 * notifications are joined into whole replies (as MqttAdapter.ProcessReceivedData does) and sent as
 * PacketResponse. Connection changes go to ReaderConnection.BTConnectionState and out as BTEvent; the
 * adapter's own state (on/off) is followed the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Xamarin.Forms;
using XF_BrileRix.Common;
using XF_BrileRix.Messages;
using static XF_BrileRix.Evbevio;

namespace XF_BrileRix.Services
{
    /// <summary>
    /// Plugin.BLE adapter events and MessagingCenter messages are the service's entry points; its
    /// only public members are the constructor and Dispose. Scans fill two collections:
    /// _seenDevices keeps each discovered IDevice across scans so a later connect can find it by
    /// id, while _scanResults holds only the current scan and is reported when its timeout elapses.
    /// A connection is built in a fixed order (stop scan, connect, bond, MTU, characteristics,
    /// notifications) and only then published in _connectedBleDevice, which every write checks.
    /// Disconnected clears the link and reports the new state, whether the user, a lost connection
    /// or Bluetooth turning off ends it.
    /// </summary>
    public class BLE_service : IDisposable
    {
        /// <summary>How long one scan listens for advertisements before its readers are reported.</summary>
        private const int ScanTimeoutMs = 2000;

        private readonly IBluetoothLE _ble = CrossBluetoothLE.Current;
        private readonly IAdapter _adapter;
        /// <summary>
        /// Lets only one request be written at a time, so the chunks of two requests never mix on
        /// the reader's side.
        /// </summary>
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);

        /// <summary>The readers seen by the scans so far, by their Bluetooth id.</summary>
        private readonly Dictionary<Guid, IDevice> _seenDevices = new Dictionary<Guid, IDevice>();
        /// <summary>
        /// Readers of the current scan only; StartScan clears it, and it is read and written under
        /// its own lock because discovery events and the timeout event can come from other threads.
        /// </summary>
        private readonly List<BrilerixDoorDevice> _scanResults = new List<BrilerixDoorDevice>();

        /// <summary>
        /// Set only after a connection is fully set up; while it is null, packet requests are
        /// dropped and DisconnectAsync does nothing.
        /// </summary>
        private IDevice _connectedBleDevice;
        private BrilerixDoorDevice _connectedDoorDevice;
        /// <summary>
        /// The first writable characteristic found over all services of the reader.
        /// </summary>
        private ICharacteristic _writeCharacteristic;
        /// <summary>
        /// The first characteristic over all services that can send updates; its notifications are
        /// the reader's replies.
        /// </summary>
        private ICharacteristic _notifyCharacteristic;

        /// <summary>
        /// Expected length in bytes of the reply being joined; 0 means no reply is in progress, and
        /// chunks that do not start a reply are then ignored.
        /// </summary>
        private int msgLength;
        /// <summary>
        /// The bytes of the reply joined so far, or null between replies.
        /// </summary>
        private byte[] currentResponse = null;

        public BLE_service(bool asForegroundService)
        {
            _adapter = _ble.Adapter;
            // Each scan stops on its own after this time and raises ScanTimeoutElapsed, which
            // reports the scan's readers.
            _adapter.ScanTimeout = ScanTimeoutMs;
            _adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
            _adapter.ScanTimeoutElapsed += Adapter_ScanTimeoutElapsed;
            _adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
            _ble.StateChanged += Ble_StateChanged;

            // Every handler below runs for as long as the service lives; Dispose removes each of
            // them.
            MessagingCenter.Subscribe<BTEvent>(this, MessageCenterMsgs.ScanBTDevices.ToString(), message => StartScan());
            MessagingCenter.Subscribe<BTEvent>(this, MessageCenterMsgs.StopScanBTDevices.ToString(), async message => await _adapter.StopScanningForDevicesAsync());
            MessagingCenter.Subscribe<BrilerixDoorDevice>(this, MessageCenterMsgs.ConnectToBleDevice.ToString(), async device => await ConnectAsync(device));
            MessagingCenter.Subscribe<BrilerixDoorDevice>(this, MessageCenterMsgs.DisconnectBleDevice.ToString(), async device => await DisconnectAsync());
            // Stopping the manager ends any scan first, so a scan cannot start a new listing while
            // the link is closed.
            MessagingCenter.Subscribe<StopBTManager>(this, MessageCenterMsgs.StopBTManager.ToString(), async message =>
            {
                await _adapter.StopScanningForDevicesAsync();
                await DisconnectAsync();
            });
            // A request arriving while no reader is connected is dropped without any event.
            MessagingCenter.Subscribe<EvbevioProtokolMsg>(this, MessageCenterMsgs.PacketRequest.ToString(), async evbevioMsg =>
            {
                // BLE carries the requests while it is the communication type, and in the MQTT
                // bridge the requests that came in over MQTT (Mqtt set).
                if (evbevioMsg.Request != null && _connectedBleDevice != null &&
                    (DataController.ReaderConnection.CommunicationType == CurrentCommunicationType.BLE || evbevioMsg.Mqtt))
                {
                    await WriteAsync(evbevioMsg.Request);
                }
            });
        }

        /// <summary>
        /// Returns without a scan or an event when Bluetooth is off or a scan is still running.
        /// </summary>
        private void StartScan()
        {
            if (!_ble.IsOn || _adapter.IsScanning)
                return;

            // Clearing first makes each report hold only what this scan found; _seenDevices is
            // kept.
            lock (_scanResults)
                _scanResults.Clear();

            // The scan runs on a worker so the MessagingCenter handler returns at once; a scan
            // that fails is logged and reported as BTScanError.
            Task.Run(async () =>
            {
                try
                {
                    await _adapter.StartScanningForDevicesAsync();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    DataController.ReaderConnection.BTConnectionState = BTState.BTScanError;
                    MessagingCenter.Send(new BTEvent { State = BTState.BTScanError }, MessageCenterMsgs.BTEvent.ToString());
                }
            });
        }

        /// <summary>
        /// Stores the device by id, replacing an earlier entry for the same id, so ConnectAsync
        /// gets the latest IDevice.
        /// </summary>
        private void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            lock (_seenDevices)
                _seenDevices[e.Device.Id] = e.Device;

            // The shown name is the advertised name with the Brilerix prefix from the system
            // settings removed.
            var doorDevice = new BrilerixDoorDevice
            {
                Name = e.Device.Name.Replace(DataController.SystemSettings.SsidBrilerixPrefix, ""),
                DeviceUuid = e.Device.Id,
                BleDevice = e.Device,
                CommunicationType = ReaderCommunicationType.BLE
            };
            doorDevice.RSSI = e.Device.Rssi;

            lock (_scanResults)
                _scanResults.Add(doorDevice);
        }

        /// <summary>A scan that ran its time reports every reader it found, also none.</summary>
        private void Adapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            // A copy taken under the lock, so a following scan's Clear does not change the list
            // already sent.
            List<BrilerixDoorDevice> found;
            lock (_scanResults)
                found = _scanResults.ToList();

            MessagingCenter.Send(new BTEvent { DeviceList = found }, MessageCenterMsgs.BTDevicesList.ToString(), found);
        }

        /// <summary>
        /// Reports each step as a BTState: BTConnecting, then the pairing states, then BTConnected,
        /// or a failure state on the way.
        /// </summary>
        private async Task ConnectAsync(BrilerixDoorDevice device)
        {
            if (device == null)
                return;

            // Asking again for the reader already connected only repeats BTConnected, so a page
            // waiting for that event still continues; any other connected reader is dropped first,
            // which also empties the characteristic fields.
            if (_connectedBleDevice != null)
            {
                if (_connectedDoorDevice == device)
                {
                    MessagingCenter.Send(new BTEvent { State = BTState.BTConnected }, MessageCenterMsgs.BTEvent.ToString());
                    return;
                }
                await DisconnectAsync();
            }

            IDevice bleDevice;
            // A device seen by a scan wins over the one stored on the door device, which was set
            // by an earlier successful connect.
            lock (_seenDevices)
                bleDevice = _seenDevices.TryGetValue(device.DeviceUuid, out var seen) ? seen : device.BleDevice;

            if (bleDevice == null || !_ble.IsOn)
            {
                // Nothing to connect to: the state says whether Bluetooth is off or the device is
                // unknown.
                SendState(_ble.IsOn ? BTState.BTDeviceNotFound : BTState.BTOff);
                return;
            }

            SendState(BTState.BTConnecting);
            try
            {
                await _adapter.StopScanningForDevicesAsync();
                await _adapter.ConnectToDeviceAsync(bleDevice);

                // the reader's link is bonded with its password as the passkey
                SendState(BTState.BTParingStarting);
                // A failed bond disconnects and reports BTParingFailed only; it does not fall
                // through to BTUnreachable.
                if (!await _adapter.BondAsync(bleDevice, device.Password))
                {
                    await _adapter.DisconnectDeviceAsync(bleDevice);
                    SendState(BTState.BTParingFailed);
                    return;
                }
                SendState(BTState.BTParingSuccess);

                // Asks for an ATT MTU 3 bytes larger than the payload size, then stores what was
                // granted less those 3 header bytes. Example: MtuSize 20 asks for 23; if 185 is
                // granted, MtuSize becomes 182.
                var mtu = await bleDevice.RequestMtuAsync(DataController.ReaderConnection.MtuSize + 3);
                DataController.ReaderConnection.MtuSize = mtu - 3;

                foreach (var service in await bleDevice.GetServicesAsync())
                {
                    var characteristics = await service.GetCharacteristicsAsync();
                    // The ?? keeps the first match over all services.
                    _writeCharacteristic = _writeCharacteristic ?? characteristics.FirstOrDefault(c => c.CanWrite);
                    _notifyCharacteristic = _notifyCharacteristic ?? characteristics.FirstOrDefault(c => c.CanUpdate);
                }

                if (_writeCharacteristic == null || _notifyCharacteristic == null)
                    throw new InvalidOperationException(device.Name + " has no write or notify characteristic");

                // A reply half joined on an earlier link must not be continued by this one.
                currentResponse = null;
                msgLength = 0;
                _notifyCharacteristic.ValueUpdated += NotifyCharacteristic_ValueUpdated;
                await _notifyCharacteristic.StartUpdatesAsync();

                device.BleDevice = bleDevice;
                // Published last, so writes and Disconnected see only a link whose characteristics
                // are ready.
                _connectedBleDevice = bleDevice;
                _connectedDoorDevice = device;
                DataController.ReaderConnection.BleDeviceName = bleDevice.Name;
                DataController.ReaderConnection.ConnectedDoorDevice = device;
                SendState(BTState.BTConnected);
            }
            catch (Exception ex)
            {
                // Any failure after BTConnecting ends here: notifications are detached, the device
                // is disconnected (an error there is only logged) and BTUnreachable goes out.
                Crashes.TrackError(ex);
                ReleaseCharacteristics();
                try
                {
                    await _adapter.DisconnectDeviceAsync(bleDevice);
                }
                catch (Exception disconnectEx)
                {
                    Crashes.TrackError(disconnectEx);
                }
                SendState(BTState.BTUnreachable);
            }
        }

        private async Task DisconnectAsync()
        {
            var bleDevice = _connectedBleDevice;
            if (bleDevice == null)
                return;

            try
            {
                // Errors while closing are only logged; Disconnected still runs so the fields and
                // state are cleared.
                await _notifyCharacteristic.StopUpdatesAsync();
                await _adapter.DisconnectDeviceAsync(bleDevice);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            Disconnected(BTState.BTDisconnected);
        }

        private void Adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            // A lost connection of any device other than the connected reader is ignored.
            if (e.Device == _connectedBleDevice)
                Disconnected(BTState.BTDisconnected);
        }

        /// <summary>
        /// The link is gone: the reader stops being the connected one, and the new state goes out.
        /// </summary>
        private void Disconnected(BTState state)
        {
            var doorDevice = _connectedDoorDevice;
            ReleaseCharacteristics();
            _connectedBleDevice = null;
            _connectedDoorDevice = null;

            // Cleared only if ReaderConnection still points at this reader; another path, such as
            // DeviceSearchPopup's Wi-Fi connect, may have set it to a different one.
            if (doorDevice != null && DataController.ReaderConnection.ConnectedDoorDevice == doorDevice)
                DataController.ReaderConnection.ConnectedDoorDevice = null;

            SendState(state);
        }

        private void ReleaseCharacteristics()
        {
            // Detaching the handler stops late notifications from feeding ProcessReceivedData
            // after the link is gone.
            if (_notifyCharacteristic != null)
                _notifyCharacteristic.ValueUpdated -= NotifyCharacteristic_ValueUpdated;
            _notifyCharacteristic = null;
            _writeCharacteristic = null;
        }

        private void Ble_StateChanged(object sender, BluetoothStateChangedArgs e)
        {
            // Only On and Off are reported; other adapter states change nothing.
            switch (e.NewState)
            {
                case BluetoothState.On:
                    SendState(BTState.BTOn);
                    break;
                case BluetoothState.Off:
                    // With a reader connected, turning Bluetooth off also clears the link, and the
                    // state sent is BTOff rather than BTDisconnected.
                    if (_connectedBleDevice != null)
                        Disconnected(BTState.BTOff);
                    else
                        SendState(BTState.BTOff);
                    break;
            }
        }

        private void SendState(BTState state)
        {
            // Stored before the event goes out, so handlers that read BTConnectionState already
            // see the new value.
            DataController.ReaderConnection.BTConnectionState = state;
            MessagingCenter.Send(new BTEvent { State = state }, MessageCenterMsgs.BTEvent.ToString());
        }

        /// <summary>
        /// One request goes out as consecutive writes of at most MtuSize bytes; requests do not
        /// interleave.
        /// </summary>
        private async Task WriteAsync(byte[] request)
        {
            await _writeLock.WaitAsync();
            try
            {
                // Example: a 50 byte request with MtuSize 20 goes out as writes of 20, 20 and 10
                // bytes.
                var chunkSize = DataController.ReaderConnection.MtuSize;
                for (int offset = 0; offset < request.Length; offset += chunkSize)
                {
                    // Read again for each chunk: a disconnect in the middle nulls it and the rest
                    // of the request is dropped.
                    var characteristic = _writeCharacteristic;
                    if (characteristic == null)
                        return;

                    var chunk = new byte[Math.Min(chunkSize, request.Length - offset)];
                    Buffer.BlockCopy(request, offset, chunk, 0, chunk.Length);
                    // A write the plugin reports as failed ends the request and sends
                    // BTRequestWithoutResponse; exceptions are only logged.
                    if (!await characteristic.WriteAsync(chunk))
                    {
                        MessagingCenter.Send(new BTEvent { State = BTState.BTRequestWithoutResponse }, MessageCenterMsgs.BTEvent.ToString());
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                _writeLock.Release();
            }
        }

        private void NotifyCharacteristic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            ProcessReceivedData(e.Characteristic.Value);
        }

        /// <summary>
        /// Joins notifications into whole replies the way MqttAdapter.ProcessReceivedData does: a
        /// chunk that starts a reply sets the expected length (bytes 6-7 + 4), the others are
        /// appended, and a reply that is complete goes out as PacketResponse. A reply's padding that
        /// arrives after it is complete is dropped.
        /// </summary>
        private void ProcessReceivedData(byte[] notifyData)
        {
            if (notifyData == null) return;

            if (notifyData.Length == 0) return;

            try
            {
                if (notifyData.Length >= 8)
                {
                    // Bytes 0-1 and 4-5 are read as hex numbers: bit 0 of the first and a defined
                    // MSG_TYPE in the second mark the start of a reply.
                    var state = int.Parse(Rutine.Byte2HexStr(notifyData, 0, 2), System.Globalization.NumberStyles.HexNumber);
                    var msgType = int.Parse(Rutine.Byte2HexStr(notifyData, 4, 2), System.Globalization.NumberStyles.HexNumber);

                    // a new reply from the reader
                    if ((state & 0x01) == 0x01 && Enum.IsDefined(typeof(MSG_TYPE), msgType))
                    {
                        // Example: bytes 6-7 of 00 20 give 32 + 4 = 36 expected bytes; a 20 byte
                        // first chunk and a 20 byte second chunk make 40, and the reply goes out.
                        this.msgLength = int.Parse(Rutine.Byte2HexStr(notifyData, 6, 2), System.Globalization.NumberStyles.HexNumber) + 4;
                        this.currentResponse = notifyData;
                    }
                    else
                    {
                        // zero padding sent after a finished reply starts nothing
                        if (this.msgLength == 0) return;
                        // A continuation chunk of 8 bytes or more is appended in the same way as a
                        // shorter one.
                        this.currentResponse = Rutine.Join2ByteArray(this.currentResponse, notifyData);
                    }
                }
                else
                {
                    if (this.msgLength == 0) return;
                    this.currentResponse = Rutine.Join2ByteArray(this.currentResponse, notifyData);
                }

                if (this.currentResponse == null) return;

                // The reply is sent as joined, 40 bytes in the example above, not cut to the
                // expected length.
                if (this.currentResponse.Length >= this.msgLength)
                {
                    this.msgLength = 0;

                    MessagingCenter.Send(new EvbevioProtokolMsg { Response = this.currentResponse }, MessageCenterMsgs.PacketResponse.ToString());

                    // DataSync is cleared once a whole reply has arrived.
                    DataController.ReaderConnection.DataSync = false;

                    this.currentResponse = null;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Undoes the constructor: each message subscription and adapter handler is removed, then
        /// any scan is stopped and the connected reader is dropped; Dispose sends no state and
        /// returns without waiting for the scan to stop or the link to close.
        /// </summary>
        public void Dispose()
        {
            MessagingCenter.Unsubscribe<BTEvent>(this, MessageCenterMsgs.ScanBTDevices.ToString());
            MessagingCenter.Unsubscribe<BTEvent>(this, MessageCenterMsgs.StopScanBTDevices.ToString());
            MessagingCenter.Unsubscribe<BrilerixDoorDevice>(this, MessageCenterMsgs.ConnectToBleDevice.ToString());
            MessagingCenter.Unsubscribe<BrilerixDoorDevice>(this, MessageCenterMsgs.DisconnectBleDevice.ToString());
            MessagingCenter.Unsubscribe<StopBTManager>(this, MessageCenterMsgs.StopBTManager.ToString());
            MessagingCenter.Unsubscribe<EvbevioProtokolMsg>(this, MessageCenterMsgs.PacketRequest.ToString());

            _adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
            _adapter.ScanTimeoutElapsed -= Adapter_ScanTimeoutElapsed;
            _adapter.DeviceConnectionLost -= Adapter_DeviceConnectionLost;
            _ble.StateChanged -= Ble_StateChanged;

            _adapter.StopScanningForDevicesAsync();
            if (_connectedBleDevice != null)
            {
                ReleaseCharacteristics();
                _adapter.DisconnectDeviceAsync(_connectedBleDevice);
                _connectedBleDevice = null;
                _connectedDoorDevice = null;
            }
        }
    }
}
