namespace Torverex.Dali
{
    /// <summary>
    /// Adresstypen.
    /// </summary>
    public enum DaliAddressType
    {
        /// <summary>
        /// Nicht adressiert.
        /// </summary>
        Unaddressed,
        /// <summary>
        /// Einzeladresse.
        /// </summary>
        Single,
        /// <summary>
        /// Gruppenadresse.
        /// </summary>
        Group,
        /// <summary>
        /// Broadcast Adresse.
        /// </summary>
        Broadcast
    }
}
