/*
 * Defines a two-dimensional noise intensity effect: seven property descriptors with defaults, a
 * class built on IntensityEffectContentClasses.RenderEffect2D that registers all seven as
 * inspectable, and one object type. The descriptors sit above Class because static fields
 * initialize in textual order and Class reads them.
 */
using static Torverex.Content.Resources;

using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class SimplexNoiseEffect
	{
		/// <summary>
		/// Shares its name entry with TrigonometricIntensityEffect.PropertyFrequency, whose default
		/// is 10.0 instead of 0.007.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyFrequency = new DoublePropertyDescriptor(StringTable.Get(57027), ContentObjectPropertyAccess.FullAccess, 0.007, PropertyDescriptions.AD);

		public static readonly DoublePropertyDescriptor PropertyAmplitude = new DoublePropertyDescriptor(StringTable.Get(57046), ContentObjectPropertyAccess.FullAccess, 0.2, PropertyDescriptions.WD);

		public static readonly DoublePropertyDescriptor PropertyPersistence = new DoublePropertyDescriptor(StringTable.Get(57065), ContentObjectPropertyAccess.FullAccess, 0.7, PropertyDescriptions.GD);

		/// <summary>
		/// An int descriptor, unlike the double-valued properties around it; default six.
		/// </summary>
		public static readonly IntPropertyDescriptor PropertyOctaves = new IntPropertyDescriptor(StringTable.Get(57088), ContentObjectPropertyAccess.FullAccess, 6, PropertyDescriptions.KM);

		public static readonly DoublePropertyDescriptor PropertyLacunarity = new DoublePropertyDescriptor(StringTable.Get(57103), ContentObjectPropertyAccess.FullAccess, 2.0, PropertyDescriptions.YM);

		/// <summary>
		/// The only float descriptor here; its name entry is also used by the trigonometric
		/// effect's double-valued offset.
		/// </summary>
		public static readonly FloatPropertyDescriptor PropertyOffset = new FloatPropertyDescriptor(StringTable.Get(32221), ContentObjectPropertyAccess.FullAccess, 0.5f, PropertyDescriptions.DM);

		/// <summary>
		/// Shares its name entry with the trigonometric effect's speed, which defaults to 0.25
		/// rather than 1.0.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertySpeed = new DoublePropertyDescriptor(StringTable.Get(56729), ContentObjectPropertyAccess.FullAccess, 1.0, PropertyDescriptions.MM);

		/// <summary>
		/// Registers the descriptors in this order with the inspectable attribute and no other
		/// attribute.
		/// </summary>
		public static readonly ContentClass Class = new ContentClass(StringTable.Get(57124), StringTable.Get(57151), ClassDescriptions.UZ, IntensityEffectContentClasses.RenderEffect2D, new ContentObjectPropertyDescriptor[]
		{
			PropertyFrequency.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertyAmplitude.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertyPersistence.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertyOctaves.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertyLacunarity.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertyOffset.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertySpeed.AddAttributes(new ContentObjectPropertyInspectableAttribute())
		});

		/// <summary>
		/// Reuses the class's identifier and name entries.
		/// </summary>
		public static readonly ContentObjectType Type = new ContentObjectType(StringTable.Get(57124), StringTable.Get(57151), Class);
	}
}
