/*
 * Covers finding the port and reading settings. It uses the port list and its description, reads
 * from each device family, and reads in RD mode. It also tries a port whose device has gone, a
 * port that never answers, and a TCP link that stands in for Wi-Fi and Ethernet. The network test
 * sets up its own echoing listener instead of a device process, so it can check every byte of the
 * identify exchange.
 */
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DeviceProtocol;
using Xunit;

namespace VFD_Setup.Tests
{
    // Find the device's port, read its settings.
    public class ReadTests
    {
        [Fact]
        public void PortListSelectsAndDescribesTheStandInPort()
        {
            using (new StandIn(0, 11))
            using (Window window = new Window())
            {
                window.Until(() => window.Text("ProfileCombo").StartsWith("COM11 "));
                Assert.StartsWith("USB VID_0403 PID_6001", window.Text("portLabel"));
                Assert.True(window.Get<ComboBox>("ModelCombo").Visible);
                // A second device on the usbser service adds a second port to the list, and its
                // entry ends with a bell character while the model choice is hidden.
                using (new StandIn(0, 12, "usbser"))
                {
                    ComboBox ports = window.Get<ComboBox>("ProfileCombo");
                    window.Until(() => ports.Items.Count == 2);
                    // The list order of the two ports is not fixed, so the COM12 entry is looked
                    // up.
                    ports.SelectedIndex = ports.Items[0].ToString().StartsWith("COM12") ? 0 : 1;
                    Assert.EndsWith("\a", window.Text("ProfileCombo"));
                    Assert.False(window.Get<ComboBox>("ModelCombo").Visible);
                }
            }
        }

        [Theory]
        [InlineData(0, "Device ID: 100200", "MAX HP", "100%", "00570045004C0043004F004D0045")]
        [InlineData(1, "Device ID: 100201", "CD220", "100%", "48454C4C4F20574F524C44")]
        [InlineData(2, "Device ID: 100202", "CD220", "100%", "48454C4C4F20574F524C44")]
        [InlineData(3, "Device ID: 100203", "CD220", "100%", "48454C4C4F20574F524C44")]
        [InlineData(4, "Device ID: 657300", "PD300", "75%", "00500044003300300030002000520045004100440059")]
        [InlineData(5, "Device ID: 100205", "LD240", "75%", "004C0044003200340030002000520045004100440059")]
        [InlineData(6, "Device ID: 100206", "CD220", "100%", "48454C4C4F20574F524C44")]
        [InlineData(7, "Device ID: 100207", "TX-T", "100%", "0808080808")]
        [InlineData(8, "Device ID: 100208", "TX-IV", "50%", "0808080808")]
        public void ReadFillsTheWindowFromTheDevice(int family, string status, string model, string brightness, string line)
        {
            using (new StandIn(family, 20 + family))
            using (Window window = new Window("", 20 + family))
            {
                window.Click("connectButton");
                Assert.Empty(window.Messages);
                Assert.Equal(status, window.Text("statusLabel"));
                Assert.Equal(model, window.Text("ModeSelectCombo"));
                Assert.Equal(brightness, window.Text("SlotCombo"));
                Assert.StartsWith(line, window.Line("FirstDigitBoxes"));
                if (family == 7) Assert.Equal("Coffee 2.50", window.Text("ChannelValueOne"));
                if (family == 8) Assert.Equal("Channel A", window.Text("ChannelValueOne"));
            }
        }

        [Fact]
        public void ReadInRdModeFillsTheInfoBoxes()
        {
            using (new StandIn(0, 30))
            using (Window window = new Window("RD", 30))
            {
                window.Click("connectButton");
                Assert.Equal("Info 18", window.Text("InfoBox5"));
                Assert.Equal("Info 66", window.Text("InfoBox6"));
            }
        }

        [Fact]
        public void ReadWithoutDeviceSaysSoAndEnablesTheWindow()
        {
            Window window;
            // The device process ends before Connect is clicked, but the window was built while
            // COM31 still existed.
            using (new StandIn(0, 31)) window = new Window("", 31);
            using (window)
            {
                window.Click("connectButton");
                Assert.Equal(new[] { "No device found, check the COM port" }, window.Messages);
                Assert.True(window.Get<Button>("connectButton").Enabled);
            }
        }

        [Fact]
        public void IdentifyingASilentPortGivesMinusOne()
        {
            // socat's other end throws away every byte and never replies.
            using (Process silent = StandIn.Fake(32, "cat >/dev/null"))
            {
                int baud = 0;
                string[] info = { "", "", "", "", "", "" };
                // Identification returns -1 when no listed baud rate gets a reply.
                Assert.Equal(-1, TextCodec.ByteHelpers.CheckECUMask("COM32", new[] { "9600", "19200" }, ref baud, ref info));
                silent.Kill();
            }
        }

        [Fact]
        public void IdentifyingOverTheNetworkLinkKeepsEveryByte()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 9100);
            listener.Start();
            // A display on the network link: after 50 ms, GS I n gets its answer and any other frame comes back as sent.
            new Thread(() =>
            {
                // Accepts two connections: one for the identification, one for the
                // SerialConnection below.
                for (int connection = 0; connection < 2; connection++)
                    using (NetworkStream stream = listener.AcceptTcpClient().GetStream())
                    {
                        byte[] frame = new byte[256];
                        try
                        {
                            for (int n; (n = stream.Read(frame, 0, frame.Length)) > 0; )
                            {
                                // A 3-byte frame starting with 0x1D is answered by its third byte
                                // n. n 2 gives 07, n 1 gives 8B, and any other n gives "Ç" and n
                                // in decimal, such as "Ç65" for n 65. Any other frame is sent back
                                // as it came.
                                byte[] reply = n != 3 || frame[0] != 0x1D ? frame.Take(n).ToArray() : frame[2] == 2 ? new byte[] { 7 }
                                    : frame[2] == 1 ? new byte[] { 0x8B } : Encoding.GetEncoding(28591).GetBytes("Ç" + frame[2]);
                                // The 50 ms delay makes each reply arrive after the request has
                                // been sent.
                                Thread.Sleep(50);
                                stream.Write(reply, 0, reply.Length);
                            }
                        }
                        catch (System.IO.IOException) { }
                    }
            }) { IsBackground = true }.Start();
            int baud = 0;
            string[] info = { "", "", "", "", "", "" };
            // The returned 7 is the same value as the byte sent back for GS I 2.
            Assert.Equal(7, TextCodec.ByteHelpers.CheckECUMask("Wi-Fi", new[] { "9600" }, ref baud, ref info));
            // The six answers are stored in the order n 1, 2, 3, 65, 112, 4, as hex for single
            // bytes and as text for the Ç replies.
            Assert.Equal(new[] { "8B", "07", "Ç3", "Ç65", "Ç112", "Ç4" }, info);
            SerialConnection link = new SerialConnection();
            Assert.True(link.ConnectPort("Ethernet", 9600));
            // The echoed 0xAA and 0xC7 come back as the characters with those same values, so
            // bytes above 0x7F are not lost.
            Assert.Equal("\u00AA\u00C7", link.SendAndReadString(new byte[] { 0xAA, 0xC7 }, 2));
            link.Disconnect();
            listener.Stop();
        }
    }
}
