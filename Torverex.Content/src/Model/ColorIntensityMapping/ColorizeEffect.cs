/*
 * Defines the colorize content classes and object types for one, two and three dimensions. A base
 * Class is created first with null for its last two arguments; CreateClass then builds each
 * dimensional class from Class, a color effect render class and two descriptors: a gradient
 * defaulting to ProPhotoGradient.GrayGradient and a slot whose property type is the intensity
 * effect type of the same dimension. CreateType checks each class against Class and wraps it in
 * ColorizeIntensityEffectContentObjectType. Static fields initialize in textual order, so
 * descriptors and Class must stay above the classes, and the classes above the types.
 */
using static Torverex.Content.Resources;

using ProPhotoGradient = global::Torverex.Scripting.Compatibility.ProPhotoGradient;

namespace Torverex.Content.Model.ColorIntensityMapping
{
	public static class ColorizeEffect
	{
		/// <summary>
		/// Shared by all three gradient descriptors, so every dimensional class exposes its
		/// gradient under the same name.
		/// </summary>
		public static readonly string PropertyNameGradient = StringTable.Get(59644);

		/// <summary>
		/// Shared by all three effect descriptors and read by
		/// ColorizeIntensityEffectContentObjectType.DescribeShort to look up the slot, so both
		/// always use the same name.
		/// </summary>
		public static readonly string PropertyNameEffect = StringTable.Get(59661);

		/// <summary>
		/// Passed into every dimensional class by CreateClass and used by CreateType as the kind
		/// each class must belong to.
		/// </summary>
		public static readonly ContentClass Class = new ContentClass(StringTable.Get(59692), StringTable.Get(59709), ClassDescriptions.SY, null, null);

		/// <summary>
		/// The three gradient descriptors are built with identical arguments; each dimension's
		/// class is given its own instance.
		/// </summary>
		public static readonly ProPhotoGradientPropertyDescriptor Property1DGradient = new ProPhotoGradientPropertyDescriptor(PropertyNameGradient, ContentObjectPropertyAccess.FullAccess, ProPhotoGradient.GrayGradient, PropertyDescriptions.J);

		/// <summary>
		/// The three effect descriptors differ only in property type: this one uses
		/// IntensityEffectPropertyTypes.RenderEffect1D, the 2D and 3D ones below use the matching
		/// 2D and 3D types.
		/// </summary>
		public static readonly ObjectRefPropertyDescriptor Property1DEffect = new ObjectRefPropertyDescriptor(PropertyNameEffect, StringTable.Get(59738), ContentObjectPropertyAccess.FullAccess, IntensityEffectPropertyTypes.RenderEffect1D, PropertyDescriptions.F);

		public static readonly ProPhotoGradientPropertyDescriptor Property2DGradient = new ProPhotoGradientPropertyDescriptor(PropertyNameGradient, ContentObjectPropertyAccess.FullAccess, ProPhotoGradient.GrayGradient, PropertyDescriptions.J);

		public static readonly ObjectRefPropertyDescriptor Property2DEffect = new ObjectRefPropertyDescriptor(PropertyNameEffect, StringTable.Get(59738), ContentObjectPropertyAccess.FullAccess, IntensityEffectPropertyTypes.RenderEffect2D, PropertyDescriptions.F);

		public static readonly ProPhotoGradientPropertyDescriptor Property3DGradient = new ProPhotoGradientPropertyDescriptor(PropertyNameGradient, ContentObjectPropertyAccess.FullAccess, ProPhotoGradient.GrayGradient, PropertyDescriptions.J);

		public static readonly ObjectRefPropertyDescriptor Property3DEffect = new ObjectRefPropertyDescriptor(PropertyNameEffect, StringTable.Get(59738), ContentObjectPropertyAccess.FullAccess, IntensityEffectPropertyTypes.RenderEffect3D, PropertyDescriptions.F);

		/// <summary>
		/// Must stay below the descriptor fields: CreateClass reads Property1DGradient and
		/// Property1DEffect, which would still be null if they were declared after this line.
		/// </summary>
		public static readonly ContentClass Class1D = CreateClass(StringTable.Get(59771), StringTable.Get(59830), ClassDescriptions.IY, ColorEffects.ColorEffectContentClasses.RenderEffect1D);

		public static readonly ContentClass Class2D = CreateClass(StringTable.Get(59883), StringTable.Get(59942), ClassDescriptions.WY, ColorEffects.ColorEffectContentClasses.RenderEffect2D);

		public static readonly ContentClass Class3D = CreateClass(StringTable.Get(59995), StringTable.Get(60054), ClassDescriptions.GY, ColorEffects.ColorEffectContentClasses.RenderEffect3D);

		/// <summary>
		/// The type reuses its class's identifier entry but takes a different name entry.
		/// </summary>
		public static readonly ContentObjectType Type1D = CreateType(StringTable.Get(59771), StringTable.Get(60107), Class1D);

		public static readonly ContentObjectType Type2D = CreateType(StringTable.Get(59883), StringTable.Get(60142), Class2D);

		public static readonly ContentObjectType Type3D = CreateType(StringTable.Get(59995), StringTable.Get(60177), Class3D);

		//=====================================================================
		// Private members
		//=====================================================================

		private static ContentClass CreateClass(string identifier, string name, string description, ContentClass renderClass)
		{
			// Branches compare by reference: Class2D passes
			// ColorEffectContentClasses.RenderEffect2D, fails this test, matches the next one and
			// gets the 2D descriptors.
			if (renderClass == ColorEffects.ColorEffectContentClasses.RenderEffect1D)
			{
				return new ContentClass(identifier, name, description, Class, renderClass, new ContentObjectPropertyDescriptor[]
				{
					Property1DGradient.AddAttributes(new Model.Attributes.ContentObjectPropertyInspectableAttribute()),
					Property1DEffect.AddAttributes(new Model.Attributes.ContentObjectPropertyInspectableAttribute(), new Model.Attributes.ContentObjectPropertyTimelineRepresentedAttribute())
				});
			}
			else if (renderClass == ColorEffects.ColorEffectContentClasses.RenderEffect2D)
			{
				return new ContentClass(identifier, name, description, Class, renderClass, new ContentObjectPropertyDescriptor[]
				{
					Property2DGradient.AddAttributes(new Model.Attributes.ContentObjectPropertyInspectableAttribute()),
					Property2DEffect.AddAttributes(new Model.Attributes.ContentObjectPropertyInspectableAttribute(), new Model.Attributes.ContentObjectPropertyTimelineRepresentedAttribute())
				});
			}
			else if (renderClass == ColorEffects.ColorEffectContentClasses.RenderEffect3D)
			{
				return new ContentClass(identifier, name, description, Class, renderClass, new ContentObjectPropertyDescriptor[]
				{
					Property3DGradient.AddAttributes(new Model.Attributes.ContentObjectPropertyInspectableAttribute()),
					Property3DEffect.AddAttributes(new Model.Attributes.ContentObjectPropertyInspectableAttribute(), new Model.Attributes.ContentObjectPropertyTimelineRepresentedAttribute())
				});
			}
			// Reached only for a render class other than the three color effect classes; no field
			// in this class passes one.
			return null;
		}

		private static ContentObjectType CreateType(string identifier, string name, ContentClass contentClass)
		{
			// Throws ArgumentException, with a string-table message and parameter name, when the
			// class is not a kind of Class.
			if (!contentClass.IsKindOf(Class))
			{
				throw new System.ArgumentException(StringTable.Get(59545), StringTable.Get(1375));
			}
			return new ColorizeIntensityEffectContentObjectType(identifier, name, contentClass);
		}
	}
}
