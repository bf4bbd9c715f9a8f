/*
 * Declares the content class for post render effects and a property type that holds a collection
 * of references to objects of that class.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects
{
	internal static class PostRenderEffect
	{
		public static readonly ContentClass Class = new ContentClass(
			"Post Render Effect",
			"PostRenderEffect",
			ContentModelClassDescriptions.PostRenderEffect);
	}

	internal static class PostRenderStepsProperty
	{
		public static readonly ObjectRefCollectionPropertyType Type = new ObjectRefCollectionPropertyType("Post Render Steps", PostRenderEffect.Class);
	}
}
