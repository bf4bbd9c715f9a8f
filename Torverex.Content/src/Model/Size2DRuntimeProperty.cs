namespace Torverex.Content.Model
{
    #region Size2DRuntimeProperty Class

    /// <summary>
    /// Represents a run-time property whose values are represented by <see cref="Scripting.Compatibility.Size2D"/>.
    /// </summary>
    internal sealed class Size2DRuntimeProperty : RuntimeProperty<Scripting.Compatibility.Size2D>
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">The <see cref="RuntimeContentObject"/> to which this property belongs.</param>
        /// <param name="description">The <see cref="ContentObjectPropertyDescriptor{T}"/> that describes this property.</param>
        public Size2DRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Scripting.Compatibility.Size2D, Scripting.Compatibility.Size2D> description) : base(owner, description, description.InitialValue)
        {
        }
        #endregion
    }
    #endregion
}
