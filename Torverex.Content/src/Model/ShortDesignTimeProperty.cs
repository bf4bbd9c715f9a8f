namespace Torverex.Content.Model
{
    #region ShortDesignTimeProperty class

    /// <summary>
    /// Implements a design-time property whose values are represented by <see cref="short"/>.
    /// </summary>
    /// <seealso cref="ValueTypePropertyType{T}">Links to corresponding class</seealso>
    /// <seealso cref="ValueTypePropertyDescriptor{T}">Links to corresponding class</seealso>
    internal sealed class ShortDesignTimeProperty : DesignTimeProperty<short>
    {
        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">The <see cref="DesignTimeContentObject"/> to which this property belongs.</param>
        /// <param name="description">The <see cref="ContentObjectPropertyDescriptor{T}"/> that describes this property.</param>
        internal ShortDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<short, short> description) : base(owner, description, description.InitialValue)
        {
        }
        #endregion
    }
    #endregion
}
