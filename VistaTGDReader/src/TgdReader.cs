/*
 * Keeps a static list of opened TGD files. TgdOpen resets the current-file status, parses the file
 * into a TgdFile and appends it to Files, and reports format problems in a message box that closes
 * itself after five seconds. The status and length properties describe only the most recent open;
 * each Clear method resets them and removes entries.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace VistaTGDReader
{
	public class TgdReader
	{
		public static FileStatus CurrentFileStatus { get; private set; } 
		public static long CurrentFileLength { get; private set; }
		public static string CurrentFile { get; private set; } = "";
		public static List<TgdFile> Files = new List<TgdFile>();

		public static void TgdOpen(string tgdFileName)
		{
			InitilizeCurrentInfo();

			CurrentFile = tgdFileName;

			// A missing file leaves the status NotFound, but CurrentFile still holds the requested
			// name.
			if (!File.Exists(CurrentFile)) { return; }
			CurrentFileStatus = FileStatus.FileFound;
			CurrentFileLength = new FileInfo(CurrentFile).Length;

			// Only ArgumentException and FormatException are turned into BadFormat with a message;
			// any other exception reaches the caller.
			try
			{
				var tgdFileInstance = new TgdFile(CurrentFile);
				Files.Add(tgdFileInstance);
				CurrentFileStatus = FileStatus.FileOpened;
			}
			catch (System.ArgumentException)
			{
				var message = "The file does not appear to be a TGD file.";
				var caption = "Format Error Detected";
				CurrentFileStatus = FileStatus.BadFormat;
				CurrentFileLength = 0;
				ShowMessage(message, caption);
			}
			catch  (System.FormatException)
			{
				var message = "The file does not appear to have a standard TGD header.\n Could it be a comperssed file?";
				var caption = "Format Error Detected";
				CurrentFileStatus = FileStatus.BadFormat;
				CurrentFileLength = 0;
				ShowMessage(message, caption);
			}
		}

		private static void ShowMessage(string message, string caption)
		{
			var buttons = MessageBoxButtons.OK;
			var icon = MessageBoxIcon.Exclamation;
			int timeout = 5000;
			AutoClosingMessageBox.Show(message, caption, timeout, buttons, icon);
		}

		private static void InitilizeCurrentInfo()
		{
			CurrentFile = "";
			CurrentFileLength = 0;
			CurrentFileStatus = FileStatus.NotFound;
		}

		public static bool ClearAll()
	{
		InitilizeCurrentInfo();
		// Status is reset before the entry is removed.
		Files.Clear();
		return true;
	}

		public static bool ClearByNumber(int fileNumber)
	{
		InitilizeCurrentInfo();
		// An out-of-range index throws here, after the current-file info has already been reset.
		Files.RemoveAt(fileNumber);
		return true;
	}

		public static bool ClearByName(string fileName)
	{
		InitilizeCurrentInfo();
		// Removes the first file with a matching name; the break ends the loop before the modified
		// list is enumerated again.
		foreach(var file in Files)
		{
			if (file.FileName == fileName)
			{
				Files.Remove(file);
				break;
			}
		}
		// Returns true whether or not any file matched.
		return true;
		}
	}
}
