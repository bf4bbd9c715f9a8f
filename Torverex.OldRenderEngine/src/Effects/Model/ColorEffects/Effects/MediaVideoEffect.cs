/*
 * Describes the media video effect to the content model with three property descriptors for the
 * video, the repeat flag and the frame rate. A content class lists them in that order under
 * RenderEffect2D and the Image category, and a content object type wraps the class. The static
 * constructor must keep this order, because the class reads the descriptors and the type reads the
 * class. A static field read before it is assigned is still null.
 */
using System.Collections.Generic;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
	public static class MediaVideoEffect
	{
		#region Instance fields

		public static readonly ContentClass Class;
		public static readonly ContentObjectType Type;

		public static readonly MediaVideoPropertyDescriptor PropertyVideo;
		public static readonly BoolPropertyDescriptor PropertyRepeat;
		public static readonly DoublePropertyDescriptor PropertyFps;

		#endregion

		#region Constructor

		static MediaVideoEffect()
		{
			// The video has no default and starts as null.
			PropertyVideo	= new MediaVideoPropertyDescriptor(	"Video",
																ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.InitOnly | ContentObjectPropertyAccess.Virtual | ContentObjectPropertyAccess.Inspecable,
																(MediaLibraryVideoItem) null,
																Strings.MediaVideoEffect_PropertyVideoDescription									);

			// Repeat starts switched on.
			PropertyRepeat	= new BoolPropertyDescriptor(		"Repeat",
																ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.InitOnly | ContentObjectPropertyAccess.Virtual | ContentObjectPropertyAccess.Inspecable,
																true,
																Strings.MediaVideoEffect_PropertyRepeatDescription									);

			// Fps defaults to 25, but its description text comes from the resource key named
			// PropertyTickSpeedDescription, not from a key named after Fps.
			PropertyFps		= new DoublePropertyDescriptor(		"Fps",
																ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.InitOnly | ContentObjectPropertyAccess.Virtual | ContentObjectPropertyAccess.Inspecable,
																25,
																Strings.MediaVideoEffect_PropertyTickSpeedDescription								);

			// Each descriptor gets an inspectable attribute here, in addition to the Inspecable
			// access flag it already carries.
			Class			= new ContentClass(	"MediaVideo",
												"Media video",
												Strings.MediaVideoEffect_ClassDescription,
												ColorEffectContentClasses.RenderEffect2D,
												Strings.Category_Image,
												new ContentObjectPropertyDescriptor[]
												{
													PropertyVideo.AddAttributes
													(
														new ContentObjectPropertyInspectableAttribute()
													),
													PropertyRepeat.AddAttributes
													(
														new ContentObjectPropertyInspectableAttribute()
													),
													PropertyFps.AddAttributes
													(
														new ContentObjectPropertyInspectableAttribute()
													)
												},
												(IEnumerable<ContentObjectMethodDescriptor>) null								);
			
			Type			= new ContentObjectType(	"MediaVideo",	
														"Media video",	
														Class											);
		}

		#endregion
	}
}
