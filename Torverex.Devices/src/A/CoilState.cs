namespace A
{
    /// <summary>
    /// State of one coil in a read coils reply.
    /// </summary>
    internal enum CoilState
    {
        /// <summary>Off.</summary>
        H = 0,

        /// <summary>On.</summary>
        E = 1
    }
}
