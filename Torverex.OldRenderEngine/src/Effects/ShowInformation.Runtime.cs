/*
 * Declares the content model for show-wide information: property descriptors, the ContentClass
 * that registers them, and a ContentObjectType built from that class. All members are static
 * readonly and are set once in the static constructor, which runs before any of them is first
 * read. The descriptors are created before Class because the class's descriptor array refers to
 * them.
 */
using System;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects
{
	public static class ShowInformation
	{
		/// <summary>
		/// Registers the seven descriptors declared below, in the order of its array.
		/// </summary>
		public static readonly ContentClass Class;
		/// <summary>
		/// Takes its display name and identifier from Class.
		/// </summary>
		public static readonly ContentObjectType Type;
		public static readonly FloatPropertyDescriptor PropertyOpacity;
		public static readonly TimePropertyDescriptor PropertyDefaultFadeTime;
		public static readonly TimePropertyDescriptor PropertyDefaultMediaFadeTime;
		public static readonly DateTimePropertyDescriptor PropertyDateTime;
		public static readonly DateTimePropertyDescriptor PropertyStartUpTime;
		/// <summary>
		/// Holds references to objects of Runtime.PostRenderStepsProperty.Type and starts as an
		/// empty collection.
		/// </summary>
		public static readonly ObjectRefCollectionPropertyDescriptor PropertyPostRenderSteps;
		/// <summary>
		/// Defaults to true, so the preview follows each property change unless this is switched
		/// off.
		/// </summary>
		public static readonly BoolPropertyDescriptor PropertyIsLivePreviewEnabled;
		/// <summary>
		/// Opacity, fade times and the post-render step list are registered on one ShowInformation
		/// class; Type is built last because it reads Class.
		/// </summary>
		static ShowInformation()
		{
			// Default opacity is 99 on a 0 to 100 scale, as the range attribute below enforces.
			PropertyOpacity = new FloatPropertyDescriptor("Opacity", "Opacity", ContentObjectPropertyAccess.DesignTimeRuntimeReadable, 99f, "The opacity of the rendered effect.", null);
			// Both default fade times are 2000000 in the time unit used by TimePropertyDescriptor.
			PropertyDefaultFadeTime = new TimePropertyDescriptor("Default Fade Time", "Default Fade Time", ContentObjectPropertyAccess.DesignTimeOnly, 2000000L, "The default duration of a fade from this render effect to another render effect if no other default fade time is specified.", null);
			PropertyDefaultMediaFadeTime = new TimePropertyDescriptor("Default Media Fadeout Time", "Default Media Fadeout Time", ContentObjectPropertyAccess.DesignTimeOnly, 2000000L, "The default duration of a media fadeout from the media to this render effect if no other default media fade time is specified.", null);
			// Both date defaults take DateTime.Now once, when the static constructor runs, not per
			// show.
			PropertyDateTime = new DateTimePropertyDescriptor("DateTime", "DateTime", ContentObjectPropertyAccess.RuntimeOnly, DateTime.Now, "Output the current Date and Time in long string date and time format according to culture.", null);
			PropertyStartUpTime = new DateTimePropertyDescriptor("StartupDateTime", "StartupDateTime", ContentObjectPropertyAccess.RuntimeOnly, DateTime.Now, "Output the starting Date and Time of the show in long string date and time format according to culture.", null);
			// Reading Runtime.PostRenderStepsProperty.Type here triggers that type's static
			// initialization if it has not yet run.
			PropertyPostRenderSteps = new ObjectRefCollectionPropertyDescriptor("Post Render Steps", "PostRenderSteps", ContentObjectPropertyAccess.DesignTimeRuntimeReadable, Runtime.PostRenderStepsProperty.Type, new CollectionPropertyValue<DesignTimeContentObject>(), null, null);
			PropertyIsLivePreviewEnabled = new BoolPropertyDescriptor("IsLivePreviewEnabled", "IsLivePreviewEnabled", ContentObjectPropertyAccess.DesignTimeRuntimeReadable, true, "If <true>, render preview is updated on a change of a property value. Otherwise, an update is performed on explicitely calling the UpdateDesignTimeObject(...) method.", null);
			// The array holds whatever AddAttributes returns. Only opacity, DateTime and
			// StartupDateTime are marked published, and only opacity gets a value range.
			Class = new ContentClass("ShowInformation", "ShowInformation", ContentModelClassDescriptions.ShowInformation,
				new ContentObjectPropertyDescriptor[]
				{
					PropertyOpacity.AddAttributes(new ContentObjectPropertyPublishedAttribute(), new ContentObjectPropertyValueRangeAttribute(0f, 100f)),
					PropertyDefaultFadeTime, PropertyDefaultMediaFadeTime,
					PropertyDateTime.AddAttributes(new ContentObjectPropertyPublishedAttribute()),
					PropertyStartUpTime.AddAttributes(new ContentObjectPropertyPublishedAttribute()),
					PropertyPostRenderSteps, PropertyIsLivePreviewEnabled
				}, null);

			// Reuses the class's display name and identifier, so the type and the class share the
			// same name.
			Type = new ContentObjectType(Class.DisplayName, Class.Identifier, Class);
		}
	}
}
