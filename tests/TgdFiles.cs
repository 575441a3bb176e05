/*
 * Builds throwaway TGD test files and the values the tests expect back from them. Write lays out
 * an XML-style header for six channels, then a zero byte, then one 20-byte record per sample, with
 * fields taken from the per-record functions below. This lets the tests compare reader output
 * against these functions rather than against literal numbers. Folder makes a fresh temporary
 * directory on each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Tests
{
    // Writes TGD files as the README lays them out: SAMPLES, then a channel of each data type
    static class TgdFiles
    {
        /// <summary>
        /// Parallel arrays indexed by header channel 0 to 5; Write follows this order, and the
        /// record fields follow the Types order.
        /// </summary>
        public static readonly string[] Names = { "SAMPLES", "PRESSURE", "COUNT", "TEMPERATURE", "FLAGS", "TICKS" };
        public static readonly string[] Types = { "UInt32", "Int16", "Int32", "Single", "UInt16", "UInt32" };
        public static readonly string[] Units = { "time", "psi", "n", "degC", "bits", "us" };

        public static string Folder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "tgd-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Header numbers differ per channel, so a reader that mixes channels up fails; channel 1
        /// gets scale 1.5, display scale 3 and bias -0.25.
        /// </summary>
        public static double Scale(int channel) { return channel * 0.5 + 1; }
        public static double DisplayScale(int channel) { return channel * 2 + 1; }
        public static double Bias(int channel) { return -channel * 0.25; }

        /// <summary>
        /// Record 2 gives Int16 -201 and Int32 199993, while the UInt16 and UInt32 values sit above
        /// the signed maximum of their size.
        /// </summary>
        public static short Int16Value(int record) { return (short)(-100 * record - 1); }
        public static int Int32Value(int record) { return 100000 * record - 7; }
        public static float SingleValue(int record) { return record * 1.25f; }
        public static ushort UInt16Value(int record) { return (ushort)(60000 + record); }
        public static uint UInt32Value(int record) { return 4000000000u + (uint)record; }

        public static string Write(string folder, string name, int records = 3, string sampleUnits = "time", string numberOfChannels = "6")
        {
            // NUM_CHANS is passed as text so a test can give a non-number; REC_LEN 20 is
            // 4+2+4+4+2+4, the sizes of the fields written per record.
            var header = new StringBuilder("<TGD><DATE>2026-12-10</DATE><TIME>13:45:00</TIME><SYS_ID>VISTA-7</SYS_ID>");
            header.Append("<NUM_CHANS>" + numberOfChannels + "</NUM_CHANS><REC_LEN>20</REC_LEN>");
            header.Append("<USER_DATA_1>Well A</USER_DATA_1><USER_DATA_2>Run 4</USER_DATA_2>");
            for (var channel = 0; channel < Names.Length; channel++)
            {
                var units = channel == 0 ? sampleUnits : Units[channel];
                // Invariant culture writes the scale and bias numbers with a dot decimal separator
                // under any locale.
                header.AppendFormat(CultureInfo.InvariantCulture,
                    "<NAME_{0}>{1}</NAME_{0}><DATA_TYPE_{0}>{2}</DATA_TYPE_{0}><UNITS_{0}>{3}</UNITS_{0}><SCALE_{0}>{4}</SCALE_{0}><DISPLAY_SCALE_{0}>{5}</DISPLAY_SCALE_{0}><BIAS_{0}>{6}</BIAS_{0}>",
                    channel, Names[channel], Types[channel], units, Scale(channel), DisplayScale(channel), Bias(channel));
            }
            header.Append("</TGD>");

            var bytes = new List<byte>(Encoding.UTF8.GetBytes(header.ToString())) { 0 };
            for (var record = 0; record < records; record++)
            {
                /// <summary>
                /// The first field is the record index itself, which serves as the SAMPLES value.
                /// </summary>
                bytes.AddRange(BitConverter.GetBytes((uint)record));
                bytes.AddRange(BitConverter.GetBytes(Int16Value(record)));
                bytes.AddRange(BitConverter.GetBytes(Int32Value(record)));
                bytes.AddRange(BitConverter.GetBytes(SingleValue(record)));
                bytes.AddRange(BitConverter.GetBytes(UInt16Value(record)));
                bytes.AddRange(BitConverter.GetBytes(UInt32Value(record)));
            }
            var path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bytes.ToArray());
            return path;
        }

        public static IEnumerable<T> Values<T>(int records, Func<int, T> value)
        {
            return Enumerable.Range(0, records).Select(value);
        }
    }
}
