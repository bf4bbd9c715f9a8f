/*
 * Defines a one-dimensional intensity effect with two HdrIntensity values and an edge width,
 * registered as inspectable properties of a class built on
 * IntensityEffectContentClasses.RenderEffect1D, plus one object type. The descriptors stay above
 * Class since static fields initialize in textual order.
 */
using static Torverex.Content.Resources;

using HdrIntensity = global::Torverex.Scripting.Compatibility.HdrIntensity;

using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class WipeEffect
	{
		//=====================================================================
		// Properties
		//=====================================================================

		public static readonly HdrIntensityPropertyDescriptor PropertyOldIntensity = new HdrIntensityPropertyDescriptor(StringTable.Get(58733), ContentObjectPropertyAccess.FullAccess, new HdrIntensity(0.0f), PropertyDescriptions.JM);

		/// <summary>
		/// Defaults to 1.0f, against 0.0f for PropertyOldIntensity above.
		/// </summary>
		public static readonly HdrIntensityPropertyDescriptor PropertyNewIntensity = new HdrIntensityPropertyDescriptor(StringTable.Get(58760), ContentObjectPropertyAccess.FullAccess, new HdrIntensity(1.0f), PropertyDescriptions.RM);

		/// <summary>
		/// A double with default 0.1, while both intensities use HdrIntensityPropertyDescriptor.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyEdgeWidth = new DoublePropertyDescriptor(StringTable.Get(58785), ContentObjectPropertyAccess.FullAccess, 0.1, PropertyDescriptions.FM);

		/// <summary>
		/// Registration order: old intensity, new intensity, edge width.
		/// </summary>
		public static readonly ContentClass Class = new ContentClass(StringTable.Get(58816), StringTable.Get(58845), ClassDescriptions.BM, IntensityEffectContentClasses.RenderEffect1D, new ContentObjectPropertyDescriptor[]
		{
			PropertyOldIntensity.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertyNewIntensity.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertyEdgeWidth.AddAttributes(new ContentObjectPropertyInspectableAttribute())
		});

		/// <summary>
		/// Reuses the class's identifier and name entries.
		/// </summary>
		public static readonly ContentObjectType Type = new ContentObjectType(StringTable.Get(58816), StringTable.Get(58845), Class);
	}
}
