using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using LABViewTCP;

namespace HoldingsExample
{
    // Does LabVIEW's part: calls Holdings in LabVIEW's order against a Data Server and prints what each call returns
    class Program
    {
        static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1";
            string folder = Path.GetTempPath();
            // The data buffer is 1000 floats, 4000 bytes, and its address travels as an int by
            // ref.
            int debugVersion = 0, dataLength = 1000, dataBuffer = LowMemory.Allocate(dataLength * 4);

            Console.WriteLine("niConnect_(" + address + "): " + Holdings.niConnect_(address, ref debugVersion, ref dataLength, ref dataBuffer));
            Console.WriteLine("niConnect_(): " + Holdings.niConnect_());
            Setup(folder);
            Console.WriteLine("niStartAcquisition_: " + Holdings.niStartAcquisition_());
            // Four rounds of the data buffer, each showing at most 8 floats read from dataBuffer +
            // index * 4.
            ReadRounds(4, "Data", Holdings.niBufLevelData_, Holdings.niReleaseData_, dataLength, 8,
                index => Marshal.PtrToStructure<float>(new IntPtr(dataBuffer + index * 4)));
            Console.WriteLine("niStopAcquisition_: " + Holdings.niStopAcquisition_(false));

            // slot is passed by ref here and the same variable goes on to niSpinAmpConfigChange_.
            int scans = 4, slot = 2;
            StatusScanResults results = Holdings.niSpinAmpStatusScan_(ref scans, ref slot);
            Console.WriteLine("niSpinAmpStatusScan_: NoShuntAve01 " + results.NoShuntAve01 + ", NoShuntSTD01 " + results.NoShuntSTD01
                + ", PosShuntAve01 " + results.PosShuntAve01 + ", NegShuntAve01 " + results.NegShuntAve01 + ", XAccelCalibration " + results.XAccelCalibration
                + ", SA_ID " + results.SA_ID + ", HED_ID " + results.HED_ID + ", SA_Config " + results.SA_Config
                + ", IWS_Cal_Number " + results.IWS_Cal_Number + ", IWS_Physical_Info " + results.IWS_Physical_Info + ", IWS_ID " + results.IWS_ID);
            Console.WriteLine("niSpinAmpConfigChange_: " + Holdings.niSpinAmpConfigChange_(ref slot));
            string modules = Path.Combine(folder, "ModuleProperties.txt");
            // niGetModuleProperties_ writes the file that is read back and joined here.
            Console.WriteLine("niGetModuleProperties_: " + Holdings.niGetModuleProperties_(modules) + ": " + string.Join(" | ", File.ReadAllLines(modules)));
            Console.WriteLine("niDisconnectFromServer_: " + Holdings.niDisconnectFromServer_());

            // The GPS buffer is 120 doubles, 960 bytes; dataLength and dataBuffer are reused from
            // the first session.
            int gpsLength = 120, gpsBuffer = LowMemory.Allocate(gpsLength * 8);
            Console.WriteLine("niConnectWithGPS_(" + address + "): " + Holdings.niConnectWithGPS_(address, ref debugVersion, ref dataLength, ref dataBuffer, ref gpsLength, ref gpsBuffer));
            Console.WriteLine("niConnect_(): " + Holdings.niConnect_());
            Setup(folder);
            Console.WriteLine("niStartAcquisition_: " + Holdings.niStartAcquisition_());
            // Three rounds of the GPS buffer, each showing at most 6 doubles read from gpsBuffer +
            // index * 8.
            ReadRounds(3, "GPS", Holdings.niBufLevelGPS_, Holdings.niReleaseGPS_, gpsLength, 6,
                index => Marshal.PtrToStructure<double>(new IntPtr(gpsBuffer + index * 8)));
            Console.WriteLine("niStopAcquisition_: " + Holdings.niStopAcquisition_(false));
            Console.WriteLine("niDisconnectFromServer_: " + Holdings.niDisconnectFromServer_());
        }

        // The channel list file that niSetupRequest_ writes, then the file of count, scan rate and channel names that LabVIEW writes back
        static void Setup(string folder)
        {
            string request = Path.Combine(folder, "AllAnalogChannelList.txt"), update = Path.Combine(folder, "VerifiedChannelList.txt");
            Console.WriteLine("niSetupRequest_: " + Holdings.niSetupRequest_(request) + ": " + string.Join(" | ", File.ReadAllLines(request)));
            // Skips the first two lines of the request file and keeps the text before the first
            // ';' of each remaining line, up to 4 names. For example, "Ch1;V" gives "Ch1". If
            // fewer than 4 lines follow, fewer names are sent.
            var names = File.ReadAllLines(request).Skip(2).Select(line => line.Split(';')[0]).Take(4).ToList();
            // The written file holds the name count, the rate 30, then one name per line.
            File.WriteAllLines(update, new[] { names.Count.ToString(), "30" }.Concat(names));
            Console.WriteLine("niSetupUpdate_(" + string.Join(", ", names) + " at 30 scans/s): " + Holdings.niSetupUpdate_(update));
        }

        /// <summary>
        /// The delegates match the level and release calls by their ref parameters, so ReadRounds
        /// serves both the data buffer and the GPS buffer.
        /// </summary>
        delegate int BufferLevel(ref int startLocation, ref int numberOfValues);
        delegate int BufferRelease(ref int releaseCount);

        // LabVIEW's rounds on a buffer: its level, the first values from the start location round the end, then the release
        static void ReadRounds(int rounds, string buffer, BufferLevel level, BufferRelease release, int length, int shown, Func<int, object> value)
        {
            for (int round = 0; round < rounds; round++)
            {
                // Waits 500 ms before each level query.
                Thread.Sleep(500);
                // Both values start at 0 and are filled by the level call.
                int start = 0, count = 0;
                Console.WriteLine("niBufLevel" + buffer + "_: " + level(ref start, ref count) + ", start " + start + ", values " + count);
                // index % length wraps past the buffer end. For example, with length 1000, start
                // 998 and 5 values, it reads 998, 999, 0, 1, 2. The Select runs only when
                // string.Join enumerates it.
                var values = Enumerable.Range(start, Math.Min(count, shown)).Select(index => value(index % length));
                Console.WriteLine("  first values: " + string.Join(", ", values));
                // The printed count is taken before release runs, so it shows the count handed to
                // the call even if release changes it.
                Console.WriteLine("niRelease" + buffer + "_(" + count + "): " + release(ref count));
            }
        }
    }
}
