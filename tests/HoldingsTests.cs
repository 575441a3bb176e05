using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using DataServerStandIn;
using HoldingsExample;
using LABViewTCP;
using Xunit;

namespace Tests
{
    // Calls Holdings as LabVIEW does, against the Data Server stand-in on this machine's loopback address
    public class HoldingsTests : IDisposable
    {
        private const string Address = "127.0.0.1";
        /// <summary>
        /// The server binds the fixed DataServer.Port, so each test's server must be disposed
        /// before the next one binds.
        /// </summary>
        private readonly DataServer _server = new DataServer(IPAddress.Loopback);
        private readonly string _folder = TgdFiles.Folder();
        private int _dataLength, _dataBuffer;

        public HoldingsTests()
        {
            _server.Start();
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        private int Connect(int dataLength = 1000)
        {
            int debugVersion = 0;
            _dataLength = dataLength;
            // Four bytes a value, because the buffer holds floats. The returned int is the buffer
            // address, later read through new IntPtr.
            _dataBuffer = LowMemory.Allocate(dataLength * 4);
            // 0 is expected on success and -1 when nothing listens.
            return Holdings.niConnect_(Address, ref debugVersion, ref _dataLength, ref _dataBuffer);
        }

        private string[] SetupRequest()
        {
            var file = Path.Combine(_folder, "AllAnalogChannelList.txt");
            Assert.Equal(0, Holdings.niSetupRequest_(file));
            return File.ReadAllLines(file);
        }

        private void Setup(params string[] names)
        {
            SetupRequest();
            var file = Path.Combine(_folder, "VerifiedChannelList.txt");
            // File layout: the channel count, the scan rate 30, then one channel name a line.
            File.WriteAllLines(file, new[] { names.Length.ToString(), "30" }.Concat(names));
            Assert.Equal(0, Holdings.niSetupUpdate_(file));
        }

        private static float IWSVolts(ushort word)
        {
            // Reads the word as signed 16-bit, negates it and scales by 10/65536. Word 1000 gives
            // about -0.1526. Word 65000 (signed -536) gives about 0.0818.
            return Convert.ToSingle(-(word < 32768 ? word : word - 65536) * 10 / Math.Pow(2, 16));
        }

        /// <summary>
        /// These match the ref-parameter signatures of the Holdings level and release calls, so
        /// their method groups can be passed in.
        /// </summary>
        private delegate int BufferLevel(ref int startLocation, ref int numberOfValues);
        private delegate int BufferRelease(ref int releaseCount);

        // Reads the buffer as LabVIEW does, until it has the values wanted: level, read round the end, release
        private static List<double> ReadBuffer(BufferLevel level, BufferRelease release, Func<int, double> value, int length, int wanted)
        {
            var values = new List<double>();
            var watch = Stopwatch.StartNew();
            // The 30 s limit makes a stalled stream end with too few values instead of hanging.
            while (values.Count < wanted && watch.Elapsed.TotalSeconds < 30)
            {
                int start = 0, count = 0;
                Assert.Equal(0, level(ref start, ref count));
                // Reads count places from start, wrapping at the buffer length. With start 160 and
                // count 20 on length 170, indexes 160-169 then 0-9 are read.
                values.AddRange(Enumerable.Range(start, count).Select(index => value(index % length)));
                // Releases exactly what was read, so those places can be written again.
                Assert.Equal(0, release(ref count));
                System.Threading.Thread.Sleep(100);
            }
            return values;
        }

        [Fact]
        public void ConnectVerifiesTheServerAndStopsAnAcquisitionLeftRunning()
        {
            // Set beforehand, so the test can see that connecting clears it.
            _server.Acquiring = true;

            Assert.Equal(0, Connect());
            Assert.Equal(0, Holdings.niConnect_());

            Assert.True(_server.Connected);
            Assert.False(_server.Acquiring);
        }

        [Fact]
        public void ConnectingAgainClosesTheLinkBefore()
        {
            // 400 bytes hold the GPS buffer's 50 doubles.
            int debugVersion = 0, gpsLength = 50, gpsBuffer = LowMemory.Allocate(400);
            Connect();
            Assert.Equal(0, Holdings.niConnectWithGPS_(Address, ref debugVersion, ref _dataLength, ref _dataBuffer, ref gpsLength, ref gpsBuffer));
            // The last call runs in a task with a 10 s limit, so a link left open fails the test
            // instead of hanging it.
            Connect();

            // The stand-in serves one link at a time: it gets to the last only once the others are closed
            Assert.True(System.Threading.Tasks.Task.Run(() => Holdings.niConnect_()).Wait(10000));
        }

        [Fact]
        public void ConnectWithNothingListeningFails()
        {
            // Stopping the listener leaves nothing on the port.
            _server.Dispose();

            Assert.Equal(-1, Connect());
        }

        [Fact]
        public void SetupRequestWritesTheServersChannels()
        {
            Connect();

            var lines = SetupRequest();

            Assert.Equal("29", lines[0]);
            Assert.Equal("0", lines[1]);
            Assert.Equal(new[] { "AI0;;True", "AI1;;False", "AI2;;True", "AI3;;False", "IWS01;;True", "IWS02;;True", "IWS03;;False" }, lines.Skip(2).Take(7));
            // Two header lines plus one line per channel.
            Assert.Equal(31, lines.Length);
        }

        [Fact]
        public void SetupUpdateEnablesTheChannelsOfTheFile()
        {
            Connect();

            // Naming only these two channels must also disable the channels enabled by default.
            Setup("AI1", "IWS03");

            var enabled = _server.Groups.SelectMany(g => g.Channels).Where(c => c.IsEnabled).Select(c => c.Name);
            Assert.Equal(new[] { "AI1", "IWS03" }, enabled);
            Assert.Equal(30, _server.ScanRate);
            // Ten scans a message is expected after the update.
            Assert.Equal(10, _server.ScansPerStream);
            Assert.Equal(2, CommandsToServer.Current.NumberChannelsStreaming);
        }

        [Fact]
        public void StreamFillsTheBufferRoundItsEndUntilTheStop()
        {
            // 400 values fill a 170-value buffer more than twice, so reads must wrap round its
            // end.
            Connect(170);
            Setup("AI0", "AI2", "IWS01", "IWS02");

            Assert.Equal(0, Holdings.niStartAcquisition_());
            var values = ReadBuffer(Holdings.niBufLevelData_, Holdings.niReleaseData_,
                index => Marshal.PtrToStructure<float>(new IntPtr(_dataBuffer + index * 4)), 170, 400);
            Assert.Equal(0, Holdings.niStopAcquisition_(false));

            Assert.False(_server.Streaming);
            Assert.True(values.Count >= 400);
            // Each scan: time, the spin amp channels, then the analog ones
            for (int scan = 0; scan < values.Count / 5; scan++)
            {
                var row = values.Skip(scan * 5).Take(5).ToArray();
                // The time is expected to fall within one day's seconds.
                Assert.InRange(row[0], 0, 86400);
                Assert.Equal(IWSVolts(DataServer.IWSValue(0, scan)), row[1], 5);
                Assert.Equal(IWSVolts(DataServer.IWSValue(1, scan)), row[2], 5);
                Assert.Equal(scan, row[3]);
                Assert.Equal(2000 + scan, row[4]);
            }
            // The next command gets its own reply
            Assert.True(CommandsToServer.RequestServerStatusCommand(CommandsToServer.CRIOStream, CommandsToServer.TransmissionCount++).Acquiring);
        }

        [Fact]
        public void StopReturnsWhenTheServerDroppedTheLinkWhileStreaming()
        {
            Connect();
            Setup("AI0");
            Assert.Equal(0, Holdings.niStartAcquisition_());
            // Lets streaming run before the server is torn down under it.
            System.Threading.Thread.Sleep(500);

            // Closes the client socket and stops the stream, so the Holdings reader meets a closed
            // link.
            _server.Dispose();

            // The 10 s limit turns a stop that waits forever for a reply into a failure.
            Assert.True(System.Threading.Tasks.Task.Run(() => Holdings.niStopAcquisition_(false)).Wait(10000));
            // The reader is over: the next connection gets its own replies
            using (var server = new DataServer(IPAddress.Loopback))
            {
                server.Start();
                Connect();
                Assert.True(System.Threading.Tasks.Task.Run(() => Holdings.niConnect_()).Wait(10000));
            }
        }

        [Fact]
        public void GpsBufferGetsTheFixes()
        {
            // The data buffer holds 1000 floats in 4000 bytes; the GPS buffer holds 50 doubles in
            // 400 bytes.
            int debugVersion = 0, dataLength = 1000, dataBuffer = LowMemory.Allocate(4000), gpsLength = 50, gpsBuffer = LowMemory.Allocate(400);
            Assert.Equal(0, Holdings.niConnectWithGPS_(Address, ref debugVersion, ref dataLength, ref dataBuffer, ref gpsLength, ref gpsBuffer));
            Assert.Equal(0, Holdings.niConnect_());
            Setup("AI0");

            Assert.Equal(0, Holdings.niStartAcquisition_());
            var values = ReadBuffer(Holdings.niBufLevelGPS_, Holdings.niReleaseGPS_,
                index => Marshal.PtrToStructure<double>(new IntPtr(gpsBuffer + index * 8)), 50, 120);
            Assert.Equal(0, Holdings.niStopAcquisition_(false));

            Assert.True(values.Count >= 120);
            // Six values a fix: the time and five channels. Fix 3 gives 50.003, -110.003, 1003,
            // 1.5 and 3.
            for (int fix = 0; fix < values.Count / 6; fix++)
            {
                var row = values.Skip(fix * 6).Take(6).ToArray();
                Assert.InRange(row[0], 0, 86400);
                Assert.Equal(Enumerable.Range(0, 5).Select(channel => DataServer.GPSValue(channel, fix)), row.Skip(1));
            }
        }

        [Fact]
        public void StatusScanWorksOutTheSpinAmpResults()
        {
            Connect();
            int scans = 4, slot = 2;

            // Four status scans of slot 2; the expected results below come from StatusWord for the
            // same slot and scans.
            var results = Holdings.niSpinAmpStatusScan_(ref scans, ref slot);

            Func<int, float[]> values = point => Enumerable.Range(0, 4).Select(scan => IWSVolts(DataServer.StatusWord(2, scan, point))).ToArray();
            // Population standard deviation: the square root of the mean square less the squared
            // mean.
            Func<float[], double> deviation = v => Math.Sqrt(v.Average(x => (double)x * x) - Math.Pow(v.Average(), 2));
            // Point 0 over scans 0-3 has words 100-103, which IWSVolts maps to about -0.0153 to
            // -0.0157.
            Assert.Equal(values(0).Average(), results.NoShuntAve01, 5);
            Assert.Equal(deviation(values(0)), results.NoShuntSTD01, 5);
            Assert.Equal(values(26).Average(), results.PosShuntAve02, 5);
            // Point 50's words are 65536 - (5100 + scan), read as signed -(5100 + scan). IWSVolts
            // then makes them positive, as the assertion below checks.
            Assert.Equal(values(50).Average(), results.NegShuntAve01, 5);
            // NegShuntSTD24 is checked against point 73, the 24th negative shunt point counted
            // from 50.
            Assert.Equal(deviation(values(74 - 1)), results.NegShuntSTD24, 5);
            Assert.True(results.NegShuntAve01 > 0);
            // The encoder points: 0x4002 + 4 * (scan + point) is 90 degrees and (scan + point) steps of 360/2^14
            Assert.Equal(90 + (1.5 + 24) * 360 / 16384.0, results.NoShuntAve25, 4);
            Assert.Equal(90 + (1.5 + 74) * 360 / 16384.0, results.NegShuntAve25, 4);

            Assert.Equal(3472, results.XAccelCalibration);
            Assert.Equal(3481, results.YAccelCalibration);
            Assert.Equal(3490, results.ZAccelCalibration);
            // Word 78 is (42 << 8) | 7; its high byte gives SA_ID and its low byte HED_ID.
            Assert.Equal(42, results.SA_ID);
            Assert.Equal(7, results.HED_ID);
            Assert.Equal(0x102, results.SA_Config);
            // The last word, (5 << 13) | (2 << 11) | 1234, is expected to split into 5, 2 and
            // 1234.
            Assert.Equal(5, results.IWS_Cal_Number);
            Assert.Equal(2, results.IWS_Physical_Info);
            Assert.Equal(1234, results.IWS_ID);
        }

        [Fact]
        public void ConfigChangeGivesTheSpinAmpConfig()
        {
            Connect();
            int slot = 3;

            Assert.Equal(0x103, Holdings.niSpinAmpConfigChange_(ref slot));
        }

        [Fact]
        public void ModulePropertiesAreWrittenToTheFile()
        {
            Connect();
            var file = Path.Combine(_folder, "ModuleProperties.txt");

            Assert.Equal(0, Holdings.niGetModuleProperties_(file));

            var lines = File.ReadAllLines(file);
            // The module count, then eight lines for each of three modules.
            Assert.Equal(25, lines.Length);
            Assert.Equal("3", lines[0]);
            Assert.Equal(new[] { "True", "1", "Zenverix", "Spin Amp", "Mod2", "2", "1", "SA-0042" }, lines.Skip(9).Take(8));
            Assert.Equal("False", lines[17]);
        }

        [Fact]
        public void DisconnectEndsTheConnection()
        {
            Connect();

            Assert.Equal(0, Holdings.niDisconnectFromServer_());

            Assert.False(_server.Connected);
            // Holdings is expected to have disposed its stream, so reading it throws.
            Assert.Throws<ObjectDisposedException>(() => CommandsToServer.CRIOStream.ReadByte());
        }

        [Fact]
        public void GetStreamingDataParsesOneDataMessage()
        {
            Connect();
            Setup("AI1", "IWS02");
            var stream = CommandsToServer.CRIOStream;
            // The streaming commands are driven directly, each with the next transmission count,
            // and the ReplyCode is read before any data.
            CommandsToServer.StartStreamingCommand(stream, CommandsToServer.TransmissionCount++);
            short type;
            double time;
            Communications.GetServerResponse(stream, out type, out time);
            Assert.Equal((short)Communications.ServerMessage.ReplyCode, type);

            DateTime trueStart;
            // Ten scans of three values (the time, IWS02 and AI1) give 30 values.
            var values = Communications.GetStreamingData(stream, 2, out trueStart);

            Assert.Equal(30, values.Length);
            for (int scan = 0; scan < 10; scan++)
            {
                Assert.InRange(values[scan * 3], 0, 86400);
                Assert.Equal(IWSVolts(DataServer.IWSValue(1, scan)), values[scan * 3 + 1], 5);
                // AI1 is physical channel 1, so its value is 1000 + scan.
                Assert.Equal(1000 + scan, values[scan * 3 + 2]);
            }
            CommandsToServer.StopStreamingCommand(stream, CommandsToServer.TransmissionCount++);
            // Data and GPS messages already in flight are skipped until the StopStreaming reply
            // arrives, which leaves the link clean.
            do { Communications.GetServerResponse(stream, out type, out time); }
            while (type != (short)Communications.ServerMessage.ReplyCode);
        }

        [Fact]
        public void FramesWhoseChecksumIsWrongAreRefused()
        {
            Connect();
            Setup("AI1");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var client = new TcpClient(Address, ((IPEndPoint)listener.LocalEndpoint).Port))
            using (var server = listener.AcceptTcpClient())
            {
                // A reply, then a data message, each with a payload byte changed after its checksum
                for (int message = 0; message < 2; message++)
                {
                    // A frame of 28 zero bytes: 8 for time, 2 for type, 2 for command and 16 for
                    // payload, sent with counts 0 and 1.
                    var frame = ByteUtilities.GetFullStream(new byte[8 + 2 + 2 + 16], message);
                    // Index 31 is the last data byte after the 4-byte size. Raising it after the
                    // checksum was computed makes the checksum wrong.
                    frame[4 + 27]++;
                    server.GetStream().Write(frame, 0, frame.Length);
                }
                short type;
                double time;
                DateTime trueStart;
                Assert.Throws<InvalidDataException>(() => Communications.GetServerResponse(client.GetStream(), out type, out time));
                // The second frame is read as streaming data and is expected to be refused the
                // same way.
                Assert.Throws<InvalidDataException>(() => Communications.GetStreamingData(client.GetStream(), 1, out trueStart));
            }
            listener.Stop();
        }

