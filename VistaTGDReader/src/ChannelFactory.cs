/*
 * Builds TgdChannel objects from a parsed TGD header. CreateChannel reads one channel's fields
 * under keys suffixed with its number, and picks a converter, byte width and typed raw list by the
 * DATA_TYPE text. CreateBaseChannel makes the sampling-axis channel, whose values are generated
 * from the record count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VistaTGDReader
{
	public static class ChannelFactory
	{
		/// <summary>
		/// Each entry is a factory, so every channel gets its own converter and empty list. A
		/// DATA_TYPE text not in this table makes the lookup throw KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<string, Func<TgdChannel>> ChannelTypes = new Dictionary<string, Func<TgdChannel>>
		{
			{"Int16", () => new TgdChannel { Converter = new ConvertAddRecordInt16(), RecordNumberOfBytes = 2, RawData = new List<short>() } },
			{"Int32", () => new TgdChannel { Converter = new ConvertAddRecordInt32(), RecordNumberOfBytes = 4, RawData = new List<int>() } },
			{"Single", () => new TgdChannel { Converter = new ConvertAddRecordSingle(), RecordNumberOfBytes = 4, RawData = new List<float>() } },
			{"UInt16", () => new TgdChannel { Converter = new ConvertAddRecordUInt16(), RecordNumberOfBytes = 2, RawData = new List<ushort>() } },
			{"UInt32", () => new TgdChannel { Converter = new ConvertAddRecordUInt32(), RecordNumberOfBytes = 4, RawData = new List<uint>() } }
		};

		public static TgdChannel CreateChannel(int channelNumber, Dictionary<string, string> headerDictionary, int recordLocation)
		{
			// For channel 3, field("UNITS") reads the key "UNITS_3". A key absent from the header
			// throws KeyNotFoundException.
			Func<string, string> field = name => headerDictionary[TgdXmlDictionary.FieldNameWithExt(name, channelNumber)];

			var dataType = field("DATA_TYPE");
			var channel = ChannelTypes[dataType]();
			channel.ChannelName = field("NAME");
			channel.DataType = dataType;
			channel.Units = field("UNITS");
			// Invariant culture makes "0.5" parse the same whatever the machine's decimal
			// separator. Non-numeric text throws FormatException.
			channel.Scale = double.Parse(field("SCALE"), CultureInfo.InvariantCulture);
			channel.DisplayScale = double.Parse(field("DISPLAY_SCALE"), CultureInfo.InvariantCulture);
			channel.Bias = double.Parse(field("BIAS"), CultureInfo.InvariantCulture);
			channel.RecordIndex = recordLocation;
			return channel;
		}

		// Channels[0]: the sampling axis (time or depth), one value a record
		public static TgdChannel CreateBaseChannel(Sampling sampling, string sampleUnits)
		{
			return new TgdChannel
			{
				ChannelName = sampling == Sampling.TimeBased ? "TIME" : "DEPTH",
				DataType = "Double",
				Units = sampleUnits,
				Converter = new ConvertAddRecordSampling(TgdFile.SamplingInterval[sampling]),
				RawData = new List<double>()
			};
		}
	}
}
