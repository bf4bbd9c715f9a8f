/*
 * Defines the gradient effect as a 1D render effect class with four inspectable properties:
 * gradient, width, cycle rate and direction. It also defines one content object type that shares
 * the class's identifier.
 */
using System;

using Torverex.Content.Model.Attributes;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model.ColorEffects.Effects
{
	public static class ColorGradientEffect
	{
		public static readonly ContentClass Class;
		public static readonly ContentObjectType Type;

		/// <summary>
		/// These descriptors are field initializers, so they already exist when the static
		/// constructor lists them in the class.
		/// </summary>
		public static readonly ProPhotoGradientPropertyDescriptor PropertyGradient = new ProPhotoGradientPropertyDescriptor("Gradient", "Gradient", ContentObjectPropertyAccess.FullAccess, ProPhotoGradient.RgbGradient, "GS");
		public static readonly DoublePropertyDescriptor PropertyGradientWidth = new DoublePropertyDescriptor("Gradient Width", "Width", ContentObjectPropertyAccess.FullAccess, 1.0, "KO");
		/// <summary>
		/// The default of 0.25 cycles per second gives one cycle every 4 seconds (1 / 0.25). The
		/// range attribute below allows values from 0 to 60.
		/// </summary>
		public static readonly DoublePropertyDescriptor PropertyCyclesPerSecond = new DoublePropertyDescriptor("Cycles per second", "Cycles/s", ContentObjectPropertyAccess.FullAccess, 0.25, "YO");
		public static readonly BoolPropertyDescriptor PropertyInvertDirection = new BoolPropertyDescriptor("Invert Direction", "Invert", ContentObjectPropertyAccess.FullAccess, false, "DO");

		static ColorGradientEffect()
		{
			Class = new ContentClass("GradientEffect", "Gradient Effect", ObjectIcons.Gradient, ColorEffectContentClasses.RenderEffect1D,
				new ContentObjectPropertyDescriptor[] {
					PropertyGradient.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
					PropertyGradientWidth.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(0.0d, 1.0d)),
					PropertyCyclesPerSecond.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(0.0d, 60.0d)),
					PropertyInvertDirection.AddAttributes(new ContentObjectPropertyInspectableAttribute())
				});

			Type = new ContentObjectType("GradientEffect", "Gradient Effect", Class);
		}
	}
}
