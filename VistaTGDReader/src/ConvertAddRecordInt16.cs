/*
 * Decodes a signed 16-bit value at the channel's RecordIndex and appends it to RawData.
 */
using System;

namespace VistaTGDReader
{
	public class ConvertAddRecordInt16 : IConvertAddRecord
	{
		public void ConvertAddRecord(TgdChannel channel, object record)
		{
			var value = BitConverter.ToInt16(record as byte[], channel.RecordIndex);
			channel.RawData.Add(value);
		}
	}
}
