using System.Collections;

namespace VistaTGDReader
{
	/// <summary>
	/// One column of a TGD file. Scale, DisplayScale and Bias are carried with the data but not
	/// applied to RawData here.
	/// </summary>
	public class TgdChannel
	{
		public string ChannelName { get; set; }
		public string DataType { get; set; }
		public string Units { get; set; }
		public double Scale { get; set; } = 1;
		public double DisplayScale { get; set; } = 1;
		public double Bias { get; set; }
		/// <summary>
		/// Set from RawData.Count once the records have been converted.
		/// </summary>
		public int NumberSamples { get; set; }
		/// <summary>
		/// Byte offset of this channel's value within each record.
		/// </summary>
		public int RecordIndex { get; set; }
		public int RecordNumberOfBytes { get; set; }
		public IConvertAddRecord Converter { get; set; }
		// A List of the channel's own element type, so that CopyTo a typed array works through dynamic
		public IList RawData { get; set; }
	}
}
