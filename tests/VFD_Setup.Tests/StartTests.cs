/*
 * Checks how the window starts, with and without the RD argument: title, RD-only controls, and
 * keyboard shortcuts. It also covers closing, the options panel moving when flags show, and the
 * code page a channel takes. Press calls OnKeyDown through reflection, so shortcuts run without a
 * real keyboard.
 */
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace VFD_Setup.Tests
{
    // Start (and RD mode), the options panel, the code page, close.
    public class StartTests
    {
        private static void Press(Window window, Keys keys)
        {
            // OnKeyDown is protected on Control, so the key is delivered through reflection.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window.Form, new object[] { new KeyEventArgs(keys) });
        }

        [Fact]
        public void PlainStartHidesTheRdControlsAndShortcuts()
        {
            using (Window window = new Window())
            {
                Assert.Equal("VFD Setup", window.Form.Text);
                Assert.False(window.Form.MainMenuStrip.Visible || window.Get<ComboBox>("ModeSelectCombo").Visible || window.Get<Button>("applyButton").Visible);
                Assert.Equal(5, window.Get<ComboBox>("TargetCombo").Items.Count);
                // Ctrl+Q must not close the window when the program was started without RD.
                Press(window, Keys.Control | Keys.Q);
                Assert.False(window.Form.IsDisposed);
            }
        }

        [Fact]
        public void RdStartShowsTheRdControlsAndItsShortcutsWork()
        {
            using (Window window = new Window("RD"))
            {
                Assert.Equal("VFD Setup [RD Mode]", window.Form.Text);
                Assert.True(window.Form.MainMenuStrip.Visible && window.Get<ComboBox>("ModeSelectCombo").Visible && window.Get<Button>("applyButton").Visible);
                Press(window, Keys.Control | Keys.S);
                Assert.True(window.Form.Visible);
                // In RD mode, Ctrl+W closes and disposes the window.
                Press(window, Keys.Control | Keys.W);
                Assert.True(window.Form.IsDisposed);
            }
        }

        [Fact]
        public void ExitButtonClosesTheWindow()
        {
            using (Window window = new Window())
            {
                window.Click("stopButton");
                Assert.True(window.Form.IsDisposed);
            }
        }

        [Fact]
        public void OptionsPanelSlidesInWhenTheFlagsShow()
        {
            using (new StandIn(0, 90))
            using (Window window = new Window("", 90))
            {
                GroupBox options = window.Get<GroupBox>("OptionsGroup");
                int x = options.Left;
                window.Click("connectButton");
                // The panel moves over time, so the test waits until it sits 75 pixels left of
                // where it started.
                window.Until(() => options.Left == x - 75);
                Assert.True(options.Visible);
            }
        }

        [Fact]
        public void DecimalPageTakesTheCodePageOfTheCharacterSet()
        {
            using (StandIn device = new StandIn(7, 91))
            using (Window window = new Window("RD", 91))
            {
                window.Click("connectButton");
                window.Get<ComboBox>("BankCombo").SelectedIndex = 1;
                window.Get<ComboBox>("ChannelCombo").SelectedItem = "Decimal Page";
                // Choosing Decimal Page on bank 1 fills the code page box with 850, the code page
                // of the device's character set.
                Assert.Equal("850", window.Text("customTextBox"));
                window.Get<TextBox>("ChannelValueThree").Text = "Ç 1.00";
                window.Click("writeButton");
                // Code page 850 writes Ç as the single byte 0x80, followed by the plain bytes of "
                // 1.00".
                Assert.Equal("80" + "20312E3030", device.State("chan3"));
                window.Get<TextBox>("ChannelValueThree").Text = "";
                window.Click("connectButton");
                // Reading again decodes 0x80 with the same code page, so the text comes back
                // unchanged.
                Assert.Equal("Ç 1.00", window.Text("ChannelValueThree"));
            }
        }
    }
}
