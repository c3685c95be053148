/*
 * Holds fixed strings under sparse integer keys in one static dictionary, read through Get.
 */
using System.Collections.Generic;

namespace Strings
{
    internal static class StringTable
    {
        /// <summary>
        /// Keys are not contiguous; the entry at 1318 is a format string writing six values as
        /// two-digit uppercase hex, so values 1, 2, 3, 4, 5 and 255 give "1BEB0102030405FF".
        /// </summary>
        private static readonly Dictionary<int, string> Texts = new Dictionary<int, string>
        {
            { 0, "CD220" }, { 14, "LD240" }, { 60, "TX-IV" }, { 74, "TX-T" }, { 88, "MAX HP" }, { 102, "MAX HP II" },
            { 208, " [RD Mode]" }, { 232, ".bmp" }, { 244, ".bin" }, { 260, ".cfg" }, { 272, "Load Error!" },
            { 298, ".txt" }, { 310, "btnScript" }, { 320, "Start Script" }, { 348, "X" }, { 354, "\r\n" },
            { 362, "Finished!" }, { 384, "RD" }, { 392, "BTHENUM" }, { 414, "No device found, check the COM port" },
            { 486, " " }, { 492, "08" }, { 500, "\n" }, { 506, "-" }, { 512, "AA" }, { 520, "1D49A809" },
            { 540, "\0" }, { 546, "PD300" }, { 560, "1B40" }, { 572, "Error" }, { 586, "0C" },
            { 594, "Device ID: " }, { 620, "Device ID unknown" }, { 740, "Read failed!" }, { 768, "00" },
            { 776, "0000" }, { 854, "1D49A909" }, { 874, "1D49A90A01" }, { 910, "1D49A90A00" }, { 954, "1D49A2" },
            { 1318, "1BEB{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}" }, { 1402, "A5" },
            { 33432, "COM" }, { 33772, "Ethernet" }, { 33792, "Wi-Fi" }, { 33806, "127.0.0.1" }, { 33836, "9100" }
        };

        public static string Get(int key)
        {
            // The dictionary indexer throws KeyNotFoundException for a key not in the table rather
            // than returning null.
            return Texts[key];
        }
    }
}
