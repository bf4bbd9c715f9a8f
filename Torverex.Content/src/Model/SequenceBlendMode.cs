namespace Torverex.Content.Model
{
    /// <summary>
    /// Specifies how to deal with frame fading in case of a playing sequence.
    /// </summary>
    public enum SequenceBlendMode
    {
        /// <summary>
        /// 	<para>Normal blend mode, if a sequence is being faded. Use this mode, if the sequence does not use frame fading
        /// effects. If frame fading is used and the sequence is aborted during the fading, the result may be
        /// irregular. This value is the recommended default.</para>
        /// </summary>
        Normal,

        /// <summary>
        /// Suppresses a frame of a sequence from being faded in, while the sequence is being faded out.
        /// Use this mode, if the sequence uses special frame fading effects that need special treatment
        /// during the sequence fading. The sequence will fade out immediately at once, meaning that no
        /// former sequence can be involved in this procedure. This allows to combine the effects of the
        /// various frames of a sequence with the effects of the sequence fading.
        /// </summary>
        EffectBased
    }
}
