/*
 * Registers the solid color effect three times, once each for the 1D, 2D and 3D render effect base
 * classes, through the SolidChannelValueEffect helpers typed on ProPhotoColor. All three classes
 * share the title, the description, the property type ProPhotoColorProperty.Type and the default
 * ProPhotoColors.Black; only the registered name and the base class differ. The classes are
 * assigned before the types because each type is built from its matching class.
 */
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
	public static class SolidColorEffect
	{
		#region Instance fields

		public static readonly ContentClass Class1D, Class2D, Class3D;
		public static readonly ContentObjectType Type1D, Type2D, Type3D;

		#endregion

		#region Constructor

		static SolidColorEffect()
		{
			// Each class gets black as its default color value.
			Class1D		= SolidChannelValueEffect.CreateClass< ProPhotoColor >(	"SolidColor1DEffect",
																				"Solid color",
																				Strings.SolidColorEffect_ClassDescription,
																				ColorEffectContentClasses.RenderEffect1D,
																				ProPhotoColorProperty.Type,
																				ProPhotoColors.Black											);

			Class2D		= SolidChannelValueEffect.CreateClass< ProPhotoColor >(	"SolidColor2DEffect",
																				"Solid color",
																				Strings.SolidColorEffect_ClassDescription,
																				ColorEffectContentClasses.RenderEffect2D,
																				ProPhotoColorProperty.Type,
																				ProPhotoColors.Black											);

			Class3D		= SolidChannelValueEffect.CreateClass< ProPhotoColor >(	"SolidColor3DEffect",
																				"Solid color",
																				Strings.SolidColorEffect_ClassDescription,
																				ColorEffectContentClasses.RenderEffect3D,
																				ProPhotoColorProperty.Type,
																				ProPhotoColors.Black											);
			
			// Each type repeats its class's name, so the 1D, 2D and 3D entries stay paired by name
			// as well as by reference.
			Type1D		= SolidChannelValueEffect.CreateType(					"SolidColor1DEffect",
																				"Solid color",
																				Class1D															);
			
			Type2D		= SolidChannelValueEffect.CreateType(					"SolidColor2DEffect",
																				"Solid color",
																				Class2D															);
			
			Type3D		= SolidChannelValueEffect.CreateType(					"SolidColor3DEffect",
																				"Solid color",
																				Class3D															);
		}

		#endregion
	}
}