        [Fact]
        public void CommandsThatHoldingsDoesNotUseGetTheirReplies()
        {
            Connect();
            var stream = CommandsToServer.CRIOStream;
            Func<int> count = () => CommandsToServer.TransmissionCount++;

            var gps = CommandsToServer.RequestGPSChannelListCommand(stream, count());
            Assert.Equal(DataServer.GPSChannels, gps.GPSChannel.Select(c => c.Name));
            Assert.True(gps.GPSChannel.All(c => c.IsEnabled));
            Assert.True(CommandsToServer.SetGPSAcquisitionPropertiesCommand(stream, count()));

            Assert.True(CommandsToServer.EnableLoggingCommand(stream, count()).isOK);
            Assert.True(_server.Logging);
            Assert.Equal("12345678log.txt", _server.LogFileName);
            Assert.True(CommandsToServer.DisableLoggingCommand(stream, count()).isOK);
            Assert.False(_server.Logging);

            Assert.True(CommandsToServer.FiniteAcquisitionCommand(stream, count()).isOK);
            Assert.True(_server.Acquiring);
            Assert.Equal("Spin amp 2 reset", CommandsToServer.IWSResetCommand(stream, count(), 2).message);

            var properties = CommandsToServer.GetIWSPropertiesListCommand(stream, count());
            // GetIWSPropertiesList is answered with one status scan of slot 2.
            Assert.Equal(1, properties.NumberOfScans);
            Assert.Equal(DataServer.PointsPerStatusScan, properties.Scan[0].StatusScanData.Count);

            CommandsToServer.NoActionCommand(stream, count());
            Assert.True(CommandsToServer.VerifyConnectionCommand(stream, count()));
        }
    }
}
