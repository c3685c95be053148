using System;
using System.Drawing;
using System.Windows.Forms;

namespace VFD_Setup
{
    public partial class Form1
    {
        private System.ComponentModel.IContainer components;
        private MenuStrip mainMenu;
        private ToolStripMenuItem fileMenuItem, toolsMenuItem;
        private Panel dynamicPanel, sidePanel, advancedPanel;
        private TabControl MainTabs;
        private GroupBox OptionsGroup, rightGroupBox, channelGroup;
        private Label statusLabel, delayLabel, portLabel, formatLabel;
        private ComboBox ModelCombo, RegionCombo, BankCombo, ChannelCombo, SlotCombo, TimeoutCombo, ProfileCombo, TargetCombo, ModeSelectCombo;
        private CheckBox BitOneCheck, BitTwoCheck, FlagBoxOne, FlagBoxTwo, FlagBoxThree, FlagBoxFour, FlagBoxFive, FlagBoxSix, FlagBoxSeven, FlagBoxEight;
        private CheckBox EnableCheckTwo, EnableCheckThree, EnableCheckFour, EnableCheckFive, ExtraOptionCheck;
        private CheckBox ChannelEnableOne, ChannelEnableTwo, ChannelEnableThree, ChannelEnableFour, autoRepeatCheckBox, verboseCheckBox;
        private TextBox ChannelValueOne, ChannelValueTwo, ChannelValueThree, ChannelValueFour;
        private TextBox InfoBoxOne, InfoBoxTwo, InfoBoxThree, InfoBoxFour, InfoBoxFive, InfoBoxSeven, InfoBoxEight, InfoBoxNine, InfoBoxTen, CodeBox;
        private TextBox HexTextOne, HexTextTwo, PartNumEditedLbl, HardwareNumEditedLbl, customTextBox, filePathTextBox;
        private TextBox txtDesignSpeed, txtDesignRPM, txtDesignEthanol, txtDesignExtra, txtMaskActive, txtHardwareNum, GetECUEditedText;
        private TextBox[] FirstDigitBoxes, SecondDigitBoxes;
        private Button saveButton, browseButton, stopButton, openButton, loadButton, scanButton, resetButton, connectButton;
        private Button advancedButton, applyButton, helpButton, writeButton, pickFileButton;
        private Timer portTimer, slideTimer;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();
            Text = "VFD Setup";
            ClientSize = new Size(1010, 560);
            AllowDrop = true;
            DragEnter += (s, e) => e.Effect = DragDropEffects.Copy;
            DragDrop += new DragEventHandler(OnFilesDropped);

            fileMenuItem = new ToolStripMenuItem("File");
            fileMenuItem.DropDownItems.Add("Save settings", null, SaveSettingsClick);
            fileMenuItem.DropDownItems.Add("Load settings", null, LoadSettingsClick);
            fileMenuItem.DropDownItems.Add("Exit", null, Form1Close);
            toolsMenuItem = new ToolStripMenuItem("Tools");
            toolsMenuItem.DropDownItems.Add("Read", null, LoadDeviceSettings);
            toolsMenuItem.DropDownItems.Add("Write", null, RunWriteSequence);
            toolsMenuItem.DropDownItems.Add("Compare", null, CompareSettingsClick);
            toolsMenuItem.DropDownItems.Add("Factory reset", null, FactoryResetClick);
            toolsMenuItem.DropDownItems.Add("Import file", null, ImportFileClick);
            mainMenu = new MenuStrip();
            mainMenu.Items.AddRange(new ToolStripItem[] { fileMenuItem, toolsMenuItem });

