/*
 * Decodes a signed 32-bit value at the channel's RecordIndex and appends it to RawData.
 */
using System;

namespace VistaTGDReader
{
	public class ConvertAddRecordInt32 : IConvertAddRecord
	{
		public void ConvertAddRecord(TgdChannel channel, object record)
		{
			var value = BitConverter.ToInt32(record as byte[], channel.RecordIndex);
			channel.RawData.Add(value);
		}
	}
}
