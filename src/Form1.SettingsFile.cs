/*
 * Saves the form's setup to a text file, loads it back, reads identification from a connected unit
 * and picks a code page. The saved file holds three lines: a comma-separated line of selections,
 * then two text lines. These are followed by "OBD2:"-prefixed sections written with no line breaks
 * between them: the six combo item lists, then a section tagged "0", then optional button and flag
 * sections. ParseSettings splits on "OBD2:". It loads the item lists into the combos before it
 * applies the saved indexes, and it dispatches later sections by their first ":"-separated field.
 * LoadSettingsClick runs it on a chosen file, or re-reads scriptPath when sender is null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Text;
using System.Windows.Forms;

namespace VFD_Setup
{
    public partial class Form1 : Form
    {
        private void SaveSettingsClick(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();

            sfd.Filter = "Setup Files|*.cfg|All files (*.*)|*.*";
            sfd.Title = "Save Setup As";
            // The dialog result is not checked; a cancelled dialog leaves FileName empty, which
            // the next test treats as nothing to save.
            sfd.ShowDialog();

            if (sfd.FileName != "")
            {
                // An empty edited text is replaced by the current mode name, so the second field
                // of the first line always names a mode that ParseSettings can hand to
                // SelectModeByName.
                GetECUEditedText.Text = GetECUEditedText.Text == "" ? ModeSelectCombo.SelectedItem.ToString() : GetECUEditedText.Text;

                System.IO.StreamWriter sw = new System.IO.StreamWriter(sfd.FileName);
                // The ten fields are read back by position in ParseSettings (SetStr[0] to
                // SetStr[9]), so their order must stay in step; e.g. "3,TX-T,0,1,2,0,0,1,1,0"
                // means ECU 3, mode TX-T, six combo indexes, then the two bit flags.
                sw.WriteLine(getECU().ToString() + "," + GetECUEditedText.Text + "," + ModelCombo.SelectedIndex + "," + RegionCombo.SelectedIndex + ","
                    + BankCombo.SelectedIndex + "," + ChannelCombo.SelectedIndex + "," + SlotCombo.SelectedIndex + "," + TimeoutCombo.SelectedIndex + ","
                    + (BitOneCheck.Checked == true ? "1," : "0,") + (BitTwoCheck.Checked == true ? "1" : "0"));
                // This line and the next become SetA[1] and SetA[2] on load and are passed to
                // ApplyGeneralOptions.
                sw.WriteLine(PartNumEditedLbl.Text);
                sw.WriteLine(HardwareNumEditedLbl.Text);
                // Write, not WriteLine, so every section from here on shares the fourth line and
                // is separated only by its "OBD2:" prefix. Within the list section, lists are
                // split by ":" and items by "|".
                sw.Write("OBD2:" + string.Join("|", CaseOneItems) + ":" + string.Join("|", CaseTwoItems) + ":"
                    + string.Join("|", getMarket()) + ":" + string.Join("|", getModel()) + ":"
                    + string.Join("|", ECUProduction_List) + ":" + string.Join("|", ECUFormat_List));
                // The "0" after the prefix is the tag ParseSettings switches on, and the five
                // tables follow as fields 1 to 5.
                sw.Write("OBD2:0:" + TextCodec.ByteHelpers.JoinValues("|", ValueTableOne) + ":"
                    + TextCodec.ByteHelpers.JoinValues("|", ValueTableTwo) + ":"
                    + TextCodec.ByteHelpers.JoinValues("|", ValueTableThree) + ":"
                    + TextCodec.ByteHelpers.JoinValues("|", ValueTableFour) + ":"
                    + TextCodec.ByteHelpers.JoinValues("|", ValueTableFive));
                if (HasOptionFlags())
                {
                    // Each field is a "1," or "0," flag followed by text; on load, character 0
                    // gives the flag and Substring(2) gives the text, so "1,120" becomes a checked
                    // box and "120".
                    sw.Write("OBD2: OBD2 Buttons:" + (EnableCheckTwo.Checked == true ? "1," : "0,")
                        + txtDesignSpeed.Text + ":" + (EnableCheckThree.Checked == true ? "1," : "0,")
                        + txtDesignRPM.Text + ":" + (EnableCheckFour.Checked == true ? "1," : "0,")
                        + txtDesignEthanol.Text + ":" + (EnableCheckFive.Checked == true ? "1," : "0,")
                        + GetECUEditedText.Text + ":" + (ExtraOptionCheck.Checked == true ? "1," : "0,")
                        + txtDesignExtra.Text);
                    // Eight boxes in a fixed order; the loop bound comes from bEnableCustomPXN,
                    // and the load side reads entries 0 to 7 in this same order.
                    CheckBox[] checkbox = { FlagBoxOne, FlagBoxTwo, FlagBoxThree, FlagBoxFour, FlagBoxFive, FlagBoxSix, FlagBoxSeven, FlagBoxEight };
                    for (int i = 0; i < bEnableCustomPXN.Length; i++)
                    {
                        bEnableCustomPXN[i] = checkbox[i].Checked ? 1 : 0;
                        bEnableCheckPXN[i] = checkbox[i].Enabled ? 1 : 0;
                    }
                    // Enabled states are written before checked states, matching fields 1 and 2 of
                    // the " Custom PXN" case in ParseSettings.
                    sw.Write("OBD2: Custom PXN:" + TextCodec.ByteHelpers.JoinValues("|", bEnableCheckPXN) + ":" + TextCodec.ByteHelpers.JoinValues("|", bEnableCustomPXN));
                }
                // The TCU section is written only for the TX-T and TX-IV modes, so files from
                // other modes have no " TCU Buttons" section.
                if (ModeSelectCombo.SelectedItem.ToString() == "TX-T" || ModeSelectCombo.SelectedItem.ToString() == "TX-IV")
                {
                    // The four enable flags share one comma-separated field, and the four values
                    // follow as fields 2 to 5.
                    sw.Write("OBD2: TCU Buttons:" + (ChannelEnableOne.Checked == true ? "1," : "0,") + (ChannelEnableTwo.Checked == true ? "1," : "0,")
                    + (ChannelEnableThree.Checked == true ? "1," : "0,") + (ChannelEnableFour.Checked == true ? "1" : "0")
                    + ":" + ChannelValueOne.Text + ":" + ChannelValueTwo.Text + ":" + ChannelValueThree.Text + ":" + ChannelValueFour.Text);
                }
                // Close flushes the buffered text to disk; without it the file could be left
                // incomplete.
                sw.Close();
            }
        }

        /// <summary>
        /// A null sender skips the dialog and re-reads the file at scriptPath, so code can reload
        /// the last file without asking the user.
        /// </summary>
        private void LoadSettingsClick(object sender, EventArgs e)
        {
            if (sender != null)
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "Setup Files|*.cfg|All files (*.*)|*.*";
                ofd.Title = "Load Settings";
                ofd.ShowDialog();
                if (ofd.FileName != "")
                {
                    // Controls are disabled while loading and re-enabled afterwards. ForceWrite is
                    // cleared here because ParseSettings sets it only when a file has tagged
                    // sections.
                    AllEnabled(false);
                    ForceWrite = false;
                    try
                    {
                        string lines = File.ReadAllText(ofd.FileName);
                        if (ParseSettings(lines) == false) MessageBox.Show("Settings Error!");
                    }
                    catch { MessageBox.Show("Settings Error!"); }
                    // The path is stored even when parsing reported an error, so a later
                    // null-sender reload reads this same file.
                    scriptPath = ofd.FileName;
                    AllEnabled(true);
                }
            }
            else
            {
                try
                {
                    AllEnabled(false);
                    ForceWrite = false;
                    string lines = File.ReadAllText(scriptPath);
                    if (ParseSettings(lines) == false) MessageBox.Show("Settings Error!");
                    AllEnabled(true);
                }
                catch
                {
                    MessageBox.Show("Settings Error!");
                    AllEnabled(true);
                }
            }
        }

        /// <summary>
        /// Any exception inside, such as a missing field, a bad number or an index out of range,
        /// makes the method return false. A non-empty listSection skips the splitting and tagged
        /// sections and treats str as only the line block.
        /// </summary>
        private bool ParseSettings(string str, string listSection = "")
        {
            try
            {
                string[] mi = { ":" }; string[] o = { "|" };
                if (listSection == "")
                {
                    // Empty pieces are dropped, so the text before the first "OBD2:" becomes
                    // temp[0] and the item lists become temp[1]. A file with no marker keeps the
                    // combo items unchanged.
                    string[] temp = str.Split(new[] { "OBD2:" }, StringSplitOptions.RemoveEmptyEntries);
                    if (temp.Length > 1)
                    {
                        str = temp[0];
                        listSection = temp[1];
                    }
                    // Sections past the list section exist only in files that carry tables or
                    // buttons, which is why ForceWrite is raised only here.
                    if (temp.Length > 2)
                    {
                        ForceWrite = true;
                        for (int i = 2; i < temp.Length; i++)
                        {
                            // Empty fields are kept so each value stays at its fixed position even
                            // when a text box was saved empty.
                            string[] tempstring = temp[i].Split(mi, StringSplitOptions.None);
                            switch (tempstring[0])
                            {
                                case "0":
                                    // The same split is applied to each table, so all five must be
                                    // present or the case throws and the load fails.
                                    ValueTableOne = ValueTableTwo = ValueTableThree = ValueTableFour = ValueTableFive = null;
                                    ValueTableOne = TextCodec.ByteHelpers.SplitValues(tempstring[1], o);
                                    ValueTableTwo = TextCodec.ByteHelpers.SplitValues(tempstring[2], o);
                                    ValueTableThree = TextCodec.ByteHelpers.SplitValues(tempstring[3], o);
                                    ValueTableFour = TextCodec.ByteHelpers.SplitValues(tempstring[4], o);
                                    ValueTableFive = TextCodec.ByteHelpers.SplitValues(tempstring[5], o);
                                    break;
                                case " OBD2 Buttons":
                                    txtDesignSpeed.Text = tempstring[1].Substring(2);
                                    txtDesignRPM.Text = tempstring[2].Substring(2);
                                    txtDesignEthanol.Text = tempstring[3].Substring(2);
                                    GetECUEditedText.Text = tempstring[4].Substring(2);
                                    txtDesignExtra.Text = tempstring[5].Substring(2);
                                    EnableCheckTwo.Checked = tempstring[1][0] == '1';
                                    EnableCheckThree.Checked = tempstring[2][0] == '1';
                                    EnableCheckFour.Checked = tempstring[3][0] == '1';
                                    EnableCheckFive.Checked = tempstring[4][0] == '1';
                                    ExtraOptionCheck.Checked = tempstring[5][0] == '1';
                                    break;
                                case " Custom PXN":
                                    bEnableCheckPXN = bEnableCustomPXN = null;
                                    bEnableCheckPXN = TextCodec.ByteHelpers.SplitValues(tempstring[1], o);
                                    bEnableCustomPXN = TextCodec.ByteHelpers.SplitValues(tempstring[2], o);
                                    CheckBox[] checkbox = { FlagBoxOne, FlagBoxTwo, FlagBoxThree, FlagBoxFour, FlagBoxFive, FlagBoxSix, FlagBoxSeven, FlagBoxEight };
                                    int total_enable = 0;
                                    // The loop runs over all eight boxes, so both arrays need at
                                    // least eight entries or an exception makes the load fail.
                                    for (int r = 0; r < checkbox.Length; r++)
                                    {
                                        total_enable += bEnableCheckPXN[r];
                                        checkbox[r].Enabled = bEnableCheckPXN[r] == 1 ? true : false;
                                        checkbox[r].Checked = bEnableCustomPXN[r] == 1 ? true : false;
                                    }
                                    // total_enable counts boxes saved as enabled, e.g. entries
                                    // 1|0|0|1|0|0|0|0 give 2, so the group shows only when at
                                    // least one flag box is usable.
                                    if (HasOptionFlags() && total_enable > 0) OptionsGroup.Visible = true; else OptionsGroup.Visible = false;
                                    break;
                                case " TCU Buttons":
                                    // Field 1 carries the four flags as "1,0,1,1"; only an exact
                                    // "1" counts as checked.
                                    string[] bTCU = tempstring[1].Split(',');
                                    ChannelEnableOne.Checked = (bTCU[0] == "1" ? true : false);
                                    ChannelEnableTwo.Checked = (bTCU[1] == "1" ? true : false);
                                    ChannelEnableThree.Checked = (bTCU[2] == "1" ? true : false);
                                    ChannelEnableFour.Checked = (bTCU[3] == "1" ? true : false);
                                    ChannelValueOne.Text = tempstring[2];
                                    ChannelValueTwo.Text = tempstring[3];
                                    ChannelValueThree.Text = tempstring[4];
                                    ChannelValueFour.Text = tempstring[5];
                                    break;
                            }
                        }
                    }
                    else OptionsGroup.Visible = false;
                }
                if (listSection != "")
                {
                    // Empty pieces are dropped here, so an empty list shifts every later list down
                    // one position.
                    string[] lists = listSection.Split(mi, StringSplitOptions.RemoveEmptyEntries);
                    // The item lists are cleared before they are refilled so repeated loads don't
                    // append duplicates.
                    ModelCombo.Items.Clear(); RegionCombo.Items.Clear(); BankCombo.Items.Clear(); ChannelCombo.Items.Clear(); SlotCombo.Items.Clear(); TimeoutCombo.Items.Clear();
                    CaseOneItems = null; CaseOneItems = lists[0].Split(o, StringSplitOptions.RemoveEmptyEntries);
                    CaseTwoItems = null; CaseTwoItems = lists[1].Split(o, StringSplitOptions.RemoveEmptyEntries);
                    setMarket(null); setMarket(lists[2].Split(o, StringSplitOptions.RemoveEmptyEntries));
                    setModel(null); setModel(lists[3].Split(o, StringSplitOptions.RemoveEmptyEntries));
                    ECUProduction_List = null; ECUProduction_List = lists[4].Split(o, StringSplitOptions.RemoveEmptyEntries);
                    ECUFormat_List = null; ECUFormat_List = lists[5].Split(o, StringSplitOptions.RemoveEmptyEntries);
                    // populate
                    ModelCombo.Items.AddRange(CaseOneItems);
                    RegionCombo.Items.AddRange(CaseTwoItems);
                    BankCombo.Items.AddRange(getMarket());
                    ChannelCombo.Items.AddRange(getModel());
                    SlotCombo.Items.AddRange(ECUProduction_List);
                    TimeoutCombo.Items.AddRange(ECUFormat_List);
                }
                // Both CRLF and LF endings are accepted, so a file edited on another system still
                // splits into the same lines.
                string[] strA = { "\r\n", "\n" };
                string[] SetA = str.Split(strA, StringSplitOptions.None);
                string[] SetStr = SetA[0].Split(',');
                // The ECU and mode are set before the indexes, and the indexes come after the
                // combos were refilled above. An index past a combo's item count throws, which
                // makes the load fail.
                ECUselected(Convert.ToInt32(SetStr[0]));
                SelectModeByName(SetStr[1]);
                ModelCombo.SelectedIndex = Convert.ToInt32(SetStr[2]);
                RegionCombo.SelectedIndex = Convert.ToInt32(SetStr[3]);
                BankCombo.SelectedIndex = Convert.ToInt32(SetStr[4]);
                ChannelCombo.SelectedIndex = Convert.ToInt32(SetStr[5]);
                SlotCombo.SelectedIndex = Convert.ToInt32(SetStr[6]);
                TimeoutCombo.SelectedIndex = Convert.ToInt32(SetStr[7]);
                // ECU values 7 and 8 stop here, so their files need no bit flags or the two text
                // lines.
                if (getECU() == 7 || getECU() == 8)
                {
                    return true;
                }
                ApplyGeneralOptions(SetStr[8] == "1" ? true : false, SetStr[9] == "1" ? true : false, SetA[1], SetA[2]);
            }
            catch
            {
                return false;

            }
            return true;
        }

        /// <summary>
        /// The masks are reset before the saved text is applied. The labels are cleared and the
        /// leave handlers run on empty text, and both first digit boxes are filled with 160 '0'
        /// characters. Only then are the saved lines set and the handlers run again, so no earlier
        /// text carries over.
        /// </summary>
        private void ApplyGeneralOptions(bool bitOne, bool bitTwo, string lineOne, string lineTwo)
        {
            BitOneCheck.Checked = bitOne;
            BitTwoCheck.Checked = bitTwo;

            PartNumEditedLbl.Text = "";
            HardwareNumEditedLbl.Text = "";

            PartNumMask_Leave(null, null);
            HardwareMask_Leave(null, null);
            FirstDigitBoxes[0].Text = "".PadRight(160, '0');
            SecondDigitBoxes[0].Text = "".PadRight(160, '0');

            PartNumEditedLbl.Text = lineOne; 
            HardwareNumEditedLbl.Text = lineTwo;
            PartNumMask_Leave(null, null);
            HardwareMask_Leave(null, null);
        }

        /// <summary>
        /// Copies the four strings into the channel value boxes in parameter order.
        /// </summary>
        private void SetTextFields(bool AddMax, bool RemIgn, bool IgnFrag, bool TQMon, string add_hpID, string removeValue, string addValue, string modify)
        {
            ChannelValueOne.Text = add_hpID;
            ChannelValueTwo.Text = removeValue;
            ChannelValueThree.Text = addValue;
            ChannelValueFour.Text = modify;
        }

        private int IdentifyECU(bool fillInfo = true)
        {
            // The port name is the text before the first space, e.g. "COM3 USB Serial" gives
            // "COM3". Text with no space makes IndexOf return -1, and Substring then throws.
            string portName = ProfileCombo.Text.Substring(0, ProfileCombo.Text.IndexOf(' '));
            // CheckECUMask fills these six slots by ref and can also change baudIndex, which is
            // written back to TargetCombo.
            string[] info = { "", "", "", "", "", "" };
            TextBox[] infoBoxes = { txtDesignSpeed, txtDesignRPM, txtDesignEthanol, txtMaskActive, GetECUEditedText, CodeBox, txtHardwareNum, txtDesignExtra };
            int baudIndex = TargetCombo.SelectedIndex;

            ECUselected(TextCodec.ByteHelpers.CheckECUMask(portName, activeItems, ref baudIndex, ref info));
            TargetCombo.SelectedIndex = baudIndex;

            if (fillInfo)
            {
                // Only the first six boxes are filled because the loop is bounded by info.Length,
                // so txtHardwareNum and txtDesignExtra are left unchanged.
                for (int i = 0; i < info.Length; i++)
                {
                    infoBoxes[i].Text = "";
                    infoBoxes[i].Text = info[i];
                }
            }
            else
            {
                // OBD2button ends up false only when info[0] is "8B" or "88" and at least one of
                // the two codes read from info[4] is non-empty; otherwise it is true.
                OBD2button = false;
                if ((info[0] != "8B" && info[0] != "88")
                    || (TextCodec.ByteHelpers.GetFirstCode(info[4]) == "" && TextCodec.ByteHelpers.GetSecondCode(info[4]) == ""))
                    OBD2button = true;
            }
            // A mode string containing "MAX HP" takes priority. Otherwise the mode comes from
            // info[4], but only when no ECU was recognised (value 0).
            if (info[3].Contains("MAX HP"))
            {
                SelectModeByName(info[3]);
            }
            else if (getECU() == 0)
            {
                SelectModeByName(info[4]);
            }
            return getECU();
        }
        

        /// <summary>
        /// Runs only when the channel combo shows "Decimal Page" with a real selection.
        /// </summary>
        private void UpdateCodePage(object s, EventArgs e)
        {
            if (ChannelCombo.Text == "Decimal Page" && ChannelCombo.SelectedIndex > -1)
            {
                try
                {
                    // The short form is parsed first, then the long form, and 0 after both falls
                    // back to code page 437. SR20/VR38 with a recognised ECU always uses 437.
                    CodePage = TextCodec.ByteHelpers.ParseCodePage(BankCombo.Text);
                    if (CodePage == 0) CodePage = TextCodec.ByteHelpers.ParseCodePageLong(BankCombo.Text);
                    if (CodePage == 0) CodePage = 437;
                    if (ModeSelectCombo.SelectedItem.ToString() == "SR20/VR38" && getECU() > 0) CodePage = 437;
                    // GetEncoding throws for a code page the runtime cannot provide, and the catch
                    // then falls back to 437, so an unusable number is never shown.
                    System.Text.Encoding.GetEncoding(CodePage);
                }
                catch { CodePage = 437; }
                customTextBox.Text = CodePage.ToString();
            }
        }
    }
}
