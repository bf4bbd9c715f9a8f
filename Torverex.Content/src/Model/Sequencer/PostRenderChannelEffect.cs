namespace Torverex.Content.Model.Sequencer;

/// <summary>
/// Descriptor for a post-render channel effect.
/// </summary>
internal static class PostRenderChannelEffect
{
	/// <summary>
	/// Singleton that contains the descriptor for this content object class.
	/// </summary>
	public static readonly ContentClass Class = new ContentClass(
		"Post Render Channel Effect",
		"PostRenderChannelEffect",
		EffectClassDescriptions.PostRenderChannelEffect,
		Effect.Class);
}
