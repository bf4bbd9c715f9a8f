using Torverex.Content.Model;
using Torverex.OldRenderEngine.Effects.Model.ColorEffects;
using Torverex.OldRenderEngine.Effects.Model.IntensityEffects;
using Torverex.OldRenderEngine.Effects.Model.RgbwEffects;

namespace Torverex.OldRenderEngine.Effects.Model.Scenes
{
    /// <summary>Contains definition data for the content classes 
    /// <see cref="SceneEffect{ContentScene{HdrIntensity}}"/> 
    /// and <see cref="SceneEffect{ContentScene{ProPhotoColor}}"/>.</summary>
    public static class SceneEffectTypes
    {
        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass ColorClass = Create(
            MetaInfo.Torverex.Color + "SceneEffect", "Effects.Model.Scenes.ColorSceneEffect",
            MetaInfo.Torverex.Color + " " + MetaInfo.Torverex.WordScene + " " + MetaInfo.Torverex.WordEffect,
            ColorEffectContentClasses.RenderEffect2D, ContentSceneTypes.ColorPropertyType);

        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType ColorType = Create(ColorClass);


        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass IntensityClass = Create(
            MetaInfo.Torverex.Intensity + "SceneEffect", "Effects.Model.Scenes.IntensitySceneEffect",
            MetaInfo.Torverex.Intensity + " " + MetaInfo.Torverex.WordScene + " " + MetaInfo.Torverex.WordEffect,
            IntensityEffectContentClasses.RenderEffect2D,
            ContentSceneTypes.IntensityPropertyType);

        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType IntensityType = Create(IntensityClass);


        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass RgbwClass = Create(
            "Rgbw" + MetaInfo.Torverex.WordScene + MetaInfo.Torverex.WordEffect, 
            "Effects.Model.Scenes.RgbwSceneEffect",
            "Rgbw " + MetaInfo.Torverex.WordScene + " " + MetaInfo.Torverex.WordEffect,
            RgbwEffectContentClasses.RenderEffect2D,
            ContentSceneTypes.RgbwPropertyType);

        /// <summary>The type of this content object.</summary>
        public static readonly ContentObjectType RgbwType = Create(RgbwClass);


        /// <summary>Creates a scene effect class.</summary>
        /// <param name="name">Name of the <see cref="ContentClass"/>.</param>
        /// <param name="identifier">Identifier of the <see cref="ContentClass"/>.</param>
        /// <param name="description">Description of the <see cref="ContentClass"/>.</param>
        /// <param name="baseClass">Base class of the <see cref="ContentClass"/>.</param>
        /// <param name="scenePropertyType">Value type of the scene value property.</param>
        /// <returns>Returns the created class.</returns>
        static ContentClass Create(
            string name, string identifier, string description, ContentClass baseClass,
            ObjectRefPropertyType scenePropertyType)
        {
            // The scene effect class derives from both SceneEffect.Class and the given render
            // effect base, and its Scene property only accepts the scene class behind
            // scenePropertyType.
            return SceneEffect.CreateClass(name, identifier, description,  baseClass, scenePropertyType);
        }

        /// <summary>Creates a content object type.</summary>
        /// <param name="contentClass">Class to create the type for.</param>
        /// <returns>Returns the created content object type.</returns>
        static ContentObjectType Create(ContentClass contentClass)
        {
            // Classes built by the other Create derive from SceneEffect.Class, so the IsKindOf
            // check inside CreateType always passes for them.
            return SceneEffect.CreateType(contentClass.DisplayName, contentClass.Identifier, contentClass);
        }
    }
}
