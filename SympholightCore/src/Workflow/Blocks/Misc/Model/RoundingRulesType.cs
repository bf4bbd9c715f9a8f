/*
 * Exposes the RoundingRules enum as a content property type named "RoundingRules".
 */
using Torverex.Content.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	public static class RoundingRulesType
	{
		public static readonly ContentObjectPropertyType Type = new EnumPropertyType<RoundingRules>("RoundingRules");
	}
}
