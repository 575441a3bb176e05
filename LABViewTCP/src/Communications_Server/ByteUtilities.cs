/*
 * Converts between .NET values and the byte layouts exchanged with the server over TCP, and reads
 * exact byte counts from a NetworkStream. Multi-byte numbers are written by reversing BitConverter
 * output and read by reversing again before BitConverter decodes them, so on a little-endian host
 * the wire order is big-endian. The struct parsers walk a byte array with a running offset: they
 * read 4-byte counts and lengths first, then that many items or characters, and hand each field to
 * the single-value deserializers. GetFullStream and CalculateCheckSum build an outgoing frame,
 * while GetStreamData loops on Read until the requested count has arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace LABViewTCP
{
    public class ByteUtilities
    {
        # region Serializers

        /// <summary>
        /// A bool becomes one byte, so no reversal is needed; BitConverter gives 1 for true and 0
        /// for false.
        /// </summary>
        public static byte[] ConvertFromBool(bool value)
        {
            byte[] asBytes = BitConverter.GetBytes(value);
            return asBytes;
        }

        /// <summary>
        /// Reversing the two BitConverter bytes puts the high byte first, so 258 becomes 01 02 on a
        /// little-endian host.
        /// </summary>
        public static byte[] ConvertFromShort(short value)
        {
            byte[] asBytes = BitConverter.GetBytes(value);
            Array.Reverse(asBytes);
            return asBytes;
        }

        public static byte[] ConvertFromUShort(ushort value)
        {
            byte[] asBytes = BitConverter.GetBytes(value);
            Array.Reverse(asBytes);
            return asBytes;
        }

        /// <summary>
        /// Sends a ResponseTypes member as its underlying position cast to short, in the same
        /// two-byte high-first order as ConvertFromShort, so reordering that enum changes what is
        /// sent.
        /// </summary>
        public static byte[] ConvertFromEnumToShort(Communications.ResponseTypes value)
        {
            byte[] asBytes = BitConverter.GetBytes((short)value);
            Array.Reverse(asBytes);
            return asBytes;
        }

        /// <summary>
        /// Four bytes, high byte first: 256 becomes 00 00 01 00, the order ConvertToInteger
        /// expects.
        /// </summary>
        public static byte[] ConvertFromInteger(int value)
        {
            byte[] asBytes = BitConverter.GetBytes(value);
            Array.Reverse(asBytes);
            return asBytes;
        }

        /// <summary>
        /// The eight IEEE 754 bytes are reversed as a block, matching the order ConvertToDouble
        /// reads.
        /// </summary>
        public static byte[] ConvertFromDouble(double value)
        {
            byte[] asBytes = BitConverter.GetBytes(value);
            Array.Reverse(asBytes);
            return asBytes;
        }

        /// <summary>
        /// Encoding.ASCII writes one byte per character and replaces characters above 127 with '?',
        /// so the result has value.Length bytes and no length prefix.
        /// </summary>
        public static byte[] ConvertFromString(string value)
        {
            byte[] asBytes = Encoding.ASCII.GetBytes(value);
            return asBytes;
        }

        /// <summary>
        /// Produces a 4-byte big-endian length followed by the ASCII bytes, the length-prefixed
        /// form the parsers below read; "ABC" gives 7 bytes with 3 in the prefix. The prefix is the
        /// character count, which equals the byte count because ASCII encodes one byte per
        /// character.
        /// </summary>
        public static byte[] ConvertFromStringSizeIncluded(string value)
        {
            byte[] sizeBytes = ConvertFromInteger(value.Length);
            byte[] asBytes = Encoding.ASCII.GetBytes(value);
            byte[] asBytesWithNumber = new byte[sizeBytes.Length + asBytes.Length];

            // A fixed count of 4 matches ConvertFromInteger, which always returns four bytes.
            Array.Copy(sizeBytes, 0, asBytesWithNumber, 0, 4);
            Array.Copy(asBytes, 0, asBytesWithNumber, 4, asBytes.Length);
            return asBytesWithNumber;
        }

        # endregion

        # region Deserializers

        /// <summary>
        /// One byte: the reversal changes nothing, and BitConverter.ToBoolean treats any nonzero
        /// byte as true.
        /// </summary>
        public static bool ConvertToBool(byte[] bytes)
        {
            // reverse is the same reference as bytes, not a copy, so the caller's array is left
            // reversed; the parsers below always pass a freshly copied slice that they don't
            // reuse.
            byte[] reverse = bytes;
            Array.Reverse(reverse);
            return BitConverter.ToBoolean(reverse, 0);
        }

        /// <summary>
        /// The array must be exactly two bytes, because the whole array is reversed before reading
        /// from index 0.
        /// </summary>
        public static Int16 ConvertToShort(byte[] bytes)
        {
            byte[] reverse = bytes;
            Array.Reverse(reverse);
            return BitConverter.ToInt16(reverse, 0);
        }

        /// <summary>
        /// Same rule as ConvertToShort: two bytes, high byte first, read as unsigned, so FF FF
        /// gives 65535.
        /// </summary>
        public static UInt16 ConvertToUShort(byte[] bytes)
        {
            byte[] reverse = bytes;
            Array.Reverse(reverse);
            return BitConverter.ToUInt16(reverse, 0);
        }

        /// <summary>
        /// Expects exactly four bytes, high byte first, so 00 00 01 00 gives 256.
        /// </summary>
        public static Int32 ConvertToInteger(byte[] bytes)
        {
            byte[] reverse = bytes;
            Array.Reverse(reverse);
            return BitConverter.ToInt32(reverse, 0);
        }

        public static Int64 ConvertToLong(byte[] bytes)
        {
            byte[] reverse = bytes;
            Array.Reverse(reverse);
            return BitConverter.ToInt64(reverse, 0);
        }

        /// <summary>
        /// Expects the eight bytes in the order ConvertFromDouble writes them.
        /// </summary>
        public static double ConvertToDouble(byte[] bytes)
        {
            byte[] reverse = bytes;
            Array.Reverse(reverse);
            double value = BitConverter.ToDouble(reverse, 0);
            return value;
        }

        /// <summary>
        /// Maps each byte straight to a char using the byte value as the code point, not through an
        /// Encoding. It drops bytes 0 and 20 wherever they occur, then TrimEnd removes trailing
        /// whitespace, so an 8-byte zero-padded field holding 5 letters yields a 5-character
        /// string.
        /// </summary>
        public static string ConvertToString(byte[] bytes)
        {
            string value = "";
            for (int ibyte = 0; ibyte < bytes.Length; ibyte++)
            {
                if (bytes[ibyte] != 0 && bytes[ibyte] != 20) value += ((char) bytes[ibyte]).ToString();
            }
            return value.TrimEnd();
        }

        /// <summary>
        /// Characters come from every byte from index 4 to the end, filtered like ConvertToString
        /// but without trimming.
        /// </summary>
        public static string ConvertToNewString(byte[] bytes)
        {
            byte[] tempBytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                if (bytes[i] != 0 && bytes[i] != 20) tempBytes[i] += bytes[i];
            }
            Int32 size = ConvertToInteger(tempBytes);

            string value = "";
            for (int ibyte = 4; ibyte < bytes.Length; ibyte++)
            {
                if (bytes[ibyte] != 0 && bytes[ibyte] != 20) value += ((char)bytes[ibyte]).ToString();
            }
            return value;
        }

        /// <summary>
        /// Layout: a 4-byte module count, then for each module a presence byte, four
        /// length-prefixed strings in Name, Manufacturer, Model, Serial order, and a 2-byte
        /// accessory code. One module takes 1 + 4×4 + the four string lengths + 2 bytes, which is
        /// 19 bytes when every string is empty. A count or length that runs past the array end
        /// makes Buffer.BlockCopy throw ArgumentException.
        /// </summary>
        internal static ModulePropertiesListStruct ConvertToModulePropertiesListStruct(byte[] bytes)
        {
            ModulePropertiesListStruct modulePropertiesStruct = new ModulePropertiesListStruct();

            #region Get number of modules

            byte[] numberModules_b = new byte[4];
            Buffer.BlockCopy(bytes, 0, numberModules_b, 0, 4);

            modulePropertiesStruct.NumberModules = ByteUtilities.ConvertToInteger(numberModules_b);

            int currentPosition = 4;

            #endregion

            for (int imodule = 0; imodule < modulePropertiesStruct.NumberModules; imodule++)
            {
                ModulePropertiesStruct moduleStruct = new ModulePropertiesStruct();

                #region is present
                byte[] isPresent_b = new byte[1];
                Buffer.BlockCopy(bytes, currentPosition, isPresent_b, 0, 1);
                currentPosition++;

                moduleStruct.IsPresent = ByteUtilities.ConvertToBool(isPresent_b);
                #endregion

                #region module properties
                for (int iProperty = 0; iProperty < 4; iProperty++)
                {
                    #region size
                    byte[] size_b = new byte[4];
                    Buffer.BlockCopy(bytes, currentPosition, size_b, 0, 4);
                    currentPosition += 4;
                    int size = ByteUtilities.ConvertToInteger(size_b);
                    #endregion

                    #region string
                    // A size of zero gives an empty array and an empty string, and the offset then
                    // moves only past the prefix.
                    byte[] string_b = new byte[size];
                    Buffer.BlockCopy(bytes, currentPosition, string_b, 0, size);

                    #region fill in
                    if (iProperty == 0) moduleStruct.Name = ByteUtilities.ConvertToString(string_b);
                    else if (iProperty == 1) moduleStruct.Manufacturer = ByteUtilities.ConvertToString(string_b);
                    else if (iProperty == 2) moduleStruct.Model = ByteUtilities.ConvertToString(string_b);
                    else if (iProperty == 3) moduleStruct.Serial = ByteUtilities.ConvertToString(string_b);
                    #endregion

                    currentPosition += size;
                    #endregion
                }
                #endregion

                #region accessory
                byte[] accessory_b = new byte[2];
                Buffer.BlockCopy(bytes, currentPosition, accessory_b, 0, 2);
                currentPosition += 2;
                moduleStruct.CustomAccessory = ByteUtilities.ConvertToUShort(accessory_b);
                #endregion

                #region slot numbers
                // Slot numbers are not on the wire; they come from the module's position, so the
                // first module gets 1 and 0 and the second gets 2 and 1.
                moduleStruct.ZENVERIXReferenceSlotNumber = imodule + 1;
                moduleStruct.NIReferenceSlotNumber = imodule;
                #endregion

                modulePropertiesStruct.Module.Add(moduleStruct);
            }

            return modulePropertiesStruct;

        }

        /// <summary>
        /// Layout: a 4-byte size field, a 4-byte scan count, a 4-byte points-per-scan count, then
        /// scans × points big-endian UInt16 values, one scan after another. Every scan has the same
        /// point count, so 2 scans of 3 points read 12 header bytes plus 12 data bytes. The leading
        /// size field is read and stepped over; the loop bounds come only from the two counts.
        /// </summary>
        internal static IWSStatusScanListStruct ConvertToIWSStatusScanStruct(byte[] bytes)
        {
            IWSStatusScanListStruct iwsStatusScanListStruct = new IWSStatusScanListStruct();

            int currentPosition = 0;

            #region Verify size of stream
            byte[] streamSize_b = new byte[4];
            Buffer.BlockCopy(bytes, currentPosition, streamSize_b, 0, 4);
            int streamSize = ByteUtilities.ConvertToInteger(streamSize_b);
            currentPosition += 4;
            #endregion

            #region get number of scans
            byte[] numberOfScans_b = new byte[4];
            Buffer.BlockCopy(bytes, currentPosition, numberOfScans_b, 0, 4);
            iwsStatusScanListStruct.NumberOfScans = ByteUtilities.ConvertToInteger(numberOfScans_b);
            currentPosition += 4;
            #endregion

            #region get number of points
            byte[] numberOfPoints_b = new byte[4];
            Buffer.BlockCopy(bytes, currentPosition, numberOfPoints_b, 0, 4);
            int numberOfPoints = ByteUtilities.ConvertToInteger(numberOfPoints_b);
            currentPosition += 4;
            #endregion

            #region get all the scan data
            for (int iscan = 0; iscan < iwsStatusScanListStruct.NumberOfScans; iscan++)
            {
                IWSStatusScanStruct iwsStatusScanStruct = new IWSStatusScanStruct();
                for (int inumberOfPoints = 0; inumberOfPoints < numberOfPoints; inumberOfPoints++)
                {
                    byte[] uintPointByte = new byte[2];
                    Buffer.BlockCopy(bytes, currentPosition, uintPointByte, 0, 2);
                    iwsStatusScanStruct.StatusScanData.Add(ByteUtilities.ConvertToUShort(uintPointByte));
                    currentPosition += 2;
                }

                iwsStatusScanListStruct.Scan.Add(iwsStatusScanStruct);
            }
            #endregion

            return iwsStatusScanListStruct;
        }

        /// <summary>
        /// Fixed header: byte 0 is the OK flag, bytes 1–4 the code and bytes 5–8 a message length.
        /// The message is taken as every byte from offset 9 to the end, not by that length. An
        /// array shorter than 9 bytes gives a negative array size, which throws OverflowException.
        /// </summary>
        internal static ServerReplyStruct ConvertToServerReplyStruct(byte[] bytes)
        {
            ServerReplyStruct serverReply = new ServerReplyStruct();
            byte[] isOK_b = new byte[1];
            byte[] code_b = new byte[4];
            byte[] messageSize_b = new byte[4];
            byte[] message_b = new byte[bytes.Length - 9];

            Buffer.BlockCopy(bytes, 0, isOK_b, 0, 1);
            Buffer.BlockCopy(bytes, 1, code_b, 0, 4);
            Buffer.BlockCopy(bytes, 5, messageSize_b, 0, 4);
            Buffer.BlockCopy(bytes, 9, message_b, 0, bytes.Length - 9);

            serverReply.isOK = ByteUtilities.ConvertToBool(isOK_b);
            serverReply.code = ByteUtilities.ConvertToInteger(code_b);
            int messageSize = ByteUtilities.ConvertToInteger(messageSize_b);
            serverReply.message = ByteUtilities.ConvertToString(message_b);
            return serverReply;
        }

        /// <summary>
        /// Reads three consecutive length-prefixed strings in order Name, FirmwareVersion, then
        /// TTCIPVersion, each a 4-byte big-endian length followed by that many bytes. Lengths 3, 5
        /// and 2 consume 4+3+4+5+4+2 = 22 bytes.
        /// </summary>
        internal static ServerPropertiesStruct ConvertToServerProperitesStruct(byte[] bytes)
        {
            ServerPropertiesStruct serverStruct = new ServerPropertiesStruct();
            byte[] name_size_b = new byte[4];
            byte[] software_size_b = new byte[4];
            byte[] TTCIsize_b = new byte[4];

            int currentPosition = 0;
            Buffer.BlockCopy(bytes, currentPosition, name_size_b, 0, 4);
            currentPosition += 4;
            int name_size = ByteUtilities.ConvertToInteger(name_size_b);
            byte[] name = new byte[name_size];
            Buffer.BlockCopy(bytes, currentPosition, name, 0, name_size);
            currentPosition += name_size;
            serverStruct.Name = ByteUtilities.ConvertToString(name);

            Buffer.BlockCopy(bytes, currentPosition, software_size_b, 0, 4);
            currentPosition += 4;
            int software_size = ByteUtilities.ConvertToInteger(software_size_b);
            byte[] software = new byte[software_size];
            Buffer.BlockCopy(bytes, currentPosition, software, 0, software_size);
            currentPosition += software_size;
            serverStruct.FirmwareVersion = ByteUtilities.ConvertToString(software);

            Buffer.BlockCopy(bytes, currentPosition, TTCIsize_b, 0, 4);
            currentPosition += 4;
            int TTCIsize = ByteUtilities.ConvertToInteger(TTCIsize_b);
            byte[] TTCIversion = new byte[TTCIsize];
            Buffer.BlockCopy(bytes, currentPosition, TTCIversion, 0, TTCIsize);
            currentPosition += TTCIsize;
            serverStruct.TTCIPVersion = ByteUtilities.ConvertToString(TTCIversion);

            return serverStruct;
        }

        /// <summary>
        /// Layout: a 4-byte group count, then for each group a length-prefixed name, a 2-byte data
        /// type and a 4-byte channel count. Each channel follows as an enabled byte, a
        /// length-prefixed name, 4-byte module and physical channel numbers, 8-byte max and min
        /// ranges and a 2-byte units code. A channel therefore takes 31 bytes plus its name length.
        /// </summary>
        public static LABViewTCP.ChannelList ConvertToChannelList(byte[] bytes)
        {
            ChannelList channelList = new ChannelList();
            // Both totals start at zero and grow across all groups. NumberChannels ends as the sum
            // of every group's count, and NumberChannelsStreaming as the number of channels with a
            // nonzero enabled byte.
            channelList.NumberChannelsStreaming = 0;
            channelList.NumberChannels = 0;
            int position = 0;

            byte[] numberGroups_b = new byte[4];
            System.Array.Copy(bytes, position, numberGroups_b, 0, 4);
            channelList.NumberGroups = ByteUtilities.ConvertToInteger(numberGroups_b);
            position += 4;

            for (int igroup = 0; igroup < channelList.NumberGroups; igroup++)
            {
                Group aGroup = new Group();
                byte[] sizeOfGroup_b = new byte[4];
                System.Array.Copy(bytes, position, sizeOfGroup_b, 0, 4);
                position += 4;
                int sizeOfGroup = ByteUtilities.ConvertToInteger(sizeOfGroup_b);

                byte[] groupName_b = new byte[sizeOfGroup];
                System.Array.Copy(bytes, position, groupName_b, 0, sizeOfGroup);
                aGroup.Name = ByteUtilities.ConvertToString(groupName_b);
                position += sizeOfGroup;

                byte[] type_b = new byte[2];
                System.Array.Copy(bytes, position, type_b, 0, 2);
                aGroup.DataType = ByteUtilities.ConvertToUShort(type_b);
                position += 2;

                byte[] numberGroupChannels_b = new byte[4];
                System.Array.Copy(bytes, position, numberGroupChannels_b, 0, 4);
                position += 4;
                aGroup.NumberChannels = ByteUtilities.ConvertToInteger(numberGroupChannels_b);

                for (int igroupChannel = 0; igroupChannel < aGroup.NumberChannels; igroupChannel++)
                {
                    channelList.NumberChannels++;

                    Channel aChannel = new Channel();
                    // Each channel copies its group's name and data type, because the wire carries
                    // these once per group.
                    aChannel.GroupName = aGroup.Name;
                    aChannel.DataType = aGroup.DataType;
                    byte[] isEnabled_b = new byte[1];
                    System.Array.Copy(bytes, position, isEnabled_b, 0, 1);
                    aChannel.IsEnabled = ByteUtilities.ConvertToBool(isEnabled_b);
                    position++;

                    if (aChannel.IsEnabled) channelList.NumberChannelsStreaming++;

                    byte[] nameSize_b = new byte[4];
                    System.Array.Copy(bytes, position, nameSize_b, 0, 4);
                    position += 4;
                    int nameSize = ByteUtilities.ConvertToInteger(nameSize_b);
                    byte[] name_b = new byte[nameSize];
                    System.Array.Copy(bytes, position, name_b, 0, nameSize);
                    aChannel.Name = ByteUtilities.ConvertToString(name_b);
                    position += nameSize;

                    byte[] moduleSlot_b = new byte[4];
                    System.Array.Copy(bytes, position, moduleSlot_b, 0, 4);
                    aChannel.Module = ByteUtilities.ConvertToInteger(moduleSlot_b);
                    position += 4;
                    byte[] channelNumber_b = new byte[4];
                    System.Array.Copy(bytes, position, channelNumber_b, 0, 4);
                    aChannel.PhysicalChannel = ByteUtilities.ConvertToInteger(channelNumber_b);
                    position += 4;
                    // Max range comes before min range on the wire, so swapping these two reads
                    // would invert the limits.
                    byte[] maxRange_b = new byte[8];
                    System.Array.Copy(bytes, position, maxRange_b, 0, 8);
                    aChannel.MaxRange = ByteUtilities.ConvertToDouble(maxRange_b);
                    position += 8;
                    byte[] minRange_b = new byte[8];
                    System.Array.Copy(bytes, position, minRange_b, 0, 8);
                    aChannel.MinRange = ByteUtilities.ConvertToDouble(minRange_b);
                    position += 8;
                    byte[] units_b = new byte[2];
                    System.Array.Copy(bytes, position, units_b, 0, 2);
                    aChannel.Units = ByteUtilities.ConvertToUShort(units_b);
                    position += 2;

                    aGroup.Channel.Add(aChannel);
                }

                channelList.Group.Add(aGroup);
            }

            return channelList;
        }

        /// <summary>
        /// Layout: a 4-byte channel count, then for each channel an enabled byte and a
        /// length-prefixed name. Any nonzero enabled byte counts as enabled, and a channel with a
        /// 4-character name takes 9 bytes.
        /// </summary>
        public static  LABViewTCP.GPSChannelList ConvertToGPSChannelList(byte[] bytes)
        {
            GPSChannelList gpsChannelList = new GPSChannelList();
            byte[] totalChannel_b = new byte[4];
            System.Array.Copy(bytes, 0, totalChannel_b, 0, 4);
            gpsChannelList.TotalNumberChannels = ByteUtilities.ConvertToInteger(totalChannel_b);
            int position = 4;

            for (int igroup = 0; igroup < gpsChannelList.TotalNumberChannels; igroup++)
            {
                LABViewTCP.GPSChannel gpsChannel = new GPSChannel();
                if (bytes[position] == 0)
                {
                    gpsChannel.IsEnabled = false;
                }
                else
                {
                    gpsChannel.IsEnabled = true;
                }

                position += 1;

                byte[] gpsChannelNameSize_b = new byte[4];
                System.Array.Copy(bytes, position, gpsChannelNameSize_b, 0, 4);
                int size = ByteUtilities.ConvertToInteger(gpsChannelNameSize_b);
                position += 4;

                byte[] gpsChannelName_b = new byte[size];
                System.Array.Copy(bytes, position, gpsChannelName_b, 0, size);
                gpsChannel.Name = ByteUtilities.ConvertToString(gpsChannelName_b);
                position += size;

                gpsChannelList.GPSChannel.Add(gpsChannel);
            }

            return gpsChannelList;
        }

        /// <summary>
        /// Fixed 7-byte layout: byte 0 packs flags, bytes 1 and 2 are the two CPU loads, byte 3 is
        /// skipped, byte 4 is primary free space, and bytes 5–6 are a big-endian UInt16 of USB free
        /// space.
        /// </summary>
        internal static ServerStatusStruct ConvertToServerStatusStruct(byte[] bytes)
        {
            ServerStatusStruct serverStatus = new ServerStatusStruct();
            byte[] isOK_connected_acquiring_logging_b = new byte[1];
            byte[] CPULoad0_b = new byte[1];
            byte[] CPULoad1_b = new byte[1];
            byte[] dummy_b = new byte[1];
            byte[] primaryLogSpaceFree_b = new byte[1];
            byte[] USBLogSpaceFree_b = new byte[2];

            Buffer.BlockCopy(bytes, 0, isOK_connected_acquiring_logging_b, 0, 1);
            Buffer.BlockCopy(bytes, 1, CPULoad0_b, 0, 1);
            Buffer.BlockCopy(bytes, 2, CPULoad1_b, 0, 1);
            Buffer.BlockCopy(bytes, 3, dummy_b, 0, 1);
            Buffer.BlockCopy(bytes, 4, primaryLogSpaceFree_b, 0, 1);
            Buffer.BlockCopy(bytes, 5, USBLogSpaceFree_b, 0, 2);

            // BitArray numbers bits from the least significant bit of the byte, so a flag byte of
            // 0x05 sets LastMessageReceivedOK and Acquiring and clears Connected and Logging.
            BitArray bits = new BitArray(isOK_connected_acquiring_logging_b);
            serverStatus.LastMessageReceivedOK = bits[0];
            serverStatus.Connected = bits[1];
            serverStatus.Acquiring = bits[2];
            serverStatus.Logging = bits[3];
            serverStatus.CPULoad_0 = CPULoad0_b[0];
            serverStatus.CPULoad_1 = CPULoad1_b[0];
            serverStatus.PrimaryDiskSpaceFree = primaryLogSpaceFree_b[0];
            serverStatus.USBDiskSpaceFree = ByteUtilities.ConvertToUShort(USBLogSpaceFree_b);
            return serverStatus;
        }

        # endregion

        # region Serial Stream Specific

        /// <summary>
        /// Frame: a 4-byte big-endian data length, the data, a 4-byte transmissionCount, then a
        /// one-byte checksum of the data alone. Three data bytes give a 12-byte frame, with the
        /// count at offset 7 and the checksum at offset 11.
        /// </summary>
        public static byte[] GetFullStream(byte[] data, int transmissionCount)
        {
            byte[] fullMessage = new byte[data.Length + 4 + 4 + 1];
            data.CopyTo(fullMessage, 4);
            ByteUtilities.ConvertFromInteger(data.Length).CopyTo(fullMessage, 0);
            ByteUtilities.ConvertFromInteger(transmissionCount).CopyTo(fullMessage, data.Length + 4);
            fullMessage[data.Length + 4 + 4] = ByteUtilities.CalculateCheckSum(data);
            return fullMessage;
        }

        /// <summary>
        /// Adds every byte of the non-null arrays into a single byte, which wraps modulo 256 in the
        /// default unchecked context, so 200 + 100 leaves 44. Null trailing arguments are skipped,
        /// so one to four arrays can be checked with the same call, and their order doesn't change
        /// the result.
        /// </summary>
        public static byte CalculateCheckSum(byte[] data0, byte[] data1 = null, byte[] data2 = null, byte[] data3 = null)
        {
            List<byte[]> bytes = new List<byte[]>();
            bytes.Add(data0);
            bytes.Add(data1);
            bytes.Add(data2);
            bytes.Add(data3);

            byte checksum = 0;
            foreach (byte[] data in bytes)
            {
                if (data != null)
                {
                    foreach (byte d in data)
                    {
                        checksum += d;
                    }
                }
            }

            return checksum;
        }

        /// <summary>
        /// Fills one buffer in place: each Read writes at the current offset for the remaining
        /// count, and bytesLeft holds the number received so far, serving as both write offset and
        /// loop progress.
        /// </summary>
        public static byte[] GetStreamData2(NetworkStream stream, int numberBytes)
        {
            byte[] data = new byte[numberBytes];
            int bytesLeft = 0;


            while (bytesLeft < numberBytes)
            {
                // Wait in the read itself: it gives what has come, ends at a closed link and keeps the stream's read timeout
                int numBytesRead = stream.Read(data, bytesLeft, numberBytes - bytesLeft);
                if (numBytesRead == 0) throw new IOException("The connection closed before the whole message arrived");
                bytesLeft += numBytesRead;
            }
            return data;
        }

        /// <summary>
        /// Reads in chunks of at most 2048 bytes into a MemoryStream and returns its contents. The
        /// result is exactly numberBytes long, because no request asks for more than remains. For
        /// 5000 bytes the requests are 2048, 2048 and 904, with more if Read returns fewer. A
        /// request of 0 returns an empty array without reading, and the first data allocation is
        /// replaced by ms.ToArray().
        /// </summary>
        public static byte[] GetStreamData(NetworkStream stream, int numberBytes)
        {
            // Maximum allocation for stream data
            byte[] data = new byte[numberBytes];

            using (MemoryStream ms = new MemoryStream())
            {
                // Both readbytes and data buffer set to number of bytes specified
                int readBytes;
                if (numberBytes > 2048)
                {
                    readBytes = 2048;
                }
                else
                {
                    readBytes = numberBytes;
                }
                byte[] dataBuffer = new byte[readBytes];

                // Read stream until number of bytes specified has been read
                int totalNumberBytesRead = 0;
                while (totalNumberBytesRead < numberBytes)
                {

                        // Number of bytes to read this iteration
                        int numberBytesToRead;
                        if (numberBytes - totalNumberBytesRead < readBytes)
                        {
                            numberBytesToRead = numberBytes - totalNumberBytesRead;
                        }
                        else
                        {
                            numberBytesToRead = readBytes;
                        }

                        // Read the stream
                        int numBytesRead = stream.Read(dataBuffer, 0, numberBytesToRead);

                        // A zero-byte Read means the peer closed the connection, so throwing here
                        // keeps the loop from spinning without progress.
                        if (numBytesRead > 0)
                        {
                            // Write to memory
                            ms.Write(dataBuffer, 0, numBytesRead);

                            // Increase bytes read
                            totalNumberBytesRead += numBytesRead;
                        }
                        else throw new IOException("The connection closed before the whole message arrived");

                }
                data = ms.ToArray();
            }
            return data;
        }

        # endregion

        #region IWS Methods

        /// <summary>
        /// Treats bits 15 down to 2 as a 14-bit position, with each set bit adding its share of 360
        /// degrees: bit 15 adds 180, bit 14 adds 90 and bit 2 adds 360/16384. The two low bits stay
        /// in remaining, and unless bit 1 is set (remaining 2 or 3) the result is -999. So 0x8002
        /// gives 180 and 0x8000 gives -999.
        /// </summary>
        public static double ConvertBitsToEncoderDegrees(UInt16 value)
        {
            double location = 0;
            UInt16 remaining = value;

            for (int ibit = 15; ibit >= 2; ibit--)
            {
                if (remaining >= Math.Pow(2, ibit))
                {
                    remaining -= Convert.ToUInt16(Math.Pow(2, ibit));
                    location += Math.Pow(2, ibit - 2) * 360 / Math.Pow(2, 14);
                }
            }

            if (remaining < 2) location = -999;
            return location;
        }

        #endregion
    }
}
