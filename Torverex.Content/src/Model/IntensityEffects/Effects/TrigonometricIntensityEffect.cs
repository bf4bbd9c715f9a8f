/*
 * Defines a one-dimensional intensity effect from a function choice and five double parameters. A
 * private enum property type for MathEffectFunctionKind backs PropertyFunction and must stay above
 * it; the six descriptors then feed Class, built on IntensityEffectContentClasses.RenderEffect1D,
 * and Class feeds Type, all in textual initialization order.
 */
using static Torverex.Content.Resources;

using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class TrigonometricIntensityEffect
	{
		//=====================================================================
		// Types
		//=====================================================================

		private static readonly EnumPropertyType<MathEffectFunctionKind> FunctionKindType = new EnumPropertyType<MathEffectFunctionKind>(StringTable.Get(57876));

		//=====================================================================
		// Properties
		//=====================================================================

		public static readonly EnumPropertyDescriptor<MathEffectFunctionKind> PropertyFunction = new EnumPropertyDescriptor<MathEffectFunctionKind>(StringTable.Get(57903), ContentObjectPropertyAccess.FullAccess, FunctionKindType, MathEffectFunctionKind.Sine, PropertyDescriptions.JD);

		/// <summary>
		/// Amplitude and offset both default to 0.5; amplitude's name entry is shared with
		/// SimplexNoiseEffect, whose default is 0.2.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyAmplitude = new DoublePropertyDescriptor(StringTable.Get(57046), ContentObjectPropertyAccess.FullAccess, 0.5, PropertyDescriptions.RD);

		public static readonly DoublePropertyDescriptor PropertyOffset = new DoublePropertyDescriptor(StringTable.Get(32221), ContentObjectPropertyAccess.FullAccess, 0.5, PropertyDescriptions.FD);

		/// <summary>
		/// Defaults to 10.0, about 1400 times the simplex noise default of 0.007, though both use
		/// the same name entry.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyFrequency = new DoublePropertyDescriptor(StringTable.Get(57027), ContentObjectPropertyAccess.FullAccess, 10.0, PropertyDescriptions.ND);

		/// <summary>
		/// Phase starts at 0.0 and is the only double property here without a counterpart in
		/// SimplexNoiseEffect.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyPhase = new DoublePropertyDescriptor(StringTable.Get(57920), ContentObjectPropertyAccess.FullAccess, 0.0, PropertyDescriptions.VD);

		public static readonly DoublePropertyDescriptor PropertySpeed = new DoublePropertyDescriptor(StringTable.Get(56729), ContentObjectPropertyAccess.FullAccess, 0.25, PropertyDescriptions.BD);

		/// <summary>
		/// Registers all six descriptors as inspectable, in declaration order, function first.
		/// </summary>
		public static readonly ContentClass Class = new ContentClass(StringTable.Get(57931), StringTable.Get(57978), ClassDescriptions.TZ, IntensityEffectContentClasses.RenderEffect1D, new ContentObjectPropertyDescriptor[]
		{
			PropertyFunction.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertyAmplitude.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertyOffset.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertyFrequency.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertyPhase.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
			PropertySpeed.AddAttributes(new ContentObjectPropertyInspectableAttribute())
		});

		/// <summary>
		/// Uses the class's identifier entry but a different name entry from the class.
		/// </summary>
		public static readonly ContentObjectType Type = new ContentObjectType(StringTable.Get(57931), StringTable.Get(58035), Class);
	}
}
