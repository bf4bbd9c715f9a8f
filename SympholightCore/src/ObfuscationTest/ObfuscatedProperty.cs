namespace SympholightCore.ObfuscationTest
    {
    /// <summary>
    ///     Test class for obfuscation tools.
    /// </summary>
    public class ObfuscatedProperty
        {
        /// <summary>
        /// Private auto-property; its value defaults to false and it has no other logic.
        /// </summary>
        private bool PrivateProperty { get; set; }
        }
    }
