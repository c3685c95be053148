/*
 * Tests drive a Window against a StandIn that shares its number: connect, edit controls, click
 * write, then check the messages shown, the StandIn's stored state, or what a later connect reads
 * back. Edited fields are cleared before reconnecting, so matching values can only have come from
 * the device. The last test covers a write with nothing listening and a write whose replies never
 * acknowledge it.
 */
using System.Diagnostics;
using System.Windows.Forms;
using Xunit;

namespace VFD_Setup.Tests
{
    // Write the window's settings to the device.
    public class WriteTests
    {
        [Theory]
        [InlineData(0, "If COM port is closed after writing, click \"Load\" will re-select the right port automatically")]
        [InlineData(1, "寫入成功")]
        [InlineData(2, "寫入成功")]
        [InlineData(3, "寫入成功")]
        [InlineData(4, "寫入成功")]
        [InlineData(5, "寫入成功")]
        [InlineData(6, "寫入成功")]
        [InlineData(7, "寫入成功")]
        [InlineData(8, "寫入成功")]
        public void WrittenSettingsComeBackOnTheNextRead(int family, string success)
        {
            using (new StandIn(family, 40 + family))
            using (Window window = new Window("", 40 + family))
            {
                window.Click("connectButton");
                window.Get<ComboBox>("SlotCombo").SelectedIndex = 1;
                window.Get<TextBox>("FirstDigitBox1").Text = window.Text("FirstDigitBox0");
                // Only family 7 is expected to read back the new channel text; every other family
                // should return the value shown before the edit.
                string channel = family == 7 ? "Milk 0.90" : window.Text("ChannelValueTwo");
                window.Get<TextBox>("ChannelValueTwo").Text = "Milk 0.90";
                // Captured after the edits but before writing, so it is the text the reread must
                // reproduce.
                string line = window.Line("FirstDigitBoxes");
                window.Click("writeButton");
                Assert.Equal(new[] { success }, window.Messages);
                window.Get<ComboBox>("SlotCombo").SelectedIndex = 0;
                // Blanking the edited fields and resetting the slot means the asserts below fail
                // unless the reconnect fills them from the device.
                window.Get<TextBox>("FirstDigitBox1").Text = window.Get<TextBox>("ChannelValueTwo").Text = "";
                window.Click("connectButton");
                Assert.Equal(1, window.Get<ComboBox>("SlotCombo").SelectedIndex);
                Assert.Equal(line, window.Line("FirstDigitBoxes"));
                Assert.Equal(channel, window.Text("ChannelValueTwo"));
            }
        }

        [Fact]
        public void OptionFlagsAndCheckedButtonsAreWritten()
        {
            using (StandIn device = new StandIn(0, 50))
            using (Window window = new Window("", 50))
            {
                window.Click("connectButton");
                window.Get<CheckBox>("FlagBox2").Checked = true;
                window.Get<CheckBox>("EnableCheckThree").Checked = true;
                window.Click("writeButton");
                // The StandIn records exactly what was written, so these asserts compare raw state
                // strings rather than reading them back through the window.
                Assert.Equal("07FF", device.State("flags"));
                Assert.Equal("01" + "3030", device.State("button1"));
                Assert.Equal("00" + "3842", device.State("button0"));
            }
        }

        [Fact]
        public void WriteWithoutDeviceOrAckEndsInAMessageAndAnEnabledWindow()
        {
            Window window;
            // The StandIn is disposed before any click, so the first write finds no device.
            using (new StandIn(1, 51)) window = new Window("", 51);
            using (window)
            {
                window.Click("writeButton");
                Assert.Equal(new[] { "Connection failed" }, window.Messages);
                System.IO.File.WriteAllBytes("one.bin", new byte[] { 1 });
                // This process reads one byte at a time and answers each with the contents of
                // one.bin, so no reply is a valid acknowledgement and the write runs until it
                // times out.
                using (Process noAck = StandIn.Fake(51, "while head -c1 >/dev/null; do cat one.bin; done"))
                {
                    window.Click("writeButton");
                    noAck.Kill();
                }
                Assert.Equal("連線逾時,請重新選擇COM port", window.Messages[1]);
                Assert.True(window.Get<Button>("writeButton").Enabled);
            }
        }
    }
}
