/*
 * Creates the color, intensity and RGBW scene effects, each as a class and an object type produced
 * by SceneEffect. Each class is based on the 2D render-effect class of its channel kind and
 * receives the matching scene reference property type from ContentSceneTypes. Reading those fields
 * runs the static constructor of ContentSceneTypes first if it has not yet run. Each type takes
 * its display name and identifier from its class.
 */
using Torverex.Content.Model.IntensityEffects;
using Torverex.Content.Model.RgbwEffects;


namespace Torverex.Content.Model.Scenes
{
    public static class SceneEffectTypes
    {
        public static readonly ContentClass ColorClass;
        public static readonly ContentClass IntensityClass;
        public static readonly ContentClass RgbwClass;

        public static readonly ContentObjectType ColorType;
        public static readonly ContentObjectType IntensityType;
        public static readonly ContentObjectType RgbwType;

        static SceneEffectTypes()
        {
            // Each class is assigned before its type, because the type helper reads the class's
            // display name and identifier.
            ColorClass = CreateContentEffectClassHelper("Color", "Torverex.SceneEffect.Color", "Color.Class", ColorEffects.ColorEffectContentClasses.RenderEffect2D, ContentSceneTypes.ColorPropertyType);
            ColorType = CreateContentEffectTypeHelper(ColorClass);
            IntensityClass = CreateContentEffectClassHelper("Intensity", "Torverex.SceneEffect.Intensity", "Intensity.Class", IntensityEffectContentClasses.RenderEffect2D, ContentSceneTypes.IntensityPropertyType);
            IntensityType = CreateContentEffectTypeHelper(IntensityClass);
            RgbwClass = CreateContentEffectClassHelper("RGBW", "Torverex.SceneEffect.Rgbw", "RGBW.Class", RgbwEffectContentClasses.RenderEffect2D, ContentSceneTypes.RgbwPropertyType);
            RgbwType = CreateContentEffectTypeHelper(RgbwClass);
        }

        /// <summary>
        /// Passes its arguments unchanged to SceneEffect.CreateClass.
        /// </summary>
        private static ContentClass CreateContentEffectClassHelper(string name, string identifier, string description, ContentClass renderEffect2dClass, ObjectRefPropertyType sceneObjectRefPropertyType)
            => SceneEffect.CreateClass(name, identifier, description, renderEffect2dClass, sceneObjectRefPropertyType);

        private static ContentObjectType CreateContentEffectTypeHelper(ContentClass contentClass)
        {
            return SceneEffect.CreateType(contentClass.DisplayName, contentClass.Identifier, contentClass);
        }
    }
}
