/*
 * Handles the main window's interactive behaviour: dropped files, a simple line script runner,
 * mode switching, enabling and disabling controls, and serial port discovery. Dropped files are
 * routed by suffix: one kind fills the file path, one is parsed as settings, and one is loaded as
 * script lines with start and cancel buttons for running them. RunScript replays those lines by
 * calling the same click handlers the buttons use. RefreshPortList rebuilds the parallel port
 * arrays (ids, codes, names, entries), which SelectPort and OnPortSelectionChanged then read by
 * shared index, so the arrays must stay the same length and order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Management;
using DeviceProtocol;
using Strings;
using TextCodec;
using PortEnumeration;

namespace VFD_Setup {
    public partial class Form1 : Form {
        private void OnFilesDropped(object sender, DragEventArgs e) {
            // Each dropped path is handled in turn, so dropping several files can fill the path,
            // load settings and queue a script in one drop.
            var files = (string[])e.Data.GetData(DataFormats.FileDrop);
            for (var i = 0; i < files.Length; i++) {
                var path = files[i];
                if (path.EndsWith(StringTable.Get(232)) || path.EndsWith(StringTable.Get(244))) {
                    // The picker handler runs first and the dropped path is written afterwards, so
                    // the dropped path is what the text box ends up holding.
                    PickFileButtonClick(pickFileButton, null);
                    filePathTextBox.Text = path;
                }
                else if (path.EndsWith(StringTable.Get(260))) {
                    // Controls stay disabled while parsing runs; a false result and a thrown
                    // exception show the same message, and scriptPath is recorded and controls
                    // re-enabled in both cases.
                    AllEnabled(false);
                    ForceWrite = false;
                    try {
                        var content = File.ReadAllText(path);
                        if (!ParseSettings(content, "")) MessageBox.Show(StringTable.Get(272));
                    }
                    catch { MessageBox.Show(StringTable.Get(272)); }
                    scriptPath = path;
                    AllEnabled(true);
                }
                else if (path.EndsWith(StringTable.Get(298))) {
                    // Both buttons share one Name so ClearDynamicButtons and RunScript can find
                    // them with Controls.Find; RunScript tells the start button apart by its Text.
                    var startButton = new Button {
                        BackColor = Color.White,
                        Name = StringTable.Get(310),
                        Text = StringTable.Get(320),
                        Size = new Size(300, 300),
                        Location = new Point(100, 100)
                    };
                    startButton.Click += new EventHandler(OnNextClicked);
                    Controls.Add(startButton);
                    startButton.BringToFront();

                    var cancelButton = new Button {
                        BackColor = Color.White,
                        Name = StringTable.Get(310),
                        Text = StringTable.Get(348),
                        Size = new Size(100, 100),
                        Location = new Point(400, 200)
                    };
                    cancelButton.Click += new EventHandler(OnCancelClicked);
                    Controls.Add(cancelButton);
                    cancelButton.BringToFront();
                    
                    string[] separators = { StringTable.Get(354) };
                    // RemoveEmptyEntries drops blank lines, so every stored line has at least one
                    // character for RunScript to read at index 0.
                    scriptLines = File.ReadAllText(path).Split(separators, StringSplitOptions.RemoveEmptyEntries);
                }
            }
        }
        /// <summary>
        /// Looks up every control carrying the shared dynamic button name, searching nested
        /// children, and disposes each one.
        /// </summary>
        private void ClearDynamicButtons() {
            var buttons = Controls.Find(StringTable.Get(310), true);
            for (int i = 0; i < buttons.Length; i++) {
                dynamicPanel.Controls.Remove(buttons[i]);
                buttons[i].Dispose();
            }
        }
        private void RunScript() {
            // startIndex ends up as the position of the last found button whose text matches the
            // start label; it is disabled during the run and re-enabled in the finally block.
            var buttons = Controls.Find(StringTable.Get(310), true);
            int startIndex = 0;
            for (var i = 0; i < buttons.Length; i++) {
                if (buttons[i].Text == StringTable.Get(320)) {
                    buttons[i].Enabled = false;
                    startIndex = i;
                }
            }

            HadError = false;
            try {
                for (var i = 0; i < scriptLines.Length; i++) {
                    // Each step may set HadError; once it is true the loop stops before the next
                    // line.
                    if (HadError) break;
                    HadError = false;
                    // The first character picks the line type; for 'B' lines the third character
                    // picks the action, so a 'B' line shorter than three characters throws and the
                    // outer catch shows its message. Lines of any other type, and the 'D', 'E' and
                    // 'H' actions, do nothing.
                    switch (scriptLines[i][0]) {
                        case 'B':
                            switch (scriptLines[i][2]) {
                                case 'G':
                                    LoadDeviceSettings(null, null);
                                    break;
                                case 'I':
                                    PickFileButtonClick(pickFileButton, null);
                                    ImportFileClick(null, null);
                                    break;
                                case 'C':
                                    CompareSettingsClick(null, null);
                                    break;
                                case 'F':
                                    FactoryResetClick(null, null);
                                    break;
                                case 'S':
                                    RunWriteSequence(null, null);
                                    break;
                                case 'L':
                                    LoadSettingsClick(null, null);
                                    break;
                                case 'D':
                                    break;
                                case 'E':
                                    break;
                                case 'H':
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case 'P':
                            // A 'P' line is a pause: the number parsed from the line is passed to
                            // Thread.Sleep as milliseconds, blocking the UI thread for that long.
                            var delay = ByteHelpers.ParseNumber(scriptLines[i]);
                            System.Threading.Thread.Sleep(delay);
                            break;
                        default:
                            break;
                    }
                }
                GC.Collect();
                MessageBox.Show(StringTable.Get(362));
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            finally {
                // The inner try keeps a failed re-enable, such as when no start button was found
                // and index 0 is out of range, from escaping the finally block.
                try {
                    buttons[startIndex].Enabled = true;
                }
                catch { }
            }
        }
        /// <summary>
        /// Only reaches the form when KeyPreview is on, which RDmodeset enables in advanced mode
        /// only. Ctrl+Q and Ctrl+W both close the form.
        /// </summary>
        private void OnKeyShortcut(object sender, KeyEventArgs e) {
            if (e.Control) {
                if (e.KeyCode == Keys.S) SaveSettingsClick(null, null);
                else if (e.KeyCode == Keys.L) LoadSettingsClick(loadButton, null);
                else if (e.KeyCode == Keys.Q) Form1Close(null, null);
                else if (e.KeyCode == Keys.W) Form1Close(null, null);
            }
        }
        /// <summary>
        /// Shows or hides the advanced controls and menu together from isAdvancedMode, moves
        /// dynamicPanel, and subscribes or unsubscribes the shortcut handler.
        /// </summary>
        public void RDmodeset() {
            advancedButton.Visible = applyButton.Visible = customTextBox.Visible = verboseCheckBox.Visible = autoRepeatCheckBox.Visible = isAdvancedMode;
            mainMenu.Visible = formatLabel.Visible = ModeSelectCombo.Visible = portLabel.Visible = isAdvancedMode;
            KeyPreview = isAdvancedMode;
            advancedPanel.Visible = isAdvancedMode;
            if (isAdvancedMode) {
                KeyDown += new KeyEventHandler(OnKeyShortcut);
                dynamicPanel.Location = new Point(5, 30);
                activeItems = defaultItems;
                TargetCombo.Items.Clear();
                TargetCombo.Items.AddRange(activeItems);
            }
            else {
                KeyDown -= new KeyEventHandler(OnKeyShortcut);
                dynamicPanel.Location = new Point(5, 10);
                activeItems = defaultItems;
                TargetCombo.Items.Clear();
                TargetCombo.Items.AddRange(activeItems);
            }
            // Both branches fill TargetCombo with the same defaultItems, so index 0 always exists
            // here as long as that list is not empty.
            TargetCombo.SelectedIndex = 0;
            if (FirstDigitBoxes != null) FirstDigitBoxes[0].Text = "";
            // The title suffix is added only when the title does not already contain the marker
            // text, so repeated calls in advanced mode don't keep appending.
            if (isAdvancedMode && !Text.Contains(StringTable.Get(384))) Text += StringTable.Get(208);
        }
        public void AllEnabled(bool state) {
            saveButton.Enabled = browseButton.Enabled = stopButton.Enabled = ProfileCombo.Enabled = ModeSelectCombo.Enabled = openButton.Enabled = loadButton.Enabled = TargetCombo.Enabled = state;
            // DoEvents between groups lets the window repaint the state change while the caller
            // goes on to run long work on the UI thread.
            Application.DoEvents();
            scanButton.Enabled = resetButton.Enabled = connectButton.Enabled = advancedButton.Enabled = applyButton.Enabled = helpButton.Enabled = writeButton.Enabled = pickFileButton.Enabled = state;
            Application.DoEvents();
            sidePanel.Enabled = state;
            toolsMenuItem.Enabled = fileMenuItem.Enabled = state;
            Application.DoEvents();
        }
        private void SelectPort(string portId = "") {
            // Without a portId, picks the first entry whose id differs from a fixed string; with
            // one, picks the exact match. When the result is still 0, whether by default or by a
            // match at index 0, every port is probed.
            int index = 0;
            if (portId == "") {
                for (var i = 0; i < portIds.Length; i++) if (portIds[i] != StringTable.Get(392)) { 
                    index = i; 
                    break; 
                }
            }
            else
                for (var i = 0; i < portIds.Length; i++) if (portIds[i] == portId) { index = i; break; }
            if (index == 0) {
                var connection = new SerialConnection();
                for (var i = 0; i < portNames.Length; i++) {
                    try {
                        try {
                            var entry = portEntries[i];
                            // Entries ending in the bell character '\a' are skipped; the finally
                            // below still disconnects after a skip.
                            if (entry[entry.Length - 1] == '\a') continue;
                            // Opens each port at 9600 baud and selects the first that reports DSR
                            // holding; open failures are ignored and the next port is tried.
                            connection.ConnectPort(portNames[i], 9600);
                            if (connection.IsDsrHolding()) {
                                index = i;
                                break;
                            }
                        }
                        catch { }
                    }
                    finally {
                        connection.Disconnect();
                    }
                }
            }
            ProfileCombo.SelectedIndex = index;
        }
        private void RefreshPortList(object sender, EventArgs e) {
            // Rebuilds the lists only when the joined set of system port names changes, so calling
            // this repeatedly costs little when nothing changed.
            var joined = string.Join("", System.IO.Ports.SerialPort.GetPortNames());
            if (lastPortNames != joined) {
                lastPortNames = joined;
                var entries = PortCatalog.GetPortEntries();
                var count = entries.Length;
                var index = 0;
                portCodes = portIds = portNames = portEntries = null;
                portNames = new string[count];
                portIds = new string[count];
                portCodes = new string[count];
                for (; index < count; index++) {
                    // Each entry is split as id, '#', an 8-character code, one separator, then the
                    // display text whose first word is the port name. For example "AB#12345678
                    // COM3 (x)" gives id "AB", code "12345678", entry "COM3 (x)", name "COM3",
                    // since 2 + 10 skips exactly the prefix.
                    portIds[index] = entries[index].Substring(0, entries[index].IndexOf('#'));
                    portCodes[index] = entries[index].Substring(portIds[index].Length + 1, 8);
                    entries[index] = entries[index].Substring(portIds[index].Length + 10);
                    portNames[index] = entries[index].Substring(0, entries[index].IndexOf(' '));
                }
                portEntries = entries;
                ProfileCombo.Items.Clear();
                ProfileCombo.Items.AddRange(entries);
                if (entries.Length != 0) SelectPort();
            }
        }
        private void OnPortSelectionChanged(object sender, EventArgs e) {
            if (ProfileCombo.SelectedIndex > -1) {
                var selected = ProfileCombo.SelectedItem.ToString();
                // A trailing '\a' on the selected entry sets SkipFirstRow and hides the delay
                // label and model selector.
                SkipFirstRow = selected[selected.Length - 1] == '\a';
                delayLabel.Visible = ModelCombo.Visible = !SkipFirstRow;
                ShowPortDetails(selected);
            }
        }
        private void OnSlideTick(object sender, EventArgs e) {
            // isPanelOpen makes each 75-pixel shift happen once per visibility change, so later
            // ticks leave the layout where it is; rightGroupBox is also aligned to OptionsGroup's
            // Y.
            if (OptionsGroup.Visible && !isPanelOpen) {
                OptionsGroup.Location = new Point(OptionsGroup.Location.X - 75, OptionsGroup.Location.Y);
                rightGroupBox.Location = new Point(rightGroupBox.Location.X - 75, OptionsGroup.Location.Y);
                isPanelOpen = true;
            }
            else if (!OptionsGroup.Visible && isPanelOpen) {
                OptionsGroup.Location = new Point(OptionsGroup.Location.X + 75, OptionsGroup.Location.Y);
                rightGroupBox.Location = new Point(rightGroupBox.Location.X + 75, OptionsGroup.Location.Y);
                isPanelOpen = false;
            }
            Application.DoEvents();
        }
    }
}
