/*
 * Builds binary command messages for the data server, writes them to a network stream and, for
 * most commands, reads back the raw reply. Each public wrapper calls CommandToServer with a
 * command code, plus a slot and scan count for the IWS commands. It then decodes the returned
 * bytes through ByteUtilities into the struct that command answers with. CommandToServer puts the
 * current server time, the command and a payload-type code in a header, adds a command-specific
 * payload, frames the message with the transmission count and writes it. The static Current
 * channel list is shared: SetAnalogChannelList serializes it, and the streaming parser decodes by
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace LABViewTCP
{
    public class CommandsToServer
    {
        public static TcpClient CRIO { get; set; }

        /// <summary>
        /// Static connection state shared process-wide; the data reader worker reads incoming
        /// messages from CRIOStream.
        /// </summary>
        public static NetworkStream CRIOStream;

        public static int TransmissionCount { get; set; }

        /// <summary>
        /// Channel list that GetBytesForSetChannels serializes and ParseDataFromMessage uses to
        /// size and decode streamed data; it must be set before SetAnalogChannelList is sent or
        /// streaming starts.
        /// </summary>
        public static ChannelList Current { get; set; }


        #region Communicate with Server

        /// <summary>
        /// NoAction falls into the break case of CommandToServer, so nothing is read back and there
        /// is nothing to decode.
        /// </summary>
        public static void NoActionCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            CommandToServer(cRIOStream, transmissionCount, Communications.Commands.NoAction, -999, -999);
        }
        public static bool VerifyConnectionCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            ServerPropertiesStruct properties = ByteUtilities.ConvertToServerProperitesStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.VerifyConnection, -999, -999));
            // True only when the reply's name, with spaces trimmed from both ends, equals "Data
            // Server" exactly and case-sensitively; other characters such as tabs or NULs are not
            // trimmed.
            if (properties.Name.Trim(new char[] { ' ' }) == "Data Server") return true; else return false;
        }
        public static ChannelList GetAnalogChannelListCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            return ByteUtilities.ConvertToChannelList(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.GetAnalogChannelList, -999, -999));
        }
        public static ServerReplyStruct SetAnalogChannelListCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            return ByteUtilities.ConvertToServerReplyStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.SetAnalogChannelList, -999, -999));
        }
        public static ServerReplyStruct SetAnalogAcquisitionPropertiesCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            return ByteUtilities.ConvertToServerReplyStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.SetAnalogAcquisitonProperties, -999, -999));
        }
        /// <summary>
        /// Start and stop streaming are not in CommandToServer's reply list, so any answer stays on
        /// the stream for the data reader worker, which stops looping on a reply code once
        /// cancellation is pending.
        /// </summary>
        public static void StartStreamingCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            CommandToServer(cRIOStream, transmissionCount, Communications.Commands.StartStreaming, -999, -999);
        }
        public static void StopStreamingCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            CommandToServer(cRIOStream, transmissionCount, Communications.Commands.StopStreaming, -999, -999);
        }
        public static ServerStatusStruct RequestServerStatusCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            return ByteUtilities.ConvertToServerStatusStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.RequestServerStatus, -999, -999));
        }
        public static GPSChannelList RequestGPSChannelListCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            return ByteUtilities.ConvertToGPSChannelList(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.GetGPSChannelList, -999, -999));
        }
        /// <summary>
        /// Uses the default 13-byte message whose payload is a single boolean true, and reads the
        /// reply as a boolean.
        /// </summary>
        public static Boolean SetGPSAcquisitionPropertiesCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            return ByteUtilities.ConvertToBool(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.SetGPSAcquisitionProperties, -999, -999));
        }
        public static ModulePropertiesListStruct GetModulePropertiesListCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            return ByteUtilities.ConvertToModulePropertiesListStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.GetModulesList, -999, -999));
        }
        public static IWSStatusScanListStruct GetIWSPropertiesListCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            return ByteUtilities.ConvertToIWSStatusScanStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.GetIWSPropertiesList, -999, -999));
        }
        public static ServerReplyStruct DisconnectCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            return ByteUtilities.ConvertToServerReplyStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.Disconnect, -999, -999));
        }
        public static ServerReplyStruct EnableLoggingCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            return ByteUtilities.ConvertToServerReplyStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.EnableLogging, -999, -999));
        }
        public static ServerReplyStruct DisableLoggingCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            return ByteUtilities.ConvertToServerReplyStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.DisableLogging, -999, -999));
        }
        public static ServerReplyStruct FiniteAcquisitionCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            return ByteUtilities.ConvertToServerReplyStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.FiniteAcquisition, -999, -999));
        }
        public static ServerReplyStruct ContinuousAcquisitionCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            return ByteUtilities.ConvertToServerReplyStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.ContinuousAcquisition, -999, -999));
        }
        /// <summary>
        /// Still waits for and reads the reply, since ContinuousAcquisition is in CommandToServer's
        /// reply list; the bytes are just discarded instead of decoded.
        /// </summary>
        public static void ContinuousAcquisitionCommandNoReply(NetworkStream cRIOStream, int transmissionCount)
        {
            CommandToServer(cRIOStream, transmissionCount, Communications.Commands.ContinuousAcquisition, -999, -999);
        }
        public static ServerReplyStruct StopAcquisitionCommand(NetworkStream cRIOStream, int transmissionCount)
        {
            return ByteUtilities.ConvertToServerReplyStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.StopAcquisition, -999, -999));
        }
        /// <summary>
        /// The slot and scan count are written at payload offsets 12 and 16; IWSMode and IWSReset
        /// send only the slot.
        /// </summary>
        public static IWSStatusScanListStruct IWSStatusCommand(NetworkStream cRIOStream, int transmissionCount, Int32 iwsSlot, Int32 numberScans)
        {
            return ByteUtilities.ConvertToIWSStatusScanStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.IWSStatus, iwsSlot, numberScans));
        }
        public static IWSStatusScanListStruct IWSModeCommand(NetworkStream cRIOStream, int transmissionCount, Int32 iwsSlot)
        {
            return ByteUtilities.ConvertToIWSStatusScanStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.IWSMode, iwsSlot, -999));
        }
        public static ServerReplyStruct IWSResetCommand(NetworkStream cRIOStream, int transmissionCount, Int32 iwsSlot)
        {
            return ByteUtilities.ConvertToServerReplyStruct(CommandToServer(cRIOStream, transmissionCount, Communications.Commands.IWSReset, iwsSlot, -999));
        }

        #endregion

        #region Create and Send Commands
        /// <summary>
        /// Returns the raw reply bytes for the commands listed in the switch below and null for
        /// NoAction, StartStreaming, StopStreaming or any other unlisted code; the -999 defaults
        /// reach the wire only for the three IWS commands, which write them as payload.
        /// </summary>
        public static Byte[] CommandToServer(NetworkStream cRIOStream, int transmissionCount, Communications.Commands command, Int32 iwsSlot = -999,  Int32 numberScans = -999)
        {
            Byte[] buffer;
            Byte[] lastBuffer;

            // Each size is the 12 header bytes plus the payload: two integers, the serialized
            // channel list, one I32, a slot and scan count, a slot, a 16-character file name, or
            // in the 13-byte default one boolean byte.
            if (command == Communications.Commands.SetAnalogAcquisitonProperties) buffer = new Byte[20];
            else if (command == Communications.Commands.SetAnalogChannelList)
            {
                Byte[] buffer1 = GetBytesForSetChannels();
                buffer = new Byte[12 + buffer1.Count()];
                // The channel bytes are copied in first at offset 12; the header writes below all
                // start below offset 12, so they do not overwrite them.
                Array.Copy(buffer1, 0, buffer, 12, buffer1.Count());
            }
            else if (command == Communications.Commands.Disconnect) buffer = new Byte[16];
            else if (command == Communications.Commands.IWSStatus) buffer = new Byte[20];
            else if (command == Communications.Commands.IWSMode || command == Communications.Commands.IWSReset) buffer = new Byte[16];
            else if (command == Communications.Commands.EnableLogging) buffer = new Byte[28];
            else buffer = new Byte[13];



            // Header: the current time as a server-time double at offset 0, the command code at 8,
            // and at 10 the code for the payload type that follows.
            ByteUtilities.ConvertFromDouble(DateTimeMethods.ConvertNowTimeToServer()).CopyTo(buffer, 0);
            ByteUtilities.ConvertFromShort((Int16)command).CopyTo(buffer, 8);
            if (command == Communications.Commands.SetAnalogAcquisitonProperties)
            {
                ByteUtilities.ConvertFromEnumToShort(Communications.ResponseTypes.AnalogAcquisitionPropertiesStruct).CopyTo(buffer, 10);
                ByteUtilities.ConvertFromInteger(Holdings._theInstance._ScansPerStream).CopyTo(buffer, 12);
                // A fractional scan rate is rounded half to even by Convert.ToInt32, so 1000.5 is
                // sent as 1000 and 1001.5 as 1002.
                ByteUtilities.ConvertFromInteger(Convert.ToInt32(Holdings._theInstance._ScanRate)).CopyTo(buffer, 16);
            }
            else if (command == Communications.Commands.SetAnalogChannelList)
            {
                ByteUtilities.ConvertFromEnumToShort(Communications.ResponseTypes.AnalogChannelList).CopyTo(buffer, 10);
            }
            else if (command == Communications.Commands.Disconnect)
            {
                ByteUtilities.ConvertFromEnumToShort(Communications.ResponseTypes.I32).CopyTo(buffer, 10);
                // Disconnect carries a fixed I32 payload of 10.
                ByteUtilities.ConvertFromInteger(10).CopyTo(buffer, 12);
            }
            else if (command == Communications.Commands.IWSStatus)
            {
                ByteUtilities.ConvertFromEnumToShort(Communications.ResponseTypes.StatusRequestStruct).CopyTo(buffer, 10);
                ByteUtilities.ConvertFromInteger(iwsSlot).CopyTo(buffer, 12);
                ByteUtilities.ConvertFromInteger(numberScans).CopyTo(buffer, 16);
            }
            else if (command == Communications.Commands.IWSMode || command == Communications.Commands.IWSReset)
            {
                ByteUtilities.ConvertFromEnumToShort(Communications.ResponseTypes.I32).CopyTo(buffer, 10);
                ByteUtilities.ConvertFromInteger(iwsSlot).CopyTo(buffer, 12);
            }
            else if (command == Communications.Commands.EnableLogging)
            {
                ByteUtilities.ConvertFromEnumToShort(Communications.ResponseTypes.String).CopyTo(buffer, 10);
                // The 16-character name, ending in a NUL, fills the 16 bytes after the header;
                // converted bytes longer than that would make CopyTo throw for lack of room.
                ByteUtilities.ConvertFromString("12345678log.txt\x0").CopyTo(buffer, 12);
            }
            else
            {
                ByteUtilities.ConvertFromEnumToShort(Communications.ResponseTypes.Boolean).CopyTo(buffer, 10);
                // Every other command carries one boolean true as its payload, in the 13th byte.
                ByteUtilities.ConvertFromBool(true).CopyTo(buffer, 12);
            }

            if (Holdings._theInstance.DebugVersion)
            {
                Communications.WriteCommandInfoToFile((Int16)command, true, transmissionCount);
            }

            // GetFullStream wraps the message with the transmission count; a 100 ms pause comes
            // before every write.
            lastBuffer = ByteUtilities.GetFullStream(buffer, transmissionCount);
            Thread.Sleep(100);
            cRIOStream.Write(lastBuffer, 0, lastBuffer.Length);


            switch (command)
            {
                case Communications.Commands.VerifyConnection:
                case Communications.Commands.GetAnalogChannelList:
                case Communications.Commands.SetAnalogChannelList:
                case Communications.Commands.SetAnalogAcquisitonProperties:
                case Communications.Commands.RequestServerStatus:
                case Communications.Commands.GetGPSChannelList:
                case Communications.Commands.SetGPSAcquisitionProperties:
                case Communications.Commands.GetModulesList:
                case Communications.Commands.GetIWSPropertiesList:
                case Communications.Commands.Disconnect:
                case Communications.Commands.EnableLogging:
                case Communications.Commands.DisableLogging:
                case Communications.Commands.FiniteAcquisition:
                case Communications.Commands.ContinuousAcquisition:
                case Communications.Commands.StopAcquisition:
                case Communications.Commands.IWSStatus:
                case Communications.Commands.IWSMode:
                case Communications.Commands.IWSReset:
                    {
                        // After a further 100 ms pause, GetServerResponse reads the next message
                        // from the stream, so each listed command expects a reply; its type and
                        // receive time are not returned to the caller.
                        Thread.Sleep(100);
                        short responseType;
                        double timeMessageReceived;
                        return Communications.GetServerResponse(cRIOStream, out responseType, out timeMessageReceived);
                    }
                case Communications.Commands.NoAction: break;

            }
            return null;
        }

        /// <summary>
        /// Serializes Current into a 100000-byte scratch buffer and returns a copy trimmed to the n
        /// bytes used. The layout is a 4-byte group count, then per group a size-prefixed name, a
        /// 2-byte data type and a 4-byte channel count. Each channel adds an enable byte, a
        /// size-prefixed name, the module, the physical channel, the max and min ranges and 2-byte
        /// units. One group named AI holding one channel named Ch1 gives 4 + 6 + 2 + 4 + 34 = 50
        /// bytes.
        /// </summary>
        static Byte[] GetBytesForSetChannels()
        {
            Byte[] bytes = new Byte[100000];
            Int32 n = 0;
            Array.Copy(ByteUtilities.ConvertFromInteger(Current.NumberGroups), 0, bytes, n, 4);
            n = n + 4;
            for (int j = 0; j < Current.NumberGroups; j++)
            {
                // The copy length is Name.Length plus the 4-byte size prefix, so it counts one
                // byte per character; output past 100000 bytes makes Array.Copy throw.
                Array.Copy(ByteUtilities.ConvertFromStringSizeIncluded(Current.Group[j].Name), 0, bytes, n, Current.Group[j].Name.Length + 4);
                n += Current.Group[j].Name.Length + 4;
                Array.Copy(ByteUtilities.ConvertFromUShort(Current.Group[j].DataType), 0, bytes, n, 2);
                n += 2;
                Array.Copy(ByteUtilities.ConvertFromInteger(Current.Group[j].NumberChannels), 0, bytes, n, 4);
                n += 4;
                for (int i = 0; i < Current.Group[j].NumberChannels; i++)
                {
                    Array.Copy(ByteUtilities.ConvertFromBool(Current.Group[j].Channel[i].IsEnabled), 0, bytes, n, 1);
                    n++;
                    Array.Copy(ByteUtilities.ConvertFromStringSizeIncluded(Current.Group[j].Channel[i].Name), 0, bytes, n, Current.Group[j].Channel[i].Name.Length + 4);
                    n += Current.Group[j].Channel[i].Name.Length + 4;
                    Array.Copy(ByteUtilities.ConvertFromInteger(Current.Group[j].Channel[i].Module), 0, bytes, n, 4);
                    n += 4;
                    Array.Copy(ByteUtilities.ConvertFromInteger(Current.Group[j].Channel[i].PhysicalChannel), 0, bytes, n, 4);
                    n += 4;
                    Array.Copy(ByteUtilities.ConvertFromDouble(Current.Group[j].Channel[i].MaxRange), 0, bytes, n, 8);
                    n += 8;
                    Array.Copy(ByteUtilities.ConvertFromDouble(Current.Group[j].Channel[i].MinRange), 0, bytes, n, 8);
                    n += 8;
                    Array.Copy(ByteUtilities.ConvertFromUShort(Current.Group[j].Channel[i].Units), 0, bytes, n, 2);
                    n += 2;
                }
            }
            Byte[] bytes1 = new Byte[n];
            Array.Copy(bytes, 0, bytes1, 0, n);
            return bytes1;
        }

        #endregion


    }
}
