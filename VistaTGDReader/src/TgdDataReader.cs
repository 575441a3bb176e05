/*
 * Splits a file's data area into fixed-size byte records starting at a given offset, then hands
 * each record to every channel, whose converter decodes its own field. ReadAll works on an
 * in-memory copy of the whole file loaded by the constructor, while ReadAllFs reopens the file for
 * each record. Records must be read before either CopyData method runs, because those only walk
 * Records.
 */
using System.Collections.Generic;
using System.Collections;
using System.IO;

namespace VistaTGDReader
{
	public class TgdDataReader
	{
		private MemoryStream _memoryStream;

		public TgdDataReader(string fileName, int recordSize, int startLocation)
		{
			FileName = fileName;
			StartLocation = startLocation;
			RecordSize = recordSize;
			RecordBuffer = new byte[recordSize];
			Records = new ArrayList();
			_memoryStream = new MemoryStream(File.ReadAllBytes(FileName));
		}

		private string FileName { get; }
		private int StartLocation { get; }
		private int RecordSize { get; set; }
		public int RecordCount { get; set; }
		public byte[] RecordBuffer { get; set; }
		public ArrayList Records { get; set; }

		public bool ReadAll()
		{
			var recordLocation = StartLocation;
			while (ReadRecord(RecordSize, recordLocation))
			{
				// ReadRecord allocates a new array for each call, so every entry in Records is a
				// separate buffer.
				Records.Add(RecordBuffer);
				recordLocation += RecordSize;
				RecordCount++;
			}
			// False when not even the first record fits, for example when the start offset is at
			// or past the end of the file.
			return RecordCount != 0;
		}

		public bool ReadRecord(int recordSize, int location)
		{
			var recordBytes = new byte[recordSize];

			// A record is accepted whenever its start lies inside the stream, so a short final
			// record keeps zeros in its missing tail. With a 100-byte file, start 11 and size 30,
			// records begin at 11, 41 and 71; the last gets 29 bytes and one zero, and offset 101
			// stops the loop.
			if (_memoryStream.Length <= location) { return false; }

			_memoryStream.Position = location;
			_memoryStream.Read(recordBytes, 0, recordSize);
			RecordBuffer = recordBytes;
			return true;
		}

		public void CopyDataToAllChannels(List<TgdChannel> tgdFileChannels)
		{
			foreach (var record in Records)
			{
				foreach(var channel in tgdFileChannels)
				{
					channel.Converter.ConvertAddRecord(channel, record);
					// Set after every record, so once the loop ends it equals the channel's final
					// RawData count.
					channel.NumberSamples = channel.RawData.Count;
				}
			}
		}

		public void CopyDataToChannel(TgdChannel channel)
		{
			foreach (var record in Records)
			{
				channel.Converter.ConvertAddRecord(channel, record);
			}
			channel.NumberSamples = channel.RawData.Count;
		}

		public bool ReadAllFs()
		{
			// Unlike ReadAll, the count is reset here, but Records is not cleared.
			RecordCount = 0;
			var recordLocation = StartLocation;
			while (ReadRecordFs(RecordSize, recordLocation))
			{
				Records.Add(RecordBuffer);
				recordLocation += RecordSize;
				RecordCount++;
			}
			return RecordCount != 0;
		}

		public bool ReadRecordFs(int recordLength, int recordLocation)
		{
			var recordBytes = new byte[recordLength];

			using (var tgdDataFile = new FileStream(FileName, FileMode.Open, FileAccess.Read))
			{
				if (tgdDataFile.Length <= recordLocation) { return false; }
				tgdDataFile.Position = recordLocation;
				tgdDataFile.Read(recordBytes, 0, recordLength);
			}
			RecordBuffer = recordBytes;
			return true;
		}
	}
}
