/*
 * Exposes ProPhotoColorCollectionPropertyType.Instance as the shared type for ProPhotoColor
 * collection properties.
 */
using System;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	internal static class ProPhotoColorCollectionProperty
	{
		#region ProPhotoColorCollectionProperty-Static constructor
		public static readonly CollectionPropertyType<ProPhotoColor> Type = ProPhotoColorCollectionPropertyType.Instance;
		#endregion
	}
}
