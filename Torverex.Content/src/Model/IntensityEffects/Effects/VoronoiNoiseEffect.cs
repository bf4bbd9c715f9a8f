/*
 * Defines a two-dimensional intensity effect with two enum choices and a boolean. Two private enum
 * property types are built first, since the enum descriptors take them and static fields
 * initialize in textual order; the three descriptors then feed Class, built on
 * IntensityEffectContentClasses.RenderEffect2D, and Class feeds Type.
 */
using static Torverex.Content.Resources;

using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class VoronoiNoiseEffect
	{
		//=====================================================================
		// Types
		//=====================================================================

		private static readonly EnumPropertyType<VoronoiDistanceMetric> DistanceMetricType = new EnumPropertyType<VoronoiDistanceMetric>(StringTable.Get(58082));

		/// <summary>
		/// Must precede PropertyKind, which would otherwise receive null.
		/// </summary>
		private static readonly EnumPropertyType<VoronoiNoiseKind> NoiseKindType = new EnumPropertyType<VoronoiNoiseKind>(StringTable.Get(58133));

		//=====================================================================
		// Properties
		//=====================================================================

		public static readonly EnumPropertyDescriptor<VoronoiDistanceMetric> PropertyDistanceFunction = new EnumPropertyDescriptor<VoronoiDistanceMetric>(StringTable.Get(58170), ContentObjectPropertyAccess.FullAccess, DistanceMetricType, VoronoiDistanceMetric.Euclidean, PropertyDescriptions.SM);

		/// <summary>
		/// Defaults to VoronoiNoiseKind.First; PropertyDistanceFunction above defaults to
		/// Euclidean.
		/// </summary>
		public static readonly EnumPropertyDescriptor<VoronoiNoiseKind> PropertyKind = new EnumPropertyDescriptor<VoronoiNoiseKind>(StringTable.Get(58205), ContentObjectPropertyAccess.FullAccess, NoiseKindType, VoronoiNoiseKind.First, PropertyDescriptions.OM);

		/// <summary>
		/// The only non-enum property; off by default.
		/// </summary>
		public static readonly BoolPropertyDescriptor PropertyBalanced = new BoolPropertyDescriptor(StringTable.Get(58214), ContentObjectPropertyAccess.FullAccess, false, PropertyDescriptions.ZM);

		/// <summary>
		/// All three are registered as inspectable, none as timeline-represented.
		/// </summary>
		public static readonly ContentClass Class = new ContentClass(StringTable.Get(58231), StringTable.Get(58258), ClassDescriptions.HZ, IntensityEffectContentClasses.RenderEffect2D, new ContentObjectPropertyDescriptor[]
		{
			PropertyDistanceFunction.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertyKind.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertyBalanced.AddAttributes(new ContentObjectPropertyInspectableAttribute())
		});

		/// <summary>
		/// Identifier and name entries match the class's.
		/// </summary>
		public static readonly ContentObjectType Type = new ContentObjectType(StringTable.Get(58231), StringTable.Get(58258), Class);
	}
}
