namespace Torverex.Content.Model
{
    #region ShortRuntimeProperty Class

    /// <summary>
    /// Represents a run-time property whose values are represented by <see cref="short"/>.
    /// </summary>
    internal sealed class ShortRuntimeProperty : RuntimeProperty<short>
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">The <see cref="RuntimeContentObject"/> to which this property belongs.</param>
        /// <param name="description">The <see cref="ContentObjectPropertyDescriptor{T}"/> that describes this property.</param>
        public ShortRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<short, short> description) : base(owner, description, description.InitialValue)
        {
        }
        #endregion
    }
    #endregion
}
