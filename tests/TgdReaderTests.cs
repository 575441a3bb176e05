/*
 * Tests the managed TgdReader and TgdFile against files made by TgdFiles.Write: a full open, a
 * gzipped open, rejected inputs, removal from the shared file list, a two-step channel-by-channel
 * read, and how the SAMPLES channel's units set the sample units and interval.
 * AssertHoldsSampleFile holds the shared expectations. These include the Double channel 0 that the
 * reader puts ahead of the six written channels, so written channel n is Channels[n + 1]. The
 * static file list is cleared before and after each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using VistaTGDReader;
using Xunit;

namespace Tests
{
    public class TgdReaderTests : IDisposable
    {
        private readonly string _folder = TgdFiles.Folder();

        public TgdReaderTests()
        {
            TgdReader.ClearAll();
        }

        public void Dispose()
        {
            TgdReader.ClearAll();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Checks everything a file made by Write with time sample units should read back as;
        /// records is the count that was passed to Write.
        /// </summary>
        private static void AssertHoldsSampleFile(TgdFile file, string fileName, int records)
        {
            Assert.Equal(fileName, file.FileName);
            Assert.Equal("2026-12-10", file.CreationDate);
            Assert.Equal("13:45:00", file.CreationTime);
            Assert.Equal("VISTA-7", file.SystemId);
            Assert.Equal(new[] { "USER_DATA_1: Well A", "USER_DATA_2: Run 4" }, file.UserData);
            Assert.Equal("SECONDS", file.SampleUnits);
            Assert.Equal(1 / 240.0, file.SampleInterval, 12);
            Assert.Equal(records, file.NumberOfSamples);
            Assert.Equal(7, file.Channels.Count);

            var baseChannel = file.Channels[0];
            Assert.Equal("Double", baseChannel.DataType);
            Assert.Equal("SECONDS", baseChannel.Units);
            // Channel 0 holds sample times of r / 240 seconds, compared within a tolerance rather
            // than exactly.
            Assert.Equal(TgdFiles.Values(records, r => r / 240.0), baseChannel.RawData.Cast<double>(), new ToleranceComparer());

            for (var channel = 0; channel < TgdFiles.Names.Length; channel++)
            {
                var tgdChannel = file.Channels[channel + 1];
                Assert.Equal(TgdFiles.Names[channel], tgdChannel.ChannelName);
                Assert.Equal(TgdFiles.Types[channel], tgdChannel.DataType);
                Assert.Equal(TgdFiles.Scale(channel), tgdChannel.Scale);
                Assert.Equal(TgdFiles.DisplayScale(channel), tgdChannel.DisplayScale);
                Assert.Equal(TgdFiles.Bias(channel), tgdChannel.Bias);
                Assert.Equal(records, tgdChannel.NumberSamples);
            }
            Assert.Equal("psi", file.Channels[2].Units);
            // Raw data keeps each channel's declared type, so each cast must match Types; the
            // SAMPLES channel holds the record indices.
            Assert.Equal(TgdFiles.Values(records, r => (uint)r), file.Channels[1].RawData.Cast<uint>());
            Assert.Equal(TgdFiles.Values(records, TgdFiles.Int16Value), file.Channels[2].RawData.Cast<short>());
            Assert.Equal(TgdFiles.Values(records, TgdFiles.Int32Value), file.Channels[3].RawData.Cast<int>());
            Assert.Equal(TgdFiles.Values(records, TgdFiles.SingleValue), file.Channels[4].RawData.Cast<float>());
            Assert.Equal(TgdFiles.Values(records, TgdFiles.UInt16Value), file.Channels[5].RawData.Cast<ushort>());
            Assert.Equal(TgdFiles.Values(records, TgdFiles.UInt32Value), file.Channels[6].RawData.Cast<uint>());
        }

        [Fact]
        public void OpenReadsHeaderChannelsAndEveryValue()
        {
            var path = TgdFiles.Write(_folder, "well.tgd", 4);

            // Another program reads it too, as on read-only media: TgdOpen only reads
            using (File.OpenRead(path))
            {
                TgdReader.TgdOpen(path);
            }

            Assert.Equal(FileStatus.FileOpened, TgdReader.CurrentFileStatus);
            Assert.Equal(path, TgdReader.CurrentFile);
            AssertHoldsSampleFile(TgdReader.Files.Single(), "well.tgd", 4);
        }

        [Fact]
        public void OpenDecompressesAGzippedFileFirst()
        {
            var path = TgdFiles.Write(_folder, "plain.tgd", 3);
            var zipped = Path.Combine(_folder, "well.tgd.gz");
            using (var source = File.OpenRead(path))
            using (var target = new GZipStream(File.Create(zipped), CompressionMode.Compress))
            {
                source.CopyTo(target);
            }

            // The reported FileName drops the .gz suffix, and the contents must match the
            // uncompressed 3-record file.
            TgdReader.TgdOpen(zipped);

            Assert.Equal(FileStatus.FileOpened, TgdReader.CurrentFileStatus);
            AssertHoldsSampleFile(TgdReader.Files.Single(), "well.tgd", 3);
        }

        [Fact]
        public void MissingAndBadFilesAreNotAdded()
        {
            TgdReader.TgdOpen(Path.Combine(_folder, "missing.tgd"));
            Assert.Equal(FileStatus.NotFound, TgdReader.CurrentFileStatus);

            var notTgd = Path.Combine(_folder, "notes.txt");
            File.WriteAllText(notTgd, "just some text, no XML header");
            var watch = Stopwatch.StartNew();
            TgdReader.TgdOpen(notTgd);
            // Plain text with no header makes TgdOpen take between 4.5 and 15 seconds before it
            // reports BadFormat, and the current file length is left at 0.
            Assert.InRange(watch.ElapsedMilliseconds, 4500, 15000);
            Assert.Equal(FileStatus.BadFormat, TgdReader.CurrentFileStatus);
            Assert.Equal(0, TgdReader.CurrentFileLength);

            // A non-numeric NUM_CHANS is also rejected as BadFormat, and none of the three failed
            // opens adds anything to Files.
            TgdReader.TgdOpen(TgdFiles.Write(_folder, "bad.tgd", numberOfChannels: "six"));
            Assert.Equal(FileStatus.BadFormat, TgdReader.CurrentFileStatus);

            Assert.Empty(TgdReader.Files);
        }

        [Fact]
        public void ClearRemovesTheRightFiles()
        {
            foreach (var name in new[] { "a.tgd", "b.tgd", "c.tgd", "d.tgd" })
            {
                TgdReader.TgdOpen(TgdFiles.Write(_folder, name));
            }

            // ClearByNumber counts from 0, unlike the Fortran TgdClearByNumber_, so 1 removes
            // b.tgd; the remaining files keep their order.
            TgdReader.ClearByNumber(1);
            Assert.Equal(new[] { "a.tgd", "c.tgd", "d.tgd" }, TgdReader.Files.Select(f => f.FileName));
            TgdReader.ClearByName("c.tgd");
            Assert.Equal(new[] { "a.tgd", "d.tgd" }, TgdReader.Files.Select(f => f.FileName));
            TgdReader.ClearAll();
            Assert.Empty(TgdReader.Files);
        }

        [Fact]
        public void PreparedFileReadsChannelByChannelAsReadAllDoes()
        {
            var path = TgdFiles.Write(_folder, "well.tgd", 5);
            var file = new TgdFile();

            // PrepareFileInstance reads only the header, so the channels exist with their record
            // offsets but hold no data yet.
            file.PrepareFileInstance(path);

            Assert.Equal(7, file.Channels.Count);
            Assert.All(file.Channels, channel => Assert.Empty(channel.RawData));
            // The offsets are byte positions within the 20-byte record. The added channel 0 shares
            // SAMPLES at 0, then PRESSURE is at 4, COUNT at 6 after the Int16, TEMPERATURE at 10,
            // FLAGS at 14 and TICKS at 16 after the UInt16.
            Assert.Equal(new[] { 0, 0, 4, 6, 10, 14, 16 }, file.Channels.Select(c => c.RecordIndex));

            // The reader gets the record length and a data start one byte past HeaderLength.
            // ReadAllFs must succeed and count 5 records before the channels are filled one by
            // one.
            var reader = new TgdDataReader(path, file.RecordLength, file.HeaderLength + 1);
            Assert.True(reader.ReadAllFs());
            Assert.Equal(5, reader.RecordCount);
            foreach (var channel in file.Channels)
            {
                reader.CopyDataToChannel(channel);
            }

            var whole = new TgdFile(path);
            for (var channel = 0; channel < whole.Channels.Count; channel++)
            {
                // Filling channels from the prepared reader must give exactly what the one-step
                // TgdFile constructor reads.
                Assert.Equal(whole.Channels[channel].RawData, file.Channels[channel].RawData);
                Assert.Equal(5, file.Channels[channel].NumberSamples);
            }
        }

        [Fact]
        public void SamplingFollowsTheUnitsOfTheSamplesChannel()
        {
            var feet = new TgdFile(TgdFiles.Write(_folder, "feet.tgd", 3, "ft"));
            Assert.Equal("FEET", feet.SampleUnits);
            // The units ft become FEET with a spacing of 1, and channel 0 is renamed DEPTH and
            // holds 0, 1 and 2.
            Assert.Equal(1.0, feet.SampleInterval);
            Assert.Equal("DEPTH", feet.Channels[0].ChannelName);
            Assert.Equal(new[] { 0.0, 1.0, 2.0 }, feet.Channels[0].RawData.Cast<double>());

            // M*5 gives METRES with a spacing of 1/5, which is 0.2; an unknown unit name is
            // upper-cased and gets a spacing of 1.
            var metres = new TgdFile(TgdFiles.Write(_folder, "metres.tgd", 3, "M*5"));
            Assert.Equal("METRES", metres.SampleUnits);
            Assert.Equal(0.2, metres.SampleInterval);

            var unknown = new TgdFile(TgdFiles.Write(_folder, "furlong.tgd", 3, "Furlong"));
            Assert.Equal("FURLONG", unknown.SampleUnits);
            Assert.Equal(1.0, unknown.SampleInterval);
            // The next file's units are its own, not the last file's
            Assert.Equal("", new TgdFile(TgdFiles.Write(_folder, "unknown.tgd", 3, "unknown")).SampleUnits);
        }

        /// <summary>
        /// Compares doubles within 1e-9. GetHashCode returns the same value for every input, so
        /// hashing never separates two values that Equals would call equal.
        /// </summary>
        private class ToleranceComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double x, double y) { return Math.Abs(x - y) < 1e-9; }
            public int GetHashCode(double value) { return 0; }
        }
    }
}
