using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.StandIn;
using Broker;
using DoorDevice;
using Plugin.BLE;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using XF_BrileRix.Common;
using XF_BrileRix.Services;
using static XF_BrileRix.Evbevio;

namespace XF_BrileRix.Tests
{
    /// <summary>
    /// A request and its reply over each transport the app has (TCP, BLE, MQTT) against the reader
    /// stand-in; DataController's subscription parses every reply into ResponsePacketParsed.
    /// </summary>
    [Collection("App")]
    public class TransportTests
    {
        // The UI loop of a started Forms app, as MainActivity's Forms.Init gives it.
        class FormsActivity : FormsAppCompatActivity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Xamarin.Forms.Forms.Init(this, savedInstanceState);
            }
        }

        readonly object _listener = new object();
        readonly List<EvbevioProtokolMsgResponse> _parsed = new List<EvbevioProtokolMsgResponse>();

        /// <summary>
        /// Runs a test on this thread as the app's UI thread, with DataController's subscription on
        /// and the parsed replies collected; afterwards the thread is xunit's again.
        /// </summary>
        void InApp(Action test)
        {
            var xunitContext = SynchronizationContext.Current;
            Headless.Loop.Clear();
            CrossBluetoothLE.Reset(); // the radio as a fresh start finds it, whatever an earlier test did with it
            var activity = Phone.Launch(typeof(FormsActivity));
            DataController.StartSubscription();
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(_listener, MessageCenterMsgs.ResponsePacketParsed.ToString(), r =>
            {
                lock (_parsed) _parsed.Add(r);
            });
            try
            {
                test();
            }
            finally
            {
                MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(_listener, MessageCenterMsgs.ResponsePacketParsed.ToString());
                DataController.ReaderConnection.ConnectedDoorDevice = null;
                activity.Finish();
                Headless.Loop.Clear();
                SynchronizationContext.SetSynchronizationContext(xunitContext);
            }
        }

        C_MsgsManager.C_GetSystemInfo_Response WaitForSystemInfo()
        {
            EvbevioProtokolMsgResponse reply = null;
            Assert.True(Headless.Loop.RunUntil(() =>
            {
                lock (_parsed) reply = _parsed.FirstOrDefault(r => r.msgType == MSG_TYPE.GET_SYSTEM_INFO);
                return reply != null;
            }, 10000), "no GET_SYSTEM_INFO reply");
            return (C_MsgsManager.C_GetSystemInfo_Response)reply.parsedResponse;
        }

        [Fact]
        public void TcpClientGetsTheReadersReplyAtTheAddressFromTheSetting()
        {
            InApp(() =>
            {
                using var reader = DoorDeviceHost.Start(new DeviceOptions { TcpPort = 0, BlePort = 0, Mqtt = false });
                Environment.SetEnvironmentVariable("BRILERIX_READER_ADDRESS", "127.0.0.1:" + reader.Tcp.Port);
                var client = new AsynchronousClient(null);

                client.StartTcpClient();
                client.Send(client.socket, new C_MsgsManager().GetSystemInfoMsg().MsgRequest());
                client.Receive(client.socket);

                Assert.Equal(reader.Reader.State.Ssid, WaitForSystemInfo().data_ssid);
                client.socket.Close();
            });
        }

        /// <summary>Scans with the running BLE_service and connects to the reader as the pages ask.</summary>
        void ConnectOverBle(DoorDeviceHost reader)
        {
            CrossBluetoothLE.ReaderEndpoints = new List<string> { "127.0.0.1:" + reader.Ble.Port };
            List<BrilerixDoorDevice> found = null;
            MessagingCenter.Subscribe<BTEvent, List<BrilerixDoorDevice>>(_listener, MessageCenterMsgs.BTDevicesList.ToString(), (e, list) => found = list);
            try
            {
                MessagingCenter.Send(new BTEvent(), MessageCenterMsgs.ScanBTDevices.ToString());
                Assert.True(Headless.Loop.RunUntil(() => found != null), "scan reported nothing");
                var door = Assert.Single(found);
                Assert.Equal(reader.Reader.State.Name, door.Name);

                MessagingCenter.Send(door, MessageCenterMsgs.ConnectToBleDevice.ToString());
                Assert.True(Headless.Loop.RunUntil(() => DataController.ReaderConnection.BTConnectionState == BTState.BTConnected));
                Assert.Equal(CurrentCommunicationType.BLE, DataController.ReaderConnection.CommunicationType);
            }
            finally
            {
                MessagingCenter.Unsubscribe<BTEvent, List<BrilerixDoorDevice>>(_listener, MessageCenterMsgs.BTDevicesList.ToString());
            }
        }

        /// <summary>Connects over BLE and sends a DataController command.</summary>
        C_MsgsManager.C_GetSystemInfo_Response GetSystemInfoOverBle(DoorDeviceHost reader)
        {
            using var ble = new BLE_service(false);
            ConnectOverBle(reader);
            DataController.LoadDeviceInfo();
            return WaitForSystemInfo();
        }

        [Fact]
        public void BleServiceFindsTheReaderConnectsAndCarriesACommand()
        {
            InApp(() =>
            {
                using var reader = DoorDeviceHost.Start(new DeviceOptions { TcpPort = 0, BlePort = 0, Mqtt = false });

                Assert.Equal(reader.Reader.State.Ssid, GetSystemInfoOverBle(reader).data_ssid);
            });
        }

        [Fact]
        public void ReplySplitOverManyNotificationsIsJoinedByItsLength()
        {
            InApp(() =>
            {
                using var reader = DoorDeviceHost.Start(new DeviceOptions { TcpPort = 0, BlePort = 0, Mqtt = false });
                DataController.ReaderConnection.MtuSize = 20; // the smallest ATT MTU: 20-byte writes and notifications
                try
                {
                    var reply = GetSystemInfoOverBle(reader);

                    Assert.Equal(20, DataController.ReaderConnection.MtuSize);
                    Assert.Equal(reader.Reader.State.Ssid, reply.data_ssid);
                    Assert.Equal(reader.Reader.State.Password, reply.data_pwd);
                }
                finally
                {
                    DataController.ReaderConnection.MtuSize = 244;
                }
            });
        }

        [Fact]
        public void BluetoothTurnedOffDropsTheConnectedReader()
        {
            InApp(() =>
            {
                using var reader = DoorDeviceHost.Start(new DeviceOptions { TcpPort = 0, BlePort = 0, Mqtt = false });
                using var ble = new BLE_service(false);
                ConnectOverBle(reader);
                try
                {
                    CrossBluetoothLE.Radio.State = Plugin.BLE.Abstractions.Contracts.BluetoothState.Off;

                    Assert.True(Headless.Loop.RunUntil(() => DataController.ReaderConnection.BTConnectionState == BTState.BTOff));
                    Assert.Null(DataController.ReaderConnection.ConnectedDoorDevice);
                    Assert.Equal(CurrentCommunicationType.None, DataController.ReaderConnection.CommunicationType);
                }
                finally
                {
                    CrossBluetoothLE.Radio.State = Plugin.BLE.Abstractions.Contracts.BluetoothState.On;
                }
            });
        }

        static BrilerixDoorDevice MqttDoor(BrokerServer broker, string user, string password) => new BrilerixDoorDevice
        {
            Name = "BRILERIX_0001",
            CommunicationType = ReaderCommunicationType.BLE,
            MqttBrokerUrl = "127.0.0.1",
            MqttBrokerPort = broker.MqttPort,
            MqttBrokerUsername = user,
            MqttBrokerPassword = password,
            MqttClientID = "GW0001",
            MqttSecretKey = "00112233445566778899AABBCCDDEEFF",
            MqttEncryptionF = 0x82
        };

        /// <summary>
        /// Once an MQTT connection ends with no reader left to retry, MqttAdapter lets go of the
        /// connected reader and asks for a BLE scan; waits for that, so it does not land in a later test.
        /// </summary>
        bool MqttFallsBackToBleScan(Action trigger)
        {
            bool scanAsked = false;
            MessagingCenter.Subscribe<BTEvent>(_listener, MessageCenterMsgs.ScanBTDevices.ToString(), e => scanAsked = true);
            try
            {
                trigger();
                return Headless.Loop.RunUntil(() => scanAsked, 5000);
            }
            finally
            {
                MessagingCenter.Unsubscribe<BTEvent>(_listener, MessageCenterMsgs.ScanBTDevices.ToString());
            }
        }

        [Fact]
        public void MqttAdapterCarriesACommandThroughTheBrokerToTheGateway()
        {
            InApp(() =>
            {
                var broker = Headless.Loop.Wait(BrokerServer.StartAsync());
                // the gateway's account, as MqttSetupPopup makes it through the broker's admin API
                broker.Store.AddUser("BRILERIX_00011234", "Pa55word!xyz");
                broker.Store.SetRules("BRILERIX_00011234", new[] { new AclRule { action = "all", permission = "allow", topic = "BRILERIX/GW0001/#" } }, true);
                var door = MqttDoor(broker, "BRILERIX_00011234", "Pa55word!xyz");
                var state = new DeviceState();
                state.Mqtt.User = door.MqttBrokerUsername;
                state.Mqtt.Password = door.MqttBrokerPassword;
                state.Mqtt.Server = "127.0.0.1";
                state.Mqtt.Port = broker.MqttPort;
                state.Mqtt.ClientId = door.MqttClientID;
                state.Mqtt.SecretKey = door.MqttSecretKey;
                state.Mqtt.EncryptionF = door.MqttEncryptionF;
                using var reader = DoorDeviceHost.Start(new DeviceOptions { TcpPort = 0, BlePort = 0, Mqtt = true }, state);
                var mqtt = new MqttAdapter();
                try
                {
                    Assert.True(Headless.Loop.RunUntil(() => reader.Reader.MqttSubscribed), "the gateway did not subscribe");

                    MessagingCenter.Send(door, MessageCenterMsgs.ConnectMqttDevice.ToString());
                    Assert.True(Headless.Loop.RunUntil(() => DataController.ReaderConnection.MqttConnectionState == MqttState.Connected));
                    Assert.Equal(CurrentCommunicationType.MQTT, DataController.ReaderConnection.CommunicationType);

                    DataController.LoadDeviceInfo();
                    Assert.Equal(reader.Reader.State.Ssid, WaitForSystemInfo().data_ssid);
                }
                finally
                {
                    MqttFallsBackToBleScan(() => MessagingCenter.Send(door, MessageCenterMsgs.DisconnectMqttDevice.ToString()));
                    mqtt.Dispose();
                    Headless.Loop.Wait(broker.StopAsync());
                }
            });
        }

        [Fact]
        public void BrokerRefusesALoginOfAnUnknownUser()
        {
            InApp(() =>
            {
                var broker = Headless.Loop.Wait(BrokerServer.StartAsync());
                var mqtt = new MqttAdapter();
                var door = MqttDoor(broker, "nobody", "secret");
                BrilerixDoorDevice refused = null;
                MessagingCenter.Subscribe<BrilerixDoorDevice>(_listener, MessageCenterMsgs.MismatchPassOrUsername.ToString(), d => refused = d);
                try
                {
                    Assert.True(MqttFallsBackToBleScan(() => MessagingCenter.Send(door, MessageCenterMsgs.ConnectMqttDevice.ToString())));

                    Assert.Same(door, refused);
                    Assert.Equal(MqttState.Disconnected, DataController.ReaderConnection.MqttConnectionState);
                    Assert.Null(DataController.ReaderConnection.ConnectedDoorDevice);
                }
                finally
                {
                    MessagingCenter.Unsubscribe<BrilerixDoorDevice>(_listener, MessageCenterMsgs.MismatchPassOrUsername.ToString());
                    mqtt.Dispose();
                    Headless.Loop.Wait(broker.StopAsync());
                }
            });
        }
    }
}
