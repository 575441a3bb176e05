/*
 * Prints the reader version, then opens each command-line path with TgdOpen_. For every file that
 * opens, it prints the header fields and every channel's fields and first values. Afterwards it
 * clears the last opened file by name, clears file 1 if any files remain, and finally clears all.
 * Strings go to the reader as unmanaged UTF-16 buffers with their length in characters. Text comes
 * back in zeroed buffers of MaxLength characters, read up to the first null.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using VistaTGDReader;

namespace TgdReaderExample
{
    // Does the Fortran program's part: calls TgdReader_Fortran with strings and unmanaged buffers
    // that it allocates, and prints what each call gives back.
    class Program
    {
        /// <summary>
        /// The length is counted in characters, so each text buffer takes MaxLength * 2 bytes of
        /// UTF-16.
        /// </summary>
        const int MaxLength = 1024;

        static unsafe void Main(string[] args)
        {
            Console.WriteLine("TgdReaderVersion_: " + Text((buffer, length) => TgdReader_Fortran.TgdReaderVersion_(buffer, length)));

            string lastName = null;
            foreach (var path in args)
            {
                int opened;
                // The path is copied to unmanaged UTF-16, passed with path.Length characters, and
                // freed right after the call.
                IntPtr namePtr = Marshal.StringToHGlobalUni(path);
                TgdReader_Fortran.TgdOpen_(&opened, namePtr, path.Length);
                Marshal.FreeHGlobal(namePtr);
                // opened has its address taken, and C# rejects capturing such a local in a lambda,
                // so the lambdas below capture this copy.
                int number = opened;
                Console.WriteLine("TgdOpen_ " + path + ": " + number);
                // A result of 0 is treated as not opened, and the file is skipped.
                if (number == 0) { continue; }

                Console.WriteLine("TgdGetFilesCount_: " + TgdReader_Fortran.TgdGetFilesCount_());
                // lastName keeps the base name of the last file that opened, for TgdClearByName_
                // after the loop.
                lastName = Text((buffer, length) => TgdReader_Fortran.TgdFilesBaseNameGet_(number, buffer, length));
                Console.WriteLine("TgdFilesBaseNameGet_: " + lastName);
                Console.WriteLine("TgdFilesDateGet_: " + Text((buffer, length) => TgdReader_Fortran.TgdFilesDateGet_(number, buffer, length)));
                Console.WriteLine("TgdFilesTimeGet_: " + Text((buffer, length) => TgdReader_Fortran.TgdFilesTimeGet_(number, buffer, length)));
                Console.WriteLine("TgdFilesSysIDGet_: " + Text((buffer, length) => TgdReader_Fortran.TgdFilesSysIDGet_(number, buffer, length)));
                // Newlines in the user data become " | " to keep the output on one line.
                Console.WriteLine("TgdFilesUserDataGet_: " + Text((buffer, length) => TgdReader_Fortran.TgdFilesUserDataGet_(number, buffer, length)).Replace("\n", " | "));
                int channels = TgdReader_Fortran.TgdFilesNumberOfChannelsGet_(number);
                Console.WriteLine("TgdFilesNumberOfChannelsGet_: " + channels);
                Console.WriteLine("TgdFilesNumberOfSamplesGet_: " + TgdReader_Fortran.TgdFilesNumberOfSamplesGet_(number));
                Console.WriteLine("TgdFilesSampleIntervalGet_: " + TgdReader_Fortran.TgdFilesSampleIntervalGet_(number));
                Console.WriteLine("TgdFilesSampleUnitsGet_: " + Text((buffer, length) => TgdReader_Fortran.TgdFilesSampleUnitsGet_(number, buffer, length)));

                // Channels are numbered from 1 to the count, so a count of 0 prints none.
                for (int channel = 1; channel <= channels; channel++)
                {
                    PrintChannel(number, channel);
                }
            }

            // This is skipped when no path opened, since lastName is then still null.
            if (lastName != null)
            {
                IntPtr namePtr = Marshal.StringToHGlobalUni(lastName);
                Console.WriteLine("TgdClearByName_ " + lastName + ": " + TgdReader_Fortran.TgdClearByName_(namePtr, lastName.Length) + ", files left " + TgdReader_Fortran.TgdGetFilesCount_());
                Marshal.FreeHGlobal(namePtr);
            }
            // Clears file number 1 only if files remain after clearing by name.
            if (TgdReader_Fortran.TgdGetFilesCount_() > 0)
            {
                Console.WriteLine("TgdClearByNumber_ 1: " + TgdReader_Fortran.TgdClearByNumber_(1) + ", files left " + TgdReader_Fortran.TgdGetFilesCount_());
            }
            Console.WriteLine("ClearAll_: " + TgdReader_Fortran.ClearAll_() + ", files left " + TgdReader_Fortran.TgdGetFilesCount_());
        }

        static void PrintChannel(int file, int channel)
        {
            // Every field call receives all three buffers: 8 bytes for a real, 4 bytes for an
            // integer, and MaxLength characters of text.
            IntPtr real = Marshal.AllocHGlobal(8), integer = Marshal.AllocHGlobal(4), text = Marshal.AllocHGlobal(MaxLength * 2);
            // The text buffer is zeroed before each call, so PtrToStringUni stops right after what
            // the call wrote.
            Func<int, string> textField = field =>
            {
                ZeroMemory(text, MaxLength * 2);
                TgdReader_Fortran.TgdFilesChannelFieldGet_(file, channel, field, real, integer, text, MaxLength);
                return Marshal.PtrToStringUni(text);
            };
            // Reads the double that the call leaves in real; the text buffer is not zeroed here.
            Func<int, double> realField = field =>
            {
                TgdReader_Fortran.TgdFilesChannelFieldGet_(file, channel, field, real, integer, text, MaxLength);
                return Marshal.PtrToStructure<double>(real);
            };

            string dataType = textField(2);
            Console.WriteLine("Channel " + channel + ": name " + textField(1) + ", data type " + dataType + ", units " + textField(3)
                + ", scale " + realField(4) + ", display scale " + realField(5) + ", bias " + realField(6));
            // Field 7 leaves the channel's value count in the integer buffer.
            TgdReader_Fortran.TgdFilesChannelFieldGet_(file, channel, 7, real, integer, text, MaxLength);
            int count = Marshal.ReadInt32(integer);
            Marshal.FreeHGlobal(real);
            Marshal.FreeHGlobal(integer);

            // Buffers are resized for the values, with room for at least 3 elements. For example,
            // a count of 0 still gives 24 and 12 bytes.
            real = Marshal.AllocHGlobal(Math.Max(count, 3) * 8);
            integer = Marshal.AllocHGlobal(Math.Max(count, 3) * 4);
            var values = new double[count];
            // The data type string picks the field number and the buffer the values arrive in:
            // real for Single and Double, integer for the integer types.
            switch (dataType)
            {
                case "Single":
                    // For value fields the length argument is count, not MaxLength.
                    TgdReader_Fortran.TgdFilesChannelFieldGet_(file, channel, 8, real, integer, text, count);
                    var singles = new float[count];
                    Marshal.Copy(real, singles, 0, count);
                    values = singles.Select(v => (double)v).ToArray();
                    break;
                case "Double":
                    TgdReader_Fortran.TgdFilesChannelFieldGet_(file, channel, 9, real, integer, text, count);
                    Marshal.Copy(real, values, 0, count);
                    break;
                case "Int16":
                case "UInt16":
                    // Int16 uses field 10 and UInt16 field 12. Both are copied as shorts, and
                    // UInt16 is then reinterpreted, so -1 becomes 65535.
                    TgdReader_Fortran.TgdFilesChannelFieldGet_(file, channel, dataType == "Int16" ? 10 : 12, real, integer, text, count);
                    var shorts = new short[count];
                    Marshal.Copy(integer, shorts, 0, count);
                    values = shorts.Select(v => dataType == "Int16" ? v : (double)(ushort)v).ToArray();
                    break;
                // Int32 uses field 11; any other type name uses field 13 and is read as uint, so
                // -1 becomes 4294967295.
                default:
                    TgdReader_Fortran.TgdFilesChannelFieldGet_(file, channel, dataType == "Int32" ? 11 : 13, real, integer, text, count);
                    var ints = new int[count];
                    Marshal.Copy(integer, ints, 0, count);
                    values = ints.Select(v => dataType == "Int32" ? v : (double)(uint)v).ToArray();
                    break;
            }
            // Shows at most the first 8 values, and adds "..." when there are more.
            Console.WriteLine("  number of values " + count + ": " + string.Join(", ", values.Take(8)) + (count > 8 ? ", ..." : ""));
            Marshal.FreeHGlobal(real);
            Marshal.FreeHGlobal(integer);
            // text was allocated once and used by both the field reads and the value reads, so it
            // is freed last.
            Marshal.FreeHGlobal(text);
        }

        // A text buffer of MaxLength UTF-16 characters, zeroed, as a Fortran character variable
        static string Text(Action<IntPtr, int> call)
        {
            IntPtr buffer = Marshal.AllocHGlobal(MaxLength * 2);
            ZeroMemory(buffer, MaxLength * 2);
            call(buffer, MaxLength);
            string text = Marshal.PtrToStringUni(buffer);
            Marshal.FreeHGlobal(buffer);
            return text;
        }

        static void ZeroMemory(IntPtr buffer, int bytes)
        {
            // Copies a freshly allocated array of zeros into the unmanaged buffer, one managed
            // allocation of the same size per call.
            Marshal.Copy(new byte[bytes], 0, buffer, bytes);
        }
    }
}
