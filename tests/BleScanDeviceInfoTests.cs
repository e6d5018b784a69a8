/*
 * Checks that an address number is printed as six two-digit hex bytes, leading zeros kept.
 */
using DordaVia;

namespace DordaVia.Tests
{
    public class BleScanDeviceInfoTests
    {
        [Fact]
        public void AddressIsShownAsSixHexBytesKeepingLeadingZeros()
        {
            Assert.Equal("00:00:00:0A:0B:0C", BleScanDeviceInfo.FormatBluetoothAddress(0x0A0B0C));
        }
    }
}