            dynamicPanel = new Panel { Location = new Point(5, 30), Size = new Size(930, 62) };
            AddLabel(dynamicPanel, "Port", 0, 6);
            ProfileCombo = AddCombo(dynamicPanel, "ProfileCombo", 40, 3, 330);
            ProfileCombo.SelectedIndexChanged += new EventHandler(OnPortSelectionChanged);
            AddLabel(dynamicPanel, "Baud", 380, 6);
            TargetCombo = AddCombo(dynamicPanel, "TargetCombo", 420, 3, 90);
            formatLabel = AddLabel(dynamicPanel, "Model", 520, 6);
            ModeSelectCombo = AddCombo(dynamicPanel, "ModeSelectCombo", 570, 3, 120);
            connectButton = AddButton(dynamicPanel, "connectButton", "Read", 700, 2, LoadDeviceSettings);
            writeButton = AddButton(dynamicPanel, "writeButton", "Write", 800, 2, RunWriteSequence);
            portLabel = AddLabel(dynamicPanel, "", 40, 36);
            portLabel.Name = "portLabel";
            portLabel.Size = new Size(650, 20);

            MainTabs = new TabControl { Location = new Point(5, 98), Size = new Size(700, 420) };
            TabPage settingsTab = new TabPage("Settings"), deviceTab = new TabPage("Device"), buttonsTab = new TabPage("Buttons");
            MainTabs.TabPages.AddRange(new[] { settingsTab, deviceTab, buttonsTab });
            delayLabel = AddLabel(settingsTab, "Command mode", 5, 10);
            ModelCombo = AddCombo(settingsTab, "ModelCombo", 110, 7, 180);
            AddLabel(settingsTab, "Display size", 5, 40);
            RegionCombo = AddCombo(settingsTab, "RegionCombo", 110, 37, 180);
            AddLabel(settingsTab, "Character set", 5, 70);
            BankCombo = AddCombo(settingsTab, "BankCombo", 110, 67, 180);
            BankCombo.SelectedIndexChanged += new EventHandler(UpdateCodePage);
            AddLabel(settingsTab, "Code table", 310, 10);
            ChannelCombo = AddCombo(settingsTab, "ChannelCombo", 410, 7, 200);
            ChannelCombo.SelectedIndexChanged += new EventHandler(UpdateCodePage);
            AddLabel(settingsTab, "Brightness", 310, 40);
            SlotCombo = AddCombo(settingsTab, "SlotCombo", 410, 37, 200);
            AddLabel(settingsTab, "Screen saver", 310, 70);
            TimeoutCombo = AddCombo(settingsTab, "TimeoutCombo", 410, 67, 200);
            BitOneCheck = AddCheck(settingsTab, "BitOneCheck", "Show line 1", 5, 100);
            BitTwoCheck = AddCheck(settingsTab, "BitTwoCheck", "Show line 2", 310, 100);
            FirstDigitBoxes = new TextBox[20];
            SecondDigitBoxes = new TextBox[20];
            for (int i = 0; i < 20; i++)
            {
                FirstDigitBoxes[i] = AddText(settingsTab, "FirstDigitBox" + i, 5 + 34 * i, 130, 33);
                SecondDigitBoxes[i] = AddText(settingsTab, "SecondDigitBox" + i, 5 + 34 * i, 185, 33);
                FirstDigitBoxes[i].TextChanged += new EventHandler(RefreshDisplayInfo);
                SecondDigitBoxes[i].TextChanged += new EventHandler(RefreshDisplayInfo);
            }
            PartNumEditedLbl = AddText(settingsTab, "PartNumEditedLbl", 5, 155, 675);
            PartNumEditedLbl.Leave += new EventHandler(PartNumMask_Leave);
            HardwareNumEditedLbl = AddText(settingsTab, "HardwareNumEditedLbl", 5, 210, 675);
            HardwareNumEditedLbl.Leave += new EventHandler(HardwareMask_Leave);
            HexTextOne = AddText(settingsTab, "HexTextOne", 0, 0, 10);
            HexTextTwo = AddText(settingsTab, "HexTextTwo", 0, 0, 10);
            HexTextOne.Visible = HexTextTwo.Visible = false;
            HexTextOne.TextChanged += new EventHandler(RefreshDisplayInfo);
            HexTextTwo.TextChanged += new EventHandler(RefreshDisplayInfo);
            channelGroup = new GroupBox { Text = "Channels", Location = new Point(5, 245), Size = new Size(675, 140) };
            settingsTab.Controls.Add(channelGroup);
            ChannelEnableOne = AddCheck(channelGroup, "ChannelEnableOne", "", 10, 20);
            ChannelEnableTwo = AddCheck(channelGroup, "ChannelEnableTwo", "", 10, 50);
            ChannelEnableThree = AddCheck(channelGroup, "ChannelEnableThree", "", 10, 80);
            ChannelEnableFour = AddCheck(channelGroup, "ChannelEnableFour", "", 10, 110);
            ChannelValueOne = AddText(channelGroup, "ChannelValueOne", 160, 18, 350);
            ChannelValueTwo = AddText(channelGroup, "ChannelValueTwo", 160, 48, 350);
            ChannelValueThree = AddText(channelGroup, "ChannelValueThree", 160, 78, 350);
            ChannelValueFour = AddText(channelGroup, "ChannelValueFour", 160, 108, 350);
            foreach (TextBox channel in new[] { ChannelValueOne, ChannelValueTwo, ChannelValueThree, ChannelValueFour })
                channel.TextChanged += new EventHandler(RefreshChannelNames);

