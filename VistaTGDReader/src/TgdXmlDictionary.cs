/*
 * Flattens a TGD header's XML into a field-name-to-text dictionary, and builds or splits the
 * channel-suffixed keys such as "NAME_3".
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace VistaTGDReader
{
	public static class TgdXmlDictionary
	{
		// The header is one XML root element holding one element a field: field name -> text
		public static Dictionary<string, string> TgdParseXmlHeader(string header)
		{
			XElement root;
			try
			{
				root = XElement.Parse(header);
			}
			catch (XmlException exception)
			{
				throw new ArgumentException("The header is not XML.", nameof(header), exception);
			}

			var tgdDictionary = new Dictionary<string, string>();
			foreach (var element in root.Elements())
			{
				// Assignment through the indexer means a repeated element name keeps its last
				// value instead of throwing.
				tgdDictionary[element.Name.LocalName] = element.Value;
			}
			return tgdDictionary;
		}

		public static string FieldNameWithExt(string field, int channelNumber)
		{
			return field + "_" + channelNumber;
		}

		public static int ChannelNumberFromName(KeyValuePair<string, string> pair)
		{
			// "DATA_TYPE_12" gives 12. A key with nothing numeric after its last underscore throws
			// FormatException.
			return int.Parse(pair.Key.Substring(pair.Key.LastIndexOf('_') + 1));
		}
	}
}
