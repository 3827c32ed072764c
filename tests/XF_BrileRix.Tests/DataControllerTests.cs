/*
 * Tests DataController through MessagingCenter, with the test answering in the reader's place. The
 * constructor resets DataController's shared static state and subscribes to PacketRequest. For
 * each outgoing frame the handler records it, reads the message id from bytes 4-5 and, if _replies
 * holds a body for that id, builds a frame with Reply and posts it with Answer. Every reply
 * DataController publishes on ResponsePacketParsed is collected in _parsed. Dispose removes both
 * subscriptions and calls EndSubscription, and the "App" collection stops these tests running in
 * parallel with other classes that touch the same statics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using XF_BrileRix.Common;
using XF_BrileRix.Messages;

namespace XF_BrileRix.Tests
{
    /// <summary>
    /// DataController as the pages use it, with the test in the reader's place: requests are taken
    /// from PacketRequest, replies are put on PacketResponse.
    /// </summary>
    [Collection("App")]
    public class DataControllerTests : IDisposable
    {
        /// <summary>
        /// Serves only as the subscriber identity for MessagingCenter, so Dispose and the tests
        /// remove exactly the handlers this instance added.
        /// </summary>
        private readonly object _reader = new object();
        /// <summary>
        /// Every request frame DataController sent, in order; tests read each message id back from
        /// bytes 4-5.
        /// </summary>
        private readonly List<byte[]> _sent = new List<byte[]>();
        /// <summary>
        /// Includes entries whose parsedResponse is null, which are published while a frame is
        /// still incomplete.
        /// </summary>
        private readonly List<EvbevioProtokolMsgResponse> _parsed = new List<EvbevioProtokolMsgResponse>();

        /// <summary>Reply body (after data_cmd, data_err) per message id; no entry = no reply.</summary>
        private readonly Dictionary<Evbevio.MSG_TYPE, string> _replies = new Dictionary<Evbevio.MSG_TYPE, string>();

        public DataControllerTests()
        {
            Headless.Reset();
            Xamarin.Forms.Forms.Init(null, null);
            // DataController's data is static, so it is reset before each test; the empty user
            // list asserted later relies on this.
            DataController.ResetData(true);
            // A short step timeout keeps InitData from waiting long on messages this test leaves
            // unanswered.
            DataController.InitStepTimeoutMs = 50;
            // Must run before any reply is posted, because the entries in _parsed come from
            // DataController's handling of PacketResponse.
            DataController.StartSubscription();
            MessagingCenter.Subscribe<EvbevioProtokolMsg>(_reader, Evbevio.MessageCenterMsgs.PacketRequest.ToString(), msg =>
            {
                _sent.Add(msg.Request);
                // The id is big-endian across the two bytes, so bytes 00 0D give 13.
                var type = (Evbevio.MSG_TYPE)((msg.Request[4] << 8) | msg.Request[5]);
                // Only ids with an entry get an answer. The reply reuses the request's session
                // from bytes 14-15 and puts cmd 01 and err 00 before the body.
                if (_replies.TryGetValue(type, out string body))
                    Answer(Reply(type, (msg.Request[14] << 8) | msg.Request[15], "01" + "00" + body));
            });
            // Lets tests see what DataController made of each PacketResponse, including replies
            // that no request asked for.
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(_reader, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString(), r => _parsed.Add(r));
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<EvbevioProtokolMsg>(_reader, Evbevio.MessageCenterMsgs.PacketRequest.ToString());
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(_reader, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
            // Undoes the constructor's StartSubscription so the next test starts from the same
            // setup.
            DataController.EndSubscription();
        }

        /// <summary>
        /// Posts a raw frame, whole or a fragment, as if the reader had sent it; tests call it
        /// directly or through the PacketRequest handler.
        /// </summary>
        private static void Answer(byte[] frame)
        {
            MessagingCenter.Send(new EvbevioProtokolMsg { Response = frame }, Evbevio.MessageCenterMsgs.PacketResponse.ToString());
        }

        /// <summary>A reply frame: header with the reply bit, message id, length and session, then the body.</summary>
        private static byte[] Reply(Evbevio.MSG_TYPE type, int sessionId, string bodyHex)
        {
            // The header is 16 bytes: 0001, 0000, the id, the length (12 plus body bytes), six
            // zero bytes and the 16-bit session. A 3-byte body gives length 000F. Only the low 16
            // bits of sessionId fit.
            string header = "0001" + "0000" + ((int)type).ToString("X4") + (12 + bodyHex.Length / 2).ToString("X4") + "00000000" + "0000" + (sessionId & 0xFFFF).ToString("X4");
            return Rutine.HexStr2ByteArray(header + bodyHex);
        }

        /// <summary>
        /// Expects ASCII text, since the byte count passed is characters plus one; "client7" gives
        /// 8 bytes ending in 00.
        /// </summary>
        private static string Str0(string text) => Rutine.Byte2HexStr(System.Text.Encoding.UTF8.GetBytes(text + "\0"), 0, text.Length + 1);

        [Fact]
        public void ReplyMatchingNoRequestGoesOutButChangesNoData()
        {
            // Session 0x7ABC was never sent by DataController, yet the reply is still parsed and
            // published, while the user list must stay empty.
            Answer(Reply(Evbevio.MSG_TYPE.GET_USER_ALL, 0x7ABC, "01" + "00" + "01" + "05" + "01" + Str0("Stranger")));

            var reply = Assert.Single(_parsed);
            Assert.Equal(Evbevio.MSG_TYPE.GET_USER_ALL, reply.msgType);
            Assert.Equal(0x7ABC, reply.SessionID);
            Assert.NotNull(reply.parsedResponse);
            Assert.Empty(DataController.Users.UserList);
        }

        [Fact]
        public void ReplyArrivingInTwoPartsIsJoinedBeforeParsing()
        {
            // The 3-byte body gives a 19-byte frame, so the first 10 bytes end inside the header.
            byte[] frame = Reply(Evbevio.MSG_TYPE.SET_USER_NAME, 0x0123, "01" + "00" + "09");

            Answer(frame.Take(10).ToArray());
            // A fragment still produces a ResponsePacketParsed message, but with no parsed
            // response until the rest arrives.
            Assert.Null(Assert.Single(_parsed).parsedResponse);

            // The remaining 9 bytes complete the 19-byte frame; its last body byte, 09, becomes
            // userid 9.
            Answer(frame.Skip(10).ToArray());
            Assert.Equal(2, _parsed.Count);
            Assert.Equal(9, Assert.IsType<C_MsgsManager.C_SetUserName_Response>(_parsed[1].parsedResponse).userid);
        }
        [Fact]
        public void FactoryNameIsKnownInEveryFormCallersPass()
        {
            // Accepts the bare name, a suffixed name, and a leading space with lower case, but
            // rejects a name with something before it, any other name, and null.
            Assert.True(DataController.IsFactorySSID("BRILERIX"));
            Assert.True(DataController.IsFactorySSID("BRILERIX_0001"));
            Assert.True(DataController.IsFactorySSID(" brilerix_0001"));
            Assert.False(DataController.IsFactorySSID("iN00BRILERIX_0001"));
            Assert.False(DataController.IsFactorySSID("HOME"));
            Assert.False(DataController.IsFactorySSID(null));
        }

        [Fact]
        public void GatewayInfoModeLoadsOnlyGatewayAndMqttIntoTheConnectedReader()
        {
            // DataController writes the gateway results into whichever reader is
            // ConnectedDoorDevice, so the test reads them back from this same object.
            var reader = new BrilerixDoorDevice { Name = "HOME", CommunicationType = ReaderCommunicationType.BLE };
            DataController.ReaderConnection.ConnectedDoorDevice = reader;
            _replies[Evbevio.MSG_TYPE.GET_GATEWAY_INFO] = Str0("HomeNet") + Str0("secret") + "01" + "02" + "01" + "0064" + "0014"
                + Str0("1.2.3") + "00" + "02" + "C4" + "01" + "81" + "01" + "0000000A";
            _replies[Evbevio.MSG_TYPE.GET_MQTT_INFO] = Str0("user") + Str0("pwd") + "22B3" + Str0("broker.local") + Str0("client7")
                + "01" + "82" + "00" + "00112233445566778899AABBCCDDEEFF";
            bool loaded = false;
            // Subscribing before InitData starts means the InitDataLoad message that ends the wait
            // cannot be missed.
            MessagingCenter.Subscribe<InitDataLoad>(_reader, Evbevio.MessageCenterMsgs.InitDataLoad.ToString(), _ => loaded = true);
            try
            {
                // These settings are static and shared, so the finally block restores them even
                // when the wait fails.
                DataController.ReadGatewayInfoMode = true;
                DataController.InitData(true);
                Headless.Loop.RunUntil(() => loaded);
            }
            finally
            {
                DataController.ReadGatewayInfoMode = false;
                DataController.ReaderConnection.ConnectedDoorDevice = null;
                MessagingCenter.Unsubscribe<InitDataLoad>(_reader, Evbevio.MessageCenterMsgs.InitDataLoad.ToString());
            }

            Assert.True(DataController.InitLoadOK);
            // In this mode only the gateway and MQTT info requests go out, in that order.
            Assert.Equal(new[] { Evbevio.MSG_TYPE.GET_GATEWAY_INFO, Evbevio.MSG_TYPE.GET_MQTT_INFO },
                _sent.Select(b => (Evbevio.MSG_TYPE)((b[4] << 8) | b[5])));
            Assert.Equal("HomeNet", reader.Gateway_AP_SSID);
            Assert.Equal(Evbevio.GATEWAY_CONNECTION.PRIORITY_WIFI, reader.Gateway_Connection);
            Assert.Equal(10M, reader.GatewayRelay1Time);
            Assert.Equal(-60, reader.Gateway_RSSI);
            Assert.Equal("broker.local", reader.MqttBrokerUrl);
            Assert.Equal(8883, reader.MqttBrokerPort);
            Assert.Equal("client7", reader.MqttClientID);
            Assert.Equal(0x82, reader.MqttEncryptionF);
            Assert.Equal("00112233445566778899AABBCCDDEEFF", reader.MqttSecretKey);
        }
    }
}
