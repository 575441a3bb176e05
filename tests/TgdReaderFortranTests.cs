/*
 * Drives the TgdReader_Fortran entry points through unmanaged memory, as a Fortran caller would.
 * Paths go in as UTF-16 pointers with a character count, text comes back into a caller-owned
 * UTF-16 buffer, and numbers come back in separate real and integer buffers. Each instance owns
 * three fixed buffers and a temporary folder, all freed in Dispose. Files opened through TgdOpen_
 * are numbered from 1 in open order. Within a file, channel 1 is a sample-time channel the reader
 * adds, so written channel n is numbered n + 2.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using VistaTGDReader;
using Xunit;

namespace Tests
{
    // Calls TgdReader_Fortran as the Fortran program does: UTF-16 text and unmanaged buffers
    public class TgdReaderFortranTests : IDisposable
    {
        private readonly string _folder = TgdFiles.Folder();
        /// <summary>
        /// The buffers hold 16 doubles, 16 Int32 values and 256 UTF-16 characters; the default
        /// bufferLength of 16 in Field matches the two numeric buffers.
        /// </summary>
        private readonly IntPtr _real = Marshal.AllocHGlobal(8 * 16);
        private readonly IntPtr _integer = Marshal.AllocHGlobal(4 * 16);
        private readonly IntPtr _text = Marshal.AllocHGlobal(2 * 256);

        public TgdReaderFortranTests()
        {
            // TgdReader keeps its files in static state, and xUnit builds a new instance for each
            // test, so clearing here and again in Dispose starts every test with no files open.
            TgdReader.ClearAll();
        }

        public void Dispose()
        {
            TgdReader.ClearAll();
            Marshal.FreeHGlobal(_real);
            Marshal.FreeHGlobal(_integer);
            Marshal.FreeHGlobal(_text);
            Directory.Delete(_folder, true);
        }

        private static unsafe int Open(string path)
        {
            int number;
            IntPtr name = Marshal.StringToHGlobalUni(path);
            // The length passed is the path's character count, not its byte count; number comes
            // back 0 when the file cannot be opened.
            TgdReader_Fortran.TgdOpen_(&number, name, path.Length);
            Marshal.FreeHGlobal(name);
            return number;
        }

        private string Text(Action<IntPtr, int> call)
        {
            // Zeroing the buffer first makes PtrToStringUni stop right after whatever the call
            // wrote, so leftover text from an earlier, longer result never trails a shorter one.
            Marshal.Copy(new byte[2 * 256], 0, _text, 2 * 256);
            call(_text, 256);
            return Marshal.PtrToStringUni(_text);
        }

        private void Field(int channel, int field, int bufferLength = 16)
        {
            // Every field call targets file 1 and passes all three buffers. The field number picks
            // which buffer gets filled, and bufferLength is that buffer's capacity in elements of
            // its kind.
            TgdReader_Fortran.TgdFilesChannelFieldGet_(1, channel, field, _real, _integer, _text, bufferLength);
        }

        private T[] Values<T>(IntPtr buffer, Action<IntPtr, T[]> copy, int count)
        {
            var values = new T[count];
            copy(buffer, values);
            return values;
        }

        [Fact]
        public void FileGettersGiveTheFileInformation()
        {
            Assert.Equal(1, Open(TgdFiles.Write(_folder, "well.tgd", 4)));

            Assert.Equal(1, TgdReader_Fortran.TgdGetFilesCount_());
            Assert.Equal("1.0.0.0", Text((buffer, length) => TgdReader_Fortran.TgdReaderVersion_(buffer, length)));
            Assert.Equal("well.tgd", Text((buffer, length) => TgdReader_Fortran.TgdFilesBaseNameGet_(1, buffer, length)));
            Assert.Equal("2026-12-10", Text((buffer, length) => TgdReader_Fortran.TgdFilesDateGet_(1, buffer, length)));
            Assert.Equal("13:45:00", Text((buffer, length) => TgdReader_Fortran.TgdFilesTimeGet_(1, buffer, length)));
            Assert.Equal("VISTA-7", Text((buffer, length) => TgdReader_Fortran.TgdFilesSysIDGet_(1, buffer, length)));
            // Each user data line ends with a newline. The channel count is 7 although the header
            // says 6, because the reader adds the sample channel. The time units become SECONDS
            // with a spacing of 1/240.
            Assert.Equal("USER_DATA_1: Well A\nUSER_DATA_2: Run 4\n", Text((buffer, length) => TgdReader_Fortran.TgdFilesUserDataGet_(1, buffer, length)));
            Assert.Equal(7, TgdReader_Fortran.TgdFilesNumberOfChannelsGet_(1));
            Assert.Equal(4, TgdReader_Fortran.TgdFilesNumberOfSamplesGet_(1));
            Assert.Equal(1 / 240.0, TgdReader_Fortran.TgdFilesSampleIntervalGet_(1), 12);
            Assert.Equal("SECONDS", Text((buffer, length) => TgdReader_Fortran.TgdFilesSampleUnitsGet_(1, buffer, length)));

            // A text longer than the caller's buffer is cut at the buffer's length
            Assert.Equal("1.0", Text((buffer, length) => TgdReader_Fortran.TgdReaderVersion_(buffer, 3)));
            Assert.Equal("well", Text((buffer, length) => TgdReader_Fortran.TgdFilesBaseNameGet_(1, buffer, 4)));
            Assert.Equal("2026", Text((buffer, length) => TgdReader_Fortran.TgdFilesDateGet_(1, buffer, 4)));
            Assert.Equal("13", Text((buffer, length) => TgdReader_Fortran.TgdFilesTimeGet_(1, buffer, 2)));
            Assert.Equal("VISTA", Text((buffer, length) => TgdReader_Fortran.TgdFilesSysIDGet_(1, buffer, 5)));
            // The first line plus its newline is 20 characters, so a 24-character cut keeps USER
            // from the second line.
            Assert.Equal("USER_DATA_1: Well A\nUSER", Text((buffer, length) => TgdReader_Fortran.TgdFilesUserDataGet_(1, buffer, 24)));
            Assert.Equal("SEC", Text((buffer, length) => TgdReader_Fortran.TgdFilesSampleUnitsGet_(1, buffer, 3)));
        }

        [Fact]
        public void ChannelFieldsComeBackInTheBuffersOfTheirKind()
        {
            Open(TgdFiles.Write(_folder, "well.tgd", 4));

            // Channel 3 is PRESSURE, written channel 1. These lambdas ignore their arguments
            // because Field fills _text itself, using its own length, so the cut lengths here come
            // from Field's third argument.
            Assert.Equal("PRESSURE", Text((buffer, length) => Field(3, 1)));
            Assert.Equal("Int16", Text((buffer, length) => Field(3, 2)));
            Assert.Equal("psi", Text((buffer, length) => Field(3, 3)));
            Assert.Equal("PRES", Text((buffer, length) => Field(3, 1, 4)));
            Assert.Equal("Int", Text((buffer, length) => Field(3, 2, 3)));
            Assert.Equal("ps", Text((buffer, length) => Field(3, 3, 2)));
            Field(3, 4);
            // Fields 4 to 6 are doubles read from the real buffer; field 7, the sample count, is
            // an Int32 read from the integer buffer.
            Assert.Equal(TgdFiles.Scale(1), Marshal.PtrToStructure<double>(_real));
            Field(3, 5);
            Assert.Equal(TgdFiles.DisplayScale(1), Marshal.PtrToStructure<double>(_real));
            Field(3, 6);
            Assert.Equal(TgdFiles.Bias(1), Marshal.PtrToStructure<double>(_real));
            Field(3, 7);
            Assert.Equal(4, Marshal.ReadInt32(_integer));

            // Sample data lands by type: field 8 gives floats and field 9 doubles in the real
            // buffer, while field 10 gives Int16 and field 11 Int32 in the integer buffer.
            Field(5, 8);
            Assert.Equal(TgdFiles.Values(4, TgdFiles.SingleValue), Values<float>(_real, (b, v) => Marshal.Copy(b, v, 0, v.Length), 4));
            Field(1, 9);
            Assert.Equal(new[] { 0, 1, 2, 3 }.Select(r => r / 240.0), Values<double>(_real, (b, v) => Marshal.Copy(b, v, 0, v.Length), 4));
            Field(3, 10);
            Assert.Equal(TgdFiles.Values(4, TgdFiles.Int16Value), Values<short>(_integer, (b, v) => Marshal.Copy(b, v, 0, v.Length), 4));
            Field(4, 11);
            Assert.Equal(TgdFiles.Values(4, TgdFiles.Int32Value), Values<int>(_integer, (b, v) => Marshal.Copy(b, v, 0, v.Length), 4));
            Field(6, 12);
            // Unsigned channels come back as signed values with the same bits, so 60000 reads as
            // -5536 and 4000000000 reads as -294967296.
            Assert.Equal(TgdFiles.Values(4, r => unchecked((short)TgdFiles.UInt16Value(r))), Values<short>(_integer, (b, v) => Marshal.Copy(b, v, 0, v.Length), 4));
            Field(7, 13);
            Assert.Equal(TgdFiles.Values(4, r => unchecked((int)TgdFiles.UInt32Value(r))), Values<int>(_integer, (b, v) => Marshal.Copy(b, v, 0, v.Length), 4));

            // A buffer shorter than the channel's data gets 9999 values instead
            Field(1, 9, 3);
            // With 4 samples and room for only 3, every slot holds the filler value. The integer
            // checks read only the first slot: an Int32 for COUNT and an Int16 for PRESSURE.
            Assert.Equal(new[] { 9999.999, 9999.999, 9999.999 }, Values<double>(_real, (b, v) => Marshal.Copy(b, v, 0, v.Length), 3));
            Field(5, 8, 3);
            Assert.Equal(new[] { 9999.999f, 9999.999f, 9999.999f }, Values<float>(_real, (b, v) => Marshal.Copy(b, v, 0, v.Length), 3));
            Field(4, 11, 3);
            Assert.Equal(9999, Marshal.ReadInt32(_integer));
            Field(3, 10, 3);
            Assert.Equal(9999, Marshal.ReadInt16(_integer));
        }

        [Fact]
        public void MissingFileOpensAsZeroAndClearsRemoveFiles()
        {
            Assert.Equal(0, Open(Path.Combine(_folder, "missing.tgd")));
            Assert.Equal(0, TgdReader_Fortran.TgdGetFilesCount_());

            Assert.Equal(1, Open(TgdFiles.Write(_folder, "a.tgd")));
            Assert.Equal(2, Open(TgdFiles.Write(_folder, "b.tgd")));
            Assert.Equal(3, Open(TgdFiles.Write(_folder, "c.tgd")));

            // Numbering here is 1-based, so number 1 removes a.tgd, the first file opened.
            // ClearByName_ takes the name's length in characters, 5, just as TgdOpen_ does.
            Assert.True(TgdReader_Fortran.TgdClearByNumber_(1));
            Assert.Equal(new[] { "b.tgd", "c.tgd" }, TgdReader.Files.Select(f => f.FileName));
            var name = Marshal.StringToHGlobalUni("c.tgd");
            Assert.True(TgdReader_Fortran.TgdClearByName_(name, 5));
            Marshal.FreeHGlobal(name);
            Assert.Equal(new[] { "b.tgd" }, TgdReader.Files.Select(f => f.FileName));
            Assert.True(TgdReader_Fortran.ClearAll_());
            Assert.Equal(0, TgdReader_Fortran.TgdGetFilesCount_());
        }
    }
}
