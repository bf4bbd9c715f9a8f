using System;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Fills an object-reference property of a new design-time object with a new object of the
    /// given type, created in the same design-time content.
    /// </summary>
    public sealed class DesignTimeContentObjectPropertyInitializer : IPropertyInitializer
    {
        private readonly ContentObjectType type;

        /// <summary>
        /// Creates the initializer.
        /// </summary>
        /// <param name="type">The type of the object that every initialized property refers to.</param>
        public DesignTimeContentObjectPropertyInitializer(ContentObjectType type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            this.type = type;
        }

        /// <summary>
        /// Creates the object and sets it as the property's value; the reference that creation
        /// adds is the one the property holds.
        /// </summary>
        public void Initialize(DesignTimeProperty property)
        {
            DesignTimeContent content = property.OwnerObject.Owner;
            property.Value = content.CreateObject(type);
        }
    }
}
