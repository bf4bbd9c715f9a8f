using System;
using Torverex.Content.Model.Attributes;
using Torverex.Base.Data.Serialization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    #region Size2DPropertyType class

    /// <summary>
    /// Defines a <see cref="PropertyType{T}"/> for <see cref="Size2D"/> values.
    /// </summary>
    internal sealed class Size2DPropertyType : ValueTypePropertyType<Size2D>
    {
        #region Size2DPropertyType Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        private Size2DPropertyType() : base(Resources.Size2DPropertyType.Name, Size2DSerializer.Instance)
        {
        }
        #endregion
        #region Size2DPropertyType Properties

        /// <summary>
        /// Singleton <see cref="Size2DPropertyType"/> instance.
        /// </summary>
        public static readonly Size2DPropertyType Type = new Size2DPropertyType();
        #endregion
        #region Size2DPropertyType Methods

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
        protected override DesignTimeProperty<Size2D> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Size2D, Size2D> description)
        {
            // New design-time instance per owner, seeded from the descriptor's initial value.
            return new Size2DDesignTimeProperty(owner, description);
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
        protected override RuntimeProperty<Size2D> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Size2D, Size2D> description)
        {
            // Runtime instances start from the descriptor's initial value independently of
            // design-time state.
            return new Size2DRuntimeProperty(owner, description);
        }
        #endregion
    }
    #endregion
}
