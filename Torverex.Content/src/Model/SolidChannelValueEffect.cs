using System;

using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Provides static methods concerned with solid channel value effect configuration content objects.
    /// </summary>
    public static class SolidChannelValueEffect
    {
        #region Members

        /// <summary>
        /// The name of the value property.
        /// </summary>
        public static readonly string PropertyNameValue = Resources.SolidChannelValueEffect.VValuePropertyName;

        /// <summary>
        /// The class of solid value content objects.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(Resources.SolidChannelValueEffect.ClassName, Resources.SolidChannelValueEffect.ClassIdentifier, Resources.SolidChannelValueEffect.ClassDescription);
        #endregion
        #region Methods

        /// <summary>
        /// Creates a <see cref="ContentClass"/> instance with the given parameters.
        /// </summary>
        /// <typeparam name="TValueType">The type of value represented by the effect configuration.</typeparam>
        /// <param name="name">The property name to assign to the ContentClass instance.</param>
        /// <param name="identifier">The property identifier to assign to the ContentClass instance.</param>
        /// <param name="description">The description to assign to the ContentClass instance. May be <c>null</c>.</param>
        /// <param name="valuePropertyType">The PropertyType instance to use for the property that represents the value.</param>
        /// <param name="initialValue">The initial value of the property that represents the value.</param>
        /// <returns>The created content class.</returns>
        public static ContentClass CreateClass<TValueType>(string name, string identifier, string description, ValueTypePropertyType<TValueType> valuePropertyType, TValueType initialValue)
        {
            // Create a property that represents the value of the effect configuration.
            var propertyValue = new ValueTypePropertyDescriptor<TValueType>(PropertyNameValue, valuePropertyType, initialValue, ContentObjectPropertyAccess.FullAccess, Resources.SolidChannelValueEffect.VValuePropertyDisplayName)
                .AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyPublishedAttribute());

            // Every created class derives from Class, which lets CreateType accept it; the single
            // value property is named PropertyNameValue, inspectable and published.
            return new ContentClass(name, identifier, description, Class, new ContentObjectPropertyDescriptor[] { propertyValue });
        }

        /// <summary>
        /// Creates a <see cref="ContentClass"/> instance with the given parameters.
        /// </summary>
        /// <typeparam name="TValueType">The type of value represented by the effect configuration.</typeparam>
        /// <param name="name">The property name to assign to the ContentClass instance.</param>
        /// <param name="identifier">The property identifier to assign to the ContentClass instance.</param>
        /// <param name="description">The description to assign to the ContentClass instance. May be <c>null</c>.</param>
        /// <param name="baseClass">The class from which the returned instance should inherit.</param>
        /// <param name="valuePropertyType">The PropertyType instance to use for the property that represents the value.</param>
        /// <param name="initialValue">The initial value of the property that represents the value.</param>
        /// <returns>The created content class.</returns>
        public static ContentClass CreateClass<TValueType>(string name, string identifier, string description, ContentClass baseClass, ValueTypePropertyType<TValueType> valuePropertyType, TValueType initialValue)
        {
            // Create a property that represents the value of the effect configuration.
            var propertyValue = new ValueTypePropertyDescriptor<TValueType>(PropertyNameValue, valuePropertyType, initialValue, ContentObjectPropertyAccess.FullAccess, Resources.SolidChannelValueEffect.VValuePropertyDisplayName)
                .AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyPublishedAttribute());

            // Class and baseClass are both passed, so the result derives from Class as well as
            // from the caller's base class.
            return new ContentClass(name, identifier, description, Class, baseClass, new ContentObjectPropertyDescriptor[] { propertyValue });
        }

        /// <summary>
        /// Creates a <see cref="ContentObjectType"/> instance with the given parameters.
        /// </summary>
        /// <param name="name">The property name to assign to the ContentObjectType instance.</param>
        /// <param name="identifier">The property identifier to assign to the ContentObjectType instance.</param>
        /// <param name="contentClass">The content class from which the type should originate.</param>
        /// <returns>The created content object type.</returns>
        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // Only classes that derive from Class are accepted, which keeps types made here tied
            // to solid channel value effects.
            if (!contentClass.IsKindOf(Class))
            {
                // A class outside that hierarchy fails here before any type is built.
                throw new ArgumentException(Resources.SolidChannelValueEffect.ClassNameMustInheritFromClass, nameof(contentClass));
            }

            return new ContentObjectType(name, identifier, contentClass);
        }
        #endregion
    }
}
