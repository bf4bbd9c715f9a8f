namespace Torverex.Dali
{
    using Torverex.Dali.Annotations;


    /// <summary>
    /// Encapsulates a "general sensor" type of DALI instance.
    /// </summary>
    /// <seealso cref="Torverex.Dali.DaliInstance" />
    internal sealed class GeneralSensorInstance : DaliInstance
    {
        #region · Ctors ·

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralSensorInstance"/> class.
        /// </summary>
        /// <param name="instanceIndex">Index of the hosting instance.</param>
        /// <param name="parentDevice">The parent device of this instance.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the <paramref name="parentDevice"/> parameter is null.</exception>
        public GeneralSensorInstance(byte instanceIndex, [NotNull] DaliDevice parentDevice)
            : base(instanceIndex, 0, parentDevice)
        {
        }

        #endregion
    }
}
