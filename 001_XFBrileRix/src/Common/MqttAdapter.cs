/*
 * Manages one TLS MQTT session for a door device, either as a direct client or as a bridge. A
 * connect request arrives through MessagingCenter, picks the receive and transmit topics, and then
 * ConnectToMQTT builds the client, attaches handlers and stays waiting until the session is
 * cancelled. In direct mode, incoming JSON payloads are decrypted according to the device's
 * encryption flag, reassembled into whole responses and published as PacketResponse messages,
 * while PacketRequest messages are encrypted and published to the broker. In bridge mode the
 * topics are swapped and data passes to and from DataController without encryption. The disconnect
 * handler removes the per-connection subscriptions and then either retries, restarts the
 * DataController subscription or falls back to Bluetooth scanning. That choice depends on the
 * shared fields _doorDevice, _bridge and _connectRetryCounter.
 */
using System;
using System.Buffers;
using System.Linq;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Evbevio;

using Microsoft.AppCenter.Crashes;
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using MQTTnet.Packets;

using Newtonsoft.Json;
using XF_BrileRix.Messages;
using Xamarin.Forms;

namespace XF_BrileRix.Common
{
    public class MqttAdapter : IDisposable
    {
        /// <summary>
        /// JSON shape of every payload in both directions; Newtonsoft writes the byte array as a
        /// base64 string in a single "data" property.
        /// </summary>
        public class BrilerixMqttModel
        {
            public byte[] data { get; set; }
        }

        /// <summary>
        /// Read by the waiting loop in ConnectToMQTT together with the connection token; either one
        /// ends the wait.
        /// </summary>
        public bool cancel { get; private set; }
        /// <summary>
        /// Copied from _cts when a session starts; the subscribe and publish calls and the waiting
        /// loop all observe it.
        /// </summary>
        private CancellationToken _MqttConnectionCancellation;
        /// <summary>
        /// A non-null, uncancelled source means a session is in progress, so ConnectViaMqtt and
        /// StartBleMqttBridge ignore new requests until it is cancelled.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Device being served; clearing it before a disconnect makes the disconnect handler skip
        /// its retry branch.
        /// </summary>
        private BrilerixDoorDevice _doorDevice;
        /// <summary>
        /// Set by StartBleMqttBridge and cleared after a bridge session ends; it decides whether
        /// the PacketResponse subscription is removed and which branch the disconnect handler
        /// takes.
        /// </summary>
        private bool _bridge;
        /// <summary>
        /// Counts automatic reconnects since the last successful connect or user request; more than
        /// two marks the broker unreachable.
        /// </summary>
        private int _connectRetryCounter = 0;

        private IMqttClient mqttClient = null;
        private MqttClientFactory mqttFactory = null;

        /// <summary>
        /// Separate owner for the per-connection subscriptions, so they can be removed without
        /// touching the constructor's subscriptions owned by this.
        /// </summary>
        private readonly object subscriber = new object();

        /// <summary>
        /// Supplies the client id suffix: Next(10000, 99999) gives 10000 to 99998, so an id looks
        /// like app_&lt;client id&gt;_10000.
        /// </summary>
        private readonly Random rand = new Random();

        /// <summary>
        /// Expected total length of the response being assembled: the header length field plus 4,
        /// reset to 0 after delivery.
        /// </summary>
        private int msgLength;
        /// <summary>
        /// Null between messages; fragments are appended here until msgLength bytes are held.
        /// </summary>
        private byte[] currentResponse = null; // niz trenutnog odgovora

        public MqttAdapter()
        {
            //Device list from BleAdapter
            MessagingCenter.Subscribe<BrilerixDoorDevice>(this, MessageCenterMsgs.ConnectMqttDevice.ToString(), async (device) =>
            {
                // A user-initiated connect gets a fresh retry budget, unlike the reconnects made
                // by the disconnect handler.
                _connectRetryCounter = 0;
                await ConnectViaMqtt(device);
            });

            MessagingCenter.Subscribe<BrilerixDoorDevice>(this, MessageCenterMsgs.StartBleMqttBridge.ToString(), async device =>
            {
                await StartBleMqttBridge(device);
            });

            MessagingCenter.Subscribe<BrilerixDoorDevice>(this, MessageCenterMsgs.MuteMqttCommunication.ToString(), async device =>
            {
                await StartBleMqttBridge(device);
            });

            MessagingCenter.Subscribe<BrilerixDoorDevice>(this, MessageCenterMsgs.UnmuteMqttCommunication.ToString(), async device =>
            {
                await StartBleMqttBridge(device);
            });
        }

