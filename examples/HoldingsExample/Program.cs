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
            int debugVersion = 0, dataLength = 1000, dataBuffer = LowMemory.Allocate(dataLength * 4);

            Console.WriteLine("niConnect_(" + address + "): " + Holdings.niConnect_(address, ref debugVersion, ref dataLength, ref dataBuffer));
            Console.WriteLine("niConnect_(): " + Holdings.niConnect_());
            Setup(folder);
            Console.WriteLine("niStartAcquisition_: " + Holdings.niStartAcquisition_());
            for (int round = 0; round < 4; round++)
            {
                Thread.Sleep(500);
                int start = 0, count = 0;
                Console.WriteLine("niBufLevelData_: " + Holdings.niBufLevelData_(ref start, ref count) + ", start " + start + ", values " + count);
                var values = Read(dataBuffer, dataLength, start, Math.Min(count, 8), 4, (pointer, index) => Marshal.PtrToStructure<float>(pointer + index * 4));
                Console.WriteLine("  first values: " + string.Join(", ", values));
                Console.WriteLine("niReleaseData_(" + count + "): " + Holdings.niReleaseData_(ref count));
            }
            Console.WriteLine("niStopAcquisition_: " + Holdings.niStopAcquisition_(false));

            int scans = 4, slot = 2;
            StatusScanResults results = Holdings.niSpinAmpStatusScan_(ref scans, ref slot);
            Console.WriteLine("niSpinAmpStatusScan_: NoShuntAve01 " + results.NoShuntAve01 + ", NoShuntSTD01 " + results.NoShuntSTD01
                + ", PosShuntAve01 " + results.PosShuntAve01 + ", NegShuntAve01 " + results.NegShuntAve01 + ", XAccelCalibration " + results.XAccelCalibration
                + ", SA_ID " + results.SA_ID + ", HED_ID " + results.HED_ID + ", SA_Config " + results.SA_Config
                + ", IWS_Cal_Number " + results.IWS_Cal_Number + ", IWS_Physical_Info " + results.IWS_Physical_Info + ", IWS_ID " + results.IWS_ID);
            Console.WriteLine("niSpinAmpConfigChange_: " + Holdings.niSpinAmpConfigChange_(ref slot));
            string modules = Path.Combine(folder, "ModuleProperties.txt");
            Console.WriteLine("niGetModuleProperties_: " + Holdings.niGetModuleProperties_(modules) + ": " + string.Join(" | ", File.ReadAllLines(modules)));
            Console.WriteLine("niDisconnectFromServer_: " + Holdings.niDisconnectFromServer_());

            int gpsLength = 120, gpsBuffer = LowMemory.Allocate(gpsLength * 8);
            Console.WriteLine("niConnectWithGPS_(" + address + "): " + Holdings.niConnectWithGPS_(address, ref debugVersion, ref dataLength, ref dataBuffer, ref gpsLength, ref gpsBuffer));
            Console.WriteLine("niConnect_(): " + Holdings.niConnect_());
            Setup(folder);
            Console.WriteLine("niStartAcquisition_: " + Holdings.niStartAcquisition_());
            for (int round = 0; round < 3; round++)
            {
                Thread.Sleep(500);
                int start = 0, count = 0;
                Console.WriteLine("niBufLevelGPS_: " + Holdings.niBufLevelGPS_(ref start, ref count) + ", start " + start + ", values " + count);
                var values = Read(gpsBuffer, gpsLength, start, Math.Min(count, 6), 8, (pointer, index) => Marshal.PtrToStructure<double>(pointer + index * 8));
                Console.WriteLine("  first fix: " + string.Join(", ", values));
                Console.WriteLine("niReleaseGPS_(" + count + "): " + Holdings.niReleaseGPS_(ref count));
            }
            Console.WriteLine("niStopAcquisition_: " + Holdings.niStopAcquisition_(false));
            Console.WriteLine("niDisconnectFromServer_: " + Holdings.niDisconnectFromServer_());
        }

        // The channel list file that niSetupRequest_ writes, then the file of count, scan rate and channel names that LabVIEW writes back
        static void Setup(string folder)
        {
            string request = Path.Combine(folder, "AllAnalogChannelList.txt"), update = Path.Combine(folder, "VerifiedChannelList.txt");
            Console.WriteLine("niSetupRequest_: " + Holdings.niSetupRequest_(request) + ": " + string.Join(" | ", File.ReadAllLines(request)));
            var names = File.ReadAllLines(request).Skip(2).Select(line => line.Split(';')[0]).Take(4).ToList();
            File.WriteAllLines(update, new[] { names.Count.ToString(), "30" }.Concat(names));
            Console.WriteLine("niSetupUpdate_(" + string.Join(", ", names) + " at 30 scans/s): " + Holdings.niSetupUpdate_(update));
        }

        static object[] Read(int buffer, int length, int start, int count, int size, Func<IntPtr, int, object> value)
        {
            return Enumerable.Range(start, count).Select(index => value(new IntPtr(buffer), index % length)).ToArray();
        }
    }
}
