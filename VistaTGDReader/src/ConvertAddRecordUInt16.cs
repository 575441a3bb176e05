/*
 * Decodes an unsigned 16-bit value at the channel's RecordIndex and appends it to RawData.
 */
using System;

namespace VistaTGDReader
{
	public class ConvertAddRecordUInt16 : IConvertAddRecord
	{
		public void ConvertAddRecord(TgdChannel channel, object record)
		{
			var value = BitConverter.ToUInt16(record as byte[], channel.RecordIndex);
			channel.RawData.Add(value);
		}
	}
}
