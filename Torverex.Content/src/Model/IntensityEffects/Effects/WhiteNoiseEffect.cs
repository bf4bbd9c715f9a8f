/*
 * Declares property-less intensity classes for one, two and three dimensions, each built on the
 * matching IntensityEffectContentClasses render class, and a plain object type per class.
 */
using static Torverex.Content.Resources;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class WhiteNoiseEffect
	{
		/// <summary>
		/// Null for both remaining arguments, so these classes define no property descriptors.
		/// </summary>
		public static readonly ContentClass Class1D = new ContentClass(StringTable.Get(58295), StringTable.Get(58338), ClassDescriptions.XZ, IntensityEffectContentClasses.RenderEffect1D, null, null);
		public static readonly ContentClass Class2D = new ContentClass(StringTable.Get(58375), StringTable.Get(58418), ClassDescriptions.QZ, IntensityEffectContentClasses.RenderEffect2D, null, null);
		public static readonly ContentClass Class3D = new ContentClass(StringTable.Get(58455), StringTable.Get(58498), ClassDescriptions.LZ, IntensityEffectContentClasses.RenderEffect3D, null, null);

		/// <summary>
		/// Unlike the other effects here, each type's identifier and name entries differ from its
		/// class's.
		/// </summary>
		public static readonly ContentObjectType Type1D = new ContentObjectType(StringTable.Get(58535), StringTable.Get(58564), Class1D);
		public static readonly ContentObjectType Type2D = new ContentObjectType(StringTable.Get(58601), StringTable.Get(58630), Class2D);
		public static readonly ContentObjectType Type3D = new ContentObjectType(StringTable.Get(58667), StringTable.Get(58696), Class3D);
	}
}
