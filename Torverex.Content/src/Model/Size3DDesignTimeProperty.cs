namespace Torverex.Content.Model
{
    #region Size3DDesignTimeProperty class

    /// <summary>
    /// Implements a design-time property whose values are represented by <see cref="Scripting.Compatibility.Size3D"/>.
    /// </summary>
    /// <seealso cref="ValueTypePropertyType{T}">Links to corresponding class</seealso>
    /// <seealso cref="ValueTypePropertyDescriptor{T}">Links to corresponding class</seealso>
    internal sealed class Size3DDesignTimeProperty : DesignTimeProperty<Scripting.Compatibility.Size3D>
    {
        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">The <see cref="DesignTimeContentObject"/> to which this property belongs.</param>
        /// <param name="description">The <see cref="ContentObjectPropertyDescriptor{T}"/> that describes this property.</param>
        internal Size3DDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Scripting.Compatibility.Size3D, Scripting.Compatibility.Size3D> description) : base(owner, description, description.InitialValue)
        {
        }
        #endregion
    }
    #endregion
}
