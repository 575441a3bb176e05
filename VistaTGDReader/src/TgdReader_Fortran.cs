/*
 * Exposes the loaded TGD files to Fortran-style callers through static entry points. These take
 * 1-based file and channel numbers, turn them into 0-based indexes into TgdReader.Files, and copy
 * strings and numbers into caller-supplied unmanaged buffers. Strings are written as UTF-16
 * characters, cut to the caller's maximum length, with no terminator added. Channel fields go
 * through TgdFilesChannelFieldGet_, which stores the target channel and the caller's buffers in
 * static properties and then runs the copy action mapped to the field number. Each copy action
 * reads those properties, so they must be set first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace VistaTGDReader
{
    /// <summary>
    /// Numbering matches the field codes of TgdFilesChannelFieldGet_. None is 0 and Name starts at
    /// 1, so an int code casts straight to a member; for example, 9 is RawDataDouble and 13 is
    /// RawDataUInt32.
    /// </summary>
    public enum ChannelField
    {
        None = 0,
        Name,
        DataType,
        Units,
        Scale,
        DisplayScale,
        Bias,
        NumberSamples,
        RawDataSingle,
        RawDataDouble,
        RawDataInt16,
        RawDataInt32,
        RawDataUInt16,
        RawDataUInt32
    }

    public class TgdReader_Fortran
    {

        /// <summary>
        /// Set by TgdFilesChannelFieldGet_ and read by the copy functions below; they keep the last
        /// request's channel and pointers after the call returns.
        /// </summary>
        private static TgdChannel RequestedChannel { get; set; }
        private static IntPtr IntValues { get; set; }
        private static IntPtr RealValues { get; set; }
        private static IntPtr TextBuffer { get; set; }
        /// <summary>
        /// The caller's capacity, counted in characters for text fields and in elements for
        /// raw-data fields.
        /// </summary>
        private static int BufferLength { get; set; }

        #region Fortran Procedures

        public static void TgdReaderVersion_(IntPtr dllVersionPtr, int maxLength)
        {
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            char[] strArray = version.ToCharArray();

            // Marshal.Copy from a char array writes 2-byte UTF-16 units, and maxLength counts
            // characters, not bytes.
            Marshal.Copy(strArray, 0, dllVersionPtr, Math.Min(strArray.Length, maxLength));
        }

        /// <summary>
        /// Reads exactly length UTF-16 characters from namePtr as the file name, so any padding
        /// within that length becomes part of the name. Afterwards *result gets the count of loaded
        /// files if the status is FileOpened, or 0 otherwise, so 0 marks a failed open.
        /// </summary>
        public static unsafe void TgdOpen_(int* result, IntPtr namePtr, int length)
        {
            //Copy filename characters from unmanaged to a managed char array on the heap
            var nameArray = new char[length];
            Marshal.Copy(namePtr, nameArray, 0, length);

            var filename = new string(nameArray, 0, length);

            TgdReader.TgdOpen(filename);

            if (TgdReader.CurrentFileStatus == FileStatus.FileOpened)
                *result = TgdReader.Files.Count;
            else
                *result = 0;
        }

        public static int TgdGetFilesCount_()
        {
            return TgdReader.Files.Count;
        }

        public static bool ClearAll_()
        {
            return TgdReader.ClearAll();
        }

        /// <summary>
        /// Converts the caller's 1-based number to the 0-based index that ClearByNumber takes, so 1
        /// clears index 0.
        /// </summary>
        public static bool TgdClearByNumber_(int number)
        {
            return TgdReader.ClearByNumber(number - 1);
        }

        /// <summary>
        /// The name is read the same way as in TgdOpen_, taking exactly length characters.
        /// </summary>
        public static bool TgdClearByName_(IntPtr namePtr, int length)
        {
            //Copy filename characters from unmanaged to a managed char array on the heap
            var nameArray = new char[length];
            Marshal.Copy(namePtr, nameArray, 0, length);

            return TgdReader.ClearByName(new string(nameArray, 0, length));
        }

        /// <summary>
        /// Like the other getters, number is 1-based and indexes Files directly, so 0 or a number
        /// past Files.Count fails in the Files indexer.
        /// </summary>
        public static void TgdFilesBaseNameGet_(int number, IntPtr baseNamePtr, int maxLength)
        {
            int index = number - 1;

            char[] strArray = TgdReader.Files[index].FileName.ToCharArray();

            Marshal.Copy(strArray, 0, baseNamePtr, Math.Min(strArray.Length, maxLength));
        }

        public static void TgdFilesDateGet_(int number, IntPtr datePtr, int maxLength)
        {
            int index = number - 1;

            char[] strArray = TgdReader.Files[index].CreationDate.ToCharArray();

            Marshal.Copy(strArray, 0, datePtr, Math.Min(strArray.Length, maxLength));
        }

        public static void TgdFilesTimeGet_(int number, IntPtr timePtr, int maxLength)
        {
            int index = number - 1;

            char[] strArray = TgdReader.Files[index].CreationTime.ToCharArray();

            Marshal.Copy(strArray, 0, timePtr, Math.Min(strArray.Length, maxLength));
        }

        public static void TgdFilesSysIDGet_(int number, IntPtr sysIdPtr, int maxLength)
        {
            int index = number - 1;

            var strArray = TgdReader.Files[index].SystemId.ToCharArray();

            Marshal.Copy(strArray, 0, sysIdPtr, Math.Min(strArray.Length, maxLength));
        }

        /// <summary>
        /// Lines are joined with a newline after each one and cut to maxLength characters by
        /// UserDataToLines, and only those characters are copied. For example, lines "AB" and "C"
        /// give "AB\nC\n", which maxLength 4 cuts to "AB\nC".
        /// </summary>
        public static void TgdFilesUserDataGet_(int number, IntPtr data, int maxLength)
        {
            int fileNumber = number - 1;

            var lines = UserDataToLines(maxLength, fileNumber);

            Marshal.Copy(lines, 0, data, lines.Length);
        }

        /// <summary>
        /// These three getters return values straight from the file object at index number - 1.
        /// </summary>
        public static int TgdFilesNumberOfChannelsGet_(int number)
        {
            return TgdReader.Files[number - 1].Channels.Count;
        }

        public static int TgdFilesNumberOfSamplesGet_(int number)
        {
            return TgdReader.Files[number - 1].NumberOfSamples;
        }

        public static double TgdFilesSampleIntervalGet_(int number)
        {
            return TgdReader.Files[number - 1].SampleInterval;
        }

        public static void TgdFilesSampleUnitsGet_(int number, IntPtr data, int maxLength)
        {
            int index = number - 1;

            var strArray = TgdReader.Files[index].SampleUnits.ToCharArray();

            Marshal.Copy(strArray, 0, data, Math.Min(strArray.Length, maxLength));
        }

        /// <summary>
        /// Get a field from a channel in a tgd file.
        /// field specifies which field, options:
        /// 1: [char16_t name]
        /// 2: [char16_t data_type]
        /// 3: [char16_t units]
        /// 4: [double precision scale]
        /// 5: [double precision display_scale]
        /// 6: [double precision bias]
        /// 7: [integer number_values]
        /// 8: [Single precision data(indx)]
        /// 9: [Double precision data(indx)]
        /// 10:[Integer(kind = 2) data(indx)]
        /// 11:[integer data(indx)]
        /// 12:[unsigned Integer(kind = 2) data(indx)]
        /// 13:[unsigned integer data(indx)]
        /// </summary>
        /// <param name="file"></param>
        /// <param name="channel"></param>
        /// <param name="field"></param>
        /// <param name="realValues"></param>
        /// <param name="intValues"></param>
        /// <param name="buffer"></param>
        /// <param name="bufferLength"></param>
        public static void TgdFilesChannelFieldGet_(int file, int channel, int field, IntPtr realValues, IntPtr intValues, IntPtr buffer, int bufferLength)
        {
            // The pointers are stored before dispatch because the copy actions take no parameters.
            // Real fields and real data go to realValues, counts and integer data go to intValues,
            // and text goes to buffer; only the pointer that matches the field is written.
            int fileNumber = file - 1;
            int channelNumber = channel - 1;

            // The channel number is 1-based too: file 2, channel 3 reads Files[1].Channels[2].
            RequestedChannel = TgdReader.Files[fileNumber].Channels[channelNumber];

            RealValues = realValues;
            IntValues = intValues;
            TextBuffer = buffer;
            BufferLength = bufferLength;

            // The int code is cast to ChannelField and boxed as an Enum key. A code with no entry,
            // such as 0 for None or 14, makes the dictionary indexer throw KeyNotFoundException.
            CopyField[(ChannelField)field]();
        }

        #endregion

        /// <summary>
        /// Builds the user data text with a newline after every line, including the last, then
        /// returns at most maxLength characters. The maxLength capacity is only the builder's
        /// starting size, and it grows past it. With no user data lines the result is empty and
        /// nothing is copied.
        /// </summary>
        private static char[] UserDataToLines(int maxLength, int fileNumber)
        {
            var userDataBuffer = new StringBuilder("", maxLength);
            foreach (var line in TgdReader.Files[fileNumber].UserData)
            {
                userDataBuffer.Append(line);
                userDataBuffer.Append("\n");
            }

            var lines = userDataBuffer.ToString(0, Math.Min(userDataBuffer.Length, maxLength)).ToCharArray();

            return lines;
        }

        #region Copy Functions

        /// <summary>
        /// Maps every field code except None to its copy action. Keys are typed as Enum, so lookups
        /// pass a ChannelField value.
        /// </summary>
        private static Dictionary<Enum, Action> CopyField = new Dictionary<Enum, Action> {
            { ChannelField.Name,            ()=>CopyChannelName()},
            { ChannelField.DataType,        ()=>CopyChannelDataType()},
            { ChannelField.Units,           ()=>CopyChanelUnits()},
            { ChannelField.Scale,           ()=>CopyChannelScale()},
            { ChannelField.DisplayScale,    ()=>CopyChannelDisplayScale()},
            { ChannelField.Bias,            ()=>CopyChannelBias()},
            { ChannelField.NumberSamples,   ()=>CopyChannelNumberSamples()},
            { ChannelField.RawDataInt16,    ()=>CopyDataInt16()},
            { ChannelField.RawDataInt32,    ()=>CopyDataInt32()},
            { ChannelField.RawDataSingle,   ()=>CopyDataSingle()},
            { ChannelField.RawDataDouble,   ()=>CopyDataDouble()},
            { ChannelField.RawDataUInt16,   ()=>CopyDataUInt16()},
            { ChannelField.RawDataUInt32,   ()=>CopyDataUInt32()},
            };

        /// <summary>
        /// Scalar fields are wrapped in one-element arrays because Marshal.Copy copies from arrays,
        /// and each one writes a single value to the first slot.
        /// </summary>
        private static void CopyChannelNumberSamples()
        {
            var numSamples = new int[] { RequestedChannel.NumberSamples };

            Marshal.Copy(numSamples, 0, IntValues, 1);
        }

        private static void CopyChannelBias()
        {
            var bias = new double[] { RequestedChannel.Bias };

            Marshal.Copy(bias, 0, RealValues, 1);
        }

        private static void CopyChannelDisplayScale()
        {
            var displayScale = new double[] { RequestedChannel.DisplayScale };

            Marshal.Copy(displayScale, 0, RealValues, 1);
        }

        private static void CopyChannelScale()
        {
            var scale = new double[] { RequestedChannel.Scale };

            Marshal.Copy(scale, 0, RealValues, 1);
        }

        /// <summary>
        /// Text fields copy at most BufferLength characters and leave the rest of the caller's
        /// buffer untouched.
        /// </summary>
        private static void CopyChanelUnits()
        {
            var strArray = RequestedChannel.Units.ToCharArray();

            Marshal.Copy(strArray, 0, TextBuffer, Math.Min(strArray.Length, BufferLength));
        }

        private static void CopyChannelDataType()
        {
            var dataType = RequestedChannel.DataType;

            var strArray = dataType.ToCharArray();

            Marshal.Copy(strArray, 0, TextBuffer, Math.Min(strArray.Length, BufferLength));
        }

        private static void CopyChannelName()
        {
            var strArray = RequestedChannel.ChannelName.ToCharArray();

            Marshal.Copy(strArray, 0, TextBuffer, Math.Min(strArray.Length, BufferLength));
        }

        /// <summary>
        /// Copies all samples when NumberSamples fits within BufferLength; otherwise the first
        /// three slots of realValues get 9999.999 as a marker instead of data. For example, 500
        /// samples with BufferLength 400 writes only the three markers.
        /// </summary>
        private static void CopyDataDouble()
        {
            var buffer = new double[RequestedChannel.NumberSamples];
            // dynamic makes CopyTo bind at run time to RawData's actual type, so this compiles
            // whatever RawData's declared type is.
            dynamic dynamicData = RequestedChannel.RawData;

            dynamicData.CopyTo(buffer);

            if (RequestedChannel.NumberSamples <= BufferLength)
                Marshal.Copy(buffer, 0, RealValues, buffer.Length);
            else
                Marshal.Copy(new double[] { 9999.999, 9999.999, 9999.999 }, 0, RealValues, 3);
        }

        /// <summary>
        /// Works the same way as CopyDataDouble but writes 4-byte floats, including the three
        /// 9999.999 markers.
        /// </summary>
        private static void CopyDataSingle()
        {
            var buffer = new float[RequestedChannel.NumberSamples];
            dynamic dynamicData = RequestedChannel.RawData;

            dynamicData.CopyTo(buffer);

            if (RequestedChannel.NumberSamples <= BufferLength)
                Marshal.Copy(buffer, 0, RealValues, buffer.Length);
            else
                Marshal.Copy(new float[] { 9999.999f, 9999.999f, 9999.999f }, 0, RealValues, 3);
        }

        /// <summary>
        /// Integer channels use the same size check, but when the buffer is too small only one
        /// element, 9999, is written to intValues.
        /// </summary>
        private static void CopyDataInt32()
        {
            var buffer = new int[RequestedChannel.NumberSamples];
            dynamic dynamicData = RequestedChannel.RawData;

            dynamicData.CopyTo(buffer);

            if (RequestedChannel.NumberSamples <= BufferLength)
                Marshal.Copy(buffer, 0, IntValues, buffer.Length);
            else
                Marshal.Copy(new int[] { 9999, 9999, 9999 }, 0, IntValues, 1);
        }

        private static void CopyDataInt16()
        {
            var buffer = new short[RequestedChannel.NumberSamples];
            dynamic dynamicData = RequestedChannel.RawData;

            dynamicData.CopyTo(buffer);

            if (RequestedChannel.NumberSamples <= BufferLength)
                Marshal.Copy(buffer, 0, IntValues, buffer.Length);
            else
                Marshal.Copy(new short[] { 9999, 9999, 9999 }, 0, IntValues, 1);
        }

        /// <summary>
        /// Unsigned samples are converted to signed through UintToInt before copying, since
        /// Marshal.Copy has no uint overload. Values above int.MaxValue come out negative but keep
        /// their bit pattern.
        /// </summary>
        private static void CopyDataUInt32()
        {
            var buffer = new uint[RequestedChannel.NumberSamples];
            dynamic dynamicData = RequestedChannel.RawData;

            dynamicData.CopyTo(buffer);

            var intBuffer = Array.ConvertAll(buffer, UintToInt);

            if (RequestedChannel.NumberSamples <= BufferLength)
                Marshal.Copy(intBuffer, 0, IntValues, intBuffer.Length);
            else
                Marshal.Copy(new int[] { 9999, 9999, 9999 }, 0, IntValues, 1);
        }

        /// <summary>
        /// Same as CopyDataUInt32 for 16-bit samples, using UshortToShort, because Marshal.Copy has
        /// no ushort overload.
        /// </summary>
        private static void CopyDataUInt16()
        {
            var buffer = new ushort[RequestedChannel.NumberSamples];
            dynamic dynamicData = RequestedChannel.RawData;

            dynamicData.CopyTo(buffer);

            var shortBuffer = Array.ConvertAll(buffer, UshortToShort);

            if (RequestedChannel.NumberSamples <= BufferLength)
                Marshal.Copy(shortBuffer, 0, IntValues, shortBuffer.Length);
            else
                Marshal.Copy(new short[] { 9999, 9999, 9999 }, 0, IntValues, 1);

        }

        /// <summary>
        /// In the default unchecked context the cast keeps all 16 bits: 65535 becomes -1 and 40000
        /// becomes -25536, which reads back as the original value if treated as unsigned.
        /// </summary>
        private static short UshortToShort(ushort x)
        {
            return (short)x;
        }

        /// <summary>
        /// Same for 32 bits: 3000000000 becomes -1294967296, and 4294967295 becomes -1.
        /// </summary>
        static int UintToInt(uint x)
        {
            return (int)x;
        }

        #endregion


    }
}
