namespace A
{
    /// <summary>
    /// Stand-in for the hidden-string holder QBY: returns a placeholder made from the key, never
    /// the hidden text (no decoder is written).
    /// </summary>
    internal static class QBY
    {
        internal static string K(int key)
        {
            return "QBY_" + key;
        }
    }

    /// <summary>
    /// Stand-in for the hidden-string holder XIA: returns a placeholder made from the key, never
    /// the hidden text (no decoder is written).
    /// </summary>
    internal static class XIA
    {
        internal static string H(int key)
        {
            return "XIA_" + key;
        }
    }

    /// <summary>
    /// Stand-in for the hidden-string holder CRP: returns a placeholder made from the key, never
    /// the hidden text (no decoder is written).
    /// </summary>
    internal static class CRP
    {
        internal static string P(int key)
        {
            return "CRP_" + key;
        }
    }
}
