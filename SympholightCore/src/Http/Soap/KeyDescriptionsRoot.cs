/*
 * Defines the XML shape of a key description list for XmlSerializer: a root holds one
 * KeyDescriptions element, which holds repeated KeyDescription entries. Each entry maps its scalar
 * fields to XML attributes and its predefined values and default value to child elements. The key
 * description request handler fills these objects, sets them as a SOAP response's Description and
 * serializes them with the envelope.
 */
#region

using System;
using System.Xml.Serialization;

#endregion

namespace SympholightCore.Http.Soap
{
	[Serializable]
	public class KeyDescriptionsRoot
	{
		[XmlElement(ElementName = "KeyDescriptions")]
		public KeyDescriptionsRootElement KeyDescriptions { get; set; }
	}

	[Serializable]
	public class KeyDescriptionsRootElement
	{
		[XmlElement(ElementName = "KeyDescription")]
		public KeyDescriptionElement[] KeyDescription { get; set; }
	}

	[Serializable]
	public class KeyDescriptionElement
	{
		[XmlAttribute(AttributeName = "direction")]
		public String Direction;

		[XmlAttribute(AttributeName = "max")]
		public String Max;

		/// <summary>
		/// Both occurrence counts start at 1. An entry built without setting them, as the key
		/// description handler builds its entries, still serializes 1 for each because value-type
		/// attributes are always written.
		/// </summary>
		[XmlAttribute(AttributeName = "maxOccurence")]
		public Int32 MaxOccurence = 1;

		[XmlAttribute(AttributeName = "min")]
		public String Min;

		[XmlAttribute(AttributeName = "minOccurence")]
		public Int32 MinOccurence = 1;

		[XmlAttribute(AttributeName = "name")]
		public String Name;

		[XmlAttribute(AttributeName = "stringLength")]
		public Int32 StringLength;

		[XmlAttribute(AttributeName = "template")]
		public String Template;

		[XmlAttribute(AttributeName = "type")]
		public String Type;

		[XmlElement(ElementName = "PredefinedValues")]
		public PredefinedValuesList PredefinedValues { get; set; }

		[XmlElement(ElementName = "DefaultValue")]
		public DefaultValueElement DefaultValue { get; set; }
	}

	[Serializable]
	public class PredefinedValuesList
	{
		[XmlElement(ElementName = "PredefinedValue")]
		public PredefinedValuesElement[] PredefinedValues { get; set; }
	}
}
