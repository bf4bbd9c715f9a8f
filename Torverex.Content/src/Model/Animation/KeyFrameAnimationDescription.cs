using System;
using System.Collections.Generic;

using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model.Animation
{
    /// <summary>
    /// Represents key frame animation attributes.
    /// </summary>
    public static class KeyFrameAnimationDescription
    {
        #region Predefined content classes

        /// <summary>
        /// Represents the name of the key frame property.
        /// </summary>
        public static readonly string PropertyNameKeyFrames = "KeyFrames";

        /// <summary>
        /// Represents the content class for key frame animations.
        /// </summary>
        public static readonly ContentClass Class = new ContentClass(
            "KeyFrameAnimation",
            ContentClassIDs.KeyFrameAnimationBaseClass,
            ContentModelClassDescriptions.KeyFrameAnimation,
            AnimationBaseClassDescription.Class
            );

        /// <summary>
        /// Represents the content class for step animations.
        /// </summary>
        public static readonly ContentClass StepAnimation = new ContentClass(
            "StepAnimation",
            ContentClassIDs.StepAnimation,
            ContentModelClassDescriptions.StepAnimation,
            Class
            );

        /// <summary>
        /// Represents the content class for linear animations.
        /// </summary>
        public static readonly ContentClass LinearAnimation = new ContentClass(
            "LinearAnimation",
            ContentClassIDs.LinearAnimation,
            ContentModelClassDescriptions.LinearAnimation,
            Class
            );

        /// <summary>
        /// Represents the content class for spline animations.
        /// </summary>
        public static readonly ContentClass SplineAnimation = new ContentClass(
            "SplineAnimation",
            ContentClassIDs.SplineAnimation,
            ContentModelClassDescriptions.SplineAnimation,
            Class
            );

        #endregion             // Predefined content classes

        /// <summary>
        /// Provides a factory to create content classes for key frame animations.
        /// </summary>
        /// <typeparam name="TValueType">Represents the type used in key frames.</typeparam>
        /// <param name="name">Name of the resulting content class.</param>
        /// <param name="identifier">String representation of the GUID-based identifier.</param>
        /// <param name="description">Class description.</param>
        /// <param name="animationBaseClass">Specifies the base class of the resulting class.</param>
        /// <param name="keyFrameValueType">The collection property type which represents the element type of the key frame collection.</param>
        /// <param name="additionalBaseClass">Optional additional base class of the resulting class.</param>
        /// <returns>Returns a new <code>ContentClass</code> object which acts as the key frame animation for classes based on the specified value type.</returns>
        public static ContentClass CreateClass<TValueType>(string name, string identifier, string description, ContentClass animationBaseClass, CollectionPropertyType<KeyValuePair<long, TValueType>> keyFrameValueType, ContentClass additionalBaseClass = null)
        {
            // Rejects a base class outside the key frame animation hierarchy, so every created
            // class inherits from KeyFrameAnimationDescription.Class. A null base class throws
            // NullReferenceException here, not an ArgumentException.
            if (!animationBaseClass.IsKindOf(KeyFrameAnimationDescription.Class))
                throw new ArgumentException("Animation base class is not a kind of key frame animation.", "animationBaseClass");

            // Both branches add the same KeyFrames collection property, which is inspectable and
            // shown on the timeline. They differ only in whether a second base class is passed.
            if (additionalBaseClass == null)
                return new ContentClass(name, identifier, description, animationBaseClass, new ContentObjectPropertyDescriptor[]{
                    new CollectionPropertyDescriptor<KeyValuePair<long, TValueType>>(PropertyNameKeyFrames, "A collection of key frame values.", keyFrameValueType, ContentObjectPropertyAccess.FullAccess, null, ContentModelObjectTypes.KeyFramePropertyTypeObjectType).AddAttributes(
                        new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute())});
            else
                return new ContentClass(name, identifier, description, animationBaseClass, additionalBaseClass,
                new ContentObjectPropertyDescriptor[]{
                    new CollectionPropertyDescriptor<KeyValuePair<long, TValueType>>(PropertyNameKeyFrames, "A collection of key frame values.", keyFrameValueType, ContentObjectPropertyAccess.FullAccess, null, ContentModelObjectTypes.KeyFramePropertyTypeObjectType).AddAttributes(
                        new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute())});
        }

        /// <summary>
        /// Provides a factory to create content classes for key frame animations.
        /// </summary>
        /// <typeparam name="TValueType">Represents the type used in key frames.</typeparam>
        /// <param name="name">Name of the resulting content object type.</param>
        /// <param name="identifier">String representation of the GUID-based identifier.</param>
        /// <param name="description">Class description.</param>
        /// <param name="animationBaseClass">Specifies the base class of the resulting content class.</param>
        /// <param name="keyFrameValueType">The collection property type which represents the element type of the key frame collection.</param>
        /// <param name="additionalBaseClass">Optional additional base class of the resulting content class.</param>
        /// <returns>Returns a new <code>ContentObjectType</code> object which acts as the key frame animation object type for classes based on the specified value type.</returns>
        public static ContentObjectType CreateType<TValueType>(string name, string identifier, string description, ContentClass animationBaseClass, CollectionPropertyType<KeyValuePair<long, TValueType>> keyFrameValueType, ContentClass additionalBaseClass = null)
        {
            // The class and the object type share the same name and identifier, so the identifier
            // appears twice, once on each object.
            var baseClass = CreateClass<TValueType>(name, identifier, description, animationBaseClass, keyFrameValueType, additionalBaseClass);
            return new ContentObjectType(name, identifier, baseClass);
        }

    }
}
