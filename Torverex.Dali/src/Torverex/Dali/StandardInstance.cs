namespace Torverex.Dali
{
    using Torverex.Dali.Annotations;


    /// <summary>
    /// Encapsulates a standard DALI instance, having no special properties.
    /// </summary>
    /// <seealso cref="Torverex.Dali.DaliInstance" />
    internal sealed class StandardInstance : DaliInstance
    {
        #region · Ctors ·

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardInstance" /> class.
        /// </summary>
        /// <param name="instanceIndex">Index of the hosting instance.</param>
        /// <param name="instanceType">Type of the instance.</param>
        /// <param name="parentDevice">The parent device of this instance.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="parentDevice"/> parameter is null.</exception>
        public StandardInstance(byte instanceIndex, byte instanceType, [NotNull] DaliDevice parentDevice)
            : base(instanceIndex, instanceType, parentDevice)
        {
        }

        #endregion
    }
}
