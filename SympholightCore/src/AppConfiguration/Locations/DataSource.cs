/*
 * Reads and writes a location library as XML through XmlSerializer. Each PersistentLocation maps
 * its fields to attributes of one Location element, and PersistentLocations holds the list under a
 * LocationLibrary root. Latitude and longitude are stored as unsigned degrees and minutes, with
 * the direction kept in a separate sign field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Torverex.Contracts.Internal.Astronomy;

namespace SympholightCore.AppConfiguration.Locations
{
	/// <summary>
	/// An XML-serializable data source for location lookup information.
	/// </summary>
	[Serializable]
	public sealed class PersistentLocation
	{
		#region Fields (11) 

		[XmlAttribute]
		public String Name;

		[XmlAttribute]
		public String Country;

		[XmlAttribute]
		public UInt32 LatitudeDegrees;

		[XmlAttribute]
		public UInt32 LatitudeMinutes;

		[XmlAttribute]
		public LatitudeSign LocationLatitudeSign;

		[XmlAttribute]
		public UInt32 LongitudeDegrees;

		[XmlAttribute]
		public UInt32 LongitudeMinutes;

		[XmlAttribute]
		public LongitudeSign LocationLongitudeSign;

        [XmlAttribute]
        public String StandardName;

        [XmlAttribute]
        public String DisplayName;

        [XmlAttribute]
        public String DaylightName;

		#endregion Fields 
	}

	/// <summary>
	/// An XML-serializable data source for location lookup information.
	/// </summary>
	[Serializable]
	[XmlRoot("LocationLibrary")]
	public sealed class PersistentLocations
	{
		#region Fields (1) 

		/// <summary>
		/// Serialized as a Locations element that wraps one Location element per entry.
		/// </summary>
		[XmlArray]
		[XmlArrayItem("Location")]
		public List<PersistentLocation> Locations;

		#endregion Fields 

		#region Methods (2) 

		public static PersistentLocations FromXml(Stream xmlStream)
		{
			var serializer = new XmlSerializer(typeof(PersistentLocations));

			// CheckCharacters is false, so the reader does not reject characters outside the XML
			// character range. The reader is disposed, but by default the caller's stream is left
			// open.
			using (var reader = XmlReader.Create(xmlStream, new XmlReaderSettings { CheckCharacters = false }))
			{
				return (PersistentLocations)serializer.Deserialize(reader);
			}
		}

		public void SaveToXml(Stream xmlStream)
		{
			var serializer = new XmlSerializer(typeof(PersistentLocations));
			// Writes to the caller's stream and does not close it.
			serializer.Serialize(xmlStream, this);
		}

		#endregion Methods 
	}
}
