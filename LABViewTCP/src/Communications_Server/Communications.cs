/*
 * Reads framed messages from the server off a NetworkStream and defines the numeric codes used on
 * the wire. Both readers take the same frame in strict order through ByteUtilities.GetStreamData:
 * a 4-byte size, 8-byte server time, 2-byte message type, 2-byte requested type, the payload, a
 * 4-byte sequence number and a 1-byte checksum. The checksum is compared only after the whole
 * frame has been consumed. GetServerResponse returns the raw payload, GetStreamingData passes it
 * to StreamingDataParsers for float samples, and WriteCommandInfoToFile appends a CSV trace line
 * named from the enums. The classes after Communications hold parsed channel lists.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;

namespace LABViewTCP
{
    public class Communications
    {

        # region Message Exchange Methods

        /// <summary>
        /// The size field counts the time, both type fields and the payload, but not itself, the
        /// sequence number or the checksum, so the payload is size − 12 bytes; a size of 20 gives 8
        /// payload bytes and 29 bytes read in all. The checksum covers time, both types and the
        /// payload. A size below 12 hands GetStreamData a negative count, which throws when it
        /// allocates its buffer.
        /// </summary>
        public static byte[] GetServerResponse(NetworkStream stream, out short messageType, out double timeMessageReceived)
        {
            // Size of message, in bytes
            int size = ByteUtilities.ConvertToInteger(ByteUtilities.GetStreamData(stream, 4));

            // Time message was received by server
            byte[] timeByte = ByteUtilities.GetStreamData(stream, 8);
            timeMessageReceived = ByteUtilities.ConvertToDouble(timeByte);
            // t is used only for the console trace line.
            DateTime t = DateTimeMethods.ConvertServerTimeToNormal(timeMessageReceived);

            // Message Type
            byte[] messageTypeByte = ByteUtilities.GetStreamData(stream, 2);
            messageType = ByteUtilities.ConvertToShort(messageTypeByte);

            // Requested Type
            byte[] requestedTypeByte = ByteUtilities.GetStreamData(stream, 2);
            Int16 requestedType = ByteUtilities.ConvertToShort(requestedTypeByte);

            // Message Data
            byte[] data = ByteUtilities.GetStreamData(stream, size - 8 - 2 - 2);

            // Incremental Number
            int incrementalNumber = ByteUtilities.ConvertToInteger(ByteUtilities.GetStreamData(stream, 4));

            // Check Sum Received
            byte checksumReceived = ByteUtilities.GetStreamData(stream, 1)[0];

            // Calculate check sum based on message data
            byte checksum = ByteUtilities.CalculateCheckSum(timeByte, messageTypeByte, requestedTypeByte, data);
            
            // Check message has arrived OK
            if (checksumReceived != checksum) throw new InvalidDataException(string.Format("Message {0}: checksum {1}, received {2}", incrementalNumber, checksum, checksumReceived));
            // Reached only when the checksum matched. Because the throw comes after the sequence
            // number and checksum are read, a failed frame still leaves the stream aligned on the
            // next frame's size field.
            Console.WriteLine(string.Format("{0},{1},{2},{3},{4}", incrementalNumber, size, messageType, requestedType, t.ToString("MM/dd/yyyy hh:mm:ss.fff tt")));

            //WriteCommandInfoTo file
            if (Holdings._theInstance.DebugVersion) WriteCommandInfoToFile(messageType, false, incrementalNumber);

            return data;
        }

        /// <summary>
        /// Takes the same frame as GetServerResponse, but parses the payload with the server time
        /// before the checksum is compared, so a bad frame is fully parsed before
        /// InvalidDataException discards the result. trueStart is the local time on entry and also
        /// measures the total elapsed time in the trace. The message and requested types are read
        /// only to stay aligned and to feed the checksum.
        /// </summary>
        public static float[] GetStreamingData(NetworkStream cRIOStream, int numberChannels, out DateTime trueStart)
        {
            trueStart = DateTime.Now;
            // Size of message, in bytes
            int size = ByteUtilities.ConvertToInteger(ByteUtilities.GetStreamData(cRIOStream, 4));

            // Server timestamp
            byte[] timeBytes = ByteUtilities.GetStreamData(cRIOStream, 8);
            double timeMessageReceived = ByteUtilities.ConvertToDouble(timeBytes);
            DateTime serverTime = DateTimeMethods.ConvertServerTimeToNormal(timeMessageReceived);

            // Message Type
            byte[] messageTypeBytes = ByteUtilities.GetStreamData(cRIOStream, 2);
            Int16 type = ByteUtilities.ConvertToShort(messageTypeBytes);

            // Requested Type
            byte[] requestedBytes = ByteUtilities.GetStreamData(cRIOStream, 2);
            Int16 requestedType = ByteUtilities.ConvertToShort(requestedBytes);

            // tt times the payload read, then is reset to time the parse, and both durations go to
            // the console.
            DateTime tt = DateTime.Now;
            // Message Data
            byte[] data = ByteUtilities.GetStreamData(cRIOStream, size - 8 - 2 - 2);
            Console.WriteLine(string.Format("Get Data Raw Values: {0} ms", (DateTime.Now - tt).TotalMilliseconds));
            tt = DateTime.Now;
            float[] floatData = StreamingDataParsers.ParseDataFromMessage(data, timeMessageReceived);
            Console.WriteLine(string.Format("Transform to Matrix: {0} ms", (DateTime.Now - tt).TotalMilliseconds));

            // Incremental Number
            byte[] incrementalNumberBytes = ByteUtilities.GetStreamData(cRIOStream, 4);
            int incrementalNumber = ByteUtilities.ConvertToInteger(incrementalNumberBytes);

            // Check Sum Received
            byte[] checksumReceivedBytes = ByteUtilities.GetStreamData(cRIOStream, 1);
            byte checksumReceived = checksumReceivedBytes[0];

            // Calculate check sum based on message data
            byte checksum = ByteUtilities.CalculateCheckSum(timeBytes, messageTypeBytes, requestedBytes, data);

            Console.WriteLine(string.Format("{0} - {1} - {2} / {3} - {4} - {5} ms", serverTime, incrementalNumber, checksumReceived, checksum, floatData.Length, (DateTime.Now - trueStart).TotalMilliseconds));

            // Check message has arrived OK
            if (checksumReceived != checksum) throw new InvalidDataException(string.Format("Message {0}: checksum {1}, received {2}", incrementalNumber, checksum, checksumReceived));

            return floatData;
        }

        /// <summary>
        /// Appends one line per call to a fixed CSV path: direction, the enum member name matching
        /// commandNumber, the packet number and a local millisecond timestamp. Incoming numbers are
        /// matched against ServerMessage and outgoing ones against Commands; a number that matches
        /// no member leaves the name field empty. File.AppendText creates the file if it is absent
        /// but throws if the folder does not exist.
        /// </summary>
        public static void WriteCommandInfoToFile(short commandNumber, bool sentToServer, int packetNumber)
        {
            using (StreamWriter p = File.AppendText(@"C:\temp\CommandsToFromServer.csv"))
            {
                // Which Direction
                if (!sentToServer)
                {
                    p.Write("From Server,");
                    if (commandNumber == (short)ServerMessage.NoAction) p.Write(ServerMessage.NoAction.ToString());

                    else if (commandNumber == (short)ServerMessage.ServerID) p.Write(ServerMessage.ServerID.ToString());

                    else if (commandNumber == (short)ServerMessage.ServerStatusStruct) p.Write(ServerMessage.ServerStatusStruct.ToString());

                    else if (commandNumber == (short)ServerMessage.ReplyCode) p.Write(ServerMessage.ReplyCode.ToString());

                    else if (commandNumber == (short)ServerMessage.Notification) p.Write(ServerMessage.Notification.ToString());

                    else if (commandNumber == (short)ServerMessage.AnalogChannelList) p.Write(ServerMessage.AnalogChannelList.ToString());

                    else if (commandNumber == (short)ServerMessage.AnalogData) p.Write(ServerMessage.AnalogData.ToString());

                    else if (commandNumber == (short)ServerMessage.GPSChannelList) p.Write(ServerMessage.GPSChannelList.ToString());

                    else if (commandNumber == (short)ServerMessage.GPSData) p.Write(ServerMessage.GPSData.ToString());

                    else if (commandNumber == (short)ServerMessage.ModulesPropertiesList) p.Write(ServerMessage.ModulesPropertiesList.ToString());

                    else if (commandNumber == (short)ServerMessage.IWSPropertiesList) p.Write(ServerMessage.IWSPropertiesList.ToString());

                    else if (commandNumber == (short)ServerMessage.IWSStatusScanData) p.Write(ServerMessage.IWSStatusScanData.ToString());
                }
                else
                {
                    p.Write("To Server,");
                    if (commandNumber == (short)Commands.NoAction) p.Write(Commands.NoAction.ToString());

                    else if (commandNumber == (short)Commands.VerifyConnection) p.Write(Commands.VerifyConnection.ToString());

                    else if (commandNumber == (short)Commands.GetAnalogChannelList) p.Write(Commands.GetAnalogChannelList.ToString());

                    else if (commandNumber == (short)Commands.SetAnalogChannelList) p.Write(Commands.SetAnalogChannelList.ToString());

                    else if (commandNumber == (short)Commands.SetAnalogAcquisitonProperties) p.Write(Commands.SetAnalogAcquisitonProperties.ToString());

                    else if (commandNumber == (short)Commands.StartStreaming) p.Write(Commands.StartStreaming.ToString());

                    else if (commandNumber == (short)Commands.StopStreaming) p.Write(Commands.StopStreaming.ToString());

                    else if (commandNumber == (short)Commands.RequestServerStatus) p.Write(Commands.RequestServerStatus.ToString());

                    else if (commandNumber == (short)Commands.GetGPSChannelList) p.Write(Commands.GetGPSChannelList.ToString());

                    else if (commandNumber == (short)Commands.SetGPSAcquisitionProperties) p.Write(Commands.SetGPSAcquisitionProperties.ToString());

                    else if (commandNumber == (short)Commands.GetModulesList) p.Write(Commands.GetModulesList.ToString());

                    else if (commandNumber == (short)Commands.GetIWSPropertiesList) p.Write(Commands.GetIWSPropertiesList.ToString());

                    else if (commandNumber == (short)Commands.Disconnect) p.Write(Commands.Disconnect.ToString());

                    else if (commandNumber == (short)Commands.EnableLogging) p.Write(Commands.EnableLogging.ToString());

                    else if (commandNumber == (short)Commands.DisableLogging) p.Write(Commands.DisableLogging.ToString());

                    else if (commandNumber == (short)Commands.FiniteAcquisition) p.Write(Commands.FiniteAcquisition.ToString());

                    else if (commandNumber == (short)Commands.ContinuousAcquisition) p.Write(Commands.ContinuousAcquisition.ToString());

                    else if (commandNumber == (short)Commands.StopAcquisition) p.Write(Commands.StopAcquisition.ToString());

                    else if (commandNumber == (short)Commands.IWSStatus) p.Write(Commands.IWSStatus.ToString());

                    else if (commandNumber == (short)Commands.IWSMode) p.Write(Commands.IWSMode.ToString());

                    else if (commandNumber == (short)Commands.IWSReset) p.Write(Commands.IWSReset.ToString());

                }

                DateTime t = DateTime.Now;
                p.WriteLine("," + packetNumber + "," + t.ToString("yyyy/MM/dd HH:mm:ss.fff"));

            }
        }

        # endregion

        # region Enums

        /// <summary>
        /// Members take implicit values from 0 to 20 by position and are compared as shorts in
        /// WriteCommandInfoToFile, so inserting or reordering members changes the codes.
        /// </summary>
        public enum Commands
        {
            NoAction,
            VerifyConnection,
            GetAnalogChannelList,
            SetAnalogChannelList,
            SetAnalogAcquisitonProperties,
            StartStreaming,
            StopStreaming,
            RequestServerStatus,
            GetGPSChannelList,
            SetGPSAcquisitionProperties,
            GetModulesList,
            GetIWSPropertiesList,
            Disconnect,
            EnableLogging,
            DisableLogging,
            FiniteAcquisition,
            ContinuousAcquisition,
            StopAcquisition,
            IWSStatus,
            IWSMode,
            IWSReset
       
        }

        /// <summary>
        /// Values run from 0 to 24 by position; ByteUtilities.ConvertFromEnumToShort sends them as
        /// two-byte shorts.
        /// </summary>
        public enum ResponseTypes
        {
            String,
            Boolean,
            I32,
            Double,
            String1DArray,
            Boolean1DArray,
            I321DArray,
            Double1DArray,
            Double2DArray,
            ServerStatusStruct,
            AnalogChannelList,
            AnalogAcquisitionPropertiesStruct,
            GPSChannelList,
            GPSAcquisitionPropertiesStruct,
            IWSChannelList,
            IWSAcquisitionPropertiesStruct,
            GPSAcquisitionStruct,
            ModulesPropertiesList,
            IWSPropertiesList,
            ServerPropertiesStruct,
            U16,
            U161DArray,
            U162DArray,
            AnalogAcquisitionDataStruct,
            StatusRequestStruct

        }

        /// <summary>
        /// Values run from 0 to 11 by position and are matched against the message type read from
        /// each frame when tracing.
        /// </summary>
        public enum ServerMessage
        {
            NoAction,
            ServerID,
            ServerStatusStruct,
            ReplyCode,
            Notification,
            AnalogChannelList,
            AnalogData,
            GPSChannelList,
            GPSData,
            ModulesPropertiesList,
            IWSPropertiesList,
            IWSStatusScanData
        }

        public enum DataTypes
        {
            DblType,
            IWSType
        }

        # endregion
    }

    /// <summary>
    /// Filled by ByteUtilities.ConvertToChannelList; NumberGroups is the count read from the wire,
    /// and Group starts empty on each instance.
    /// </summary>
    public class ChannelList
    {
        public Int32 NumberChannels;
        public Int32 NumberChannelsStreaming;
        public Int32 NumberGroups;
        public List<Group> Group = new List<Group>();
    }

    /// <summary>
    /// NumberChannels is the per-group count from the wire and sets how many entries Channel
    /// receives.
    /// </summary>
    public class Group
    {
        public string Name;
        public UInt16 DataType;
        public Int32 NumberChannels;
        public List<Channel> Channel = new List<Channel>();
    }

    /// <summary>
    /// GroupName and DataType are copied from the owning group during parsing, not read per
    /// channel.
    /// </summary>
    public class Channel
    {
        public bool IsEnabled;
        public string Name;
        public Int32 Module;
        public Int32 PhysicalChannel;
        public double MaxRange;
        public double MinRange;
        public UInt16 Units;
        public UInt16 DataType;
        public string GroupName;
    }

    /// <summary>
    /// TotalNumberChannels is the wire count and sets how many entries ConvertToGPSChannelList adds
    /// to GPSChannel.
    /// </summary>
    public class GPSChannelList
    {
        public Int32 TotalNumberChannels;
        public List<GPSChannel> GPSChannel = new List<GPSChannel>();
    }

    public class GPSChannel
    {
        public bool IsEnabled;
        public string Name;
    }
}
