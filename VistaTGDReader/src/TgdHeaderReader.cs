/*
 * Takes the text header of a TGD file as every byte before the first zero byte and decodes it as
 * UTF-8. The file is opened twice, once to count and once to read, so HeaderLength must be set
 * before ReadFileHeader runs.
 */
using System.IO;
using System.Text;

namespace VistaTGDReader
{
	public class TgdHeaderReader
	{
		public TgdHeaderReader(string filePathName)
		{
			FilePathName = filePathName;
			HeaderLength = GetHeaderLengthFromFile();
			Header = ReadFileHeader();
		}

		private string FilePathName { get;  set; }
		public int HeaderLength { get; private set; }
		public string Header { get; private set; }

		private int GetHeaderLengthFromFile()
		{
			int length = 0;
			using(Stream bytestream = new FileStream(FilePathName, FileMode.Open, FileAccess.Read))
			{
				// ReadByte returns -1 at end of file, so a file with no zero byte yields its whole
				// length.
				while(bytestream.ReadByte() > 0)
				{
					length++;
				}
			}
			return length;
		}

		private string ReadFileHeader()
		{
			byte[] textArray = new byte[HeaderLength];
			using (Stream bytestream = new FileStream(FilePathName, FileMode.Open, FileAccess.Read))
			{
				bytestream.Read(textArray, 0, HeaderLength);
			}
			return Encoding.UTF8.GetString(textArray);
		}
	}
}
