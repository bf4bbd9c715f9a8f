/*
 * Defines the scene-effect content class, a factory for classes built on it, and a factory for
 * their content types. SceneEffect.Class is made once from RenderEffect.Class. CreateClass makes
 * classes that add an inspectable "Scene" object reference. CreateType accepts only kinds of
 * SceneEffect.Class and wraps them in SceneEffectType, which gives such objects a short "fx"
 * description.
 */
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    public static class SceneEffect
    {
        #region Content Class

        /// <summary>
        /// Both the Scene descriptor in CreateClass and the lookup in DescribeShort read this
        /// value, so they always name the same property.
        /// </summary>
        public static readonly string PropertyNameScene = "Scene";

        public static readonly ContentClass Class = new ContentClass(Strings.ClassNameSceneEffect,
                                                                     Strings.ClassIdentifierSceneEffect,
                                                                     Strings.ClassDescriptionSceneEffect,
                                                                     RenderEffect.Class,
                                                                     null, null);

        /// <summary>
        /// Each call builds a new ContentClass whose only declared property is Scene.
        /// scenePropertyType sets what Scene may refer to. SceneEffect.Class is passed alongside
        /// the caller's baseClass.
        /// </summary>
        public static ContentClass CreateClass(string name,
                                               string identifier, 
                                               string description,
                                               ContentClass baseClass,
                                               ObjectRefPropertyType scenePropertyType)
        {
            return new ContentClass(name,
                                    identifier,
                                    description,
                                    Class,
                                    baseClass,
                                    new ContentObjectPropertyDescriptor[] 
                                    {
                                        new ObjectRefPropertyDescriptor(PropertyNameScene, 
                                                                        ContentObjectPropertyAccess.FullAccess,
                                                                        scenePropertyType,
                                                                        Strings.PropertyDescriptionSceneEffectScene,
                                                                        null).AddAttributes(
                                            new ContentObjectPropertyInspectableAttribute()),
                                    },
                                    null);
        }

        #endregion Content Class

        #region Content Type

        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // Classes outside the SceneEffect.Class hierarchy are rejected, so every
            // SceneEffectType is built on a kind of that class.
            if (!contentClass.IsKindOf(Class))
            {
                throw new System.ArgumentException("Content class is not a SceneEffect class", "contentClass");
            }

            return new SceneEffectType(name, identifier, contentClass);
        }

        #endregion Content Type

        #region SceneEffectType

        private sealed class SceneEffectType : ContentObjectType
        {
            public SceneEffectType(string name, string identifier, ContentClass baseClass)
                : base(name, identifier, baseClass)
            {
            }

            public override string DescribeShort(DesignTimeContentObject spec)
            {
                // The "fx" form is used only when the object's type is this exact instance; any
                // other type falls back to the base description. If the Scene slot's short
                // description is "intro", the result is "fx intro".
                if (spec.Type == this)
                {
                    return "fx " + ContentObjectType.DescribeSlotShort(spec.FindPropertyByIdentifier(PropertyNameScene));
                }

                return base.DescribeShort(spec);
            }
        }

        #endregion SceneEffectType
    }
}
