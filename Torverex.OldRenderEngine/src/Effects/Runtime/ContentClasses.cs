/*
 * Declares the shared content class for post-render effects and a PostRenderSteps collection
 * property type whose object references are typed to that class.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Runtime
{
	static class PostRenderEffectContent
	{
		public static readonly ContentClass Class = new ContentClass("Post Render Effect", "Post Render Effect", ContentModelClassDescriptions.PostRenderEffect, null, null);
	}
	static class PostRenderStepsProperty
	{
		public static readonly ObjectRefCollectionPropertyType Type = new ObjectRefCollectionPropertyType("PostRenderSteps", PostRenderEffectContent.Class);
	}
}
