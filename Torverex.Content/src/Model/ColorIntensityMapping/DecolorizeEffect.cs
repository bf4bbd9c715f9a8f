/*
 * Defines the decolorize content classes and object types for one, two and three dimensions. Each
 * class is built from the base Class and an intensity effect render class, with one inspectable,
 * timeline-represented slot whose property type is the color effect type of the same dimension.
 * CreateType checks each class against Class and wraps it in DecolorizeEffectContentObjectType.
 * Fields initialize in textual order, so Class precedes the classes and the classes precede the
 * types.
 */
using static Torverex.Content.Resources;

namespace Torverex.Content.Model.ColorIntensityMapping
{
	public static class DecolorizeEffect
	{
		public static readonly string PropertyNameEffect = StringTable.Get(46525);

		/// <summary>
		/// Created with null for both class arguments; CreateType requires every dimensional class
		/// to be a kind of it.
		/// </summary>
		public static readonly ContentClass Class = new ContentClass(StringTable.Get(60336), StringTable.Get(60357), ClassDescriptions.OY, null, null);

		public static readonly ContentClass Class1D = CreateClass(StringTable.Get(60390), StringTable.Get(60417), ClassDescriptions.KD, IntensityEffects.IntensityEffectContentClasses.RenderEffect1D, ColorEffects.ColorEffectPropertyTypes.RenderEffect1D);

		public static readonly ContentClass Class2D = CreateClass(StringTable.Get(60454), StringTable.Get(60481), ClassDescriptions.YD, IntensityEffects.IntensityEffectContentClasses.RenderEffect2D, ColorEffects.ColorEffectPropertyTypes.RenderEffect2D);

		public static readonly ContentClass Class3D = CreateClass(StringTable.Get(60518), StringTable.Get(60545), ClassDescriptions.DD, IntensityEffects.IntensityEffectContentClasses.RenderEffect3D, ColorEffects.ColorEffectPropertyTypes.RenderEffect3D);

		public static readonly ContentObjectType Type1D = CreateType(StringTable.Get(60390), StringTable.Get(60417), Class1D);

		public static readonly ContentObjectType Type2D = CreateType(StringTable.Get(60454), StringTable.Get(60481), Class2D);

		public static readonly ContentObjectType Type3D = CreateType(StringTable.Get(60518), StringTable.Get(60545), Class3D);

		//=====================================================================
		// Private members
		//=====================================================================

		private static ContentClass CreateClass(string identifier, string name, string description, ContentClass renderClass, ObjectRefPropertyType effectType)
		{
			// A new descriptor is made on every call, so the three classes hold separate slot
			// descriptors that share PropertyNameEffect and differ only by effectType.
			return new ContentClass(identifier, name, description, Class, renderClass, new ContentObjectPropertyDescriptor[]
			{
				new ObjectRefPropertyDescriptor(PropertyNameEffect, StringTable.Get(46469), ContentObjectPropertyAccess.FullAccess, effectType, PropertyDescriptions.N).AddAttributes(new Model.Attributes.ContentObjectPropertyInspectableAttribute(), new Model.Attributes.ContentObjectPropertyTimelineRepresentedAttribute())
			});
		}

		private static ContentObjectType CreateType(string identifier, string name, ContentClass contentClass)
		{
			// Throws ArgumentException, with a string-table message and parameter name, when the
			// class is not a kind of Class.
			if (!contentClass.IsKindOf(Class))
			{
				throw new System.ArgumentException(StringTable.Get(60233), StringTable.Get(1375));
			}
			return new DecolorizeEffectContentObjectType(identifier, name, contentClass);
		}
	}
}
