/*
 * Converts AspectRatioMode in both directions between the model enum and the contracts enum, as
 * extension methods. Members are matched by name, not by numeric value.
 */
using System.ComponentModel;

namespace Torverex.Content.Model
{
	static class EnumMapping
	{
		public static Torverex.Contracts.Content.AspectRatioMode ToContractValue(this Torverex.Content.Model.ColorEffects.AspectRatioMode value)
		{
			switch (value) {
				case ColorEffects.AspectRatioMode.Crop:
					return Torverex.Contracts.Content.AspectRatioMode.Crop;

				case ColorEffects.AspectRatioMode.Fit:
					return Torverex.Contracts.Content.AspectRatioMode.Fit;

				case ColorEffects.AspectRatioMode.Stretch:
					return Torverex.Contracts.Content.AspectRatioMode.Stretch;

				// A value that is none of Crop, Fit or Stretch, such as an unchecked integer cast,
				// throws InvalidEnumArgumentException with its number and enum type.
				default:
					throw new InvalidEnumArgumentException("value", (int)value, typeof(ColorEffects.AspectRatioMode));
			}
		}

		public static Torverex.Content.Model.ColorEffects.AspectRatioMode ToObjectValue(this Torverex.Contracts.Content.AspectRatioMode value)
		{
			switch (value) {
				case Torverex.Contracts.Content.AspectRatioMode.Crop:
					return ColorEffects.AspectRatioMode.Crop;

				case Torverex.Contracts.Content.AspectRatioMode.Fit:
					return ColorEffects.AspectRatioMode.Fit;

				case Torverex.Contracts.Content.AspectRatioMode.Stretch:
					return ColorEffects.AspectRatioMode.Stretch;
				// The same rule applies in the reverse direction. A member added to either enum
				// needs a case in both switches, or converting it will throw.
				default:
					throw new InvalidEnumArgumentException("value", (int)value, typeof(Torverex.Contracts.Content.AspectRatioMode));
			}
		}
	}
}
