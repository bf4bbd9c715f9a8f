namespace Torverex.Content.AbstractionLayer
{
    /// <summary>
    /// Stand-in for hidden strings of this namespace: the original text is not available, so each
    /// key gives a placeholder made from the key itself.
    /// </summary>
    internal static class Resources
    {
        public static string KS_PG63C => "KS_PG63C";

        public static string ArgumentExceptionWrongEffectType => Properties.Resources.ArgumentExceptionWrongEffectType;

        public static string ArgumentExceptionUnknownEffectId => Properties.Resources.ArgumentExceptionUnknownEffectId;

        public static string ArgumentExceptionUnknownMediaId => Properties.Resources.ArgumentExceptionUnknownMediaId;

        public static string ArgumentExceptionWrongMediaType => Properties.Resources.ArgumentExceptionWrongMediaType;

        public static string InvalidOperationFailedToCloneEffect => Properties.Resources.InvalidOperationFailedToCloneEffect;
    }
}
