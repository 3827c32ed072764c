using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using DoorDevice;
using Xunit;
using static XF_BrileRix.Evbevio;

namespace XF_BrileRix.Tests
{
    /// <summary>
    /// The app's request bytes (C_MsgsManager) sent to the reader stand-in over TCP, and the app's
    /// parser reading the reply: the layouts both sides rest on.
    /// </summary>
    [Collection("App")]
    public class DoorDeviceTests : IDisposable
    {
        private readonly DoorDeviceHost _reader = DoorDeviceHost.Start(new DeviceOptions { TcpPort = 0, BlePort = 0, Mqtt = false });
        private readonly TcpClient _link;
        private readonly System.Collections.Generic.List<byte> _received = new System.Collections.Generic.List<byte>();

        public DoorDeviceTests() => _link = new TcpClient("127.0.0.1", _reader.Tcp.Port) { ReceiveTimeout = 10000 };

        public void Dispose()
        {
            _link.Dispose();
            _reader.Dispose();
        }

        /// <summary>The next frame from the reader (message_len + 4 bytes; zero padding after it skipped), parsed by the app.</summary>
        private BrilerixResponseMessage Receive()
        {
            var buf = new byte[2048];
            while (_received.Count < 8 || _received.Count < ((_received[6] << 8) | _received[7]) + 4)
                _received.AddRange(buf.Take(_link.GetStream().Read(buf)));
            int length = ((_received[6] << 8) | _received[7]) + 4;
            byte[] frame = _received.Take(length).ToArray();
            _received.RemoveRange(0, length);
            while (_received.Count > 0 && _received[0] == 0 && length++ % 16 != 0)
                _received.RemoveAt(0);
            return new C_MsgsManager().ParseResponse(frame);
        }

        /// <summary>Sends one request and parses the reply; the reply must carry the request's session and type.</summary>
        private T Exchange<T>(BrilerixTcpMessage request) where T : BrilerixResponseMessage
        {
            _link.GetStream().Write(request.MsgRequest());
            var parsed = Receive();
            Assert.Equal(request.Header.message_id, parsed.Header.message_id);
            Assert.Equal(request.Header.SessionID, parsed.Header.SessionID);
            return Assert.IsType<T>(parsed);
        }

        [Fact]
        public void KeycodeEnrolledAtTheReaderIsReportedWithItsId()
        {
            var m = new C_MsgsManager();
            int user = Exchange<C_MsgsManager.C_SetUserName_Response>(m.SetUserName(USER_ACTION.ADD, "Ana", 0)).userid;
            var start = Exchange<C_MsgsManager.C_SetNewEnroll_Response>(m.SetNewEnrollMsg(ENROLL_REQUEST.KEYCODE_ENROLL, user, 0, null));
            Assert.Equal(1, Convert.ToInt16(start.data_cmd));
            // the reader reports its state changes on its own, as GET_SYSTEM_STATE frames
            var waiting = Assert.IsType<C_MsgsManager.C_GetSystemState_Response>(Receive());
            Assert.Equal((int)SYS_STATE.LEARNING_ACTIVATED_BY_KEYBOARD, Convert.ToInt32(waiting.data_state, 16));

            _reader.Act("code 4321");

            var done = Assert.IsType<C_MsgsManager.C_GetSystemState_Response>(Receive());
            Assert.Equal((int)SYS_STATE.KEYCODE_LEARNING_SUCCESS, Convert.ToInt32(done.data_state, 16));
            var code = Exchange<C_MsgsManager.C_GetKeyCodeInfo_Response>(m.GetKeyCodeInfoMsg(Convert.ToInt32(done.data_state_ext, 16)));
            Assert.Equal("4321", code.data_KeyCode);
            Assert.Equal(user, Convert.ToInt32(code.data_UserIx, 16));
        }

        [Fact]
        public void PhoneAddedWithSetNfcNewIsListedWithItsId()
        {
            var m = new C_MsgsManager();
            var added = Exchange<C_MsgsManager.C_SetNfcNew_Response>(m.SetNfcNewDMsg("35512345678901L", (int)DATA_IO.LOCKER, 1, null, false, 0xFF));
            Assert.Equal(1, Convert.ToInt16(added.data_cmd));

            var all = Exchange<C_MsgsManager.C_GetNfcAll_Response>(m.GetNfcAllMsg(DATA_SELECT.ALL));
            var phone = Assert.Single(all.data_nfcs);
            Assert.Equal(added.nfcid, Convert.ToInt32(phone.data_phoneix, 16));
            Assert.Equal("35512345678901L", phone.data_imei);
        }

        [Fact]
        public void FirmwarePacketsAreConfirmedByTheirNumberAndSetTheVersion()
        {
            var m = new C_MsgsManager();
            byte[] image = Encoding.ASCII.GetBytes("SmartHandle 1.6.181\n").Concat(new byte[2500]).ToArray();
            var init = Exchange<C_MsgsManager.C_FileDownloadInit_Response>(m.FileDownloadInitMsg(UPLOAD_TYPE.MAIN_MODULE_FW, image.Length, MSG_BUS.IO));
            Assert.Equal(1, Convert.ToInt16(init.data_cmd));

            int packets = (image.Length + 1023) / 1024;
            for (int i = 0; i < packets; i++)
            {
                int packetNo = packets - 1 - i;
                byte[] packet = image.Skip(i * 1024).Take(1024).ToArray();
                var ack = Exchange<C_MsgsManager.C_FileDownloadData_Response>(m.FileDownloadData(packet, packetNo, MSG_BUS.IO));
                Assert.Equal(packetNo, ack.PacketID);
                Assert.Equal(1, Convert.ToInt16(ack.data_cmd));
            }
            var end = Exchange<C_MsgsManager.C_FileDownloadInit_Response>(m.FileDownloadInitMsg(UPLOAD_TYPE.EOT, 0, MSG_BUS.IO));
            Assert.Equal(1, Convert.ToInt16(end.data_cmd));

            var info = Exchange<C_MsgsManager.C_GetDeviceInfo_Response>(m.GetDeviceInfoMsg());
            Assert.Equal("1.6.181", info.data_main_fw_version);
        }
    }
}
