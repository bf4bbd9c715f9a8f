namespace Torverex.Content.Model
{
    #region Size3DRuntimeProperty Class

    /// <summary>
    /// Represents a run-time property whose values are represented by <see cref="Scripting.Compatibility.Size3D"/>.
    /// </summary>
    internal sealed class Size3DRuntimeProperty : RuntimeProperty<Scripting.Compatibility.Size3D>
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">The <see cref="RuntimeContentObject"/> to which this property belongs.</param>
        /// <param name="description">The <see cref="ContentObjectPropertyDescriptor{T}"/> that describes this property.</param>
        public Size3DRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Scripting.Compatibility.Size3D, Scripting.Compatibility.Size3D> description) : base(owner, description, description.InitialValue)
        {
        }
        #endregion
    }
    #endregion
}
