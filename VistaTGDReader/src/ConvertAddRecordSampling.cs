/*
 * Ignores each record and appends the stored count times the interval, so an interval of 0.5 gives
 * 0, 0.5, 1.0.
 */
namespace VistaTGDReader
{
	public class ConvertAddRecordSampling : IConvertAddRecord
	{
		private readonly double _sampleInterval;

		public ConvertAddRecordSampling(double sampleInterval)
		{
			_sampleInterval = sampleInterval;
		}

		public void ConvertAddRecord(TgdChannel channel, object record)
		{
			var value = channel.RawData.Count * _sampleInterval;
			channel.RawData.Add(value);
		}
	}
}
