using System;
using System.Text;
using Commands;
using DeviceProtocol;

namespace TextCodec
{
    internal static class ByteHelpers
    {
        // The first run of digits in the text ("COM7" -> 7, "P 500" -> 500, "Off" -> 0).
        public static int ParseNumber(string text)
        {
            string digits = "";
            foreach (char c in text)
            {
                if (char.IsDigit(c)) digits += c;
                else if (digits != "") break;
            }
            // A digit run too long for an int throws OverflowException.
            return digits == "" ? 0 : int.Parse(digits);
        }

        public static byte[] ToBytes(string hex)
        {
            // An odd final digit is ignored, so "A1A" gives { 0xA1 }. A pair that is not hex
            // throws FormatException.
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++) data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return data;
        }

        // hex: the bytes as hex digits. Else text; with valueBytes > 0 the reply is a list,
        // [selection][value] line CR LF [value] line ..., whose value bytes are left out
        // and whose other control bytes are shown as hex digits.
        public static string BytesToText(byte[] data, bool hex, int valueBytes)
        {
            if (hex) return BitConverter.ToString(data).Replace("-", "");
            StringBuilder text = new StringBuilder();
            // In list mode, starts past the selection byte and the first value bytes: at index 2
            // when valueBytes is 1.
            for (int i = valueBytes > 0 ? 1 + valueBytes : 0; i < data.Length; i++)
            {
                if (data[i] >= 0x20 || data[i] == 0x0D || data[i] == 0x0A) text.Append((char)data[i]);
                else if (valueBytes > 0) text.Append(data[i].ToString("X2"));
                // Skips the value bytes that open the next line.
                if (valueBytes > 0 && data[i] == 0x0A) i += valueBytes;
            }
            return text.ToString();
        }

        // Swaps high and low byte of each character of four hex digits.
        public static string SwapHighLowBytes(string hex)
        {
            StringBuilder swapped = new StringBuilder();
            // "0041A1B2" gives "4100B2A1". One to three trailing digits are dropped.
            for (int i = 0; i + 4 <= hex.Length; i += 4) swapped.Append(hex, i + 2, 2).Append(hex, i, 2);
            return swapped.ToString();
        }

        public static string JoinValues(string separator, int[] values)
        {
            return values == null ? "" : string.Join(separator, values);
        }

        public static int[] SplitValues(string text, string[] separators)
        {
            // An entry that is not a whole number throws FormatException.
            return Array.ConvertAll(text.Split(separators, StringSplitOptions.RemoveEmptyEntries), int.Parse);
        }

        // Asks the device on the port who it is, at each baud rate from baudIndex on. info gets
        // its model ID and type as hex, its ROM version, firmware, model and decimal code.
        public static int CheckECUMask(string port, string[] bauds, ref int baudIndex, ref string[] info)
        {
            byte[][] ask = { CommandBytes.GsIdType3, CommandBytes.GsIdType65, CommandBytes.StatusCmd, CommandBytes.PrinterIdCmd };
            SerialConnection dev = new SerialConnection();
            for (int n = 0; n < bauds.Length; n++)
            {
                // Starts at the last rate that worked and wraps. With four rates and baudIndex 2,
                // it tries 2, 3, 0, 1. A negative index starts at 0.
                int i = (Math.Max(baudIndex, 0) + n) % bauds.Length;
                if (!dev.ConnectPort(port, ParseNumber(bauds[i]))) continue;
                try
                {
                    byte[] type = new byte[1];
                    dev.ClearInputBuffer();
                    dev.SendData(CommandBytes.GsIdType2, false);
                    // The continue still runs the finally, so the port is closed before the next
                    // rate is tried.
                    if (dev.TryReadBytes(ref type, 1, 300) == 0) continue;
                    dev.SendData(CommandBytes.GsIdType1, false);
                    // info needs at least six entries: two set here and one per entry of ask.
                    info[0] = BytesToText(dev.ReadExact(1, 300), true, 0);
                    info[1] = BytesToText(type, true, 0);
                    for (int k = 0; k < ask.Length; k++)
                    {
                        dev.SendData(ask[k], false);
                        info[k + 2] = BytesToText(dev.ReadAvailable(0, 999), false, 0);
                    }
                    // Kept so that the next call starts at this rate.
                    baudIndex = i;
                    return type[0];
                }
                finally
                {
                    dev.Disconnect();
                }
            }
            return -1;
        }

        // The codes in brackets after a model name: "MAX HP [E1][E2]".
        public static string GetFirstCode(string model)
        {
            return BracketCode(model, 0);
        }

        public static string GetSecondCode(string model)
        {
            return BracketCode(model, 1);
        }

        private static string BracketCode(string model, int n)
        {
            string[] parts = model.Split('[', ']');
            // "MAX HP [E1][E2]" splits into "MAX HP ", "E1", "", "E2", "", so code n sits at index
            // 1 + 2n. A missing code gives "".
            return parts.Length > 1 + 2 * n ? parts[1 + 2 * n] : "";
        }

        // "PC850 Multilingual" -> 850, "WPC1252" -> 1252.
        public static int ParseCodePage(string charset)
        {
            int at = charset.IndexOf("PC");
            return at < 0 ? 0 : ParseNumber(charset.Substring(at + 2));
        }

        // "Big5 (950)" -> 950.
        public static int ParseCodePageLong(string charset)
        {
            int at = charset.IndexOf('(');
            return at < 0 ? 0 : ParseNumber(charset.Substring(at));
        }

        // The device's code tables, one "code=name" line each: their codes go into table,
        // in list order, and their names are returned.
        public static string[] ReadCodeTable(SerialConnection dev, ref int[] table)
        {
            dev.SendData(CommandBytes.CodePageCmd, false);
            string[] lines = BytesToText(dev.ReadAvailable(0, 999), false, 0).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] names = new string[lines.Length];
            // Always 256 entries, with -1 past the listed ones. Lines beyond 256 get no code, and
            // their names stay null.
            table = new int[256];
            for (int i = 0; i < table.Length; i++)
            {
                table[i] = -1;
                if (i >= lines.Length) continue;
                table[i] = ParseNumber(lines[i]);
                // A line without '=' keeps its whole text as the name.
                names[i] = lines[i].Substring(lines[i].IndexOf('=') + 1);
            }
            return names;
        }
    }
}