        /// <summary>
        /// Direct mode: the app listens on the device's RX topic and publishes on its TX topic, and
        /// it announces Connecting before it connects.
        /// </summary>
        public async Task ConnectViaMqtt(BrilerixDoorDevice device)
        {
            if (_cts == null || _cts.IsCancellationRequested)
            {
                _doorDevice = device;
                _cts = new CancellationTokenSource();
                _MqttConnectionCancellation = _cts.Token;

                // For client id "X" this gives receive "BRILERIX/X/RX" and transmit
                // "BRILERIX/X/TX".
                var receiveTopic = "BRILERIX/" + device.MqttClientID + "/RX";
                var transmitTopic = "BRILERIX/" + device.MqttClientID + "/TX";

                MessagingCenter.Send(new MqttEvent { State = MqttState.Connecting }, MessageCenterMsgs.MqttEvent.ToString());
                await ConnectToMQTT(device, receiveTopic, transmitTopic);
            }
        }

        /// <summary>
        /// Starts a bridge session; it is ignored while another session holds an uncancelled _cts.
        /// </summary>
        public async Task StartBleMqttBridge(BrilerixDoorDevice device)
        {
            if (_cts == null || _cts.IsCancellationRequested)
            {
                _bridge = true;
                _doorDevice = device;
                _cts = new CancellationTokenSource();
                _MqttConnectionCancellation = _cts.Token;

                // Mirror of direct mode: what a direct client publishes on TX is received here,
                // and replies go to RX, where that client listens.
                var receiveTopic = "BRILERIX/" + device.MqttClientID + "/TX";
                var transmitTopic = "BRILERIX/" + device.MqttClientID + "/RX";
                await ConnectToMQTT(device, receiveTopic, transmitTopic, true);
            }
        }

