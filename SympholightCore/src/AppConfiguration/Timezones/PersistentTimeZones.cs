/*
 * Reads and writes the whole timezone list with XmlSerializer. The root element is Timezones,
 * holding a TimeZones element with one Timezone element per entry.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SympholightCore.AppConfiguration.Timezones
{
	[System.Serializable]
	[XmlRoot("Timezones")]
	public sealed class PersistentTimeZones
	{
		[XmlArray]
		[XmlArrayItem("Timezone")]
		public List<PersistentTimeZone> TimeZones;

		public static PersistentTimeZones FromXml(Stream xmlStream)
		{
			var deserializer = new XmlSerializer(typeof(PersistentTimeZones));
			// CheckCharacters = false makes the reader accept characters that are not valid in XML
			// instead of throwing on them.
			var xmlSettings = new XmlReaderSettings
			                  {
				                  CheckCharacters = false
			                  };

			using (var xmlReader = XmlReader.Create(xmlStream, xmlSettings))
				return (PersistentTimeZones)deserializer.Deserialize(xmlReader);
		}

		public void SaveToXml(Stream xmlStream)
		{
			new XmlSerializer(typeof(PersistentTimeZones)).Serialize(xmlStream, this);
		}
	}
}
