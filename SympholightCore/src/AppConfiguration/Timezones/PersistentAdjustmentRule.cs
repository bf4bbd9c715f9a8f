/*
 * XML shape of one daylight-saving adjustment rule: dates and delta as attributes, the two
 * transition times as child elements.
 */
using System.Xml.Serialization;

namespace SympholightCore.AppConfiguration.Timezones
{
	[System.Serializable]
	public sealed class PersistentAdjustmentRule
	{
		[XmlAttribute]
		public string DateStart;
		[XmlAttribute]
		public string DateEnd;
		[XmlAttribute]
		public int DaylightDelta;
		public PersistentTransitionTime DaylightTransitionStart;
		public PersistentTransitionTime DaylightTransitionEnd;
	}
}
