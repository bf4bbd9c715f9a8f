using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;


namespace Torverex.OldRenderEngine.Effects.Model.Scenes
{
    /// <summary>Contains definition data for the content classes
    /// <see cref="ContentScene{ProPhotoColor}"/>
    /// <see cref="ContentScene{HdrIntensity}"/> <see cref="ContentScene{RgbwColor}"/>.</summary>
    public static class ContentSceneTypes
    {
        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass ColorClass = Create<ProPhotoColor>(
            MetaInfo.Torverex.Color + "Scene", "Effects.Model.Scenes.ColorScene",
            "Color " + MetaInfo.Torverex.WordDescription,
            CollectionPropertyTypes.Colors);

        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType ColorType = Create(ColorClass);

        /// <summary>Reference type for the color type.</summary>
        public static readonly ObjectRefPropertyType ColorPropertyType = CreateReference(ColorClass);


        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass IntensityClass = Create<HdrIntensity>(
            MetaInfo.Torverex.Intensity + "Scene", "Effects.Model.Scenes.IntensityScene",
            MetaInfo.Torverex.Intensity + " " + MetaInfo.Torverex.WordDescription,
            CollectionPropertyTypes.Intensities);

        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType IntensityType = Create(IntensityClass);

        /// <summary>Reference type for the intensity type.</summary>
        public static readonly ObjectRefPropertyType IntensityPropertyType = CreateReference(IntensityClass);


        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass RgbwClass = Create<RgbwColor>(
            "RGBW" + MetaInfo.Torverex.WordScene, "Effects.Model.Scenes.RgbwScene",
            "RGBW " + MetaInfo.Torverex.WordDescription,
            CollectionPropertyTypes.Rgbws);

        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType RgbwType = Create(RgbwClass);

        /// <summary>Reference type for the RGBW type.</summary>
        public static readonly ObjectRefPropertyType RgbwPropertyType = CreateReference(RgbwClass);


        /// <summary>Creates a content class.</summary>
        /// <typeparam name="TValueType">Type of the values.</typeparam>
        /// <param name="name">Name of the class.</param>
        /// <param name="identifier">Identifier of the class.</param>
        /// <param name="description">Description of the class.</param>
        /// <param name="valuesPropertyType">Value type of the values property.</param>
        /// <returns>Returns the created class.</returns>
        static ContentClass Create<TValueType>(
            string name, 
            string identifier, 
            string description,
            CollectionPropertyType<TValueType> valuesPropertyType)
        {
            // Each call passes a new empty collection as the initial value, so the colour,
            // intensity and RGBW scene classes do not share one initial collection instance.
            return ContentScene.CreateClass(
                name, identifier, description, valuesPropertyType,
                new CollectionPropertyValue<TValueType>());
        }

        /// <summary>Creates a content object type.</summary>
        /// <param name="contentClass">Class to create the type for.</param>
        /// <returns>Returns the created content object type.</returns>
        static ContentObjectType Create(ContentClass contentClass)
        {
            // The type reuses the class display name and identifier, so a class and its type
            // always carry the same identifier.
            return ContentScene.CreateType(contentClass.DisplayName, contentClass.Identifier, contentClass);
        }

        /// <summary>Creates an object reference property type.</summary>
        /// <param name="contentClass">Class to create the property type for.</param>
        /// <returns>Returns the created object reference property type.</returns>
        static ObjectRefPropertyType CreateReference(ContentClass contentClass)
        {
            // The reference type is named after the class display name and only accepts objects of
            // that scene class; the scene effects use these to type their Scene property.
            return new ObjectRefPropertyType(contentClass.DisplayName, contentClass);
        }
    }
}