            AddLabel(deviceTab, "Firmware", 5, 10);
            txtMaskActive = AddText(deviceTab, "txtMaskActive", 110, 7, 200);
            AddLabel(deviceTab, "Device ID", 5, 40);
            CodeBox = AddText(deviceTab, "CodeBox", 110, 37, 200);
            AddLabel(deviceTab, "Hardware", 5, 70);
            txtHardwareNum = AddText(deviceTab, "txtHardwareNum", 110, 67, 200);
            advancedPanel = new Panel { Location = new Point(320, 0), Size = new Size(300, 390) };
            deviceTab.Controls.Add(advancedPanel);
            TextBox[] info = new TextBox[9];
            for (int i = 0; i < info.Length; i++) info[i] = AddText(advancedPanel, "InfoBox" + (i + 1), 5, 7 + 30 * i, 280);
            InfoBoxOne = info[0]; InfoBoxTwo = info[1]; InfoBoxThree = info[2]; InfoBoxFour = info[3]; InfoBoxFive = info[4];
            InfoBoxSeven = info[5]; InfoBoxEight = info[6]; InfoBoxNine = info[7]; InfoBoxTen = info[8];

            EnableCheckTwo = AddCheck(buttonsTab, "EnableCheckTwo", "Button 1", 5, 10);
            EnableCheckThree = AddCheck(buttonsTab, "EnableCheckThree", "Button 2", 5, 40);
            EnableCheckFour = AddCheck(buttonsTab, "EnableCheckFour", "Button 3", 5, 70);
            EnableCheckFive = AddCheck(buttonsTab, "EnableCheckFive", "Button 4", 5, 100);
            ExtraOptionCheck = AddCheck(buttonsTab, "ExtraOptionCheck", "Button 5", 5, 130);
            txtDesignSpeed = AddText(buttonsTab, "txtDesignSpeed", 240, 8, 300);
            txtDesignRPM = AddText(buttonsTab, "txtDesignRPM", 240, 38, 300);
            txtDesignEthanol = AddText(buttonsTab, "txtDesignEthanol", 240, 68, 300);
            GetECUEditedText = AddText(buttonsTab, "GetECUEditedText", 240, 98, 300);
            txtDesignExtra = AddText(buttonsTab, "txtDesignExtra", 240, 128, 300);

