using System.Globalization;
using Xunit;
using XF_BrileRix.Common;

namespace XF_BrileRix.Tests
{
    public class ConvertersTests
    {
        [Fact]
        public void InverseBoolTurnsTheValueBothWays()
        {
            var converter = new InverseBool();
            Assert.Equal(false, converter.Convert(true, typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.Equal(true, converter.ConvertBack(false, typeof(bool), null, CultureInfo.InvariantCulture));
        }
    }
}
