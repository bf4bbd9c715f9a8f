using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	/// <summary>
	/// A Collection of ENetFirmwareCollectionEntries
	/// </summary>
	[Serializable]
	[XmlRoot("ENetFirmwareCollection")]
	public sealed class ENetFirmwareCollection
	{
		/// <summary>
		/// The Firmware Collection Entries
		/// </summary>
		[XmlArray] //to serialize as an array not a list of collections
		[XmlArrayItem("Firmware")]
		public List<ENetFirmwareCollectionEntry> Firmwares;

		/// <summary>
		/// Reads a ENetFirmwareCollection from a xml stream
		/// Returns null if an exception is thrown
		/// </summary>
		public static ENetFirmwareCollection FromXml(System.IO.Stream xmlStream)
		{
			// Any failure, including malformed XML or an unreadable stream, yields null, so
			// callers must check for null rather than catch.
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(ENetFirmwareCollection));
				// CheckCharacters is off so that characters invalid in XML do not abort reading
				// the collection.
				using (var xmlReader = System.Xml.XmlReader.Create(xmlStream, new System.Xml.XmlReaderSettings() { CheckCharacters = false }))
					return (ENetFirmwareCollection)serializer.Deserialize(xmlReader);
			}
			catch (Exception)
			{
				// The exception is dropped without logging; a null result is the only sign of
				// failure.
				return null;
			}
		}
		/// <summary>
		/// saves a ENetFirmwareCollection to a xml stream
		/// throws an exception if an error occurs
		/// </summary>
		public void SaveToXml(System.IO.Stream xmlStream)
		{
			// Unlike FromXml, serialization errors propagate to the caller.
			XmlSerializer serializer = new XmlSerializer(typeof(ENetFirmwareCollection));
			serializer.Serialize(xmlStream, this);
		}
	}
	/// <summary>
	/// A Firmware Collection Entry
	/// </summary>
	[Serializable]
	public sealed class ENetFirmwareCollectionEntry
	{
		/// <summary>
		/// The Device Type this firmware matches
		/// </summary>
		[XmlAttribute]
		public ENetDeviceType DeviceType;

		/// <summary>
		/// The Sympholight Hardware-Type this firmware matches
		/// only applicable for ENetDeviceType.Sympholight
		/// </summary>
		[XmlAttribute]
		public SymplHardwareType SymplHardwareType;

		/// <summary>
		/// The Filename of the Firmware Image within the assembly
		/// </summary>
		[XmlElement]
		public string FileName;

		/// <summary>
		/// The Version of the Firmware Image
		/// </summary>
		[XmlElement]
		public string Version;

		/// <summary>
		/// The Minimum Previous Version to match to this firmware
		/// </summary>
		[XmlElement]
		public string MinimumMatchingPreviousVersion;

		/// <summary>
		/// The Maximum Previous Version to match to this firmware
		/// </summary>
		[XmlElement]
		public string MaximumMatchingPreviousVersion;

		/// <summary>
		/// Whether the update will be critical.
		/// </summary>
		[XmlElement]
		public bool IsCritical;
	}
}
