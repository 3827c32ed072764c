using System;
using Xunit;
using XF_BrileRix.Common;

namespace XF_BrileRix.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void Rc6MatchesThePublishedVector()
        {
            byte[] encrypted = RC6.Encrypt(new byte[16], new byte[16]);

            Assert.Equal("8FC3A53656B1F778C129DF4E9848A41E", Convert.ToHexString(encrypted, 0, 16));
            Assert.Equal(new byte[16], RC6.Decrypt(encrypted, new byte[16])[..16]);
        }

        [Fact]
        public void Mqtt0x82FrameComesBackOnlyWhenUntouched()
        {
            byte[] key = Convert.FromHexString("00112233445566778899AABBCCDDEEFF");
            byte[] frame = Convert.FromHexString("0001000000050012000000000000000701000102030405");
            byte[] sent = Rutine.Encrypt_0x82(frame, key);

            Assert.Equal(frame, Rutine.Decrypt_0x82(sent, key));
            sent[3] ^= 1;
            Assert.Null(Rutine.Decrypt_0x82(sent, key));
        }
    }
}
