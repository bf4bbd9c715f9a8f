using Torverex.Content.Model.Attributes;
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    #region ShortPropertyType class

    /// <summary>
    /// Defines a <see cref="PropertyType{T}"/> for <see cref="short"/> values.
    /// </summary>
    internal sealed class ShortPropertyType : ValueTypePropertyType<short>
    {
        #region ShortPropertyType Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        private ShortPropertyType() : base(Resources.ShortPropertyType.Name, ShortSerializer.Instance)
        {
        }
        #endregion
        #region ShortPropertyType Properties

        /// <summary>
        /// Singleton <see cref="ShortPropertyType"/> instance.
        /// </summary>
        public static readonly ShortPropertyType Type = new ShortPropertyType();
        #endregion
        #region ShortPropertyType Methods

        /// <summary>
        /// Creates a new design-time instance of a property. This method may be overridden by derived classes.
        /// </summary>
        /// <param name="owner">The content object that is the owner of the property.</param>
        /// <param name="description">
        /// The description of the property to be created.
        /// </param>
        /// <returns>
        /// The design-time instance of the property.
        /// </returns>
        protected override DesignTimeProperty<short> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<short, short> description)
        {
            // Each design-time property is a new ShortDesignTimeProperty seeded with the
            // descriptor's initial value, so instances never share state.
            return new ShortDesignTimeProperty(owner, description);
        }

        /// <summary>
        /// Creates a new runtime instance of a property. This method may be overridden by derived classes.
        /// </summary>
        /// <param name="owner">The content object that is the owner of the property.</param>
        /// <param name="description">
        /// The description of the property to be created.
        /// </param>
        /// <returns>
        /// The runtime instance of the property.
        /// </returns>
        protected override RuntimeProperty<short> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<short, short> description)
        {
            // Runtime instances are created separately from design-time ones and also start from
            // the descriptor's initial value, not from any design-time value.
            return new ShortRuntimeProperty(owner, description);
        }
        #endregion
    }
    #endregion
}
