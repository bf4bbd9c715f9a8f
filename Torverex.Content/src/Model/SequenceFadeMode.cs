namespace Torverex.Content.Model
{
	/// <summary>
	/// DoNothing is value 0, so an unset sequence fade does not fade.
	/// </summary>
	public enum SequenceFadeMode
	{
	    /// <summary>
        /// The fade does not execute a fade in, fade out or cross fade. Use this mode, if you don't want to
        /// fade at all.
        /// </summary>
		DoNothing,

        /// <summary>
        /// Cross Fading - Blends the current from with the next Sequence. Use this mode, need a transition between the
        /// Sequence.
        /// </summary>
		CrossFade,

        /// <summary>
        /// Use this mode, if you want the current frame fades out properly.
        /// </summary>
		FadeFromLastFrame,

        /// <summary>
        /// The current frame will be shown without fade out.
        /// </summary>
		HoldLastFrame
	}
}
