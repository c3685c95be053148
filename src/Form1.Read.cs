/*
 * Reads a connected device's current settings over a serial link and loads them into the form's
 * text boxes, combo boxes and check boxes. LoadDeviceSettings first disables the form and
 * identifies the device with IdentifyECU. It then opens a SerialConnection from the profile and
 * target combos, sends an init sequence, and branches on getECU() to a read routine. Each routine
 * sends its own commands and maps reply bytes onto controls, refilling shared fields such as
 * ValueTableOne to ValueTableFive, FlagValues, FlagModes, CaseTwoItems and ExtraData. The finally
 * block pads the digit boxes, disconnects and re-enables the form on every exit path, including
 * the early return.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Management;
using Microsoft.Win32;
using Commands;
using DeviceProtocol;

namespace VFD_Setup
{
    public partial class Form1 : Form
    {
        private void LoadDeviceSettings(object sender, EventArgs e)
        {
            #region Variable Definitions
            // Positions matter: the loop at 63 pairs request i with box i, so index 5 (CodeBox)
            // receives the reply to GsIdType4, and indices 10 and 11 are HexTextOne and
            // HexTextTwo.
            TextBox[] t = { InfoBoxOne, InfoBoxTwo, InfoBoxThree, InfoBoxFour, InfoBoxFive, CodeBox, InfoBoxSeven, InfoBoxEight, InfoBoxNine, InfoBoxTen, HexTextOne, HexTextTwo };
            // Order is ModelCombo 0, RegionCombo 1, BankCombo 2, ChannelCombo 3, SlotCombo 4.
            ComboBox[] c = { ModelCombo, RegionCombo, BankCombo, ChannelCombo, SlotCombo };
            // Indices 0 to 7 line up with the boxes in t, 8 to 12 are the list commands, and 13
            // (GsExtSubType1) has its byte 4 rewritten per slot before each send.
            byte[][] no_data_req = new byte[][] { CommandBytes.GsIdType1, CommandBytes.GsIdType2,
                    CommandBytes.GsIdType3, CommandBytes.GsIdType5, CommandBytes.GsIdType18,
                    CommandBytes.GsIdType4, CommandBytes.GsIdType66, CommandBytes.GsIdType68,
                    CommandBytes.GsExtType1, CommandBytes.GsExtType2, CommandBytes.GsExtType3,
                    CommandBytes.GsExtType4, CommandBytes.GsExtType5, CommandBytes.GsExtSubType1 };
            // Created outside the try so the finally block can always call Disconnect on it.
            SerialConnection Dev = new SerialConnection();
            #endregion
            try
            {
                // OptionsGroup stays hidden unless the option-flag read below returns more than
                // two bytes.
                OptionsGroup.Visible = ForceWrite = false;
                AllEnabled(false);
                statusLabel.Text = "";

                // On -1 the handler returns; the finally block still runs and re-enables the
                // controls.
                if (IdentifyECU(true) == -1)
                {
                    MessageBox.Show(Strings.StringTable.Get(414));
                    return;
                }
                // The channel id is the text before the first space, e.g. "3 abc" gives "3"; with
                // no space IndexOf returns -1, Substring throws and the catch block reports the
                // error.
                string ch_id = ProfileCombo.Text.Substring(0, ProfileCombo.Text.IndexOf(' '));
                Dev.Connect(TextCodec.ByteHelpers.ParseNumber(ch_id), TextCodec.ByteHelpers.ParseNumber(TargetCombo.Text));
                // Clearing first keeps stale bytes from being read as the reply to the first
                // request.
                Dev.ClearInputBuffer();
                Dev.SendData(CommandBytes.InitCmd, false);
                Dev.SendData(TextCodec.ByteHelpers.ToBytes("".PadRight(40).Replace(Strings.StringTable.Get(486), Strings.StringTable.Get(492))), false);
                // Gives the device time to settle before getECU() is queried and the
                // branch-specific commands go out.
                Thread.Sleep(200);
                if (getECU() == 0)
                {
                    if (advancedButton.Visible)
                    {
                        // In these three modes only three identity values are read, and
                        // InfoBoxEight gets the GsExtType12 reply instead of GsIdType68.
                        if (ModeSelectCombo.SelectedItem.ToString() == Strings.StringTable.Get(88) || ModeSelectCombo.SelectedItem.ToString() == Strings.StringTable.Get(102) || ModeSelectCombo.SelectedItem.ToString() == Strings.StringTable.Get(60))
                        {
                            Dev.SendData(no_data_req[4], false);
                            Dev.WaitForBytes(1, 500);
                            t[4].Text = TextCodec.ByteHelpers.BytesToText(Dev.ReadAvailable(0, 999), false, 0);
                            Dev.SendData(no_data_req[6], false);
                            Dev.WaitForBytes(1, 500);
                            t[6].Text = TextCodec.ByteHelpers.BytesToText(Dev.ReadAvailable(0, 999), false, 0);
                            Dev.SendData(CommandBytes.GsExtType12, false);
                            Dev.WaitForBytes(1, 500);
                            t[7].Text = TextCodec.ByteHelpers.BytesToText(Dev.ReadAvailable(0, 999), false, 0);
                        }
                        else
                        {
                            // Sends requests 3 to 7 and fills InfoBoxFour, InfoBoxFive, CodeBox,
                            // InfoBoxSeven and InfoBoxEight in that order.
                            for (int i = 3; i < 8; i++)
                            {
                                Dev.SendData(no_data_req[i], false);
                                Dev.WaitForBytes(1, 500);
                                t[i].Text = TextCodec.ByteHelpers.BytesToText(Dev.ReadAvailable(0, 999), false, 0);
                            }
                        }
                    }
                    // Cleared first so a throw in any later ReadAndPopulateList leaves the
                    // remaining tables null rather than holding a previous device's values.
                    ValueTableOne = ValueTableTwo = ValueTableThree = ValueTableFour = ValueTableFive = null;

                    ValueTableOne = ReadAndPopulateList(Dev, CommandBytes.GsExtType1, c[0], 11, Strings.StringTable.Get(354));
                    // RegionCombo is filled with 0 where every other list uses 11, and its text is
                    // parsed at 92.
                    ValueTableTwo = ReadAndPopulateList(Dev, CommandBytes.GsExtType2, c[1], 0, Strings.StringTable.Get(500));

                    ValueTableThree = ReadAndPopulateList(Dev, CommandBytes.GsExtType3, c[2], 11, Strings.StringTable.Get(354));
                    ValueTableFour = ReadAndPopulateList(Dev, CommandBytes.GsExtType4, c[3], 11, Strings.StringTable.Get(354));
                    ValueTableFive = ReadAndPopulateList(Dev, CommandBytes.GsExtType5, c[4], 11, Strings.StringTable.Get(354));

                    Dev.SendData(CommandBytes.GsExtType8, false);
                    byte[] a = Dev.ReadAvailable(170, 999);
                    // Little-endian 16-bit value from bytes 1 and 2, e.g. a[1]=0x2C, a[2]=0x01
                    // gives 300.
                    int temp = a[2] * 256 + a[1];
                    // Zero, or a zero first byte, selects entry 0, and 0x3C (60) selects entry 1.
                    // Values from 1 to 2700 map by integer division: 300 gives 300/300+1 = 2, 599
                    // also gives 2, and 2700 gives 10. Anything above 2700 leaves the selection as
                    // it was.
                    if (temp == 0 || a[0] == 0) TimeoutCombo.SelectedIndex = 0;
                    else if (temp == 0x3C) TimeoutCombo.SelectedIndex = 1;
                    else if (temp <= 2700)
                    {
                        temp = temp / 300 + 1;
                        TimeoutCombo.SelectedIndex = temp;
                    }


                    // Count is the number before the first X, in either case, in RegionCombo's
                    // text, e.g. "2x..." gives 2. Text without X makes Substring throw, and the
                    // catch handles it.
                    int iscan = Convert.ToInt32(c[1].Text.Substring(0, c[1].Text.ToUpper().IndexOf('X')));
                    CheckBox[] send = { BitOneCheck, BitTwoCheck };
                    // Capped at 2 because there are only two check boxes and two hex boxes to
                    // fill.
                    for (int j = 0; j < iscan && j < 2; j++)
                    {
                        no_data_req[13][4] = (byte)(j + 1);
                        Dev.SendData(no_data_req[13], false);
                        byte[] hex = Dev.ReadAvailable(170, 999);
                        // An empty reply stops the loop, so later slots keep whatever text they
                        // had.
                        if (hex.Length < 1)
                        {
                            break;
                        }
                        else
                        {
                            send[j].Checked = hex[1] > 0;
                            string hexOut = BitConverter.ToString(hex).Replace(Strings.StringTable.Get(506), "");
                            // Length is the last marker position less DigitWidth when the marker
                            // is found past position 0, otherwise Length-6. With no marker,
                            // IndexOf gives -1, so the start is 3: a 40-character string yields
                            // Substring(3, 34), ending at 37.
                            int hexn = hexOut.LastIndexOf(Strings.StringTable.Get(512)) > 0 ? hexOut.LastIndexOf(Strings.StringTable.Get(512)) - DigitWidth : hexOut.Length - 6;
                            // Padded with '0' to 160 characters so a short reply still fills the
                            // box to a fixed width.
                            string str = hexOut.Substring(hexOut.IndexOf(Strings.StringTable.Get(512)) + 4, hexn).PadRight(160, '0');
                            str = UseAlternateEncoding ? TextCodec.ByteHelpers.SwapHighLowBytes(str) : str;
                            t[10 + j].Text = str;
                        }
                    }
                    // Runs after all lists and boxes are filled, so derived displays use the new
                    // values.
                    RefreshDisplayInfo(null, null);
                    RefreshChannelNames(null, null);
                    CheckBox[] r = { FlagBoxOne, FlagBoxTwo, FlagBoxThree, FlagBoxFour, FlagBoxFive, FlagBoxSix, FlagBoxSeven, FlagBoxEight };
                    if (HasOptionFlags())
                    {
                        Dev.SendData(TextCodec.ByteHelpers.ToBytes(Strings.StringTable.Get(520)), false);
                        byte[] data = Dev.ReadAvailable(0, 999);
                        if (data.Length > 2)
                        {
                            if (!OptionsGroup.Visible)
                                OptionsGroup.Visible = true;
                            // Bit masks for positions 0 to 7. Byte 0 gives each flag's value and
                            // byte 1 its mode, e.g. data[0]=0x05 checks flags 0 and 2.
                            byte[] mod = { 1, 2, 4, 8, 16, 32, 64, 128 };
                            for (int i = 0; i < FlagValues.Length; i++)
                            {
                                FlagValues[i] = (data[0] & mod[i]) > 0 ? 1 : 0;
                                FlagModes[i] = (data[1] & mod[i]) > 0 ? 1 : 0;
                                r[i].Checked = FlagValues[i] == 1;
                                // A cleared mode bit paints the box red.
                                r[i].BackColor = FlagModes[i] == 1 ? SystemColors.Control : Color.Red;
                            }
                        }
                    }
                    else
                    {
                        // Without option flags every flag is zeroed and its box unchecked and
                        // disabled.
                        for (int i = 0; i < FlagValues.Length; i++)
                        {
                            FlagValues[i] = FlagModes[i] = 0;
                            r[i].Checked = false;
                            r[i].Enabled = false;
                        }
                    }
                }
                else if (getECU() == 8)
                {
                    ResetControls(Strings.StringTable.Get(60));

                    ClearReferences(0);
                    // ReadCodeTable fills ValueTableFour through the ref argument, and its result
                    // is applied before ChannelCombo is refilled with encoding names.
                    ApplyCodeTable(TextCodec.ByteHelpers.ReadCodeTable(Dev, ref ValueTableFour));
                    ChannelCombo.Items.Clear();
                    ChannelCombo.Items.AddRange(GetEncodingNames());

                    Dev.SendData(CommandBytes.PrintModeCmd, false);
                    // The reply is comma-separated text, and ValueTableTwo becomes the identity
                    // map 0 to n-1 over those items.
                    CaseTwoItems = TextCodec.ByteHelpers.BytesToText(Dev.ReadAvailable(0, 999), false, 0).Split(',');
                    ValueTableTwo = new int[CaseTwoItems.Length];
                    for (int i = 0; i < ValueTableTwo.Length; i++) ValueTableTwo[i] = i;
                    RegionCombo.Items.Clear();
                    RegionCombo.Items.AddRange(CaseTwoItems);

                    Dev.SendData(CommandBytes.PaddedMultiFeedCmd, false);
                    byte[] data = Dev.ReadAvailable(170, 999);
                    // Bytes 11 and 13 to 16 are ASCII characters; subtracting '0' turns '3' into
                    // index 3.
                    c[0].SelectedIndex = data[11] - '0';
                    c[1].SelectedIndex = data[13] - '0';
                    c[2].SelectedIndex = data[14] - '0';
                    // Letters above 64 map past the digits: 'a' (97) gives 97-97+16 = 16, 'b'
                    // gives 17.
                    c[3].SelectedIndex = data[15] > 64 ? data[15] - 97 + 16 : data[15] - '0';
                    c[4].SelectedIndex = data[16] - '0';
                    byte[] hex = new byte[] { 0x00, 0x00, 0x1C, 0xDD, 0x00, 0xB0, 0 };
                    int iscan = 4;
                    TextBox[] two = { ChannelValueOne, ChannelValueTwo, ChannelValueThree, ChannelValueFour };
                    for (int j = 0; j < iscan; j++)
                    {
                        // Byte 5 steps by 16 per channel: 0xB0, 0xC0, 0xD0, 0xE0 for j = 0 to 3.
                        hex[5] = (byte)(0xB0 + (16 * (j)));
                        Dev.SendData(hex, false);
                        byte[] hexOut = Dev.ReadExact(256, 500);
                        if (hexOut.Length < 1)
                        {
                            break;
                        }
                        else
                        {

                            // 256 bytes decode as up to 128 big-endian UTF-16 characters, with
                            // table entry 540 removed.
                            two[j].Text = (Encoding.BigEndianUnicode.GetString(hexOut)).Replace(Strings.StringTable.Get(540), "");
                        }
                    }


                }
                else if (getECU() == 7)
                {
                    ResetControls(Strings.StringTable.Get(74));
                    if (MainTabs.SelectedIndex > 0)
                        MainTabs.SelectedIndex = 0;
                    if (advancedButton.Visible)
                    {
                        // Runs once, for j = 6, so only InfoBoxSeven is refreshed from GsIdType66.
                        for (int j = 6; j < 7; j++)
                        {
                            Dev.SendData(no_data_req[j], false);
                            Dev.WaitForBytes(1, 500);
                            t[j].Text = TextCodec.ByteHelpers.BytesToText(Dev.ReadAvailable(0, 999), false, 0);
                        }
                    }

                    ValueTableOne = ReadAndPopulateList(Dev, CommandBytes.GsExtType1, c[0], 11, Strings.StringTable.Get(354));
                    ValueTableTwo = ReadAndPopulateList(Dev, CommandBytes.GsExtType2, c[1], 0, Strings.StringTable.Get(500));

                    ValueTableThree = ReadAndPopulateList(Dev, CommandBytes.GsExtType3, c[2], 11, Strings.StringTable.Get(354));
                    ValueTableFour = ReadAndPopulateList(Dev, CommandBytes.GsExtType4, c[3], 11, Strings.StringTable.Get(354));
                    ValueTableFive = ReadAndPopulateList(Dev, CommandBytes.GsExtType5, c[4], 11, Strings.StringTable.Get(354));

                    int iscan = 4;
                    CheckBox[] send = { ChannelEnableOne, ChannelEnableTwo, ChannelEnableThree, ChannelEnableFour };
                    TextBox[] two = { ChannelValueOne, ChannelValueTwo, ChannelValueThree, ChannelValueFour };
                    for (int j = 0; j < iscan; j++)
                    {
                        no_data_req[13][4] = (byte)(j + 1);
                        Dev.SendData(no_data_req[13], false);
                        byte[] hex = Dev.ReadAvailable(170, 999);
                        if (hex.Length < 1)
                        {
                            break;
                        }
                        else
                        {
                            // The enable state is taken from byte 1 before bytes 0 and 1 are
                            // zeroed, so the header does not appear in the decoded name.
                            send[j].Checked = hex[1] > 0;
                            hex[0] = hex[1] = 0;
                            two[j].Text = (Encoding.GetEncoding(CodePage).GetString(hex)).Replace(Strings.StringTable.Get(540), "");
                        }
                    }
                }
                else
                {
                    // Types 2, 4 and 5 load the code table into ValueTableFour before their own
                    // reads, and branch 4 searches that table at 259.
                    if (getECU() == 2 || getECU() == 4 || getECU() == 5)
                    {
                        ClearReferences(0);
                        BankCombo.Items.Clear();
                        ApplyCodeTable(TextCodec.ByteHelpers.ReadCodeTable(Dev, ref ValueTableFour));
                        ChannelCombo.Items.Clear();
                        ChannelCombo.Items.AddRange(GetEncodingNames());
                    }

                    // Declared here because branch 5 and the final branch both fill it.
                    byte[] data = null;
                    if (getECU() == 4)
                    {
                        ResetControls(Strings.StringTable.Get(546));
                        ClearReferences(0);

                        Dev.SendData(TextCodec.ByteHelpers.ToBytes(Strings.StringTable.Get(560)), false);
                        Dev.SendData(CommandBytes.MultiFeedCmd, false);
                        byte[] out_data = new byte[116];
                        // Only a full 116-byte reply within 5000 ms is accepted; anything shorter
                        // throws and reaches the generic error message.
                        if (Dev.TryReadBytes(ref out_data, out_data.Length, 5000) > 115)
                        {
                            Dev.SendData(TextCodec.ByteHelpers.ToBytes(Strings.StringTable.Get(512)), false);
                            // Byte 11 equal to 0x33 selects model 0; any other value selects 1.
                            ModelCombo.SelectedIndex = out_data[11] == 0x33 ? 0 : 1;
                        }

                        else throw new Exception(Strings.StringTable.Get(572));


                        // The first table entry equal to byte 15 sets the channel; with no match
                        // the selection stays unchanged.
                        for (int i = 0; i < 256; i++)
                        {
                            if (ValueTableFour[i] == out_data[15])
                            {
                                ChannelCombo.SelectedIndex = i;
                                break;
                            }
                        }

                        SlotCombo.SelectedIndex = out_data[16] - '0';
                        TimeoutCombo.SelectedIndex = out_data[17] - '0';
                        // Hex text from character 68 onward; the second box starts 80 characters
                        // further on, or 84 when CodeBox parses to 657300.
                        string hexOut_n = BitConverter.ToString(out_data).Replace(Strings.StringTable.Get(506), "").Substring(68);

                        int pid = TextCodec.ByteHelpers.ParseNumber(CodeBox.Text);
                        HexTextOne.Text = hexOut_n.Substring(0, 80);
                        if (pid == 657300)
                            HexTextTwo.Text = hexOut_n.Substring(84, 80);
                        else
                            HexTextTwo.Text = hexOut_n.Substring(80, 80);
                    }
                    else if (getECU() == 5)
                    {
                        ResetControls(Strings.StringTable.Get(14));
                        ClearReferences(0);

                        Dev.SendData(TextCodec.ByteHelpers.ToBytes(Strings.StringTable.Get(512)), false);
                        // Drains and discards the reply to the previous send so it cannot mix with
                        // the OpenDrawerCmd1 reply.
                        Dev.ReadAvailable(0, 999);
                        Dev.SendData(CommandBytes.OpenDrawerCmd1, false);

                        // No first byte within 500 ms counts as no device answer and throws.
                        // Otherwise the code waits up to 2000 ms for 157 bytes before reading.
                        if (!Dev.WaitForBytes(1, 500))
                            throw new Exception(Strings.StringTable.Get(572));
                        else
                            Dev.WaitForBytes(157, 2000);
                        data = Dev.ReadAvailable(0, 999);
                        RegionCombo.SelectedIndex = data[2];
                        ChannelCombo.SelectedIndex = data[4];
                        SlotCombo.SelectedIndex = data[6];
                        TimeoutCombo.SelectedIndex = data[7];
                        string hexOut_v = BitConverter.ToString(data).Replace(Strings.StringTable.Get(506), "");
                        HexTextOne.Text = hexOut_v.Substring(74, 80);
                        HexTextTwo.Text = hexOut_v.Substring(154, 160);
                        // Byte 3 is a two-bit mask: 1 checks BitOne, 2 checks BitTwo, 3 checks
                        // both.
                        BitOneCheck.Checked = (data[3] == 1 || data[3] == 3);
                        BitTwoCheck.Checked = (data[3] == 2 || data[3] == 3);
                        Dev.SendData(TextCodec.ByteHelpers.ToBytes(Strings.StringTable.Get(586)), false);
                    }
                    else
                    {
                        ResetControls(Strings.StringTable.Get(0));
                        ClearReferences(0);
                        // Type 6 gets an extra second of delay before OpenDrawerCmd2.
                        if (getECU() == 6) Thread.Sleep(1000);
                        Dev.SendData(CommandBytes.OpenDrawerCmd2, false);
                        if (!Dev.WaitForBytes(1, 500))
                            throw new Exception(Strings.StringTable.Get(572));
                        else
                            Dev.WaitForBytes(127, 2000);

                        data = Dev.ReadAvailable(0, 999);
                        // Resent after the read, the same padded string as during connection.
                        Dev.SendData(TextCodec.ByteHelpers.ToBytes("".PadRight(40).Replace(Strings.StringTable.Get(486), Strings.StringTable.Get(492))), false);
                        TimeoutCombo.SelectedIndex = data[1];
                        ModelCombo.SelectedIndex = data[2];
                        // Inverse of branch 5: 0 checks both boxes and 3 clears both. Any other
                        // value leaves the boxes unchanged.
                        switch (data[3])
                        {
                            case 0: BitOneCheck.Checked = BitTwoCheck.Checked = true; break;
                            case 1: BitOneCheck.Checked = false; BitTwoCheck.Checked = true; break;
                            case 2: BitOneCheck.Checked = true; BitTwoCheck.Checked = false; break;
                            case 3: BitOneCheck.Checked = BitTwoCheck.Checked = false; break;
                        }
                        // Byte 4 goes to ChannelCombo for type 2 and to BankCombo for the other
                        // types reaching here.
                        if (getECU() == 2) ChannelCombo.SelectedIndex = data[4];
                        else BankCombo.SelectedIndex = data[4];
                        SlotCombo.SelectedIndex = data[6];

                        string hexOut = BitConverter.ToString(data).Replace(Strings.StringTable.Get(506), "");
                        HexTextOne.Text = hexOut.Substring(14, 40);
                        HexTextTwo.Text = hexOut.Substring(54, 80);
                        // Everything after character 134 of the hex text is kept in ExtraData.
                        ExtraData = hexOut.Substring(134);
                    }
                }
                // CodeBox was filled by the branch reads. A positive number is shown after table
                // entry 594; otherwise table entry 620 is shown.
                int ifb = TextCodec.ByteHelpers.ParseNumber(CodeBox.Text);
                statusLabel.Text = ifb > 0 ? (Strings.StringTable.Get(594) + CodeBox.Text) : Strings.StringTable.Get(620);

            }
            catch (Exception)
            {
                // Any exception in any branch ends here; the detail is dropped and only HadError
                // and a fixed message remain.
                HadError = true;
                MessageBox.Show(Strings.StringTable.Get(740));
            }
            finally
            {
                if (writeButton.Visible)
                {
                    // Each digit box whose text is not DigitWidth long gets the default for that
                    // width: entry 492 for width 2, entry 776 otherwise. First boxes also get it
                    // when their text equals entry 768.
                    for (int j = 0; j < FirstDigitBoxes.Length; j++) if (FirstDigitBoxes[j].Text.Length != DigitWidth || FirstDigitBoxes[j].Text == Strings.StringTable.Get(768)) FirstDigitBoxes[j].Text = DigitWidth == 2 ? Strings.StringTable.Get(492) : Strings.StringTable.Get(776);
                    for (int j = 0; j < SecondDigitBoxes.Length; j++) if (SecondDigitBoxes[j].Text.Length != DigitWidth) SecondDigitBoxes[j].Text = DigitWidth == 2 ? Strings.StringTable.Get(492) : Strings.StringTable.Get(776);
                }
                Dev.Disconnect();
                GC.Collect();
                // Undoes AllEnabled(false) from the start, whether the read succeeded, failed or
                // returned early.
                AllEnabled(true);
            }
        }
    }
}