            rightGroupBox = new GroupBox { Location = new Point(785, 98), Size = new Size(140, 300) };
            saveButton = AddButton(rightGroupBox, "saveButton", "Save", 10, 15, SaveSettingsClick);
            loadButton = AddButton(rightGroupBox, "loadButton", "Load", 10, 45, LoadSettingsClick);
            scanButton = AddButton(rightGroupBox, "scanButton", "Compare", 10, 75, CompareSettingsClick);
            resetButton = AddButton(rightGroupBox, "resetButton", "Factory reset", 10, 105, FactoryResetClick);
            pickFileButton = AddButton(rightGroupBox, "pickFileButton", "Pick file", 10, 135, PickFileButtonClick);
            stopButton = AddButton(rightGroupBox, "stopButton", "Exit", 10, 165, Form1Close);
            helpButton = AddButton(rightGroupBox, "helpButton", "Help", 10, 195, null);
            advancedButton = AddButton(rightGroupBox, "advancedButton", "Advanced", 10, 225, null);
            applyButton = AddButton(rightGroupBox, "applyButton", "Apply", 10, 255, null);
            OptionsGroup = new GroupBox { Name = "OptionsGroup", Text = "Options", Location = new Point(930, 98), Size = new Size(75, 270), Visible = false };
            CheckBox[] flags = new CheckBox[8];
            for (int i = 0; i < flags.Length; i++) flags[i] = AddCheck(OptionsGroup, "FlagBox" + (i + 1), "F" + (i + 1), 8, 20 + 30 * i);
            FlagBoxOne = flags[0]; FlagBoxTwo = flags[1]; FlagBoxThree = flags[2]; FlagBoxFour = flags[3];
            FlagBoxFive = flags[4]; FlagBoxSix = flags[5]; FlagBoxSeven = flags[6]; FlagBoxEight = flags[7];

            sidePanel = new Panel { Location = new Point(710, 405), Size = new Size(295, 115) };
            autoRepeatCheckBox = AddCheck(sidePanel, "autoRepeatCheckBox", "Auto repeat", 5, 0);
            verboseCheckBox = AddCheck(sidePanel, "verboseCheckBox", "Verbose", 150, 0);
            customTextBox = AddText(sidePanel, "customTextBox", 5, 28, 100);
            filePathTextBox = AddText(sidePanel, "filePathTextBox", 5, 58, 285);
            browseButton = AddButton(sidePanel, "browseButton", "Browse...", 5, 85, PickFileButtonClick);
            openButton = AddButton(sidePanel, "openButton", "Import", 150, 85, ImportFileClick);

            statusLabel = new Label { Name = "statusLabel", Location = new Point(5, 530), Size = new Size(900, 20) };
            Controls.AddRange(new Control[] { statusLabel, sidePanel, OptionsGroup, rightGroupBox, MainTabs, dynamicPanel, mainMenu });
            MainMenuStrip = mainMenu;

            portTimer = new Timer(components) { Interval = 1000, Enabled = true };
            portTimer.Tick += new EventHandler(RefreshPortList);
            slideTimer = new Timer(components) { Interval = 100, Enabled = true };
            slideTimer.Tick += new EventHandler(OnSlideTick);
            ResumeLayout(false);
            PerformLayout();
        }

        private static Label AddLabel(Control parent, string text, int x, int y)
        {
            Label label = new Label { Text = text, Location = new Point(x, y), AutoSize = true };
            parent.Controls.Add(label);
            return label;
        }

        private static ComboBox AddCombo(Control parent, string name, int x, int y, int width)
        {
            ComboBox combo = new ComboBox { Name = name, Location = new Point(x, y), Width = width, DropDownStyle = ComboBoxStyle.DropDownList };
            parent.Controls.Add(combo);
            return combo;
        }

        private static CheckBox AddCheck(Control parent, string name, string text, int x, int y)
        {
            CheckBox check = new CheckBox { Name = name, Text = text, Location = new Point(x, y), Width = 140 };
            parent.Controls.Add(check);
            return check;
        }

        private static TextBox AddText(Control parent, string name, int x, int y, int width)
        {
            TextBox text = new TextBox { Name = name, Location = new Point(x, y), Width = width };
            parent.Controls.Add(text);
            return text;
        }

        private static Button AddButton(Control parent, string name, string text, int x, int y, EventHandler click)
        {
            Button button = new Button { Name = name, Text = text, Location = new Point(x, y), Width = 120 };
            if (click != null) button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }
    }
}
