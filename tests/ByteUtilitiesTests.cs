using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LABViewTCP;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ByteUtilitiesTests
    {
        [Fact]
        public void FullStreamFramesDataWithSizeCountAndChecksum()
        {
            var data = new byte[] { 1, 2, 250, 10 };
            // The frame is a 4-byte big-endian size (4), then the data, then the count 258 as
            // 0,0,1,2, then one checksum byte. The checksum is 1+2+250+10 = 263, and 263 mod 256 =
            // 7.
            var frame = ByteUtilities.GetFullStream(data, 258);

            Assert.Equal(new byte[] { 0, 0, 0, 4, 1, 2, 250, 10, 0, 0, 1, 2, 7 }, frame);
            // The helper takes several arrays, and is expected to skip the null one and sum the
            // rest to the same 7.
            Assert.Equal(7, ByteUtilities.CalculateCheckSum(new byte[] { 1, 2 }, null, new byte[] { 250 }, new byte[] { 10 }));
        }

        [Fact]
        public void ValuesAreBigEndianBothWays()
        {
            // -2 as a 16-bit two's-complement word is 0xFFFE, written high byte first.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, ByteUtilities.ConvertFromShort(-2));
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, ByteUtilities.ConvertFromInteger(0x12345678));
            // 1.0 as an IEEE 754 double is 0x3FF0000000000000, written sign-and-exponent byte
            // first.
            Assert.Equal(new byte[] { 0x3F, 0xF0, 0, 0, 0, 0, 0, 0 }, ByteUtilities.ConvertFromDouble(1.0));
            // A string carries a 4-byte big-endian length before its ASCII bytes.
            Assert.Equal(new byte[] { 0, 0, 0, 2, (byte)'o', (byte)'k' }, ByteUtilities.ConvertFromStringSizeIncluded("ok"));
            // An enum goes out as its number in two bytes; ServerStatusStruct is expected to be 9.
            Assert.Equal(new byte[] { 0, 9 }, ByteUtilities.ConvertFromEnumToShort(Communications.ResponseTypes.ServerStatusStruct));

            Assert.Equal(-2, ByteUtilities.ConvertToShort(new byte[] { 0xFF, 0xFE }));
            // The same two bytes read as unsigned give 65534.
            Assert.Equal(65534, ByteUtilities.ConvertToUShort(new byte[] { 0xFF, 0xFE }));
            Assert.Equal(0x12345678, ByteUtilities.ConvertToInteger(new byte[] { 0x12, 0x34, 0x56, 0x78 }));
            Assert.Equal(-1L, ByteUtilities.ConvertToLong(Enumerable.Repeat((byte)0xFF, 8).ToArray()));
            Assert.Equal(-2.5, ByteUtilities.ConvertToDouble(ByteUtilities.ConvertFromDouble(-2.5)));
            Assert.True(ByteUtilities.ConvertToBool(new byte[] { 1 }));
            // The expected text shows the byte 20 dropped from the middle, and nothing kept from
            // the zero byte on.
            Assert.Equal("Data Server", ByteUtilities.ConvertToString(new byte[] { (byte)'D', (byte)'a', (byte)'t', (byte)'a', 20, (byte)' ', (byte)'S', (byte)'e', (byte)'r', (byte)'v', (byte)'e', (byte)'r', 0, (byte)' ' }));
        }

        [Fact]
        public void ChannelListIsReadAsTheServerSendsIt()
        {
            var bytes = new List<byte>();
            bytes.AddRange(ByteUtilities.ConvertFromInteger(1));
            bytes.AddRange(ByteUtilities.ConvertFromStringSizeIncluded("Analog"));
            bytes.AddRange(ByteUtilities.ConvertFromUShort(0));
            bytes.AddRange(ByteUtilities.ConvertFromInteger(2));
            foreach (var enabled in new[] { true, false })
            {
                bytes.AddRange(ByteUtilities.ConvertFromBool(enabled));
                bytes.AddRange(ByteUtilities.ConvertFromStringSizeIncluded(enabled ? "AI0" : "AI1"));
                bytes.AddRange(ByteUtilities.ConvertFromInteger(3));
                bytes.AddRange(ByteUtilities.ConvertFromInteger(enabled ? 0 : 1));
                bytes.AddRange(ByteUtilities.ConvertFromDouble(10));
                bytes.AddRange(ByteUtilities.ConvertFromDouble(-10));
                bytes.AddRange(ByteUtilities.ConvertFromUShort(7));
            }

            var list = ByteUtilities.ConvertToChannelList(bytes.ToArray());

            Assert.Equal(1, list.NumberGroups);
            Assert.Equal(2, list.NumberChannels);
            // Only AI0 is enabled, so one of the two channels streams.
            Assert.Equal(1, list.NumberChannelsStreaming);
            var group = list.Group.Single();
            Assert.Equal("Analog", group.Name);
            Assert.Equal(new[] { "AI0", "AI1" }, group.Channel.Select(c => c.Name));
            Assert.Equal(new[] { true, false }, group.Channel.Select(c => c.IsEnabled));
            var second = group.Channel[1];
            // Each parsed channel is expected to carry its group's name.
            Assert.Equal("Analog", second.GroupName);
            Assert.Equal(3, second.Module);
            Assert.Equal(1, second.PhysicalChannel);
            Assert.Equal(10.0, second.MaxRange);
            Assert.Equal(-10.0, second.MinRange);
            Assert.Equal(7, second.Units);
        }

        [Fact]
        public void EncoderBitsGiveDegreesOrMinus999WhenTheValidBitIsMissing()
        {
            // 0x4003 is expected to give 90 and 0xC002 to give 270. 0x4001 and 0x8000 give -999,
            // the value the test name ties to a missing valid bit.
            Assert.Equal(90.0, ByteUtilities.ConvertBitsToEncoderDegrees(0x4003));
            Assert.Equal(270.0, ByteUtilities.ConvertBitsToEncoderDegrees(0xC002));
            Assert.Equal(-999.0, ByteUtilities.ConvertBitsToEncoderDegrees(0x4001));
            Assert.Equal(-999.0, ByteUtilities.ConvertBitsToEncoderDegrees(0x8000));
        }

        [Fact]
        public void GetStreamData2GivesTheBytesAndFailsWhenTheLinkClosesEarly()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
            using (var server = listener.AcceptTcpClient())
            {
                server.GetStream().Write(new byte[] { 1, 2, 3 }, 0, 3);
                // After 3 bytes the server side closes, so the client can read 2 and then meets
                // end of stream while asking for 4.
                server.Close();

                Assert.Equal(new byte[] { 1, 2 }, ByteUtilities.GetStreamData2(client.GetStream(), 2));
                // The read runs in a task so that a hang fails within 10 s. Task.Wait wraps the
                // IOException in an AggregateException.
                var read = Task.Run(() => ByteUtilities.GetStreamData2(client.GetStream(), 4));
                Assert.IsType<IOException>(Assert.Throws<AggregateException>(() => read.Wait(10000)).InnerException);
            }
            listener.Stop();
        }
    }
}
