/*
 * Registers the solid color fader for the 1D, 2D and 3D render effect base classes, all sharing
 * one pair of property descriptors: a color gradient and a cycle rate. The static constructor
 * builds both descriptors first, because the private CreateClass reads them from the static
 * fields. It then builds the three classes and wraps each one in a type of the same name through
 * CreateType.
 */
using System.Collections.Generic;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
	public static class SolidColorFadeEffect
	{
		#region Instance fields

		public static readonly ContentClass Class1D, Class2D, Class3D;
		public static readonly ContentObjectType Type1D, Type2D, Type3D;

		public static readonly ProPhotoGradientPropertyDescriptor PropertyColors;
		public static readonly DoublePropertyDescriptor PropertyCyclesPerSecond;

		#endregion

		#region Constructor

		static SolidColorFadeEffect()
		{
			// Colors defaults to ProPhotoGradient.RgbGradient, so a new fader has a gradient
			// without any setup.
			PropertyColors			= new ProPhotoGradientPropertyDescriptor(		"Colors",
																					ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.InitOnly | ContentObjectPropertyAccess.Virtual | ContentObjectPropertyAccess.Inspecable,
																					ProPhotoGradient.RgbGradient,
																					Strings.SolidColorFadeEffect_PropertyColors						);
			
			// At the default of 0.25 cycles per second, one cycle takes 1 / 0.25 = 4 seconds. The
			// range attribute added in CreateClass allows values from 0.0 to 60.0.
			PropertyCyclesPerSecond	= new DoublePropertyDescriptor(					"CyclesPerSecond",
																					ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.InitOnly | ContentObjectPropertyAccess.Virtual | ContentObjectPropertyAccess.Inspecable,
																					0.25,
																					Strings.SolidColorFadeEffect_PropertyCyclesPerSecond			);
			
			Class1D					= CreateClass(	"SolidColorFade1DEffect",
													"Solid color fader",
													Strings.SolidColorFadeEffect_ClassDescription,
													ColorEffectContentClasses.RenderEffect1D						);
			
			Class2D					= CreateClass(	"SolidColorFade2DEffect",
													"Solid color fader",
													Strings.SolidColorFadeEffect_ClassDescription,
													ColorEffectContentClasses.RenderEffect2D						);
			
			Class3D					= CreateClass(	"SolidColorFade3DEffect",
													"Solid color fader",
													Strings.SolidColorFadeEffect_ClassDescription,
													ColorEffectContentClasses.RenderEffect3D						);
			
			Type1D					= CreateType( 	"SolidColorFade1DEffect",
													"Solid color fader",
													Class1D															);
			
			Type2D					= CreateType( 	"SolidColorFade2DEffect",
													"Solid color fader",
													Class2D															);
			
			Type3D					= CreateType( 	"SolidColorFade3DEffect",
													"Solid color fader",
													Class3D															);
		}

		/// <summary>
		/// Called once per dimension, so AddAttributes runs three times on the same two descriptor
		/// objects. Only the base class and the name, title and description strings vary between
		/// calls.
		/// </summary>
		private static ContentClass CreateClass(	string name,
													string title,
													string description,
													ContentClass baseClass											)
		{
			return
				new ContentClass(	name,
									title,
									description,
									baseClass,
									new ContentObjectPropertyDescriptor[]
									{
										PropertyColors.AddAttributes
										(
											new ContentObjectPropertyInspectableAttribute()
										),

										PropertyCyclesPerSecond.AddAttributes
										(
											new ContentObjectPropertyInspectableAttribute				(),
											new ContentObjectPropertyValueRangeAttribute				(	0.0,		60.0	)
										)
									},
									(IEnumerable< ContentObjectMethodDescriptor >) null		);
		}

		/// <summary>
		/// Passes its arguments straight to the ContentObjectType constructor.
		/// </summary>
		private static ContentObjectType CreateType(	string name,
														string title,
														ContentClass contentClass				)
		{
			return new ContentObjectType( name, title, contentClass );
		}

		#endregion
	}
}
