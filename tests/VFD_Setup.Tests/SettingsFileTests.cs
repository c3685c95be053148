/*
 * Checks that saving and loading a .cfg file round-trips the window. It also checks that an empty
 * message line survives, and that a damaged file is reported. The round trip reads from a device,
 * changes controls, saves, clears them, and loads again. It then writes to the device, so the
 * loaded values are also checked at the device.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace VFD_Setup.Tests
{
    // Save the settings to a .cfg file and load them back.
    public class SettingsFileTests
    {
        [Theory]
        [InlineData(0, "OBD2: OBD2 Buttons:")]
        [InlineData(7, "OBD2: TCU Buttons:")]
        public void SavedFileLoadsBackTheSameWindow(int family, string section)
        {
            using (StandIn device = new StandIn(family, 60 + family))
            using (Window window = new Window("", 60 + family))
            {
                window.Click("connectButton");
                // Index 2 of SlotCombo is 75%, which the load below must bring back.
                window.Get<ComboBox>("SlotCombo").SelectedIndex = 2;
                window.Get<CheckBox>("FlagBox8").Checked = true;
                window.Get<CheckBox>("ChannelEnableTwo").Checked = true;
                window.Get<TextBox>("ChannelValueTwo").Text = "Milk 0.90";
                string line = window.Line("FirstDigitBoxes"), path = Path.GetFullPath("saved" + family + ".cfg");
                window.File = path;
                window.Click("saveButton");
                // Family 0 saves an OBD2 button section, and family 7 saves a TCU button section
                // instead.
                Assert.Contains(section, File.ReadAllText(path));

                window.Get<ComboBox>("SlotCombo").SelectedIndex = 0;
                window.Get<CheckBox>("FlagBox8").Checked = window.Get<CheckBox>("ChannelEnableTwo").Checked = false;
                window.Get<TextBox>("ChannelValueTwo").Text = window.Get<TextBox>("FirstDigitBox0").Text = "";
                window.File = path;
                window.Click("loadButton");
                Assert.Empty(window.Messages);
                Assert.Equal("75%", window.Text("SlotCombo"));
                if (family == 0) Assert.Equal(line, window.Line("FirstDigitBoxes"));
                // Only family 0 keeps FlagBox8 through the file, and only family 7 keeps the
                // second channel's enable and text.
                Assert.Equal(family == 0, window.Get<CheckBox>("FlagBox8").Checked);
                Assert.Equal(family == 7, window.Get<CheckBox>("ChannelEnableTwo").Checked);
                Assert.Equal(family == 7 ? "Milk 0.90" : "", window.Text("ChannelValueTwo"));

                window.Click("writeButton");
                // Writing after the load sends the loaded values. Family 0's flags state is 85FF.
                // Family 7's chan2 is the text Milk 0.90 in hex.
                Assert.Equal(family == 0 ? "85FF" : "4D696C6B20302E3930", device.State(family == 0 ? "flags" : "chan2"));
            }
        }

        [Fact]
        public void EmptyMessageLineLoadsBackEmpty()
        {
            using (Window window = new Window())
            {
                // Deleted first so the save writes a fresh file.
                File.Delete("emptyline.cfg");
                window.Get<TextBox>("HardwareNumEditedLbl").Text = "0042";
                window.File = Path.GetFullPath("emptyline.cfg");
                window.Click("saveButton");
                window.Get<TextBox>("HardwareNumEditedLbl").Text = "";
                window.File = Path.GetFullPath("emptyline.cfg");
                window.Click("loadButton");
                Assert.Empty(window.Messages);
                // PartNumEditedLbl was empty when saved and must stay empty, while
                // HardwareNumEditedLbl gets its 0042 back from the file.
                Assert.Equal("", window.Text("PartNumEditedLbl"));
                Assert.Equal("0042", window.Text("HardwareNumEditedLbl"));
            }
        }

        [Fact]
        public void DamagedFileSaysSettingsError()
        {
            using (Window window = new Window())
            {
                // The "x" stands where a number is expected, and the load reports only "Settings
                // Error!".
                File.WriteAllText("damaged.cfg", "0,MAX HP,x\nOBD2:a:b");
                window.File = Path.GetFullPath("damaged.cfg");
                window.Click("loadButton");
                Assert.Equal(new[] { "Settings Error!" }, window.Messages);
            }
        }
    }
}
