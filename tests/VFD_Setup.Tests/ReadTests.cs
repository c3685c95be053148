using Xunit;

namespace VFD_Setup.Tests
{
    public class ReadTests
    {
        [Theory]
        [InlineData(0, "Device ID: 100200")]
        [InlineData(4, "Device ID: 657300")]
        public void ReadFillsTheWindowFromTheDevice(int family, string status)
        {
            using (new StandIn(family, 20 + family))
            using (Window window = new Window("", 20 + family))
            {
                window.Click("connectButton");
                Assert.Equal(status, window.Text("statusLabel"));
                Assert.Empty(window.Messages);
            }
        }
    }
}
