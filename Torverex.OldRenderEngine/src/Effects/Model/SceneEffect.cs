using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.Content.Model.SpecialObjects;


namespace Torverex.OldRenderEngine.Effects.Model
{
    /// <summary>Contains definition data for the content class <see cref="IEffect"/>.</summary>
    public static class SceneEffect
    {
        /// <summary>Name of the scene property of the <see cref="IEffect"/> class.</summary>
        public static readonly string PropertyNameScene = "Scene";


        /// <summary>The class of this entity.</summary>
        public static readonly ContentClass Class = new ContentClass(
            "SceneEffect", "Effects.Model.SceneEffect", MetaInfo.Torverex.WordScene + " " + MetaInfo.Torverex.WordEffect,
            RenderEffect.Class, null, null);


        /// <summary>Creates a class for a scene effect.</summary>
        /// <param name="name">Name of the class</param>
        /// <param name="identifier">Identifier of the class.</param>
        /// <param name="description">Description of the class.</param>
        /// <param name="baseClass">Base class.</param>
        /// <param name="scenePropertyType">Data type of the scene property.</param>
        /// <returns>Returns the created class.</returns>
        public static ContentClass CreateClass(
            string name,
            string identifier,
            string description,
            ContentClass baseClass,
            ObjectRefPropertyType scenePropertyType)
        {
            // The new class derives from Class and additionally from baseClass, so an instance is
            // both a scene effect and whatever baseClass makes it; the single Scene property is an
            // inspectable object reference restricted by scenePropertyType.
            return new ContentClass(
                name, identifier, description, Class, baseClass,
                new ContentObjectPropertyDescriptor[]
                {
                    new ObjectRefPropertyDescriptor(
                        PropertyNameScene, ContentObjectPropertyAccess.All,
                        scenePropertyType, MetaInfo.Torverex.WordScene, null)
                        .AddAttributes(new ContentObjectPropertyInspectableAttribute())
                },
                null);
        }

        /// <summary>Creates a content object type.</summary>
        /// <param name="name">The name of the type.</param>
        /// <param name="identifier">The identifier of the type.</param>
        /// <param name="contentClass">Class of this type.</param>
        /// <returns>Returns the created type.</returns>
        /// <exception cref="System.ArgumentException"><paramref name="contentClass"/> is not the <see cref="Class"/>
        /// or inherited from it.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="name"/>, <paramref name="identifier"/> or
        /// <paramref name="contentClass"/> is <c>null</c>.</exception>
        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // Only IsKindOf is checked here; a null contentClass fails on this call before the
            // ArgumentException can be thrown, so null checks on name and identifier happen
            // further down.
            if (!contentClass.IsKindOf(Class))
            {
                throw new ArgumentException("The class does not inherit from this class.", "contentClass");
            }
            // The type is bound to the given class, not to Class, so it carries every property
            // that class and its bases declare.
            return new ContentObjectType(name, identifier, contentClass);
        }
    }
}
