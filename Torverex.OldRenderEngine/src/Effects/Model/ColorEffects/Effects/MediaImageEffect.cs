/*
 * Describes the media image effect to the content model with one image property, a content class
 * built from it under RenderEffect2D and the Image category, and a content object type that wraps
 * that class. The static constructor assigns these in dependency order. The descriptor comes first
 * because the class reads it, and the class comes before the type because the type reads it.
 * Reordering would pass a static field that is still null.
 */
using System.Collections.Generic;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects.Effects
{
	public static class MediaImageEffect
	{
		#region Instance fields

		public static readonly ContentClass Class;
		public static readonly ContentObjectType Type;

		public static readonly MediaImagePropertyDescriptor PropertyImage;

		#endregion

		#region Constructor

		static MediaImageEffect()
		{
			// The image has no default and starts as null until one is set.
			PropertyImage	= new MediaImagePropertyDescriptor(	"Image",
																ContentObjectPropertyAccess.Public | ContentObjectPropertyAccess.InitOnly | ContentObjectPropertyAccess.Virtual | ContentObjectPropertyAccess.Inspecable,
																(MediaLibraryImageItem) null,
																Strings.MediaImageEffect_PropertyImageDescription									);

			Class			= new ContentClass(	"MediaImage",
												"Media image",
												Strings.MediaImageEffect_ClassDescription,
												ColorEffectContentClasses.RenderEffect2D,
												Strings.Category_Image,
												new ContentObjectPropertyDescriptor[]
												{
													PropertyImage.AddAttributes
													(
														new ContentObjectPropertyInspectableAttribute()
													)
												},
												(IEnumerable<ContentObjectMethodDescriptor>) null												);
			
			Type			= new ContentObjectType(	"MediaImage",
														"Media image",
														Class															);
		}

		#endregion
	}
}
