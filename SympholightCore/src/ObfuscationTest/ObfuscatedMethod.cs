namespace SympholightCore.ObfuscationTest
    {
    /// <summary>
    ///     Test class for obfuscation tools.
    /// </summary>
    public class ObfuscatedMethod
        {
        /// <summary>
        /// Private method with an empty body; calling it has no effect.
        /// </summary>
        private void PrivateMethod()
            {
            }
        }
    }
