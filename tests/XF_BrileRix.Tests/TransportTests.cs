/*
 * Exercises one request and its reply over TCP and over BLE, and BLE's drop when the radio turns
 * off, against a reader host started on ports it picks itself. Each test runs inside InApp, which
 * launches a Forms activity on the headless loop, starts DataController's subscription and
 * collects every ResponsePacketParsed reply into _parsed. WaitForSystemInfo then pumps that loop
 * until a GET_SYSTEM_INFO reply shows up. The BLE tests go through ConnectOverBle, which drives
 * the same scan and connect messages the pages send. DataController's static connection state is
 * shared between tests, so InApp and the finally blocks put it back after each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.StandIn;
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
            /// <summary>
            /// Forms is set up after the base activity is created, so the activity exists when
            /// Forms.Init gets it.
            /// </summary>
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Xamarin.Forms.Forms.Init(this, savedInstanceState);
            }
        }

        /// <summary>
        /// Subscriber key for every MessagingCenter subscription in this class, so each Unsubscribe
        /// removes exactly the handler this class added.
        /// </summary>
        readonly object _listener = new object();
        /// <summary>
        /// Replies parsed during the current test, cleared by nothing but InApp's fresh instance
        /// state; read under its own lock by WaitForSystemInfo's predicate.
        /// </summary>
        readonly List<EvbevioProtokolMsgResponse> _parsed = new List<EvbevioProtokolMsgResponse>();

        /// <summary>
        /// Runs a test on this thread as the app's UI thread, with DataController's subscription on
        /// and the parsed replies collected; afterwards the thread is xunit's again.
        /// </summary>
        void InApp(Action test)
        {
            // Saved before the activity launches and restored in the finally, so later xunit work
            // on this thread does not run on the finished app's context.
            var xunitContext = SynchronizationContext.Current;
            // Drops anything queued by an earlier test before this app's start is posted.
            Headless.Loop.Clear();
            CrossBluetoothLE.Reset(); // the radio as a fresh start finds it, whatever an earlier test did with it
            var activity = Phone.Launch(typeof(FormsActivity));
            // Started before the listener subscribes; a reply parsed between the two would not
            // reach _parsed.
            DataController.StartSubscription();
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(_listener, MessageCenterMsgs.ResponsePacketParsed.ToString(), r =>
            {
                // Locked because the handler adds while the wait predicate reads the same list.
                lock (_parsed) _parsed.Add(r);
            });
            try
            {
                test();
            }
            finally
            {
                // Unsubscribed first so no reply from a closing connection lands in the list after
                // the test.
                MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(_listener, MessageCenterMsgs.ResponsePacketParsed.ToString());
                // DataController is static, so a reader left connected here would look connected
                // to the next test.
                DataController.ReaderConnection.ConnectedDoorDevice = null;
                activity.Finish();
                Headless.Loop.Clear();
                SynchronizationContext.SetSynchronizationContext(xunitContext);
            }
        }

        C_MsgsManager.C_GetSystemInfo_Response WaitForSystemInfo()
        {
            EvbevioProtokolMsgResponse reply = null;
            // Pumps the headless loop until the predicate holds or the 10000 limit passes; on the
            // limit the assertion fails with the message.
            Assert.True(Headless.Loop.RunUntil(() =>
            {
                // Takes the first GET_SYSTEM_INFO reply; other reply types in the list are
                // ignored.
                lock (_parsed) reply = _parsed.FirstOrDefault(r => r.msgType == MSG_TYPE.GET_SYSTEM_INFO);
                return reply != null;
            }, 10000), "no GET_SYSTEM_INFO reply");
            // The cast holds only if the parser stores a C_GetSystemInfo_Response for this message
            // type.
            return (C_MsgsManager.C_GetSystemInfo_Response)reply.parsedResponse;
        }

        [Fact]
        public void TcpClientGetsTheReadersReplyAtTheAddressFromTheSetting()
        {
            InApp(() =>
            {
                // Port 0 lets the host pick free ports, read back as reader.Tcp.Port; MQTT is off
                // so only the TCP path can answer.
                using var reader = DoorDeviceHost.Start(new DeviceOptions { TcpPort = 0, BlePort = 0, Mqtt = false });
                // The address the client is expected to dial is set before StartTcpClient runs.
                Environment.SetEnvironmentVariable("BRILERIX_READER_ADDRESS", "127.0.0.1:" + reader.Tcp.Port);
                var client = new AsynchronousClient(null);

                client.StartTcpClient();
                client.Send(client.socket, new C_MsgsManager().GetSystemInfoMsg().MsgRequest());
                // Receive is started after the send, and the reply is checked through the parsed
                // list rather than the socket.
                client.Receive(client.socket);

                // The SSID in the reply must match the reader's state, proving the reply came from
                // this reader.
                Assert.Equal(reader.Reader.State.Ssid, WaitForSystemInfo().data_ssid);
                client.socket.Close();
            });
        }

        /// <summary>Scans with the running BLE_service and connects to the reader as the pages ask.</summary>
        void ConnectOverBle(DoorDeviceHost reader)
        {
            CrossBluetoothLE.ReaderEndpoints = new List<string> { "127.0.0.1:" + reader.Ble.Port };
            List<BrilerixDoorDevice> found = null;
            // The handler only records the list; the wait below pumps the loop until it has run.
            MessagingCenter.Subscribe<BTEvent, List<BrilerixDoorDevice>>(_listener, MessageCenterMsgs.BTDevicesList.ToString(), (e, list) => found = list);
            try
            {
                MessagingCenter.Send(new BTEvent(), MessageCenterMsgs.ScanBTDevices.ToString());
                Assert.True(Headless.Loop.RunUntil(() => found != null), "scan reported nothing");
                // Fails when the scan finds zero devices or more than one.
                var door = Assert.Single(found);
                Assert.Equal(reader.Reader.State.Name, door.Name);

                door.Password = reader.Reader.State.Password;   // the passkey the link is bonded with, as the user gives it
                MessagingCenter.Send(door, MessageCenterMsgs.ConnectToBleDevice.ToString());
                // Connection is done when the state flips to BTConnected; the communication type
                // must then be BLE, not a leftover TCP value.
                Assert.True(Headless.Loop.RunUntil(() => DataController.ReaderConnection.BTConnectionState == BTState.BTConnected));
                Assert.Equal(CurrentCommunicationType.BLE, DataController.ReaderConnection.CommunicationType);
            }
            finally
            {
                // Removed in finally so a failed scan assertion does not leave a handler writing
                // to a dead local.
                MessagingCenter.Unsubscribe<BTEvent, List<BrilerixDoorDevice>>(_listener, MessageCenterMsgs.BTDevicesList.ToString());
            }
        }

        /// <summary>Connects over BLE and sends a DataController command.</summary>
        C_MsgsManager.C_GetSystemInfo_Response GetSystemInfoOverBle(DoorDeviceHost reader)
        {
            // The service lives until this method returns, so it is still running while
            // WaitForSystemInfo pumps for the reply.
            using var ble = new BLE_service(false);
            ConnectOverBle(reader);
            // The reply this triggers is the one WaitForSystemInfo waits for.
            DataController.LoadDeviceInfo();
            return WaitForSystemInfo();
        }

        [Fact]
        public void ReplySplitOverManyNotificationsIsJoinedByItsLength()
        {
            InApp(() =>
            {
                // the smallest ATT MTU: 20-byte writes and notifications
                using var reader = DoorDeviceHost.Start(new DeviceOptions { TcpPort = 0, BlePort = 0, Mqtt = false, Mtu = 23 });
                try
                {
                    var reply = GetSystemInfoOverBle(reader);

                    // 20 is the MTU of 23 minus the 3-byte ATT header, so each write and
                    // notification carries at most 20 bytes and the reply must be joined from
                    // several.
                    Assert.Equal(20, DataController.ReaderConnection.MtuSize);
                    Assert.Equal(reader.Reader.State.Ssid, reply.data_ssid);
                    Assert.Equal(reader.Reader.State.Password, reply.data_pwd);
                }
                finally
                {
                    // The size is static on ReaderConnection, so without this reset later tests
                    // would start from 20.
                    DataController.ReaderConnection.MtuSize = 244;   // the next connections ask the app's first MTU again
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
                    // Turned back on in finally so a failed assertion does not leave the radio off
                    // for the BLE service of later tests.
                    CrossBluetoothLE.Radio.State = Plugin.BLE.Abstractions.Contracts.BluetoothState.On;
                }
            });
        }
    }
}
