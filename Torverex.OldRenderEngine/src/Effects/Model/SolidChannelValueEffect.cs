using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model
{
    /// <summary>Contains definition data for the content class <see cref="IEffect"/>.</summary>
    public static class SolidChannelValueEffect
    {
        /// <summary>Name of the solid value property of the <see cref="Class"/>.</summary>
        public static readonly string PropertyNameValue = "Value";


        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = new ContentClass(
            "SolidChannelValueEffect", "Effects.Model.SolidChannelValueEffect", MetaInfo.Torverex.WordValue,
            null, null);


        /// <summary>Creates a class for an intensity effect.</summary>
        /// <typeparam name="TValueType">Type of the intensity.</typeparam>
        /// <param name="name">Name of the intensity class.</param>
        /// <param name="identifier">Identifier of the intensity class.</param>
        /// <param name="description">Description of the intensity class.</param>
        /// <param name="valuePropertyType">Data type of the intensity property.</param>
        /// <param name="initialValue">Initial value of the intensity property.</param>
        /// <returns>Returns the created class.</returns>
        public static ContentClass CreateClass<TValueType>(
            string name,
            string identifier,
            string description,
            ValueTypePropertyType<TValueType> valuePropertyType,
            TValueType initialValue)
        {
            // Without a separate base class the created class derives from Class only; the Value
            // property is both inspectable and published, and starts at initialValue.
            return new ContentClass(
                name, identifier, description, Class, new ContentObjectPropertyDescriptor[]
                {
                    new ValueTypePropertyDescriptor<TValueType>(
                        PropertyNameValue, valuePropertyType, initialValue, ContentObjectPropertyAccess.All,
                        MetaInfo.Torverex.WordValue, null)
                        .AddAttributes(
                            new ContentObjectPropertyInspectableAttribute(),
                            new ContentObjectPropertyPublishedAttribute())
                },
                null);
        }

        /// <summary>Creates a class for an intensity effect.</summary>
        /// <typeparam name="TValueType">Type of the intensity.</typeparam>
        /// <param name="name">Name of the intensity class.</param>
        /// <param name="identifier">Identifier of the intensity class.</param>
        /// <param name="description">Description of the intensity class.</param>
        /// <param name="baseClass">Base class of the intensity class.</param>
        /// <param name="valuePropertyType">Data type of the intensity property.</param>
        /// <param name="initialValue">Initial value of the intensity property.</param>
        /// <returns>Returns the created class.</returns>
        public static ContentClass CreateClass<TValueType>(
            string name,
            string identifier,
            string description,
            ContentClass baseClass,
            ValueTypePropertyType<TValueType> valuePropertyType,
            TValueType initialValue)
        {
            // Same Value property as the overload without baseClass, but the class also derives
            // from baseClass, so the two inheritance lines must not both declare a property named
            // Value.
            return new ContentClass(
                name, identifier, description, Class, baseClass,
                new ContentObjectPropertyDescriptor[]
                {
                    new ValueTypePropertyDescriptor<TValueType>(
                        PropertyNameValue, valuePropertyType, initialValue, ContentObjectPropertyAccess.All,
                        MetaInfo.Torverex.WordValue, null)
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyPublishedAttribute())
                },
                null);
        }

        /// <summary>Creates a content object type.</summary>
        /// <param name="name">The name of the type.</param>
        /// <param name="identifier">The identifier of the type.</param>
        /// <param name="contentClass">Class of this type.</param>
        /// <returns>Returns the created type.</returns>
        /// <exception cref="ArgumentException"><paramref name="contentClass"/> is not the <see cref="Class"/> or
        /// inherited from it.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="name"/>, <paramref name="identifier"/> or
        /// <paramref name="contentClass"/> is <c>null</c>.</exception>
        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // A null contentClass fails on this call rather than with ArgumentNullException; any
            // class derived from Class, however deep, is accepted.
            if (!contentClass.IsKindOf(Class))
            {
                throw new ArgumentException("The class does not inherit from this class.", "contentClass");
            }
            // The type takes the class as given, so its properties are those of the derived class,
            // not only Value.
            return new ContentObjectType(name, identifier, contentClass);
        }
    }
}
