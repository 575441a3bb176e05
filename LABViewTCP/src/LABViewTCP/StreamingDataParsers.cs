/*
 * Turns the byte bodies of streamed server messages into flat numeric arrays, one row per scan or
 * GPS message, each row led by the receive time as seconds since midnight. The analog parser reads
 * the shared CommandsToServer.Current channel list and the scans-per-stream setting from Holdings,
 * so both must match what the server sends. The GPS parser depends only on the count at the start
 * of its message.
 */
using System;
using System.Collections.Generic;

namespace LABViewTCP
{
    class StreamingDataParsers
    {
        /// <summary>
        /// Each of the numMessages records is 56 bytes long, starting at offset 4. Each yields 6
        /// values: the receive time, then the five doubles at record offsets 16 to 48. So 2 records
        /// give 12 values, read from 116 bytes.
        /// </summary>
        public static double[] ParseGPSDataFromMessage(byte[] dataStream, double timeMessageReceived)
        {
            Byte[] interim4 = new Byte[4];
            Array.Copy(dataStream, 0, interim4, 0, 4);
            Int32 numMessages = ByteUtilities.ConvertToInteger(interim4);
            double[] values = new double[numMessages * 6];
            int n = 0;
            for (int i = 0; i < numMessages; i++)
            {
                Byte[] secs = new Byte[8];
                Byte[] fractional = new Byte[8];
                Array.Copy(dataStream, 4+i*56, secs, 0, 8);
                Array.Copy(dataStream, 4+i*56 + 8, fractional, 0, 8);
                double d1 = Convert.ToDouble(ByteUtilities.ConvertToLong(secs));
                UInt64 _fractionalSecs = 0;
                // The fraction is read most significant byte first and scaled by 2^-64, so the
                // bytes 80 00 00 00 00 00 00 00 give 0.5.
                foreach (byte ch in fractional) _fractionalSecs = _fractionalSecs * 256 + ch;
                double d2 = Convert.ToDouble(_fractionalSecs) * Math.Pow(2, -64);
                double timeStamp = d1 + d2;
                values[n++] = DateTimeMethods.SecondsSinceMidnightToday(timeMessageReceived);
                Byte[] interim8 = new Byte[8];
                Array.Copy(dataStream, 4 + i*56 + 16, interim8, 0, 8);
                values[n++] = ByteUtilities.ConvertToDouble(interim8);
                Array.Copy(dataStream, 4 + i*56 + 24, interim8, 0, 8);
                values[n++] = ByteUtilities.ConvertToDouble(interim8);
                Array.Copy(dataStream, 4 + i*56 + 32, interim8, 0, 8);
                values[n++] = ByteUtilities.ConvertToDouble(interim8);
                Array.Copy(dataStream, 4 + i*56 + 40, interim8, 0, 8);
                values[n++] = ByteUtilities.ConvertToDouble(interim8);
                Array.Copy(dataStream, 4 + i*56 + 48, interim8, 0, 8);
                values[n++] = ByteUtilities.ConvertToDouble(interim8);
            }
            return values;
        }

        public static float[] ParseDataFromMessage(byte[] dataStream, double timeMessageReceived)
        {
            int dataStreamIndex = 0;
            // One slot per scan for the receive time plus one per streaming channel; if the
            // message holds more channels than NumberChannelsStreaming, the writes below run past
            // the array and throw.
            float[] values = new float[Holdings._theInstance._ScansPerStream * (CommandsToServer.Current.NumberChannelsStreaming+1)];

            List<int> numberOfChannels = new List<int>();
            List<int> startPosition = new List<int>();
            List<int> bytesPerSample = new List<int>();
            int p = 0;
            // The first pass finds where each group's samples start. Each group has a 4-byte
            // channel count and 4 skipped bytes, then samples of 8 bytes for doubles and 2 for
            // IWS. Other types also advance 2 bytes per sample but get a width of 0, so they
            // decode as 0.
            for (int j = 0; j < CommandsToServer.Current.NumberGroups; j++)
            {
                Byte[] interim4 = new Byte[4];
                Array.Copy(dataStream, p, interim4, 0, 4);
                numberOfChannels.Add(ByteUtilities.ConvertToInteger(interim4));
                p += 4;
                p += 4;//number of initial channels which we have already extracted
                startPosition.Add(p);
                if (CommandsToServer.Current.Group[j].DataType == (Int16)Communications.DataTypes.DblType)
                {
                    p += numberOfChannels[j] * Holdings._theInstance._ScansPerStream * 8;
                    bytesPerSample.Add(8);
                }
                else if (CommandsToServer.Current.Group[j].DataType == (Int16)Communications.DataTypes.IWSType)
                {
                    p += numberOfChannels[j] * Holdings._theInstance._ScansPerStream * 2;
                    bytesPerSample.Add(2);
                }
                else
                {
                    p += numberOfChannels[j] * Holdings._theInstance._ScansPerStream * 2;
                    bytesPerSample.Add(0);
                }
            }

            for (int i = 0; i < Holdings._theInstance._ScansPerStream; i++)
            {
                 values[dataStreamIndex++] = Convert.ToSingle(DateTimeMethods.SecondsSinceMidnightToday(timeMessageReceived));
                // Samples in a group are stored channel by channel, so sample i of channel k sits
                // at (k × scans + i) × width; the output interleaves them scan by scan, from the
                // last group to the first.
                for (Int32 j = CommandsToServer.Current.NumberGroups - 1; j >= 0; j--)
                {
                    for (int k = 0; k < numberOfChannels[j]; k++)
                    {
                        int startByte = startPosition[j] + ((k * Holdings._theInstance._ScansPerStream) + i) * bytesPerSample[j];
                        double d = 0;
                        if (CommandsToServer.Current.Group[j].DataType == (Int16)Communications.DataTypes.DblType)
                        {
                            Byte[] interim8 = new Byte[8];
                            Array.Copy(dataStream, startByte, interim8, 0, 8);
                            d = ByteUtilities.ConvertToDouble(interim8);
                        }
                        else if (CommandsToServer.Current.Group[j].DataType == (Int16)Communications.DataTypes.IWSType)
                        {
                            Byte[] interim2 = new Byte[2];
                            Array.Copy(dataStream, startByte, interim2, 0, 2);
                            UInt16 u = ByteUtilities.ConvertToUShort(interim2);
                            // Every 25th IWS channel (k = 24, 49, ...) is converted as an encoder
                            // reading. The rest are signed 16-bit counts scaled by 10/65536 and
                            // negated, so 16384 gives -2.5 and 49152 gives 2.5.
                            if ((k+1) % 25 == 0) d = ByteUtilities.ConvertBitsToEncoderDegrees(u);
                            else
                            {
                                if (u < 32768)
                                {
                                    d = u * 10 / Math.Pow(2, 16);
                                }
                                else
                                {
                                    d = (u - 65536) * 10 / Math.Pow(2, 16);
                                }
                                d = -d;
                            }
                        }
                        // Values beyond the float range are clamped to its limits instead of
                        // becoming infinity.
                        if (d > Single.MaxValue)
                            values[dataStreamIndex++] = Single.MaxValue;
                        else if (d < Single.MinValue)
                            values[dataStreamIndex++] = Single.MinValue;
                        else
                            values[dataStreamIndex++] = Convert.ToSingle(d);
                    }
                }
            }
            return values;
        }

    }
}
