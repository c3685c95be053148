// Device stand-in: a VFD customer display of one family (0-8) on a pseudo-terminal, for running
// VFD_Setup where no display is attached. Started as `mono VfdDevice.exe <family> <port> [usbser]`:
// socat makes the pty and links it as COM<port> in the current folder, /dev/ttyACM<port> links to it
// too, and the port is registered in the registry as Windows registers a USB serial port. It answers
// the commands VFD_Setup sends, from a state it keeps (what is written is returned on the next read),
// writes that state to COM<port>.state, and removes the links and the registry entries on SIGINT/SIGTERM.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Mono.Unix;
using Mono.Unix.Native;

namespace VfdDevice
{
    internal static class Program
    {
        private const string Comm = @"HARDWARE\DEVICEMAP\SERIALCOMM", Enum = @"SYSTEM\CurrentControlSet\Enum\USB\VID_0403&PID_6001";

        private static int Main(string[] args)
        {
            int family = int.Parse(args[0]), port = int.Parse(args[1]);
            string link = "COM" + port, acm = "/dev/ttyACM" + port;
            ProcessStartInfo start = new ProcessStartInfo("socat", "PTY,link=" + link + ",raw,echo=0 STDIO")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            Process socat = Process.Start(start);
            while (!File.Exists(link)) Thread.Sleep(20);
            if (File.Exists(acm)) File.Delete(acm);
            new UnixSymbolicLinkInfo(link).GetContents().CreateSymbolicLink(acm);
            using (RegistryKey comm = Registry.LocalMachine.CreateSubKey(Comm)) comm.SetValue(@"\Device\VfdStandIn" + port, link);
            using (RegistryKey device = Registry.LocalMachine.CreateSubKey(Enum + @"\VFD" + port))
            {
                device.SetValue("FriendlyName", "VFD display stand-in (" + link + ")");
                device.SetValue("Service", args.Length > 2 ? args[2] : "FTDIBUS");
                using (RegistryKey parameters = device.CreateSubKey("Device Parameters")) parameters.SetValue("PortName", link);
            }
            Display display = new Display(family, socat.StandardInput.BaseStream, link + ".state");
            Thread reader = new Thread(() => display.Run(socat.StandardOutput.BaseStream)) { IsBackground = true };
            reader.Start();
            Console.WriteLine("family " + family + " on " + link);
            UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });
            socat.Kill();
            File.Delete(acm);
            File.Delete(link);
            using (RegistryKey comm = Registry.LocalMachine.OpenSubKey(Comm, true)) comm.DeleteValue(@"\Device\VfdStandIn" + port, false);
            Registry.LocalMachine.DeleteSubKeyTree(Enum + @"\VFD" + port, false);
            return 0;
        }
    }

    internal class Display
    {
        private static readonly string[][] Lists =
        {
            new[] { "EPSON", "DSP800", "AEDEX", "UTC/S", "UTC/P", "CD5220" },
            new[] { "2x20", "4x20" },
            new[] { "PC437 USA", "PC850 Multilingual", "PC852 Latin 2", "PC866 Cyrillic", "WPC1252", "Big5 (950)", "GB2312 (936)" },
            new[] { "Standard", "Katakana", "Decimal Page" },
            new[] { "25%", "50%", "75%", "100%" }
        };
        private static readonly string[] Models = { "MAX HP [E1][E2]", "CD220", "CD220", "CD220", "PD300", "LD240", "CD220", "TX-T", "TX-IV" };
        private static readonly Encoding Latin = Encoding.GetEncoding(28591);

        private readonly int family;
        private readonly Stream output;
        private readonly string statePath;
        private readonly List<byte> input = new List<byte>();
        private Dictionary<string, byte[]> state;

        public Display(int family, Stream output, string statePath)
        {
            this.family = family;
            this.output = output;
            this.statePath = statePath;
            Reset();
        }

        // Factory defaults.
        private void Reset()
        {
            state = new Dictionary<string, byte[]>();
            if (family == 0 || family == 7)
            {
                state["sel"] = new byte[] { 0x30, 0x30, 0x30, 0x30, 0x33 };
                state["timeout"] = new byte[] { 1, 0x2C, 0x01 };
            }
            if (family == 0)
            {
                state["lineflags"] = new byte[] { 1, 1 };
                state["line1"] = Encoding.Unicode.GetBytes("WELCOME");
                state["line2"] = Encoding.Unicode.GetBytes("THANK YOU");
                state["flags"] = new byte[] { 0x05, 0xFF };
            }
            if (family == 7)
            {
                state["chanflags"] = new byte[] { 1, 0, 1, 0 };
                string[] texts = { "Coffee 2.50", "Tea 1.80", "", "Cake 3.20" };
                for (int i = 0; i < texts.Length; i++) state["chan" + (i + 1)] = Latin.GetBytes(texts[i]);
            }
            if (family == 4 || family == 5)
            {
                byte[] record = new byte[family == 4 ? 116 : 157];
                int line1 = family == 4 ? 34 : 37, line2 = family == 4 ? 76 : 77;
                byte[] settings = family == 4 ? new byte[] { 11, 0x33, 15, 1, 16, (byte)'2', 17, (byte)'1' } : new byte[] { 2, 0, 3, 3, 4, 1, 6, 2, 7, 1 };
                for (int i = 0; i < settings.Length; i += 2) record[settings[i]] = settings[i + 1];
                Encoding.BigEndianUnicode.GetBytes(Models[family] + " READY").CopyTo(record, line1);
                Encoding.BigEndianUnicode.GetBytes("HAVE A NICE DAY").CopyTo(record, line2);
                state["record"] = record;
            }
            if (family == 8) state["record"] = Latin.GetBytes(new string('\0', 11) + "10102100000\0\0\0\u00AA");
            if (family == 1 || family == 2 || family == 3 || family == 6)
            {
                state["record"] = new byte[127];
                new byte[] { 0xAA, 2, 1, 0, 1, 0, 3 }.CopyTo(state["record"], 0);
                Latin.GetBytes("HELLO WORLD".PadRight(20) + "LINE TWO".PadRight(40)).CopyTo(state["record"], 7);
            }
            Save();
        }

        private void Save()
        {
            File.WriteAllLines(statePath, state.Select(item => item.Key + "=" + BitConverter.ToString(item.Value).Replace("-", "")));
        }

        private void Reply(params byte[] data)
        {
            output.Write(data, 0, data.Length);
            output.Flush();
        }

        public void Run(Stream source)
        {
            byte[] chunk = new byte[4096];
            DateTime last = DateTime.Now;
            Thread pump = new Thread(() =>
            {
                int count;
                while ((count = source.Read(chunk, 0, chunk.Length)) > 0)
                    lock (input)
                    {
                        input.AddRange(chunk.Take(count));
                        last = DateTime.Now;
                    }
            }) { IsBackground = true };
            pump.Start();
            while (true)
            {
                lock (input)
                {
                    int used = input.Count == 0 ? 0 : Step();
                    if (used < 0 || (used == 0 && input.Count > 0 && (DateTime.Now - last).TotalMilliseconds > 1000)) used = 1;
                    if (used > 0)
                    {
                        input.RemoveRange(0, used);
                        continue;
                    }
                }
                Thread.Sleep(5);
            }
        }

        // > 0: the bytes of one command, handled; 0: a command not yet whole; -1: not a command.
        private int Match(params int[] prefix)
        {
            for (int i = 0; i < prefix.Length; i++)
            {
                if (i >= input.Count) return 0;
                if (prefix[i] >= 0 && input[i] != prefix[i]) return -1;
            }
            return prefix.Length;
        }

        // The end of data closed by A1 A1, counted from the start of the input; 0 while it has not come.
        private int UpToA1A1(int from)
        {
            for (int i = from; i + 1 < input.Count; i++) if (input[i] == 0xA1 && input[i + 1] == 0xA1) return i + 2;
            return 0;
        }

        private byte[] Take(int from, int count)
        {
            return input.Skip(from).Take(count).ToArray();
        }

        private int Step()
        {
            int n;
            if (pending != null) return Pending();
            if (expectRecord) return TakeRecord();
            if ((n = Match(0x1F, 0x72, 0x01, -1, -1, -1, -1)) != -1)
            {
                int length = n == 0 ? 0 : BitConverter.ToInt32(Take(3, 4), 0);
                if (n == 0 || input.Count < 7 + length) return 0;
                state["import"] = Take(7, length);
                Save();
                Reply(0xAA);
                return 7 + length;
            }
            if ((n = Match(0x1D, 0x48, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1)) != -1)
            {
                if (n == 0 || UpToA1A1(15) == 0) return 0;
                state["button" + input[13]] = Take(14, UpToA1A1(15) - 16);
                Save();
                Reply(0xAA);
                return UpToA1A1(15);
            }
            byte b = input[0];
            if (b == 0x08 || b == 0x00 || b == 0x0C || b == 0xA1) return 1;
            if ((n = Match(0x1B, 0x40)) != -1) return n;
            if ((n = Match(0x1D, 0x49, -1)) == 0) return 0;
            if (n > 0 && input[2] < 0x80 && input[2] != 0x15 && input[2] != 0x10) return Identify(input[2]);
            if ((n = Match(0x1D, 0x49, 0xA1, 0, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1)) != -1)
            {
                if (n == 0) return 0;
                Reset();
                Reply(0xAA);
                return n;
            }
            if ((n = Match(0x1D, 0x49, 0xC0, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1)) != -1) return n;
            if ((n = Match(0x1F, 0x43, 0x00)) != -1)
            {
                if (n > 0) Reply(Latin.GetBytes(string.Concat(Lists[3].Select((name, i) => i + "=" + name + "\r\n"))));
                return n;
            }
            if (family == 0 || family == 7) return ListFamily();
            if (family == 4 || family == 8) return FeedFamily();
            if (family == 5) return RecordFamily5();
            return RecordFamily();
        }

        // Family 0: a message line up to A1 A1; family 7: the channel's flag byte, then its text up to A1 A1.
        private string pending;

        private int Pending()
        {
            int skip = family == 7 ? 1 : 0, end = UpToA1A1(skip);
            if (end == 0) return 0;
            if (family == 7) state["chanflags"][pending[4] - '1'] = input[0];
            state[pending] = Take(skip, end - skip - 2);
            pending = null;
            Save();
            Reply(0xAA);
            return end;
        }

        // GS I n: who the device is.
        private int Identify(byte what)
        {
            switch (what)
            {
                case 1: Reply((byte)(family == 0 ? 0x8B : 0x40 + family)); break;
                case 2: Reply((byte)family); break;
                case 3: Reply(Latin.GetBytes("ROM 1.0" + family)); break;
                case 4: Reply(Latin.GetBytes(family == 4 ? "657300" : (100200 + family).ToString())); break;
                case 65: Reply(Latin.GetBytes("FW 2.1" + family)); break;
                case 0x70: Reply(Latin.GetBytes(Models[family])); break;
                default: Reply(Latin.GetBytes("Info " + what)); break;
            }
            return 3;
        }

        // Families 0 and 7: five lists, time-out, message lines (0), option flags (0) or channel texts (7).
        private int ListFamily()
        {
            int n;
            if ((n = Match(0x1D, 0x49, 0xA8, -1)) > 0)
            {
                byte what = input[3];
                if (what >= 1 && what <= 5)
                {
                    string end = what == 2 ? "\n" : "\r\n";
                    List<byte> reply = new List<byte> { state["sel"][what - 1] };
                    for (int i = 0; i < Lists[what - 1].Length; i++)
                        reply.AddRange(new[] { (byte)(0x30 + i) }.Concat(Latin.GetBytes(Lists[what - 1][i] + (i + 1 < Lists[what - 1].Length || what != 2 ? end : ""))));
                    if (what != 2) reply.Add(0x0B);
                    Reply(reply.ToArray());
                }
                else if (what == 8) Reply(state["timeout"].Concat(new byte[] { 0xAA }).ToArray());
                else if (what == 9 && family == 0) Reply(state["flags"][0], state["flags"][1], 0xAA);
                else if (what == 7)
                {
                    if (input.Count < 5) return 0;
                    int line = input[4];
                    byte[] text = state[(family == 0 ? "line" : "chan") + line];
                    byte flag = state[family == 0 ? "lineflags" : "chanflags"][line - 1];
                    Reply(new byte[] { 0xAA, flag }.Concat(text).Concat(family == 0 ? new byte[] { 0xAA } : new byte[0]).ToArray());
                    return 5;
                }
                else Reply(Latin.GetBytes("Info A8 " + what));
                return 4;
            }
            if ((n = Match(0x1D, 0x49, 0xA9, -1, -1)) > 0)
            {
                byte what = input[3];
                if (what >= 1 && what <= 5) state["sel"][what - 1] = input[4];
                else if (what == 8)
                {
                    if (input.Count < 7) return 0;
                    state["timeout"] = Take(4, 3);
                    n = 7;
                }
                else if (what == 9 && family == 0) state["flags"][0] = input[4];
                else if (what == 10) return 5;
                else if (what == 7)
                {
                    // family 0: 1D 49 A9 07 line flag, then the line; family 7: 1D 49 A9 07 channel, then flag and text.
                    if (family == 0 && input.Count < 6) return 0;
                    if (family == 0) state["lineflags"][input[4] - 1] = input[5];
                    pending = (family == 0 ? "line" : "chan") + input[4];
                    Reply(0xAA);
                    return family == 0 ? 6 : 5;
                }
                Save();
                Reply(0xAA);
                return n;
            }
            return n;
        }

        // Families 1, 2, 3, 6: 1D 49 A2 is answered 0x4B and followed by the 128-byte record; ESC EE reads it.
        private bool expectRecord;

        private int RecordFamily()
        {
            int n;
            if ((n = Match(0x1D, 0x49, 0xA2)) != -1)
            {
                if (n > 0) Reply(0x4B);
                expectRecord = n > 0;
                return n;
            }
            if ((n = Match(0x1B, 0xEE)) > 0) Reply(state["record"]);
            return n;
        }

        private int TakeRecord()
        {
            if (input.Count < 128) return 0;
            byte[] written = Take(0, 128), record = state["record"];
            Array.Copy(written, 1, record, 1, 4);
            record[6] = written[5];
            Array.Copy(written, 6, record, 7, 20);
            Array.Copy(written, 26, record, 27, 20);
            Array.Copy(written, 46, record, 67, 60);
            expectRecord = false;
            Save();
            return 128;
        }

        // Family 5: 2B, AA, EC AA, then the record after ESC EB, and 73 to keep it; ESC EC reads it.
        private int RecordFamily5()
        {
            int n;
            byte b = input[0];
            if (b == 0x2B || b == 0xAA || b == 0x73)
            {
                Reply(0xAA);
                return 1;
            }
            if ((n = Match(0xEC, 0xAA)) != -1)
            {
                if (n > 0) Reply(0xAA);
                return n;
            }
            if ((n = Match(0x1B, 0xEB)) > 0)
            {
                if (input.Count < 116) return 0;
                byte[] written = Take(0, 116), record = state["record"];
                byte[] places = { 7, 2, 3, 3, 4, 4, 5, 6, 6, 7 };
                for (int i = 0; i < places.Length; i += 2) record[places[i + 1]] = written[places[i]];
                Array.Copy(written, 36, record, 37, 80);
                Save();
                Reply(0xAA);
                return 116;
            }
            if ((n = Match(0x1B, 0xEC)) > 0) Reply(state["record"]);
            return n;
        }

        // Families 4 and 8: commands framed by 1D 49 15 01 ... 1D 49 15 1F.
        private bool reading, writing;

        private int FeedFamily()
        {
            int n;
            if ((n = Match(0x1D, 0x49, 0x15, -1)) > 0)
            {
                byte what = input[3];
                if (what == 1) reading = writing = false;
                if (what == 2) reading = true;
                if (what == 3 && family == 4) Reply(0xAA);
                if (what == 3 && family == 8)
                {
                    if (input.Count < 18) return 0;
                    Array.Copy(Take(4, 14), 0, state["record"], 11, 14);
                    Save();
                    writing = true;
                    return 18;
                }
                if (what == 0x1F && reading) Reply(state["record"]);
                if (what == 0x1F && writing) Reply(0, 0, 0, 0, 0, 0, 0xAA, 0xAA);
                return 4;
            }
            if (n == 0) return 0;
            if (family == 4 && input[0] == 0xAA) return 1;
            if (family == 4 && input[0] == 0x8B)
            {
                if (input.Count < 231) return 0;
                byte[] written = Take(0, 231), record = state["record"];
                record[11] = written[1];
                record[15] = written[2];
                record[16] = written[3];
                record[17] = written[4];
                Array.Copy(written, 6, record, 34, 40);
                Array.Copy(written, 48, record, 76, 40);
                Save();
                return 231;
            }
            if (family == 8 && (n = Match(0x1D, 0x49, 0x10, 0x00)) != -1)
            {
                if (n > 0) Reply(Latin.GetBytes(string.Join(",", Lists[1])));
                return n;
            }
            if (family == 8 && (n = Match(0x1C, 0xDD, 0x00, -1, 0x00)) > 0)
            {
                byte[] text = new byte[256];
                Encoding.BigEndianUnicode.GetBytes("Channel " + (char)('A' + (input[3] - 0xB0) / 16)).CopyTo(text, 0);
                Reply(text);
            }
            return n;
        }
    }
}
