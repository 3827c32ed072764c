/*
 * Checks C_MsgsManager's framing byte for byte. Requests are built with MsgRequest and compared as
 * hex, while replies are built with Reply and fed to ParseResponse and GetMsgType. The header is
 * 16 bytes: two 16-bit words, the message id, message_len (12 plus the body), four zero bytes and
 * a 32-bit session. The last two tests check RC6 and Rutine's 0x82 MQTT framing.
 */
using System;
using Xunit;
using XF_BrileRix.Common;

namespace XF_BrileRix.Tests
{
    // The header carries DataController.AdminSessionToken, which the app tests set: run apart from them.
    [Collection("App")]
    public class ProtocolTests
    {
        /// <summary>
        /// Eight hex digits, the form the session takes in the last four header bytes.
        /// </summary>
        private static string Session(BrilerixTcpMessage msg) => msg.Header.SessionID.ToString("X8");

        /// <summary>A reply frame: header with the reply bit, message_len = 12 + body, session in bytes 14-15.</summary>
        private static byte[] Reply(int messageId, int session, string body)
        {
            // Replies start 0001 where requests start 0000. A body of "0100"+"05" is 3 bytes, so
            // message_len is 000F.
            string header = "0001" + "0000" + messageId.ToString("X4") + (12 + body.Length / 2).ToString("X4") + "00000000" + session.ToString("X8");
            return Convert.FromHexString(Rutine.DataPaddingString(header + body));
        }

        [Fact]
        public void GetRequestIsTheHeaderWithItsOwnSession()
        {
            // Cleared so the header does not depend on what an earlier test set.
            DataController.AdminSessionToken = "";
            var manager = new C_MsgsManager();
            var request = manager.GetSystemInfoMsg();
            manager.GetUserAllMsg(); // another message built in between must not change the first one's session

            // A get request has no body, so message_len is 000C, just the 12 header bytes it
            // counts.
            Assert.Equal("0000" + "0000" + "000F" + "000C" + "00000000" + Session(request),
                Convert.ToHexString(request.MsgRequest()));
        }

        [Fact]
        public void SetRequestCarriesItsBodyPaddedToSixteenBytes()
        {
            DataController.AdminSessionToken = "";
            var request = new C_MsgsManager().SetUserName(Evbevio.USER_ACTION.ADD, "Anna", 3);

            // The body is the action byte 01, "Anna" zero-terminated and the id 03: 7 bytes, so
            // message_len is 12 + 7 = 19 (0013). The 23-byte frame is zero-padded to 32 bytes, 64
            // hex digits.
            Assert.Equal(("0000" + "0000" + "000C" + "0013" + "00000000" + Session(request) + "01" + "416E6E6100" + "03").PadRight(64, '0'),
                Convert.ToHexString(request.MsgRequest()));
        }

        [Fact]
        public void ListReplyIsParsedIntoItsRecords()
        {
            // After cmd 01 and err 00 come a count of 02 and records of two bytes plus a
            // zero-terminated name; the second record's second byte, 00, is what data_active
            // reports.
            var reply = new C_MsgsManager().ParseResponse(Reply(13, 0x1234, "0100" + "02" + "0101416E6E6100" + "0200426F00"));

            var users = Assert.IsType<C_MsgsManager.C_GetUserAll_Response>(reply);
            Assert.Equal(0x1234, users.Header.SessionID);
            Assert.Equal("01", users.data_cmd);
            Assert.Equal(new[] { "Anna", "Bo" }, users.data_users.ConvertAll(u => u.data_name));
            Assert.Equal("00", users.data_users[1].data_active);
        }

        [Fact]
        public void SetReplyGivesCommandErrorAndTheNewId()
        {
            var manager = new C_MsgsManager();
            byte[] frame = Reply(12, 7, "0100" + "05");

            var reply = Assert.IsType<C_MsgsManager.C_SetUserName_Response>(manager.ParseResponse(frame));
            Assert.Equal(("01", "00", 5), (reply.data_cmd, reply.data_err, reply.userid));
            // GetMsgType reads only the header id, so id 45 maps to GET_MOTOR_HANDLE_INFO even
            // with a body ParseResponse would reject.
            Assert.Equal(Evbevio.MSG_TYPE.SET_USER_NAME, manager.GetMsgType(frame));
            Assert.Equal(Evbevio.MSG_TYPE.GET_MOTOR_HANDLE_INFO, manager.GetMsgType(Reply(45, 7, "0100")));
        }

        [Fact]
        public void ParserRejectsUnknownIdsShortBodiesAndRequests()
        {
            var manager = new C_MsgsManager();

            // An id with no parser returns null rather than throwing, while a short body and a
            // frame without the reply word both throw.
            Assert.Null(manager.ParseResponse(Reply(0x50, 1, "0100")));
            byte[] shortFrame = Reply(45, 1, "0100" + "010203");   // GET_MOTOR_HANDLE_INFO needs 6 bytes after cmd, err
            Assert.Throws<Exception>(() => manager.ParseResponse(shortFrame));
            byte[] request = new C_MsgsManager().GetSystemInfoMsg().MsgRequest();
            Assert.Throws<Exception>(() => manager.ParseResponse(request));
        }

        [Fact]
        public void Rc6MatchesThePublishedVector()
        {
            byte[] encrypted = RC6.Encrypt(new byte[16], new byte[16]);

            Assert.Equal("8FC3A53656B1F778C129DF4E9848A41E", Convert.ToHexString(encrypted, 0, 16));
            // Only the first 16 bytes are compared, so any longer output does not affect the
            // result.
            Assert.Equal(new byte[16], RC6.Decrypt(encrypted, new byte[16])[..16]);
        }

        [Fact]
        public void Mqtt0x82FrameComesBackOnlyWhenUntouched()
        {
            byte[] key = Convert.FromHexString("00112233445566778899AABBCCDDEEFF");
            byte[] frame = Convert.FromHexString("0001000000050012000000000000000701000102030405");
            byte[] sent = Rutine.Encrypt_0x82(frame, key);

            Assert.Equal(frame, Rutine.Decrypt_0x82(sent, key));
            // Flipping one bit makes Decrypt_0x82 return null rather than a changed frame.
            sent[3] ^= 1;
            Assert.Null(Rutine.Decrypt_0x82(sent, key));
        }
    }
}
