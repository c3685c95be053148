/*
 * Runs three whole-window flows against device processes on ports 80 to 82. One imports a chosen
 * file and checks the device's import state. One compares the window with the device and checks
 * the message that lists the differences. One writes a change, factory resets, and expects the
 * default brightness back.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace VFD_Setup.Tests
{
    // Import a file, compare the device with the window, factory reset.
    public class ImportCompareResetTests
    {
        [Fact]
        public void ChosenFileIsImportedIntoTheDevice()
        {
            using (StandIn device = new StandIn(2, 80))
            using (Window window = new Window("", 80))
            {
                File.WriteAllBytes("font.bin", new byte[] { 0x00, 0xAA, 0x55, 0xFF });
                window.File = Path.GetFullPath("font.bin");
                // The browse dialog is answered with font.bin, so the open button imports that
                // file.
                window.Click("browseButton");
                window.Click("openButton");
                Assert.Equal(new[] { "Import done" }, window.Messages);
                // The device records the imported bytes as hex: 00 AA 55 FF, all four bytes in
                // order.
                Assert.Equal("00AA55FF", device.State("import"));
            }
        }

        [Fact]
        public void CompareNamesWhatDiffersAndKeepsTheWindow()
        {
            using (new StandIn(0, 81))
            using (Window window = new Window("", 81))
            {
                window.Click("connectButton");
                window.Get<ComboBox>("SlotCombo").SelectedIndex = 0;
                window.Get<CheckBox>("FlagBox4").Checked = true;
                window.Click("scanButton");
                // Each differing control gets one line with its window value before the slash and
                // its device value after it.
                Assert.Equal("The device differs (window / device):\nSlotCombo: 25% / 100%\nFlagBox4: True / False\n".Replace("\n", System.Environment.NewLine), window.Messages[0]);
                Assert.Equal("25%", window.Text("SlotCombo"));
                Assert.True(window.Get<CheckBox>("FlagBox4").Checked);
            }
        }

        [Fact]
        public void FactoryResetBringsBackTheDefaults()
        {
            using (new StandIn(6, 82))
            using (Window window = new Window("", 82))
            {
                window.Click("connectButton");
                window.Get<ComboBox>("SlotCombo").SelectedIndex = 0;
                window.Click("writeButton");
                window.Click("resetButton");
                // After the reset, the window again shows the device default of 100%, not the 25%
                // written before.
                Assert.Equal("100%", window.Text("SlotCombo"));
            }
        }
    }
}
