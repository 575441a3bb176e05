/*
 * Loads one TGD recording. It detects gzip by its magic bytes and decompresses to a new file,
 * reads the text header up to the first zero byte, and parses it into a key/value dictionary. From
 * that dictionary it builds a base sampling channel plus one channel per header channel, at
 * consecutive byte offsets within a record. The data after the header is then read as fixed-length
 * records, and every record is decoded into every channel. Path and length must be set before the
 * header is read, and HeaderLength before the data start is computed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace VistaTGDReader
{
	public class TgdFile
	{
		public string FileName { get; private set; }
		public int HeaderLength { get; private set; }
		public int NumberOfSamples { get; private set; }
		public string CreationDate { get; private set; }
		public string CreationTime { get; private set; }
		public string SystemId { get; private set; }
		public double SampleInterval { get; private set; }
		public string SampleUnits { get; private set; }
		public int NumberOfChannels { get; private set; }
		public int RecordLength { get; private set; }
		public string HeaderFromFile { get; private set; }
		public List<string> UserData { get; } = new List<string>();
		public List<TgdChannel> Channels { get; } = new List<TgdChannel>();

		private string FilePathName { get; set; } = "";
		private long FileLength { get; set; }
		/// <summary>
		/// These three are static, so opening another file overwrites them for every instance.
		/// </summary>
		private static bool FileIsZipped { get; set; }
		private int DataStart { get; set; }
		private long DataLength { get; set; }
		private static int SamplesChannelNumber { get; set; }
		private static Sampling SamplingType { get; set;}

		/// <summary>
		/// Keys are lowercase, and FindSampleChannelUnits lowercases the units text so this
		/// case-sensitive lookup can match.
		/// </summary>
		private static readonly Dictionary<string, Sampling> SamplingTypes = new Dictionary<string, Sampling>  
		{ 
			{"time",Sampling.TimeBased }, 
			{"ft",Sampling.Feet }, 
			{"m*4",Sampling.Metres4 }, 
			{"m*5",Sampling.Metres5 }, 
			{"unknown",Sampling.Unknown } 
		};
		/// <summary>
		/// An instance field because FindSamplingType rewrites the Unknown entry with the units
		/// text actually found.
		/// </summary>
		private Dictionary<Sampling, string> SamplingUnits = new Dictionary<Sampling, string>
		{
			{Sampling.TimeBased, "SECONDS" },
			{Sampling.Feet, "FEET" },
			{Sampling.Metres4, "METRES" },
			{Sampling.Metres5, "METRES" },
			{Sampling.Unknown, "" }
		};
		internal static readonly Dictionary<Sampling, double> SamplingInterval = new Dictionary<Sampling, double>
		{
			{Sampling.TimeBased, 0.004166666666666667 },
			{Sampling.Feet, 1 },
			{Sampling.Metres4, 0.25 },
			{Sampling.Metres5, 0.2 },
			{Sampling.Unknown, 1 }
		};

		/// <summary>
		/// Leaves everything unset; PrepareFileInstance can then parse the header and build
		/// channels without reading data.
		/// </summary>
		public TgdFile() { }

		public TgdFile(string currentFilePath)
		{
			PrepareFileInstance(currentFilePath);
			ReadFileData();
		}

		public  void PrepareFileInstance(string currentFilePath) 
		{
			string localFilePath = currentFilePath;
			FileIsZipped = IsFileZipped(currentFilePath);
			if (FileIsZipped)
			{
				// From here on the decompressed path replaces the original for every later read.
				localFilePath = ExtractToTemp(currentFilePath);
			}
			SetFileInformation(localFilePath);

			ReadHeader();

			Dictionary<string, string> tgdDictionary = TgdXmlDictionary.TgdParseXmlHeader(HeaderFromFile);
			SetupFromHeader(tgdDictionary);
		}

		private string ExtractToTemp(string currentFilePath)
		{
			string tempFolder = Path.GetTempPath();
			FileInfo fileToDecompress = new FileInfo(currentFilePath);
			var fullName = fileToDecompress.FullName;
			// When the name ends in "gz", this temp path is replaced by the original full path
			// minus its extension, so "run.tgd.gz" is written as "run.tgd" beside the source file.
			var tempFilePath = tempFolder + @"\" + fileToDecompress.Name;
			if (fullName.EndsWith("gz", StringComparison.OrdinalIgnoreCase))
			{
				tempFilePath = fullName.Remove(fullName.Length - fileToDecompress.Extension.Length);
			}
			using(FileStream fileToDecompressAsStream = fileToDecompress.OpenRead())
			{
				using (FileStream decompressedStream = File.Create(tempFilePath))
				{
					using (var decompressionStream = new GZipStream(fileToDecompressAsStream, CompressionMode.Decompress))
					{
						decompressionStream.CopyTo(decompressedStream);
						Console.WriteLine("Decompressed: {0}", fileToDecompress.Name);
					}
				}
			}
			return tempFilePath;
		}

		private void ReadFileData()
		{
			// DataLength is the file length minus the header length; at zero or below, channels
			// stay empty and NumberOfSamples stays 0.
			if (DataLength <= 0) { return; }
			var tgdDataReader = new TgdDataReader(FilePathName, RecordLength, DataStart);
			tgdDataReader.ReadAll();
			tgdDataReader.CopyDataToAllChannels(Channels);
			// Channels[0] is the base channel added first in SetupFromHeader, and every channel
			// receives one value per record.
			NumberOfSamples = Channels[0].NumberSamples;
		}

		private void SetupFromHeader(Dictionary<string, string> tgdDictionary)
		{
			SetBasicFileInformation(tgdDictionary);
			CollectUserData(tgdDictionary);
			// The base channel goes in first, so header channel 0 becomes Channels[1].
			Channels.Add(ChannelFactory.CreateBaseChannel(SamplingType, SampleUnits));
			AddChannels(tgdDictionary);
		}

		private void SetBasicFileInformation(Dictionary<string, string> tgdDictionary)
		{
			CreationDate = tgdDictionary["DATE"];
			CreationTime = tgdDictionary["TIME"];
			SystemId = tgdDictionary["SYS_ID"];
			// int.Parse throws FormatException on non-numeric text, which TgdReader reports as a
			// non-standard header.
			NumberOfChannels = int.Parse(tgdDictionary["NUM_CHANS"]);
			RecordLength = int.Parse(tgdDictionary["REC_LEN"]);
			// The + 1 skips the zero byte that ends the header: with a 500-byte header, byte 500
			// is the terminator and data starts at 501.
			DataStart = HeaderLength + 1;
			DataLength = FileLength - HeaderLength;
			SetSamplingInfo(tgdDictionary);
		}

		private void CollectUserData(Dictionary<string, string> tgdDictionary)
		{
			foreach(var element in tgdDictionary)
			{
				if(element.Key.Contains("USER_DATA"))
				{
					// Entries are stored as "KEY: value" in the dictionary's enumeration order.
					UserData.Add(element.Key + ": " + element.Value);
				}
			}
		}

		private void AddChannels(Dictionary<string, string> tgdDictionary)
		{
			int channelRecordLocation = 0;
			// Read channel info from header as we know channel number to populate channel info
			for (var channelnumber = 0; channelnumber < NumberOfChannels; channelnumber++)
			{
				var tgdChannel = ChannelFactory.CreateChannel(channelnumber, tgdDictionary, channelRecordLocation);
				// Offsets accumulate, so channels of 2, 4 and 4 bytes sit at offsets 0, 2 and 6
				// within each record.
				channelRecordLocation += tgdChannel.RecordNumberOfBytes;
				Channels.Add(tgdChannel);
			}
		}

		private void SetFileInformation(string currentFilePath)
		{
			FilePathName = currentFilePath;
			FileName = Path.GetFileName(currentFilePath);
			FileLength = new FileInfo(currentFilePath).Length;
		}

		private bool IsFileZipped(string currentFilePath)
		{
			var gzip = new byte[64];
			using (var fStream = new FileStream(currentFilePath, FileMode.Open, FileAccess.Read))
			{
				fStream.Read(gzip, 0, 64);
			}
			// 0x1F 0x8B is the gzip magic number; a file shorter than two bytes leaves zeros here
			// and counts as not zipped.
			return (gzip[0] == 0x1F && gzip[1] == 0x8B);
		}

		private void SetSamplingInfo(Dictionary<string, string> tgdDictionary)
		{
			var channelUnits = FindSampleChannelUnits(tgdDictionary);
			var sampling = FindSamplingType(channelUnits);
			SamplingType = sampling;
			SampleUnits = SamplingUnits[sampling];
			SampleInterval = SamplingInterval[sampling];
		}

		private static string FindSampleChannelUnits(Dictionary<string, string> tgdDictionary)
		{
			// Defaults to "time" when no header value equals SAMPLES; if several values match, the
			// last one wins.
			var channelUnits = "time";
			foreach (var element in tgdDictionary)
			{
				if (string.Equals(element.Value, "SAMPLES", StringComparison.OrdinalIgnoreCase))
				{
					SamplesChannelNumber = TgdXmlDictionary.ChannelNumberFromName(element);
					var sampleUnitsChannelName = TgdXmlDictionary.FieldNameWithExt("UNITS", SamplesChannelNumber);
					// Reads that channel's UNITS field and lowercases it to match the
					// SamplingTypes keys.
					channelUnits = tgdDictionary[sampleUnitsChannelName].ToLower();
				}
			}
			return channelUnits;
		}

		private Sampling FindSamplingType(string channelUnits)
		{
			Sampling sampling;
			if (SamplingTypes.TryGetValue(channelUnits, out sampling))
			{
				return sampling;
			}
			sampling = Sampling.Unknown;
			// Unrecognised units map to Unknown, whose unit text becomes the uppercased input, so
			// "cm" gives "CM" with an interval of 1.
			SamplingUnits[sampling] = channelUnits.ToUpper();
			return sampling;
		}

		private void ReadHeader()
		{
			HeaderLength = 0;
			TgdHeaderReader tgdHeaderReader = new TgdHeaderReader(FilePathName);
			HeaderFromFile = tgdHeaderReader.Header;
			HeaderLength = tgdHeaderReader.HeaderLength;
		}
	}
}
