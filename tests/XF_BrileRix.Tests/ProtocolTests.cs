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
    }
}