        /// <summary>
        /// Returns only after the session is cancelled or the connect throws; the using block then
        /// disposes the client, so every handler attached here lives exactly as long as this call.
        /// </summary>
        private async Task ConnectToMQTT(BrilerixDoorDevice device, string receiveTopic, string transmitTopic, bool bridge = false)
        {
            DataController.ReaderConnection.MqttConnectionState = MqttState.Connecting;

            mqttFactory = new MqttClientFactory();
            using (mqttClient = mqttFactory.CreateMqttClient())
            {
                // MQTT 3.1.1 over TLS 1.2; a certificate passes only when SslPolicyErrors is None,
                // and the clean session starts each connection without earlier subscriptions.
                var mqttClientOptions = new MqttClientOptionsBuilder()
                    .WithProtocolVersion(MqttProtocolVersion.V311)
                    .WithTcpServer(device.MqttBrokerUrl, device.MqttBrokerPort)
                    .WithCredentials(device.MqttBrokerUsername, device.MqttBrokerPassword)
                    .WithClientId(string.Format("app_{0}_{1}", device.MqttClientID, rand.Next(10000, 99999)))
                    .WithTlsOptions(new MqttClientTlsOptions
                    {
                        UseTls = true,
                        SslProtocol = System.Security.Authentication.SslProtocols.Tls12,

                        CertificateValidationHandler = (certificates) =>
                        {
                            // Validacija certifikata
                            return certificates.SslPolicyErrors == SslPolicyErrors.None;
                        },

                        AllowUntrustedCertificates = false
                    })
                    .WithCleanSession(true)
                    .Build();

                mqttClient.ConnectingAsync += e =>
                {
                    return Task.CompletedTask;
                };

                // Registered before connecting, so a disconnect request also works while the
                // connect is still pending; clearing _doorDevice first sends the disconnect
                // handler into its non-retry branches.
                MessagingCenter.Subscribe<BrilerixDoorDevice>(subscriber, MessageCenterMsgs.DisconnectMqttDevice.ToString(), async disconnectDevice =>
                {
                    _doorDevice = null;
                    MessagingCenter.Unsubscribe<BrilerixDoorDevice>(subscriber, MessageCenterMsgs.DisconnectMqttDevice.ToString());
                    MessagingCenter.Unsubscribe<EvbevioProtokolMsg>(subscriber, MessageCenterMsgs.PacketRequest.ToString());
                    if (bridge)
                    {
                        MessagingCenter.Unsubscribe<EvbevioProtokolMsg>(subscriber, MessageCenterMsgs.PacketResponse.ToString());
                    }

                    // Asks for a normal disconnect, so the broker treats it as intentional.
                    MqttClientDisconnectOptions disconnectOption = mqttFactory.CreateClientDisconnectOptionsBuilder().Build();
                    disconnectOption.Reason = MqttClientDisconnectOptionsReason.NormalDisconnection;

                    try
                    {
                        await mqttClient.DisconnectAsync(disconnectOption, CancellationToken.None);
                    }
                    catch (Exception e)
                    {
                        // Runs inside an async message callback, so errors are reported to Crashes
                        // and not rethrown.
                        Crashes.TrackError(e);
                    }
                });

                if (!bridge)
                {
                    // The hex secret becomes the key for flags 0x80, 0x82 and 0x84.
                    byte[] RC6Key = Rutine.HexStr2ByteArray(device.MqttSecretKey);
                    byte[] sha1Key = null;

                    // Only flag 0x81 uses a key derived from the client id and the secret; for
                    // other flags sha1Key stays null and is never read.
                    if (device.MqttEncryptionF == 0x81)
                    {
                        var result = Rutine.Key_0x81(device.MqttClientID, RC6Key);
                        sha1Key = result;

                    }

                    // Runs on each successful connect: it subscribes first and attaches the
                    // receive and request handlers only once the subscription is granted.
                    mqttClient.ConnectedAsync += async (e) =>
                    {
                        var mqttClientSubscribeOptions = mqttFactory.CreateSubscribeOptionsBuilder().WithTopicFilter(f => { f.WithTopic(receiveTopic); f.WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce); }).Build();

                        var MqttSubResult = (await mqttClient.SubscribeAsync(mqttClientSubscribeOptions, _MqttConnectionCancellation)).Items.FirstOrDefault();
                        // Granted codes are QoS 0 to 2, so any larger code is a refusal; the
                        // session then disconnects via the first BLE device in the list and
                        // cancels.
                        if (MqttSubResult != null && MqttSubResult.ResultCode > MqttClientSubscribeResultCode.GrantedQoS2)
                        {
                            MessagingCenter.Send(DataController.ReaderConnection.BrilerixBleDoorDeviceList.FirstOrDefault(), MessageCenterMsgs.DisconnectMqttDevice.ToString());
                            _cts?.Cancel();
                            return;
                        }

                        // Ignores traffic unless MQTT is the current communication type, so data
                        // arriving after a switch to Bluetooth is dropped.
                        mqttClient.ApplicationMessageReceivedAsync += args =>
                        {
                            if (DataController.ReaderConnection.CommunicationType == CurrentCommunicationType.MQTT)
                            {
                                // The payload is JSON text whose data field carries the encrypted
                                // bytes.
                                var jsonString = Encoding.Default.GetString(args.ApplicationMessage.Payload.ToArray());
                                var mqttMsg = JsonConvert.DeserializeObject<BrilerixMqttModel>(jsonString);
                                byte[] data = null;

                                // Decrypt
                                switch (device.MqttEncryptionF)
                                {
                                    // The device's encryption flag selects the cipher; any other
                                    // flag value passes the bytes through unchanged.
                                    case 0x80:
                                        data = Rutine.Decrypt_0x80(mqttMsg.data, RC6Key);
                                        break;

                                    case 0x81:
                                        data = Rutine.Decrypt_0x81(mqttMsg.data, sha1Key);
                                        break;

                                    case 0x82:
                                        data = Rutine.Decrypt_0x82(mqttMsg.data, RC6Key);
                                        // A null result means decryption failed: a gateway error
                                        // is raised and the session is closed without retry,
                                        // because _doorDevice ends up null.
                                        if (data == null)
                                        {
                                            Console.WriteLine("[MQTT] ***--- Error decryption msg");
                                            MessagingCenter.Send(new InitDataLoad(), MessageCenterMsgs.GatewayComError.ToString());
                                            MessagingCenter.Send(_doorDevice, MessageCenterMsgs.DisconnectMqttDevice.ToString());
                                            _doorDevice = null;
                                            return Task.CompletedTask;
                                        }
                                        break;

                                    case 0x84:
                                        data = Rutine.Decrypt_0x84(mqttMsg.data, 60, RC6Key);
                                        break;

                                    default:
                                        data = mqttMsg.data;
                                        break;
                                }

                                // Fragments are reassembled there before anything is published.
                                ProcessReceivedData(data);
                            }
                            return Task.CompletedTask;
                        };

                        // Encrypts each outgoing request with the same flag and keys as the
                        // receive path, wraps it in JSON and publishes it to the transmit topic.
                        MessagingCenter.Subscribe<EvbevioProtokolMsg>(subscriber, MessageCenterMsgs.PacketRequest.ToString(), async evbevioMsg =>
                        {
                            if (DataController.ReaderConnection.CommunicationType == CurrentCommunicationType.MQTT)
                            {
                                // Requests marked as Mqtt are not published again.
                                if (!evbevioMsg.Mqtt)
                                {
                                    if (evbevioMsg.Request == null) return;
                                    BrilerixMqttModel msg = new BrilerixMqttModel { data = evbevioMsg.Request };
                                    byte[] data = null;

                                    // Encrypt
                                    switch (device.MqttEncryptionF)
                                    {
                                        case 0x80:
                                            data = Rutine.Encrypt_0x80(msg.data, RC6Key);
                                            break;

                                        case 0x81:
                                            data = Rutine.Encrypt_0x81(msg.data, sha1Key);
                                            break;

                                        case 0x82:
                                            data = Rutine.Encrypt_0x82(msg.data, RC6Key);
                                            break;

                                        case 0x84:
                                            data = Rutine.Encrypt_0x84(msg.data, RC6Key);
                                            break;

                                        default:
                                            data = msg.data;
                                            break;
                                    }

                                    msg.data = data;

                                    string jsonMsg = JsonConvert.SerializeObject(msg);
                                    var applicationMessage = new MqttApplicationMessageBuilder().WithTopic(transmitTopic).WithPayload(jsonMsg).WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce).WithRetainFlag(false).Build();
                                    await mqttClient.PublishAsync(applicationMessage, _MqttConnectionCancellation);
                                }
                            }
                        });

                        // Success resets the retry budget and makes MQTT the active channel for
                        // both handlers above.
                        _connectRetryCounter = 0;
                        DataController.ReaderConnection.ConnectedDoorDevice = _doorDevice;
                        DataController.ReaderConnection.MqttConnectionState = MqttState.Connected;
                        DataController.ReaderConnection.CommunicationType = CurrentCommunicationType.MQTT;
                        MessagingCenter.Send(new MqttEvent { State = MqttState.Connected }, MessageCenterMsgs.MqttEvent.ToString());
                    };
                }
                else
                {
                    // Bridge mode does not check the subscription result and does not encrypt;
                    // payloads are relayed as they are.
                    mqttClient.ConnectedAsync += async (e) =>
                    {
                        var mqttClientSubscribeOptions = mqttFactory.CreateSubscribeOptionsBuilder().WithTopicFilter(f => { f.WithTopic(receiveTopic); f.WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce); }).Build();
                        await mqttClient.SubscribeAsync(mqttClientSubscribeOptions, _MqttConnectionCancellation);

                        mqttClient.ApplicationMessageReceivedAsync += args =>
                        {
                            var jsonString = Encoding.Default.GetString(args.ApplicationMessage.Payload.ToArray());
                            var mqttMsg = JsonConvert.DeserializeObject<BrilerixMqttModel>(jsonString).data;
                            // Bytes from the broker go straight to DataController as a request,
                            // with the flag set to true.
                            DataController.SendRequestMessageDirect(mqttMsg, true);
                            return Task.CompletedTask;
                        };

                        // Every PacketResponse is wrapped in JSON and published back on the
                        // transmit topic.
                        MessagingCenter.Subscribe<EvbevioProtokolMsg>(subscriber, MessageCenterMsgs.PacketResponse.ToString(), async evbevioMsg =>
                        {
                            var jsonMsg = JsonConvert.SerializeObject(new BrilerixMqttModel { data = evbevioMsg.Response });

                            var applicationMessage = new MqttApplicationMessageBuilder().WithTopic(transmitTopic).WithPayload(jsonMsg).WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce).WithRetainFlag(false).Build();
                            await mqttClient.PublishAsync(applicationMessage, _MqttConnectionCancellation);
                        });
                        _connectRetryCounter = 0;
                        DataController.ReaderConnection.MqttConnectionState = MqttState.Connected;
                        DataController.ReaderConnection.CommunicationType = CurrentCommunicationType.MQTT;
                        MessagingCenter.Send(new MqttEvent { State = MqttState.Connected }, MessageCenterMsgs.MqttEvent.ToString());
                    };
                }

                // Attached once per client, after the mode-specific handlers.
                mqttClient.DisconnectedAsync += MqttClient_DisconnectedAsync;

                try
                {
                    var connectionToken = _MqttConnectionCancellation;
                    // A failed connect throws into the catch below, after which the method returns
                    // and the client is disposed.
                    await mqttClient.ConnectAsync(mqttClientOptions, connectionToken);
                    // Keeps the client alive; because it only checks every 5 seconds, disposal can
                    // lag up to 5 seconds behind a cancellation.
                    while (!cancel && !connectionToken.IsCancellationRequested)
                    {
                        await Task.Delay(5000);
                    }

                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }
        }

        /// <summary>
        /// Removes the per-connection subscriptions, reports the disconnect, and after 500 ms
        /// chooses between a retry, a bridge restart and a fallback to Bluetooth.
        /// </summary>
        private async Task MqttClient_DisconnectedAsync(MqttClientDisconnectedEventArgs arg)
        {
            MessagingCenter.Unsubscribe<BrilerixDoorDevice>(subscriber, MessageCenterMsgs.DisconnectMqttDevice.ToString());
            MessagingCenter.Unsubscribe<EvbevioProtokolMsg>(subscriber, MessageCenterMsgs.PacketRequest.ToString());
            if (_bridge)
            {
                MessagingCenter.Unsubscribe<EvbevioProtokolMsg>(subscriber, MessageCenterMsgs.PacketResponse.ToString());
            }

            // Bad credentials or a refused authorization clear _doorDevice so there is no retry,
            // and the UI is told that the credentials do not match.
            if (arg.ConnectResult != null && (arg?.ConnectResult.ResultCode == MqttClientConnectResultCode.BadUserNameOrPassword || arg?.ConnectResult.ResultCode == MqttClientConnectResultCode.NotAuthorized))
            {
                MessagingCenter.Send(_doorDevice, MessageCenterMsgs.MismatchPassOrUsername.ToString());
                _doorDevice = null;
            }

            // Cancelling ends the waiting loop in ConnectToMQTT and lets ConnectViaMqtt start a
            // new session.
            _cts?.Cancel();
            DataController.ReaderConnection.MqttConnectionState = MqttState.Disconnected;
            MessagingCenter.Send(new MqttEvent { State = MqttState.Disconnected }, MessageCenterMsgs.MqttEvent.ToString());

            await Task.Delay(TimeSpan.FromMilliseconds(500));

            // With the counter at 0, the first and second drops each cause a reconnect through
            // ConnectViaMqtt; the third raises it to 3 and marks the broker Unreachable.
            if (_doorDevice != null)
            {
                _connectRetryCounter++;

                if (_connectRetryCounter <= 2)
                {
                    await ConnectViaMqtt(_doorDevice);
                }
                else
                {
                    DataController.ReaderConnection.MqttConnectionState = MqttState.Unreachable;
                    MessagingCenter.Send(new MqttEvent { State = MqttState.Unreachable }, MessageCenterMsgs.MqttEvent.ToString());
                }
            }
            else if (_bridge)
            {
                // A bridge session that ended on purpose clears the flag and restarts
                // DataController's own subscription.
                _bridge = false;
                DataController.StartSubscription();
            }
            else
            {
                // A direct session that ended on purpose drops the device and the client, then
                // asks for a Bluetooth scan.
                DataController.ReaderConnection.ConnectedDoorDevice = null;
                mqttClient.Dispose();
                mqttFactory = null;
                //Connect here to BLE
                MessagingCenter.Send(new BTEvent(), MessageCenterMsgs.ScanBTDevices.ToString());
            }

        }

        /// <summary>
        /// Cancels the session, waits 5 seconds and restarts the bridge if a device is still set.
        /// </summary>
        private async Task MqttClient_BridgeDisconnectedAsync(MqttClientDisconnectedEventArgs arg)
        {
            _cts?.Cancel();

            await Task.Delay(TimeSpan.FromSeconds(5));

            if (_doorDevice != null)
            {
                await StartBleMqttBridge(_doorDevice);
            }
        }

        /// <summary>
        /// Fields at offsets 0, 4 and 6 are parsed as hex: the state, the message type and the
        /// length. A chunk with the low state bit set and a known MSG_TYPE starts a new response,
        /// and anything else is appended to the response being built. For example, a length field
        /// of 16 gives msgLength 20, and fragments are joined until at least 20 bytes are held.
        /// </summary>
        private void ProcessReceivedData(byte[] notifyData)
        {
            if (notifyData == null) return;  //return if we didnt receive anything

            if (notifyData.Length == 0) return;  //return if we didnt receive anything

            try
            {
                // Chunks shorter than 8 bytes cannot hold the header and are always treated as
                // continuations.
                if (notifyData.Length >= 8)
                {
                    var state = int.Parse(Rutine.Byte2HexStr(notifyData, 0, 2), System.Globalization.NumberStyles.HexNumber);
                    var msgType = int.Parse(Rutine.Byte2HexStr(notifyData, 4, 2), System.Globalization.NumberStyles.HexNumber);

                    // CASE: nova komanda od citaca
                    if ((state & 0x01) == 0x01 && Enum.IsDefined(typeof(MSG_TYPE), msgType))
                    {
                        this.msgLength = int.Parse(Rutine.Byte2HexStr(notifyData, 6, 2), System.Globalization.NumberStyles.HexNumber) + 4;
                        this.currentResponse = notifyData; // postavi trenutni odgovor
                    }
                    else
                    {
                        // Join dva niza bajtova --- samo ostatak nekog sadrzaja
                        this.currentResponse = Rutine.Join2ByteArray(this.currentResponse, notifyData);// update trenutnog odgovora
                    }
                }
                else // Update trenutnog odgovora
                {
                    this.currentResponse = Rutine.Join2ByteArray(this.currentResponse, notifyData);
                }

                // Stops when there is nothing assembled yet.
                if (this.currentResponse == null) return; // Prekini processReceivedData

                if (this.currentResponse.Length >= this.msgLength)
                {
                    this.msgLength = 0;

                    // The response is published, sync is cleared and the buffer is reset, so the
                    // next chunk must start a new response.
                    MessagingCenter.Send(new EvbevioProtokolMsg { Response = this.currentResponse }, MessageCenterMsgs.PacketResponse.ToString());

                    // Clear data syncing
                    DataController.ReaderConnection.DataSync = false;

                    this.currentResponse = null; // Reset trenutnog odgovora
                }
            }
            catch (Exception e)
            {
                // A header that does not parse is reported here, and the chunk is dropped.
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Clears _doorDevice before the disconnect fires, so the disconnect handler does not
        /// retry; cancelling ends the waiting loop.
        /// </summary>
        public void StopMqttConnection()
        {
            _cts?.Cancel();
            _doorDevice = null;
            DataController.ReaderConnection.BTConnectionState = BTState.BTDisconnected;
            DataController.ReaderConnection.ConnectedDoorDevice = null;
            MessagingCenter.Send(new MqttEvent { State = MqttState.Disconnected}, MessageCenterMsgs.MqttEvent.ToString());
        }

        /// <summary>
        /// Removes both the constructor subscriptions and the per-connection ones before stopping
        /// the session.
        /// </summary>
        public void Dispose()
        {
            MessagingCenter.Unsubscribe<BrilerixDoorDevice>(this, MessageCenterMsgs.ConnectMqttDevice.ToString());
            MessagingCenter.Unsubscribe<BrilerixDoorDevice>(this, MessageCenterMsgs.StartBleMqttBridge.ToString());
            MessagingCenter.Unsubscribe<BrilerixDoorDevice>(this, MessageCenterMsgs.MuteMqttCommunication.ToString());
            MessagingCenter.Unsubscribe<BrilerixDoorDevice>(this, MessageCenterMsgs.UnmuteMqttCommunication.ToString());
            MessagingCenter.Unsubscribe<BrilerixDoorDevice>(subscriber, MessageCenterMsgs.DisconnectMqttDevice.ToString());
            MessagingCenter.Unsubscribe<EvbevioProtokolMsg>(subscriber, MessageCenterMsgs.PacketRequest.ToString());
            // The PacketResponse subscription exists only in bridge sessions.
            if (_bridge)
            {
                MessagingCenter.Unsubscribe<EvbevioProtokolMsg>(subscriber, MessageCenterMsgs.PacketResponse.ToString());
            }
            StopMqttConnection();
        }
    }
}
