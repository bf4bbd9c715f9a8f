using System;
using Torverex.Base.Data.Arrangement;
using Torverex.Content.Model;


namespace Torverex.OldRenderEngine.Effects.Model.Scenes
{
    /// <summary>Contains definition data for the content class <see cref="ContentScene{TValueType}"/>.</summary>
    public static class ContentScene
    {
        /// <summary>Name of the values propery.</summary>
        public static string PropertyNameValues = "Values";

        /// <summary>The descriptor of the function-positions-property of this class.</summary>
        public static readonly Vector3DCollectionPropertyDescriptor PropertyFunctionPositions =
            new Vector3DCollectionPropertyDescriptor(
                "FunctionPositions", "FunctionPositions", ContentObjectPropertyAccess.All, null,
                "Function positions", null);

        /// <summary>The descriptor of the function-sizes-property of this class.</summary>
        public static readonly Size3DCollectionPropertyDescriptor PropertyFunctionSizes =
            new Size3DCollectionPropertyDescriptor(
                "FunctionSizes", "FunctionSizes", ContentObjectPropertyAccess.All, null,
                "Function sizes", null);


        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = new ContentClass(
            "ContentScene", "ContentScene", MetaInfo.Torverex.WordContent + " " + MetaInfo.Torverex.WordScene, null, null);


        /// <summary>Creates a class for a content scene.</summary>
        /// <typeparam name="TValueType">Type of the values.</typeparam>
        /// <param name="name">Name of the class.</param>
        /// <param name="identifier">Identifier of the class.</param>
        /// <param name="description">Description of the class.</param>
        /// <param name="valuesPropertyType">Value type of the values property.</param>
        /// <param name="valuesInitialValue">The initial value of the values property.</param>
        /// <returns>Returns the created class.</returns>
        public static ContentClass CreateClass<TValueType>(
            string name, 
            string identifier, 
            string description,
            CollectionPropertyType<TValueType> valuesPropertyType,
            CollectionPropertyValue<TValueType> valuesInitialValue)
        {
            // Each scene class gets its own Values descriptor typed by TValueType, while the
            // position and size descriptors are shared static instances reused by every scene
            // class.
            return new ContentClass(
                name, identifier, description, Class,
                new ContentObjectPropertyDescriptor[]
                {
                    new CollectionPropertyDescriptor<TValueType>(
                        "Values", "Values",
                        valuesPropertyType, ContentObjectPropertyAccess.All, valuesInitialValue,
                        "Values", null),
                    PropertyFunctionPositions,
                    PropertyFunctionSizes,
                },
                null);
        }

        /// <summary>Creates a content object type.</summary>
        /// <param name="name">The name of the type.</param>
        /// <param name="identifier">The identifier of the type.</param>
        /// <param name="contentClass">Class of this type.</param>
        /// <returns>Returns the created type.</returns>
        /// <exception cref="ArgumentException"><paramref name="contentClass"/> is not the <see cref="Class"/>
        /// or inherited from it.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="name"/>, <paramref name="identifier"/> or
        /// <paramref name="contentClass"/> is <c>null</c>.</exception>
        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // Only classes derived from Class pass; a null contentClass fails on this call itself.
            if (!contentClass.IsKindOf(Class))
            {
                throw new ArgumentException("The class does not inherit from this class.", "contentClass");
            }
            // The new type exposes the properties of the derived class, including Values and the
            // function positions and sizes.
            return new ContentObjectType(name, identifier, contentClass);
        }
    }
}
