// STAND-IN: a plain stand-in for the CompactRIO "Data Server" device, not the device's own software.
// It listens on TCP port 51233 (127.0.0.1, or the address on its command line), reads the command
// frames that LABViewTCP sends and answers each in the layout that LABViewTCP parses. Its values
// follow simple rules (see AnalogValue, IWSValue, GPSValue, StatusWord) so that a test can work
// out what the client must show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DataServerStandIn
{
    public class StandInChannel
    {
        public string Name;
        public bool IsEnabled;
        public int Module;
        public int PhysicalChannel;
    }

    public class StandInGroup
    {
        public string Name;
        public ushort DataType;     // 0 DblType, 1 IWSType
        public List<StandInChannel> Channels = new List<StandInChannel>();
    }

    public class DataServer : IDisposable
    {
        public const int Port = 51233;
        // Commands and server messages, numbered as LABViewTCP's Communications enums
        enum Command { NoAction, VerifyConnection, GetAnalogChannelList, SetAnalogChannelList, SetAnalogAcquisitonProperties,
            StartStreaming, StopStreaming, RequestServerStatus, GetGPSChannelList, SetGPSAcquisitionProperties, GetModulesList,
            GetIWSPropertiesList, Disconnect, EnableLogging, DisableLogging, FiniteAcquisition, ContinuousAcquisition,
            StopAcquisition, IWSStatus, IWSMode, IWSReset }
        enum Message { NoAction, ServerID, ServerStatusStruct, ReplyCode, Notification, AnalogChannelList, AnalogData,
            GPSChannelList, GPSData, ModulesPropertiesList, IWSPropertiesList, IWSStatusScanData }

        public const int PointsPerStatusScan = 81;
        public const int GPSFixesPerMessage = 2;
        public static readonly string[] GPSChannels = { "Latitude", "Longitude", "Altitude", "Speed", "Heading" };

        public List<StandInGroup> Groups = new List<StandInGroup>();
        public bool Connected, Acquiring, Logging, GPSEnabled = true, LastMessageOK = true;
        public int ScansPerStream = 10, ScanRate = 30;
        public string LogFileName = "";
        public bool Streaming { get { return _streamThread != null; } }

        readonly TcpListener _listener;
        readonly object _writeLock = new object();
        Thread _acceptThread, _streamThread;
        TcpClient _client;
        volatile bool _stopStream, _disposed;
        int _messageCount, _scanCount, _gpsFixCount;

        public DataServer(IPAddress address)
        {
            _listener = new TcpListener(address, Port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            var analog = new StandInGroup { Name = "Analog", DataType = 0 };
            for (int i = 0; i < 4; i++)
                analog.Channels.Add(new StandInChannel { Name = "AI" + i, IsEnabled = i % 2 == 0, Module = 1, PhysicalChannel = i });
            var iws = new StandInGroup { Name = "Spin Amp", DataType = 1 };
            for (int i = 0; i < 25; i++)
                iws.Channels.Add(new StandInChannel { Name = "IWS" + (i + 1).ToString("00"), IsEnabled = i < 2, Module = 2, PhysicalChannel = i });
            Groups.Add(analog);
            Groups.Add(iws);
        }

        public static void Main(string[] args)
        {
            var address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            using (var server = new DataServer(address))
            {
                server.Start();
                Console.WriteLine("Data Server stand-in listening on " + address + ":" + Port + "; Ctrl+C stops it");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            _listener.Start();
            _acceptThread = new Thread(AcceptClients) { IsBackground = true };
            _acceptThread.Start();
        }

        public void Dispose()
        {
            _disposed = true;
            _listener.Stop();
            if (_client != null) _client.Close();
            StopStream();
            if (_acceptThread != null) _acceptThread.Join(2000);
        }

        #region Value rules

        // Analog (DblType) channel: its physical channel times 1000 plus the scan's number since StartStreaming
        public static double AnalogValue(int physicalChannel, int scan) { return physicalChannel * 1000 + scan; }
        // Spin amp (IWSType) channel: the word 1000 * physical channel + the scan's number modulo 1000
        public static ushort IWSValue(int physicalChannel, int scan) { return (ushort)(physicalChannel * 1000 + scan % 1000); }
        // GPS fix number fix: Latitude 50 + fix/1000, Longitude -110 - fix/1000, Altitude 1000 + fix, Speed fix/2, Heading fix % 360
        public static double GPSValue(int channel, int fix)
        {
            return new[] { 50 + fix / 1000.0, -110 - fix / 1000.0, 1000.0 + fix, fix / 2.0, fix % 360 }[channel];
        }

        // Status scan word: shunt points (no shunt 0-24, positive 25-49, negative 50-74) hold 100 * (point + 1) + scan,
        // the negative ones as 65536 less that; every 25th point is the encoder word 0x4002 + 4 * (scan + point);
        // then accelerometers X, Y, Z in BCD, SA and HED ids, SA config 0x100 + slot, IWS cal/physical/id word.
        public static ushort StatusWord(int slot, int scan, int point)
        {
            if (point < 75 && point % 25 == 24) return (ushort)(0x4002 + 4 * (scan + point));
            if (point < 50) return (ushort)(100 * (point + 1) + scan);
            if (point < 75) return (ushort)(65536 - (100 * (point + 1) + scan));
            switch (point)
            {
                case 75: return 0x3472;
                case 76: return 0x3481;
                case 77: return 0x3490;
                case 78: return (42 << 8) | 7;
                case 79: return (ushort)(0x100 + slot);
                default: return (5 << 13) | (2 << 11) | 1234;
            }
        }

        #endregion

        void AcceptClients()
        {
            while (!_disposed)
            {
                try
                {
                    _client = _listener.AcceptTcpClient();
                    Connected = true;
                    using (_client) Serve(_client.GetStream());
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                }
                StopStream();
                Connected = false;
            }
        }

        void Serve(NetworkStream stream)
        {
            while (true)
            {
                // size, then time, command, response type and payload, then count and checksum
                int size = ToInt32(Read(stream, 4), 0);
                byte[] data = Read(stream, size);
                Read(stream, 4);
                byte checksum = Read(stream, 1)[0];
                LastMessageOK = checksum == (byte)data.Sum(b => b);
                var command = (Command)ToInt16(data, 8);
                Console.WriteLine("Command " + command);
                Answer(stream, command, data);
                // After Disconnect the device drops the client and waits for the next one
                if (command == Command.Disconnect) return;
            }
        }

        void Answer(NetworkStream stream, Command command, byte[] data)
        {
            var payload = new Writer();
            switch (command)
            {
                case Command.VerifyConnection:
                    Send(stream, Message.ServerID, command, payload.Text("Data Server").Text("1.0 stand-in").Text("1.0"));
                    break;
                case Command.GetAnalogChannelList:
                    Send(stream, Message.AnalogChannelList, command, ChannelList(payload));
                    break;
                case Command.SetAnalogChannelList:
                    SetChannelList(data, 12);
                    Reply(stream, command, "Channel list set");
                    break;
                case Command.SetAnalogAcquisitonProperties:
                    ScansPerStream = ToInt32(data, 12);
                    ScanRate = ToInt32(data, 16);
                    Reply(stream, command, "Acquisition properties set");
                    break;
                case Command.StartStreaming:
                    Reply(stream, command, "Streaming");
                    _stopStream = false;
                    _scanCount = _gpsFixCount = 0;
                    _streamThread = new Thread(() => StreamData(stream)) { IsBackground = true };
                    _streamThread.Start();
                    break;
                case Command.StopStreaming:
                    if (Streaming)
                    {
                        StopStream();
                        Reply(stream, command, "Streaming stopped");
                    }
                    break;
                case Command.RequestServerStatus:
                    int bits = (LastMessageOK ? 1 : 0) | (Connected ? 2 : 0) | (Acquiring ? 4 : 0) | (Logging ? 8 : 0);
                    Send(stream, Message.ServerStatusStruct, command, payload.Bytes((byte)bits, 12, 7, 0, 80).UInt16(64000));
                    break;
                case Command.GetGPSChannelList:
                    payload.Int32(GPSChannels.Length);
                    foreach (var name in GPSChannels) payload.Bytes((byte)(GPSEnabled ? 1 : 0)).Text(name);
                    Send(stream, Message.GPSChannelList, command, payload);
                    break;
                case Command.SetGPSAcquisitionProperties:
                    GPSEnabled = data[12] != 0;
                    Send(stream, Message.ReplyCode, command, payload.Bytes(1));
                    break;
                case Command.GetModulesList:
                    payload.Int32(3);
                    payload.Bytes(1).Text("Mod1").Text("National Instruments").Text("NI 9205").Text("01A2B3C4").UInt16(0);
                    payload.Bytes(1).Text("Mod2").Text("Zenverix").Text("Spin Amp").Text("SA-0042").UInt16(1);
                    payload.Bytes(0).Text("").Text("").Text("").Text("").UInt16(0);
                    Send(stream, Message.ModulesPropertiesList, command, payload);
                    break;
                case Command.GetIWSPropertiesList:
                    Send(stream, Message.IWSPropertiesList, command, StatusScans(payload, 2, 1));
                    break;
                case Command.IWSStatus:
                    Send(stream, Message.IWSStatusScanData, command, StatusScans(payload, ToInt32(data, 12), ToInt32(data, 16)));
                    break;
                case Command.IWSMode:
                    Send(stream, Message.IWSStatusScanData, command, StatusScans(payload, ToInt32(data, 12), 1));
                    break;
                case Command.Disconnect:
                    Connected = false;
                    Reply(stream, command, "Disconnected");
                    break;
                case Command.EnableLogging:
                    Logging = true;
                    LogFileName = Encoding.ASCII.GetString(data, 12, data.Length - 12).TrimEnd('\0');
                    Reply(stream, command, "Logging to " + LogFileName);
                    break;
                case Command.DisableLogging:
                    Logging = false;
                    Reply(stream, command, "Logging stopped");
                    break;
                case Command.FiniteAcquisition:
                case Command.ContinuousAcquisition:
                    Acquiring = true;
                    Reply(stream, command, "Acquiring");
                    break;
                case Command.StopAcquisition:
                    Acquiring = false;
                    Reply(stream, command, "Acquisition stopped");
                    break;
                case Command.IWSReset:
                    Reply(stream, command, "Spin amp " + ToInt32(data, 12) + " reset");
                    break;
            }
        }

        Writer ChannelList(Writer payload)
        {
            payload.Int32(Groups.Count);
            foreach (var group in Groups)
            {
                payload.Text(group.Name).UInt16(group.DataType).Int32(group.Channels.Count);
                foreach (var channel in group.Channels)
                {
                    payload.Bytes((byte)(channel.IsEnabled ? 1 : 0)).Text(channel.Name).Int32(channel.Module).Int32(channel.PhysicalChannel)
                        .Double(10).Double(-10).UInt16(0);
                }
            }
            return payload;
        }

        // Keeps the enabled channels of a channel list laid out as GetAnalogChannelList sends it
        void SetChannelList(byte[] data, int position)
        {
            int groups = ToInt32(data, position);
            position += 4;
            for (int g = 0; g < groups; g++)
            {
                position += 4 + ToInt32(data, position) + 2;
                int channels = ToInt32(data, position);
                position += 4;
                for (int c = 0; c < channels; c++)
                {
                    bool enabled = data[position] != 0;
                    int nameSize = ToInt32(data, position + 1);
                    string name = Encoding.ASCII.GetString(data, position + 5, nameSize);
                    position += 5 + nameSize + 4 + 4 + 8 + 8 + 2;
                    foreach (var channel in Groups.SelectMany(gr => gr.Channels).Where(ch => ch.Name == name))
                        channel.IsEnabled = enabled;
                }
            }
        }

        Writer StatusScans(Writer payload, int slot, int scans)
        {
            payload.Int32(8 + scans * PointsPerStatusScan * 2).Int32(scans).Int32(PointsPerStatusScan);
            for (int scan = 0; scan < scans; scan++)
                for (int point = 0; point < PointsPerStatusScan; point++)
                    payload.UInt16(StatusWord(slot, scan, point));
            return payload;
        }

        // ScansPerStream scans of the enabled channels a message, at the scan rate, each followed by GPS fixes
        void StreamData(NetworkStream stream)
        {
            try
            {
                while (!_stopStream)
                {
                    var payload = new Writer();
                    foreach (var group in Groups)
                    {
                        var enabled = group.Channels.Where(c => c.IsEnabled).ToList();
                        payload.Int32(enabled.Count).Int32(group.Channels.Count);
                        foreach (var channel in enabled)
                            for (int scan = _scanCount; scan < _scanCount + ScansPerStream; scan++)
                            {
                                if (group.DataType == 0) payload.Double(AnalogValue(channel.PhysicalChannel, scan));
                                else payload.UInt16(IWSValue(channel.PhysicalChannel, scan));
                            }
                    }
                    _scanCount += ScansPerStream;
                    Send(stream, Message.AnalogData, Command.StartStreaming, payload);

                    if (GPSEnabled)
                    {
                        var gps = new Writer().Int32(GPSFixesPerMessage);
                        for (int fix = _gpsFixCount; fix < _gpsFixCount + GPSFixesPerMessage; fix++)
                        {
                            gps.Int64((long)ServerTime()).Int64(0);
                            for (int channel = 0; channel < GPSChannels.Length; channel++) gps.Double(GPSValue(channel, fix));
                        }
                        _gpsFixCount += GPSFixesPerMessage;
                        Send(stream, Message.GPSData, Command.StartStreaming, gps);
                    }
                    Thread.Sleep(Math.Max(10, 1000 * ScansPerStream / Math.Max(1, ScanRate)));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        void StopStream()
        {
            var thread = _streamThread;
            if (thread == null) return;
            _stopStream = true;
            thread.Join();
            _streamThread = null;
        }

        void Reply(NetworkStream stream, Command command, string message)
        {
            Send(stream, Message.ReplyCode, command, new Writer().Bytes(1).Int32(0).Text(message));
        }

        // The frame that LABViewTCP's Communications.GetServerResponse reads
        void Send(NetworkStream stream, Message type, Command requested, Writer payload)
        {
            byte[] body = new Writer().Double(ServerTime()).Int16((short)type).Int16((short)requested).Bytes(payload.ToArray()).ToArray();
            lock (_writeLock)
            {
                byte[] frame = new Writer().Int32(body.Length).Bytes(body).Int32(_messageCount++).Bytes((byte)body.Sum(b => b)).ToArray();
                stream.Write(frame, 0, frame.Length);
            }
        }

        static double ServerTime()
        {
            return (DateTime.Now - new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        static byte[] Read(NetworkStream stream, int count)
        {
            var bytes = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(bytes, read, count - read);
                if (n == 0) throw new IOException("The client closed the connection");
                read += n;
            }
            return bytes;
        }

        static int ToInt32(byte[] bytes, int index) { return (bytes[index] << 24) | (bytes[index + 1] << 16) | (bytes[index + 2] << 8) | bytes[index + 3]; }
        static short ToInt16(byte[] bytes, int index) { return (short)((bytes[index] << 8) | bytes[index + 1]); }

        // Big-endian writer, sizes before texts
        class Writer
        {
            readonly List<byte> _bytes = new List<byte>();

            public Writer Bytes(params byte[] bytes) { _bytes.AddRange(bytes); return this; }
            public Writer BigEndian(byte[] bytes) { Array.Reverse(bytes); return Bytes(bytes); }
            public Writer Int16(short value) { return BigEndian(BitConverter.GetBytes(value)); }
            public Writer UInt16(ushort value) { return BigEndian(BitConverter.GetBytes(value)); }
            public Writer Int32(int value) { return BigEndian(BitConverter.GetBytes(value)); }
            public Writer Int64(long value) { return BigEndian(BitConverter.GetBytes(value)); }
            public Writer Double(double value) { return BigEndian(BitConverter.GetBytes(value)); }
            public Writer Text(string text) { Int32(text.Length); return Bytes(Encoding.ASCII.GetBytes(text)); }
            public byte[] ToArray() { return _bytes.ToArray(); }
        }
    }
}
