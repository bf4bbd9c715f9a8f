namespace SympholightCore.ObfuscationTest
    {
    /// <summary>
    ///     Test class for obfuscation tools.
    /// </summary>
    public class ObfuscatedField
        {
        /// <summary>
        /// Only member of this class; it is private and holds no initializer.
        /// </summary>
        private bool PrivateField;
        }
    }
