/*
 * Declares solid intensity classes and object types for one, two and three dimensions, all built
 * by the generic SolidChannelValueEffect helpers with HdrIntensity as the value type and
 * HdrIntensityProperty.Type as the property type. The classes come first because static fields
 * initialize in textual order and each type needs its class.
 */
using static Torverex.Content.Resources;

using HdrIntensity = global::Torverex.Scripting.Compatibility.HdrIntensity;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class SolidIntensityEffect
	{
		/// <summary>
		/// HdrIntensity.Full is passed as the value argument to all three classes.
		/// </summary>
		public static readonly ContentClass Class1D = SolidChannelValueEffect.CreateClass<HdrIntensity>(StringTable.Get(57188), StringTable.Get(57225), ClassDescriptions.M, IntensityEffectContentClasses.RenderEffect1D, HdrIntensityProperty.Type, HdrIntensity.Full);

		public static readonly ContentClass Class2D = SolidChannelValueEffect.CreateClass<HdrIntensity>(StringTable.Get(57270), StringTable.Get(57307), ClassDescriptions.S, IntensityEffectContentClasses.RenderEffect2D, HdrIntensityProperty.Type, HdrIntensity.Full);

		public static readonly ContentClass Class3D = SolidChannelValueEffect.CreateClass<HdrIntensity>(StringTable.Get(57352), StringTable.Get(57389), ClassDescriptions.O, IntensityEffectContentClasses.RenderEffect3D, HdrIntensityProperty.Type, HdrIntensity.Full);

		/// <summary>
		/// Each type reuses its class's identifier and name entries.
		/// </summary>
		public static readonly ContentObjectType Type1D = SolidChannelValueEffect.CreateType(StringTable.Get(57188), StringTable.Get(57225), Class1D);

		public static readonly ContentObjectType Type2D = SolidChannelValueEffect.CreateType(StringTable.Get(57270), StringTable.Get(57307), Class2D);

		public static readonly ContentObjectType Type3D = SolidChannelValueEffect.CreateType(StringTable.Get(57352), StringTable.Get(57389), Class3D);
	}
}
