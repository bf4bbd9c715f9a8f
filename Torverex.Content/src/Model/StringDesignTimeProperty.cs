using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    #region StringDesignTimeProperty class

    /// <summary>
    /// Implements a design-time property whose values are represented by strings.
    /// </summary>
    /// <seealso cref="ValueTypePropertyType{T}">Links to corresponding class</seealso>
    /// <seealso cref="ValueTypePropertyDescriptor{T}">Links to corresponding class</seealso>
    internal sealed class StringDesignTimeProperty : DesignTimeProperty<string>
    {
        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">The <see cref="DesignTimeContentObject"/> to which this property belongs.</param>
        /// <param name="description">The <see cref="ContentObjectPropertyDescriptor{T}"/> that describes this property.</param>
        internal StringDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<string, string> description) : base(owner, description, description.InitialValue)
        {
        }
        #endregion
        #region Methods

        /// <summary>
        /// Returns a <see cref="string"/> that represents this object.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents this object.
        /// </returns>
        public override string ToString()
        {
            // The description object is formatted through its own ToString, and a null value
            // prints as empty after "Value = ".
            return string.Format("Name = {0}; Value = {1}", this.Description, this.Value);
        }
        #endregion
    }
    #endregion
}
