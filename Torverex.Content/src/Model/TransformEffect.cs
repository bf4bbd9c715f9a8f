namespace Torverex.Content.Model
{
	/// <summary>
	/// Defines a transform effect content class that specifies a transformation of a content object.
	/// </summary>
	public static class TransformEffect
	{
		/// <summary>
		/// A reference on the content class describing a transform effect.
		/// </summary>
		public static readonly ContentClass Class = new ContentClass(Resources.TransformEffectClassDisplayName, Resources.TransformEffectClassIdentifier, Resources.TransformEffectClassDescription);
	}
}
