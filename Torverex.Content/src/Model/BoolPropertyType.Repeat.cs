/*
 * Defines the property type for boolean content-object values. It registers with the base under
 * the name "Bool" with the shared BoolSerializer. When the model asks for a property, it builds a
 * DesignTimeBoolProperty or a RuntimeBoolProperty bound to the given owner and descriptor.
 */
using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Describes a boolean property of a content object.
    /// </summary>
    public sealed class BoolPropertyType
        : ValueTypePropertyType<bool>
    {
        /// <summary>
        /// The private constructor stops outside code from creating instances, so every caller
        /// shares Instance.
        /// </summary>
        private BoolPropertyType()
            : base("Bool", BoolSerializer.Instance)
        {
        }

        #region Instance

        /// <summary>
        /// Provides the singleton instance of the BoolPropertyType class.
        /// </summary>
        public static readonly BoolPropertyType Instance = new();

        #endregion
        #region ValueTypePropertyType<bool> members

        /// <summary>
        /// Each call returns a new property object for the given owner.
        /// </summary>
        protected override DesignTimeProperty<bool> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<bool, bool> description)
        {
            return new DesignTimeBoolProperty(owner, description);
        }

        protected override RuntimeProperty<bool> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<bool, bool> description)
        {
            return new RuntimeBoolProperty(owner, description);
        }

        #endregion
    }
}
