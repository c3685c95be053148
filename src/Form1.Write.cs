/*
 * Writes the settings shown in the window to a device over a serial port, and fills combo boxes
 * with lists the device reports. RunWriteSequence checks the device, opens a SerialConnection and
 * sends an init sequence. It then branches on getECU() into one protocol per device type, each
 * built from the combo indexes, check boxes and digit boxes. Any exception lands in the single
 * catch, and the finally block always disconnects and re-enables the window. ReadAndPopulateList
 * sends one command, splits the reply into combo items, keeps the list in the field chosen by the
 * command's byte 3, and selects the item the reply marks.
 */
using System;
using System.Windows.Forms;
using System.Management;
using System.Text;
using System.Threading;
using Commands;
using DeviceProtocol;
using TextCodec;

namespace VFD_Setup {
    public partial class Form1 : Form {
        /// <summary>
        /// Runs as an event handler or directly with a null sender. A null sender hides only the
        /// closing success message, not the error messages. The early returns inside the try still
        /// run the finally block, with wr_success false, so no success message appears.
        /// </summary>
        private void RunWriteSequence(object sender, EventArgs e) {
            // Entries 0 to 4 pair by index with the five combo boxes in cbx_p. Entries 5 and 6
            // start the two digit-line writes. Byte 4 or 5 of these arrays is set just before each
            // send.
            byte[][] cmdwrt = new byte[][]
            {
                CommandBytes.CutCmd1,
                CommandBytes.CutCmd2,
                CommandBytes.CutCmd3,
                CommandBytes.CutCmd4,
                CommandBytes.CutCmd5,
                CommandBytes.CutSubCmd1Feed,
                CommandBytes.CutSubCmd2Feed,
            };
            ComboBox[] cbx_p = new ComboBox[] { ModelCombo, RegionCombo, BankCombo, ChannelCombo, SlotCombo };
            SerialConnection vfd = new SerialConnection();
            bool wr_success = true;
            try {
                // Disabling the controls and calling DoEvents lets the window redraw before the
                // blocking serial work. The finally block re-enables the controls.
                AllEnabled(false);
                Application.DoEvents();
                if (!HasOptionFlags() && MainTabs.SelectedIndex > 1) MainTabs.SelectedIndex = 0;
                // Captured before IdentifyECU so the check below can tell whether the model
                // selection changed while identification ran.
                string vim = ModeSelectCombo.SelectedItem.ToString();
                if (IdentifyECU(false) == -1) {
                    MessageBox.Show("Connection failed");
                    wr_success = false;
                    return;
                }
                if (vim != ModeSelectCombo.SelectedItem.ToString()) {
                    MessageBox.Show("請勿在寫入時改變VIM機種!" + Environment.NewLine + "Don't change VIM model selected during work!" + Environment.NewLine + "Write Failed");
                    wr_success = false;
                    return;
                }
                // The port number is the text before the first space. If there is no space,
                // Substring throws, and the catch reports the timeout message.
                string m = ProfileCombo.Text.Substring(0, ProfileCombo.Text.IndexOf(' '));
                vfd.Connect(ByteHelpers.ParseNumber(m), ByteHelpers.ParseNumber(TargetCombo.Text));
                vfd.ClearInputBuffer();
                vfd.SendData(CommandBytes.InitCmd, false);
                vfd.SendData(ByteHelpers.ToBytes("".PadRight(40).Replace(" ", "08")), false);
                Thread.Sleep(500);
                // getECU returns the type stored by ECUselected. A value outside 0 to 8 matches no
                // case, so nothing more is sent and the write still ends with the success message.
                switch (getECU()) {
                    case 0:
                        int[][] cmb_idxs = new int[][] { ValueTableOne, ValueTableTwo, ValueTableThree, ValueTableFour, ValueTableFive };
                        // With SkipFirstRow set, ModelCombo (entry 0) is not written.
                        int _start = SkipFirstRow ? 1 : 0;
                        for (int i = _start; i < cbx_p.Length; i++) {
                            // A combo box is written only when its selected index lies inside its
                            // value table. Byte 4 takes the table value, and the device must
                            // answer each send with a single 170 byte.
                            if (cbx_p[i].SelectedIndex < cmb_idxs[i].Length) {
                                cmdwrt[i][4] = (byte)cmb_idxs[i][cbx_p[i].SelectedIndex];
                                vfd.SendData(cmdwrt[i], false);
                                if (vfd.ReadExact(1, 1000)[0] != 170) throw new Exception();
                            }
                        }
                        byte[] cmdwrt_imax_adj = CommandBytes.CutCmd8;
                        // Byte 4 is 0 when the first timeout entry is chosen and 1 for any other
                        // entry.
                        cmdwrt_imax_adj[4] = (byte)(TimeoutCombo.SelectedIndex == 0 ? 0 : 1);
                        // min is the parsed number times 60, split low byte first into bytes 5 and
                        // 6. For a parsed 5, min is 300, byte 5 is 44 and byte 6 is 1. When min is
                        // not positive, bytes 5 and 6 keep whatever the array already holds.
                        int min = ByteHelpers.ParseNumber(TimeoutCombo.SelectedItem.ToString()) * 60;

                        if (min > 0) {
                            cmdwrt_imax_adj[5] = (byte)(min % 256);
                            cmdwrt_imax_adj[6] = (byte)(min < 256 ? 0 : min / 256);
                        }
                        if (!vfd.SendAndExpectAcks(cmdwrt_imax_adj, 170, 1)) throw new Exception();

                        string s = "";
                        bool ts = true;
                        // Walks the boxes from last to first. Trailing "0000" boxes each append
                        // "A1A1", and the first other box ends that run; it and every earlier box
                        // are prepended as data. With width 4, the boxes "0041","0000","0000" give
                        // "0041A1A1A1A1". With width 2, an empty box pads to "00", which never
                        // equals "0000", so it is sent as data.
                        for (int i = FirstDigitBoxes.Length - 1; i >= 0; i--) {
                            // The padded text is written back into the box, so the window shows
                            // the zero-filled values after a write.
                            FirstDigitBoxes[i].Text = FirstDigitBoxes[i].Text.PadLeft(DigitWidth, '0');
                            if (ts && FirstDigitBoxes[i].Text == "0000") s += "A1A1";
                            else {
                                s = FirstDigitBoxes[i].Text + s;
                                ts = false;
                            }
                        }
                        s = UseAlternateEncoding ? ByteHelpers.SwapHighLowBytes(s) : s; //高低byte反向
                        // BitOneCheck sets byte 5 of the line command. The line plus a closing
                        // A1A1 must then be answered with 170 (count 2), or the write fails.
                        cmdwrt[5][5] = (byte)(BitOneCheck.Checked ? 1 : 0);
                        vfd.SendData(cmdwrt[5], false);
                        if (!vfd.SendAndExpectAcks(ByteHelpers.ToBytes(s + "A1A1"), 170, 2)) throw new Exception();

                        // The second line is built the same way from SecondDigitBoxes, with
                        // BitTwoCheck in byte 5 of cmdwrt[6].
                        string s2 = "";
                        ts = true;
                        for (int i = SecondDigitBoxes.Length - 1; i >= 0; i--) {
                            SecondDigitBoxes[i].Text = SecondDigitBoxes[i].Text.PadLeft(DigitWidth, '0');
                            if (ts && SecondDigitBoxes[i].Text == "0000") s2 += "A1A1";
                            else {
                                s2 = SecondDigitBoxes[i].Text + s2;
                                ts = false;
                            }
                        }
                        s2 = UseAlternateEncoding ? ByteHelpers.SwapHighLowBytes(s2) : s2; //高低byte反向
                        cmdwrt[6][5] = (byte)(BitTwoCheck.Checked ? 1 : 0);
                        vfd.SendData(cmdwrt[6], false);
                        if (!vfd.SendAndExpectAcks(ByteHelpers.ToBytes(s2 + "A1A1"), 170, 2)) throw new Exception();
                        // Each flag box sets one bit of a single byte. With boxes one and four
                        // checked, the byte is 1|8 = 9, and BitConverter.ToString gives "09",
                        // which follows table string 854.
                        if (OptionsGroup.Visible || ForceWrite) {
                            CheckBox[] chkbx = new CheckBox[] { FlagBoxOne, FlagBoxTwo, FlagBoxThree, FlagBoxFour, FlagBoxFive, FlagBoxSix, FlagBoxSeven, FlagBoxEight };
                            byte[] b2 = new byte[] { 1, 2, 4, 8, 16, 32, 64, 128 };
                            byte[] cmdwrt1b = new byte[] { 0 };
                            for (int i = 0; i < chkbx.Length; i++) if (chkbx[i].Checked) cmdwrt1b[0] |= b2[i];
                            vfd.SendData(ByteHelpers.ToBytes(Strings.StringTable.Get(854) + BitConverter.ToString(cmdwrt1b)), false);
                            // The reply is read and discarded; nothing in it is checked.
                            vfd.ReadAvailable(0, 999);
                        }
                        // The port is released because WriteOBD2Buttons opens and closes its own
                        // connection through OpenDevice. Any failure there propagates into this
                        // method's catch.
                        if ((HasOptionFlags() || ForceWrite) && (EnableCheckTwo.Checked || EnableCheckThree.Checked || EnableCheckFour.Checked || EnableCheckFive.Checked || ExtraOptionCheck.Checked)) {
                            vfd.Disconnect();
                            WriteOBD2Buttons(null, null);
                            vfd.Reconnect();
                        } else if (vim == Strings.StringTable.Get(88) || vim == Strings.StringTable.Get(88) || vim == Strings.StringTable.Get(88)) {
                            vfd.SendData(ByteHelpers.ToBytes(Strings.StringTable.Get(874)), false);
                            vfd.SendData(CommandBytes.LabelEndCmd, false);
                        } else vfd.SendData(ByteHelpers.ToBytes(Strings.StringTable.Get(910)), false);
                        break;
                    case 1:
                    case 2:
                    case 3:
                    case 6:
                        vfd.SendData(ByteHelpers.ToBytes(Strings.StringTable.Get(954)), false);
                        if (vfd.ReadExact(1, 500)[0] != 0x4B) throw new Exception(); //比較前返回最後一個byte若是0x4B

                        // mo maps the two check boxes: both checked gives 0, only BitTwo gives 1,
                        // only BitOne gives 2, neither gives 3.
                        int mo = BitOneCheck.Checked ? (BitTwoCheck.Checked ? 0 : 2) : (BitTwoCheck.Checked ? 1 : 3);
                        // Type 2 sends the channel index in this slot; the other types in this
                        // group send the bank index.
                        int mvi = getECU() == 2 ? ChannelCombo.SelectedIndex : BankCombo.SelectedIndex;
                        // Each index becomes two hex digits. Timeout 1, model 0, mo 2, mvi 3 and
                        // slot 0 give "0100020300" after table string 512.
                        string cmdwrt_wih = Strings.StringTable.Get(512) + string.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}", TimeoutCombo.SelectedIndex, ModelCombo.SelectedIndex, mo, mvi, SlotCombo.SelectedIndex);
                        string s3 = "";
                        string s4 = "";
                        for (int i = 0; i < FirstDigitBoxes.Length; i++) s3 += FirstDigitBoxes[i].Text.PadLeft(DigitWidth, '0');
                        for (int i = 0; i < SecondDigitBoxes.Length; i++) s4 += SecondDigitBoxes[i].Text.PadLeft(DigitWidth, '0');
                        cmdwrt_wih += s3 + s4 + (ExtraData == "" ? "".PadRight(120, '0') : ExtraData); //step1 perf/cmd data
                        // The block is zero-padded to 256 characters. No reply is read; the fixed
                        // wait that follows is the only pacing before the finally block
                        // disconnects.
                        vfd.SendData(ByteHelpers.ToBytes(cmdwrt_wih.PadRight(256, '0')), false); //step1
                        // ModeSelectCombo index 4 is the entry added from table string 88 in the
                        // constructor; it waits 3500 ms instead of 2000.
                        int ww = ModeSelectCombo.SelectedIndex == 4 ? 3500 : 2000;
                        Thread.Sleep(ww);
                        break;
                    case 4:
                        vfd.SendData(CommandBytes.FeedTypeCmd, false);
                        vfd.ReadAvailable(0, 999);
                        string str_883 = ChannelCombo.SelectedItem.ToString();
                        int m_index = ChannelCombo.SelectedIndex;
                        // Channel names containing these four 883 labels replace the channel index
                        // with 0xF1 to 0xF4. Any other name sends its plain index.
                        if (str_883.Contains("883_230V_18kW")) m_index = 0xf1;
                        else if (str_883.Contains("883_400V_37kW")) m_index = 0xf2;
                        else if (str_883.Contains("883_460V_45kW")) m_index = 0xf3;
                        else if (str_883.Contains("883_575V_75kW")) m_index = 0xf4;
                        // Each index is offset before formatting. Model index 1 becomes "34", slot
                        // 2 becomes "32", and timeout 0 becomes "30".
                        string cmdwrt_param = "8B" + string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", 0x33 + ModelCombo.SelectedIndex, m_index, 0x30 + SlotCombo.SelectedIndex, 0x30 + TimeoutCombo.SelectedIndex);
                        cmdwrt_param += "1E"; //固定ffr=30
                        string s5 = "";
                        string s6 = "";
                        for (int i = 0; i < FirstDigitBoxes.Length; i++) s5 += FirstDigitBoxes[i].Text.PadLeft(DigitWidth, '0');
                        for (int i = 0; i < FirstDigitBoxes.Length; i++) s6 += SecondDigitBoxes[i].Text.PadLeft(DigitWidth, '0');
                        int sn = ByteHelpers.ParseNumber(CodeBox.Text);
                        // For this code, the lines are separated by A1A1, and "A1" is right-padded
                        // with zeros to 286 characters. Any other code joins the lines and ends
                        // with a single A1.
                        if (sn == 0x0A0794) {
                            cmdwrt_param += s5 + "A1A1" + s6 + "A1".PadRight(286, '0');
                        } else cmdwrt_param += s5 + s6 + "A1"; //stepA cmd_param
                        // Neither this block nor FeedCmd31 is checked for a reply.
                        vfd.SendData(ByteHelpers.ToBytes(cmdwrt_param), false);
                        vfd.SendData(CommandBytes.FeedCmd31, false);
                        break;
                    case 5:
                        // The first two replies are read and discarded. From "ECAA" on, each of
                        // the three steps must return 0xAA, or the write fails.
                        vfd.SendData(ByteHelpers.ToBytes("2B"), false);
                        vfd.ReadAvailable(0, 999);
                        vfd.SendData(ByteHelpers.ToBytes(Strings.StringTable.Get(512)), false);
                        vfd.ReadAvailable(0, 999);
                        vfd.SendData(ByteHelpers.ToBytes("ECAA"), false);
                        if (vfd.ReadExact(1, 500)[0] != 0xAA) throw new Exception(); //比較前返回最後一個byte若是0xAA
                        // manuid adds 1 for BitOneCheck and 2 for BitTwoCheck, giving a value from
                        // 0 to 3.
                        int manuid = (BitOneCheck.Checked ? 1 : 0) + (BitTwoCheck.Checked ? 2 : 0);
                        string strw7 = string.Format(Strings.StringTable.Get(1318), ModelCombo.SelectedIndex, manuid, ChannelCombo.SelectedIndex, SlotCombo.SelectedIndex, TimeoutCombo.SelectedIndex, RegionCombo.SelectedIndex);
                        string s7 = "";
                        string s8 = "";
                        for (int i = 0; i < FirstDigitBoxes.Length; i++) s7 += FirstDigitBoxes[i].Text.PadLeft(DigitWidth, '0');
                        for (int i = 0; i < SecondDigitBoxes.Length; i++) s8 += SecondDigitBoxes[i].Text.PadLeft(DigitWidth, '0');
                        // Table string 1402 is zero-padded to 56 characters ahead of the two digit
                        // lines, which are padded but not trimmed as in type 0.
                        strw7 += Strings.StringTable.Get(1402).PadRight(56, '0') + s7 + s8;
                        vfd.SendData(ByteHelpers.ToBytes(strw7), false);
                        if (vfd.ReadExact(1, 500)[0] != 0xAA) throw new Exception(); //比較前返回最後一個byte若是0xAA
                        vfd.SendData(ByteHelpers.ToBytes("73"), false);
                        if (vfd.ReadExact(1, 500)[0] != 0xAA) throw new Exception(); //比較前返回最後一個byte若是0xAA
                        break;
                    case 7:
                        // This is the same combo-box write as type 0, with the same SkipFirstRow
                        // rule and the same 170 reply per send.
                        int[][] cmb_idxs2 = new int[][] { ValueTableOne, ValueTableTwo, ValueTableThree, ValueTableFour, ValueTableFive };
                        _start = SkipFirstRow ? 1 : 0;
                        for (int i = _start; i < cbx_p.Length; i++) {
                            if (cbx_p[i].SelectedIndex < cmb_idxs2[i].Length) {
                                cmdwrt[i][4] = (byte)cmb_idxs2[i][cbx_p[i].SelectedIndex];
                                vfd.SendData(cmdwrt[i], false);
                                if (vfd.ReadExact(1, 1000)[0] != 170) throw new Exception();
                            }
                        }
                        byte[] cmdwrt_dual = CommandBytes.CutSubCmd1;
                        byte[] cmdwrt_nu = new byte[1];
                        CheckBox[] chkbx_dual = new CheckBox[] { ChannelEnableOne, ChannelEnableTwo, ChannelEnableThree, ChannelEnableFour };
                        TextBox[] tbx_dual = new TextBox[] { ChannelValueOne, ChannelValueTwo, ChannelValueThree, ChannelValueFour };
                        // For each of the four channels, the order is: "A1A1"; the channel command
                        // with byte 4 set to 1 through 4, answered by 170; the enabled byte; then
                        // the text in hex plus A1A1, answered by 170. The text "AB" becomes
                        // "4142A1A1".
                        for (int i = 0; i < 4; i++) {
                            cmdwrt_dual[4] = (byte)(i + 1);
                            // Encoded with CodePage (437 unless changed), then shown as hex with
                            // the hyphens removed.
                            string x = BitConverter.ToString(Encoding.GetEncoding(CodePage).GetBytes(tbx_dual[i].Text)).Replace("-", "");
                            cmdwrt_nu[0] = (byte)(chkbx_dual[i].Checked ? 1 : 0);
                            vfd.SendData(ByteHelpers.ToBytes("A1A1"), false);
                            if (!vfd.SendAndExpectAcks(cmdwrt_dual, 170, 1)) throw new Exception();
                            vfd.SendData(cmdwrt_nu, false);
                            if (!vfd.SendAndExpectAcks(ByteHelpers.ToBytes(x + "A1A1"), 170, 1)) throw new Exception();
                        }
                        vfd.SendData(CommandBytes.LabelEndCmd, false);
                        break;
                    case 8:
                        // Each index becomes the byte 0x30 plus the index. Index 3 gives 0x33,
                        // which is ASCII '3'.
                        byte[] cmdwrt_M = CommandBytes.ItemCodeCmd;
                        cmdwrt_M[12] = (byte)(ModelCombo.SelectedIndex + 0x30);
                        cmdwrt_M[14] = (byte)(RegionCombo.SelectedIndex + 0x30);
                        cmdwrt_M[15] = (byte)(BankCombo.SelectedIndex + 0x30);
                        // Channel indexes above 16 use offset 0x51 instead, so index 17 gives 0x62
                        // ('b').
                        cmdwrt_M[16] = (byte)(ChannelCombo.SelectedIndex + ((ChannelCombo.SelectedIndex > 16) ? 0x51 : 0x30));
                        cmdwrt_M[17] = (byte)(SlotCombo.SelectedIndex + 0x30);

                        vfd.WriteAll(cmdwrt_M, false);
                        // The reply must be exactly 8 bytes, and its last two must both be 0xAA.
                        byte[] receive = vfd.ReadExact(8, 500);
                        if (receive.Length != 8 || receive[6] != 0xAA || receive[7] != 0xAA) throw new Exception();
                        break;
                }
            } catch {
                HadError = true;
                MessageBox.Show("連線逾時,請重新選擇COM port");
                wr_success = false;
            } finally {
                vfd.Disconnect();
                AllEnabled(true);
                // The success text depends on the device type: type 0 gets the note about
                // reloading the port, and all other types get the plain success message.
                if (sender != null && wr_success) MessageBox.Show(getECU() == 0 ? "If COM port is closed after writing, click \"Load\" will re-select the right port automatically" : "寫入成功");
            }
        }
        /// <summary>
        /// Returns null when the port is closed or nothing arrives, leaving the combo box as it
        /// was. Otherwise returns one value per item, built from the reply bytes.
        /// </summary>
        private int[] ReadAndPopulateList(SerialConnection vfd,
                                          byte[] b,
                                          ComboBox cbx,
                                          byte ack = 0,
                                          string separator = "\r\n") {
            if (!vfd.IsPortOpen()) return null;
            vfd.ClearInputBuffer();
            vfd.SendData(b, false);
            vfd.WaitForBytes(1, 600);

            byte[] ret = vfd.ReadAvailable(ack, 999);

            if (ret.Length == 0) return null;
            // Items are split on "1A" and on the given separator, which defaults to CR LF.
            // RemoveEmptyEntries drops the blanks that adjacent separators would leave.
            string[] separators = new string[] { "1A", separator };
            string txt = ByteHelpers.BytesToText(ret, false, 1);

            // Without option flags, the combined 1A and CR LF runs are removed first, so they do
            // not split off stray items.
            if (!HasOptionFlags()) {
                txt = txt.Replace("1A1A0D0A", "").Replace("0D0A1A1A", "");
                txt = txt.Replace("1A0D0A", ""); //以防有漏網之魚
            }
            string[] fullstr = txt.Split(separators, StringSplitOptions.RemoveEmptyEntries);

            cbx.Items.Clear();
            cbx.Items.AddRange(fullstr);

            // Byte 3 of the command chooses which list field keeps the items. Any other value
            // stores nothing but still fills the combo box.
            switch (b[3]) {
                case 0x01:
                    CaseOneItems = null;
                    CaseOneItems = fullstr;
                    break;
                case 0x02:
                    CaseTwoItems = null;
                    CaseTwoItems = fullstr;
                    break;
                case 0x03:
                    setMarket(null);
                    setMarket(fullstr);
                    break;
                case 0x04:
                    setModel(null);
                    setModel(fullstr);
                    break;
                case 0x05:
                    ECUProduction_List = null;
                    ECUProduction_List = fullstr;
                    break;
            }
            //傳回各列尾位置
            int[] ln = new int[cbx.Items.Count];
            // ln[0] is ret[1] when there are several items, else ret[0]. Each later slot takes the
            // byte that follows a 0x0A, and the loop skips over that byte. For ret = [2, 5, …,
            // 0x0A, 2, …], ln is [5, 2]; since first is 2, item 1 gets selected.
            ln[0] = cbx.Items.Count > 1 ? ret[1] : ret[0];
            int first = ret[0];
            int c = 0, c2 = 1;
            for (; c < ret.Length && c2 < ln.Length; c++) {
                if (c != 0 && ret[c] == 0x0A) ln[c2++] = ret[++c];
            }
            for (c = 0; c < ln.Length; c++)
                if (ln[c] == first) {
                    cbx.SelectedIndex = c;
                    break;
                }

            // Items.Clear left SelectedIndex at -1, so when no ln value matches, the first item is
            // chosen.
            if (cbx.SelectedIndex < 0) { //no default, select one
                cbx.SelectedIndex = 0;
            }

            return ln;
        }
    }
}
