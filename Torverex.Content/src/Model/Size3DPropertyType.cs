using System;
using Torverex.Content.Model.Attributes;
using Torverex.Base.Data.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    #region Size3DPropertyType class

    /// <summary>
    /// Defines a <see cref="PropertyType{T}"/> for <see cref="Size3D"/> values.
    /// </summary>
    internal sealed class Size3DPropertyType : ValueTypePropertyType<Size3D>
    {
        #region Size3DPropertyType Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        private Size3DPropertyType() : base(Resources.Size3DPropertyType.Name, Size3DSerializer.Instance)
        {
        }
        #endregion
        #region Size3DPropertyType Properties

        /// <summary>
        /// Singleton <see cref="Size3DPropertyType"/> instance.
        /// </summary>
        public static readonly Size3DPropertyType Type = new Size3DPropertyType();
        #endregion
        #region Size3DPropertyType Methods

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
        protected override DesignTimeProperty<Size3D> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Size3D, Size3D> description)
        {
            // New design-time instance per owner, seeded from the descriptor's initial value.
            return new Size3DDesignTimeProperty(owner, description);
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
        protected override RuntimeProperty<Size3D> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Size3D, Size3D> description)
        {
            // Runtime instances start from the descriptor's initial value, not from design-time
            // state.
            return new Size3DRuntimeProperty(owner, description);
        }
        #endregion
    }
    #endregion
}
