/*
 * Decodes a 32-bit float at the channel's RecordIndex and appends it to RawData.
 */
using System;

namespace VistaTGDReader
{
	public class ConvertAddRecordSingle : IConvertAddRecord
	{
		public void ConvertAddRecord(TgdChannel channel, object record)
		{
			var value = BitConverter.ToSingle(record as byte[], channel.RecordIndex);
			channel.RawData.Add(value);
		}
	}
}
