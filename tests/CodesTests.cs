using System.Collections;
using DeviceSDK;
using DeviceSDK.Miscellaneous;
using Xunit;

namespace DeviceSDK.Tests
{
    public class CodesTests
    {
        [Fact]
        public void DesKeyEncryptsAndDecryptsTheFips46Vector()
        {
            DesKey oKey = new DesKey(Assistant.HexToBytes("133457799BBCDFF1"));
            Assert.Equal("85E813540F0AB405", Assistant.ToHexString(oKey.Encrypt(Assistant.HexToBytes("0123456789ABCDEF")), 0, 8));
            Assert.Equal("0123456789ABCDEF", Assistant.ToHexString(oKey.Decrypt(Assistant.HexToBytes("85E813540F0AB405")), 0, 8));
        }
    }
}
