/*
 * XML shape of one timezone: ids, names and base offset as attributes, plus an AdjustmentRules
 * element with one AdjustmentRule child per rule.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SympholightCore.AppConfiguration.Timezones
{
	[System.Serializable]
	public sealed class PersistentTimeZone
	{
		[XmlAttribute]
		public string Id;
		[XmlAttribute]
		public int BaseUtcOffset;
		[XmlAttribute]
		public string DisplayName;
		[XmlAttribute]
		public string StandardDisplayName;
		[XmlAttribute]
		public string DaylightDisplayName;
		[XmlAttribute]
		public string IanaId;

		[XmlArray]
		[XmlArrayItem("AdjustmentRule")]
		public List<PersistentAdjustmentRule> AdjustmentRules = null;
	}
}
