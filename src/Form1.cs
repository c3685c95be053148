/*
 * Holds the setup window's state and the actions beside the main write. These cover choosing a
 * model and its display rules, loading the fixed option lists, and moving message lines between
 * hex text, character boxes and edit boxes. The device actions are the OBD2 button write, file
 * import, settings compare and factory reset. WriteOBD2Buttons, ImportFileClick and
 * FactoryResetClick each open their own SerialConnection through OpenDevice and disconnect it
 * afterwards. SelectModeByName sets DigitWidth and UseAlternateEncoding, which RunWriteSequence
 * and RefreshDisplayInfo read, so changing the model changes how later lines are split and sent.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Commands;
using DeviceProtocol;
using Strings;
using TextCodec;

namespace VFD_Setup
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// These tables map a combo box's selected index to the byte RunWriteSequence puts in byte
        /// 4. Their order follows ModelCombo, RegionCombo, BankCombo, ChannelCombo and SlotCombo.
        /// </summary>
        private int[] ValueTableOne, ValueTableTwo, ValueTableThree, ValueTableFour, ValueTableFive;
        private string[] CaseOneItems, CaseTwoItems, ECUMarket_List, ECUModel_List, ECUProduction_List, ECUFormat_List;
        private bool ForceWrite, HadError, SkipFirstRow, UseAlternateEncoding, OBD2button, isAdvancedMode, isPanelOpen;
        /// <summary>
        /// DigitWidth is the number of characters per digit box: 2, or 4 for the models
        /// SelectModeByName marks. CodePage encodes channel texts for the write. ECUType is the
        /// branch read through getECU.
        /// </summary>
        private int DigitWidth = 2, CodePage = 437, ECUType;
        /// <summary>
        /// An empty ExtraData makes the write fill its data block with 120 zeros instead.
        /// </summary>
        private string ExtraData = "", scriptPath, lastPortNames;
        private string[] scriptLines, activeItems, portCodes, portIds, portNames, portEntries;
        private string[] defaultItems = { "9600", "19200", "38400", "57600", "115200" };
        private int[] bEnableCustomPXN = new int[8], bEnableCheckPXN = new int[8], FlagValues = new int[8], FlagModes = new int[8];

        public Form1(string mode)
        {
            InitializeComponent();
            // The order matters: index 4 is table entry 88, which RunWriteSequence checks by index
            // to choose its longer wait.
            ModeSelectCombo.Items.AddRange(new object[] { StringTable.Get(0), StringTable.Get(14), StringTable.Get(60), StringTable.Get(74),
                StringTable.Get(88), StringTable.Get(102), StringTable.Get(546), "SR20/VR38" });
            // ResetControls does not replace this list, so these three names become ChannelCombo's
            // items until a list is read from the device.
            setModel(new string[] { "Standard", "Katakana", "Decimal Page" });
            ResetControls(StringTable.Get(0));
            // Advanced mode is on only when the argument equals table string 384.
            isAdvancedMode = mode == StringTable.Get(384);
            RDmodeset();
        }

        private int getECU()
        {
            return ECUType;
        }

        private void ECUselected(int type)
        {
            ECUType = type;
        }

        // The OBD2 buttons and option flags: a device that reports 8B or 88 and a code in its model name.
        private bool HasOptionFlags()
        {
            return (txtDesignSpeed.Text == "8B" || txtDesignSpeed.Text == "88")
                && (ByteHelpers.GetFirstCode(GetECUEditedText.Text) != "" || ByteHelpers.GetSecondCode(GetECUEditedText.Text) != "");
        }

        private void setMarket(string[] items)
        {
            ECUMarket_List = items;
        }

        private string[] getMarket()
        {
            return ECUMarket_List;
        }

        private void setModel(string[] items)
        {
            ECUModel_List = items;
        }

        private string[] getModel()
        {
            return ECUModel_List;
        }

        private void ApplyCodeTable(string[] names)
        {
            setModel(names);
        }

        private string[] GetEncodingNames()
        {
            return getModel();
        }

        // Selects the model the name starts with, and sets the character width of its message lines.
        private void SelectModeByName(string name)
        {
            // Picks the longest model name that begins the given name. With items "AB" and "ABC"
            // and the name "ABCD", "ABC" wins. When nothing matches, the selection and settings
            // stay unchanged.
            int found = -1;
            for (int i = 0; i < ModeSelectCombo.Items.Count; i++)
            {
                string model = ModeSelectCombo.Items[i].ToString();
                if (name.StartsWith(model) && (found < 0 || model.Length > ModeSelectCombo.Items[found].ToString().Length)) found = i;
            }
            if (found < 0) return;
            ModeSelectCombo.SelectedIndex = found;
            string mode = ModeSelectCombo.Text;
            // Models 88 and 102 swap byte order when written. They, along with 14 and 546, use
            // 4-character boxes, while the rest use 2. Only models 60 and 74 show the channel
            // group.
            UseAlternateEncoding = mode == StringTable.Get(88) || mode == StringTable.Get(102);
            DigitWidth = UseAlternateEncoding || mode == StringTable.Get(14) || mode == StringTable.Get(546) ? 4 : 2;
            channelGroup.Visible = mode == StringTable.Get(60) || mode == StringTable.Get(74);
        }

        // Sets the window up for a model whose lists the program keeps; the code tables stay as read.
        private void ResetControls(string name)
        {
            SelectModeByName(name);
            // Every list except the model list is replaced with fixed entries.
            CaseOneItems = new string[] { "EPSON", "DSP800", "AEDEX", "UTC/S", "UTC/P", "CD5220" };
            CaseTwoItems = new string[] { "2x20" };
            setMarket(new string[] { "PC437 USA", "PC850 Multilingual", "PC852 Latin 2", "PC866 Cyrillic", "WPC1252", "Big5 (950)", "GB2312 (936)" });
            ECUProduction_List = new string[] { "25%", "50%", "75%", "100%" };
            ECUFormat_List = new string[] { "Off", "1 min", "5 min", "10 min", "15 min", "20 min", "25 min", "30 min", "35 min", "40 min", "45 min" };
            // The two arrays pair by position. Each box is refilled and its first entry selected.
            ComboBox[] lists = { ModelCombo, RegionCombo, BankCombo, ChannelCombo, SlotCombo, TimeoutCombo };
            string[][] items = { CaseOneItems, CaseTwoItems, getMarket(), getModel(), ECUProduction_List, ECUFormat_List };
            for (int i = 0; i < lists.Length; i++)
            {
                lists[i].Items.Clear();
                lists[i].Items.AddRange(items[i]);
                lists[i].SelectedIndex = 0;
            }
        }

        // Clears the message lines from the given character on, and the data read with them.
        private void ClearReferences(int first)
        {
            HexTextOne.Text = HexTextTwo.Text = ExtraData = "";
            // Indexes SecondDigitBoxes with FirstDigitBoxes' length, so both arrays must be the
            // same size. Passing 0 clears every box.
            for (int j = first; j < FirstDigitBoxes.Length; j++) FirstDigitBoxes[j].Text = SecondDigitBoxes[j].Text = "";
        }

        // A message line read (HexTextOne/Two) goes into its character boxes; the boxes go into the line's edit box.
        private void RefreshDisplayInfo(object sender, EventArgs e)
        {
            TextBox[] lines = { HexTextOne, HexTextTwo }, edited = { PartNumEditedLbl, HardwareNumEditedLbl };
            TextBox[][] boxes = { FirstDigitBoxes, SecondDigitBoxes };
            for (int l = 0; l < lines.Length; l++)
            {
                // A null sender refreshes both lines. With width 2, "414243" fills the boxes with
                // "41","42","43" and leaves the rest empty. A trailing partial chunk, as in
                // "41424", is dropped.
                if (sender == null || sender == lines[l])
                    for (int j = 0; j < boxes[l].Length; j++)
                        boxes[l][j].Text = lines[l].Text.Length < (j + 1) * DigitWidth ? "" : lines[l].Text.Substring(j * DigitWidth, DigitWidth);
                // Typing in any box rebuilds only that line's edit box by joining its boxes in
                // order.
                if (sender == null || Array.IndexOf(boxes[l], sender) >= 0)
                    edited[l].Text = string.Concat(Array.ConvertAll(boxes[l], box => box.Text));
            }
        }

        private void PartNumMask_Leave(object sender, EventArgs e)
        {
            // Copies the edited line back into HexTextOne, the text RefreshDisplayInfo splits into
            // boxes.
            HexTextOne.Text = PartNumEditedLbl.Text;
        }

        private void HardwareMask_Leave(object sender, EventArgs e)
        {
            HexTextTwo.Text = HardwareNumEditedLbl.Text;
        }

        // Each channel's check box carries its text.
        private void RefreshChannelNames(object sender, EventArgs e)
        {
            CheckBox[] checks = { ChannelEnableOne, ChannelEnableTwo, ChannelEnableThree, ChannelEnableFour };
            TextBox[] texts = { ChannelValueOne, ChannelValueTwo, ChannelValueThree, ChannelValueFour };
            for (int i = 0; i < checks.Length; i++) checks[i].Text = texts[i].Text;
        }

        private void ShowPortDetails(string entry)
        {
            int i = ProfileCombo.SelectedIndex;
            // The first four characters of the port code are shown as the VID and the rest as the
            // PID. portIds and portCodes must be parallel to ProfileCombo's items.
            portLabel.Text = portIds[i] + " VID_" + portCodes[i].Substring(0, 4) + " PID_" + portCodes[i].Substring(4) + "  " + entry.TrimEnd('\a');
        }

        private SerialConnection OpenDevice()
        {
            SerialConnection dev = new SerialConnection();
            dev.Connect(ByteHelpers.ParseNumber(ProfileCombo.Text), ByteHelpers.ParseNumber(TargetCombo.Text));
            return dev;
        }

        // Writes the OBD2 buttons: label command, enabled byte, text up to A1A1.
        private void WriteOBD2Buttons(object sender, EventArgs e)
        {
            byte[][] labels = { CommandBytes.LabelCmd0, CommandBytes.LabelCmd1, CommandBytes.LabelCmd2, CommandBytes.LabelCmd3, CommandBytes.LabelCmd5 };
            CheckBox[] checks = { EnableCheckTwo, EnableCheckThree, EnableCheckFour, EnableCheckFive, ExtraOptionCheck };
            TextBox[] texts = { txtDesignSpeed, txtDesignRPM, txtDesignEthanol, GetECUEditedText, txtDesignExtra };
            SerialConnection dev = OpenDevice();
            try
            {
                for (int i = 0; i < labels.Length; i++)
                {
                    dev.SendData(labels[i], false);
                    dev.SendData(new byte[] { (byte)(checks[i].Checked ? 1 : 0) }, false);
                    if (!dev.SendAndExpectAcks(Encoding.GetEncoding(28591).GetBytes(texts[i].Text + "\u00A1\u00A1"), 170, 1)) throw new Exception();
                }
            }
            finally
            {
                dev.Disconnect();
            }
        }

        private void PickFileButtonClick(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Import Files|*" + StringTable.Get(232) + ";*" + StringTable.Get(244);
            ofd.Title = "Pick file to import";
            if (ofd.ShowDialog() == DialogResult.OK) filePathTextBox.Text = ofd.FileName;
        }

        // Sends the chosen file: image command, its length (4 bytes), its bytes; the device acknowledges.
        private void ImportFileClick(object sender, EventArgs e)
        {
            SerialConnection dev = OpenDevice();
            try
            {
                byte[] data = File.ReadAllBytes(filePathTextBox.Text);
                dev.SendData(CommandBytes.ImageCmd, false);
                // The length goes as the 4 bytes of an int in the machine's byte order, before the
                // file data itself.
                dev.SendData(BitConverter.GetBytes(data.Length), false);
                if (!dev.SendAndExpectAcks(data, 170, 1)) throw new Exception();
                // Called with a null sender, only failures produce a message.
                if (sender != null) MessageBox.Show("Import done");
            }
            catch
            {
                HadError = true;
                MessageBox.Show("Import failed");
            }
            finally
            {
                dev.Disconnect();
            }
        }

        // Reads the device and tells what differs from the window, then shows the window's values again.
        private void CompareSettingsClick(object sender, EventArgs e)
        {
            Control[] shown = { ModelCombo, RegionCombo, BankCombo, ChannelCombo, SlotCombo, TimeoutCombo, BitOneCheck, BitTwoCheck,
                PartNumEditedLbl, HardwareNumEditedLbl, ChannelEnableOne, ChannelEnableTwo, ChannelEnableThree, ChannelEnableFour,
                ChannelValueOne, ChannelValueTwo, ChannelValueThree, ChannelValueFour, FlagBoxOne, FlagBoxTwo, FlagBoxThree, FlagBoxFour,
                FlagBoxFive, FlagBoxSix, FlagBoxSeven, FlagBoxEight, txtDesignSpeed, txtDesignRPM, txtDesignEthanol, GetECUEditedText };
            // Captures the window's values first, because LoadDeviceSettings overwrites the same
            // controls with the device's values.
            string[] window = Array.ConvertAll(shown, SettingText);
            // HadError is reset so that only a failure during this load suppresses the result
            // message.
            HadError = false;
            LoadDeviceSettings(null, null);
            string differs = "";
            for (int i = 0; i < shown.Length; i++)
            {
                if (SettingText(shown[i]) != window[i]) differs += shown[i].Name + ": " + window[i] + " / " + SettingText(shown[i]) + Environment.NewLine;
                // Restores each control. Check boxes come back from their bool.TrueString text.
                if (shown[i] is CheckBox) ((CheckBox)shown[i]).Checked = window[i] == bool.TrueString;
                else shown[i].Text = window[i];
            }
            // Pushes the restored edit boxes back into the hex lines.
            PartNumMask_Leave(null, null);
            HardwareMask_Leave(null, null);
            if (!HadError) MessageBox.Show(differs == "" ? "The device holds the settings shown." : "The device differs (window / device):" + Environment.NewLine + differs);
        }

        private static string SettingText(Control control)
        {
            CheckBox check = control as CheckBox;
            return check != null ? check.Checked.ToString() : control.Text;
        }

        // Sends the factory reset (LabelInitCmd), then reads the defaults back.
        private void FactoryResetClick(object sender, EventArgs e)
        {
            SerialConnection dev = OpenDevice();
            // The device is disconnected before LoadDeviceSettings runs, so the port is free for
            // it to open.
            bool done = dev.SendAndExpectAcks(CommandBytes.LabelInitCmd, 170, 1);
            dev.Disconnect();
            if (done) LoadDeviceSettings(null, null);
            else
            {
                HadError = true;
                MessageBox.Show(StringTable.Get(414));
            }
        }

        private void Form1Close(object sender, EventArgs e)
        {
            Close();
        }
    }
}
