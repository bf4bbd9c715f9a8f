/*
 * Defines the blended effect content class and builds derived classes and object types for it. The
 * static constructor sets the two property names, the opacity descriptor and the root Class. Both
 * CreateClass overloads declare effect, blend mode and opacity properties on a new class under
 * that root. CreateType accepts only classes in that hierarchy, and the nested type formats short
 * descriptions from the blend mode and effect slots.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    public static class BlendedEffect
    {
        public static readonly string PropertyNameBlendmode;
        public static readonly string PropertyNameEffect;

        /// <summary>
        /// Opacity defaults to 100, the top of the 0 to 100 range that the CreateClass overloads
        /// attach to it.
        /// </summary>
        public static readonly FloatPropertyDescriptor PropertyOpacity;

        public static readonly ContentClass Class;

        static BlendedEffect()
        {
            PropertyNameBlendmode = "Blendmode";
            PropertyNameEffect = "Effect";

            PropertyOpacity = new FloatPropertyDescriptor("Opacity", ContentObjectPropertyAccess.FullAccess, 100.0f, null, null);

            Class = new ContentClass("Blended Effect", "7EB55DCE-7BCE-4B06-A057-A2F48A76640A", "An effect blended onto a background", null, null);
        }

        /// <summary>
        /// Makes Class the single parent, so the new class is always inside the hierarchy that
        /// CreateType checks. The effect slot is inspectable and shown on the timeline, while the
        /// blend mode slot is only inspectable.
        /// </summary>
        public static ContentClass CreateClass(string name, string identifier, string description, ObjectRefPropertyType effectPropertyType, ObjectRefPropertyType blendModePropertyType)
        {
            return new ContentClass(name, identifier, description, Class, new ContentObjectPropertyDescriptor[] {
                new ObjectRefPropertyDescriptor(BlendedEffect.PropertyNameEffect, ContentObjectPropertyAccess.FullAccess, effectPropertyType, null, null)
                .AddAttributes(new Attributes.ContentObjectPropertyInspectableAttribute())
                .AddAttributes(new Attributes.ContentObjectPropertyTimelineRepresentedAttribute()),
                new ObjectRefPropertyDescriptor(BlendedEffect.PropertyNameBlendmode, ContentObjectPropertyAccess.FullAccess, blendModePropertyType, null, null)
                .AddAttributes(new Attributes.ContentObjectPropertyInspectableAttribute()),
                PropertyOpacity
                .AddAttributes(new Attributes.ContentObjectPropertyInspectableAttribute())
                .AddAttributes(new Attributes.ContentObjectPropertyValueRangeAttribute(0.0f, 100.0f)),
            }, null);
        }

        /// <summary>
        /// Declares the same properties as the other overload and lets the caller supply several
        /// parents. Opacity here also carries a synchronized attribute set to false.
        /// </summary>
        public static ContentClass CreateClass(string name, string identifier, string description, IEnumerable<ContentClass> parents, ObjectRefPropertyType effectPropertyType, ObjectRefPropertyType blendModePropertyType)
        {

            var hasBaseClass = false;

            var parentsList = new List<ContentClass>();

            // Null parents is allowed and yields a list holding only Class.
            if (parents != null)
            {
                foreach (var parent in parents)
                {
                    if (parent.IsKindOf(BlendedEffect.Class))
                        hasBaseClass = true;

                    parentsList.Add(parent);
                }
            }

            // Class is appended only when no given parent is already a kind of it, so it is not
            // listed twice. Parents [A], with A a kind of Class, stay [A]; an unrelated [B]
            // becomes [B, Class].
            if (!hasBaseClass)
                parentsList.Add(BlendedEffect.Class);

            return new ContentClass(name, identifier, description, parentsList,
            new ContentObjectPropertyDescriptor[] {
                new ObjectRefPropertyDescriptor(BlendedEffect.PropertyNameEffect, ContentObjectPropertyAccess.FullAccess, effectPropertyType, null, null)
                .AddAttributes(new Attributes.ContentObjectPropertyInspectableAttribute())
                .AddAttributes(new Attributes.ContentObjectPropertyTimelineRepresentedAttribute()),
                new ObjectRefPropertyDescriptor(BlendedEffect.PropertyNameBlendmode, ContentObjectPropertyAccess.FullAccess, blendModePropertyType, null, null)
                .AddAttributes(new Attributes.ContentObjectPropertyInspectableAttribute()),
                PropertyOpacity
                .AddAttributes(new Attributes.ContentObjectPropertyInspectableAttribute())
                .AddAttributes(new Attributes.ContentObjectPropertyValueRangeAttribute(0.0f, 100.0f))
                .AddAttributes(new Attributes.ContentObjectPropertySynchronizedAttribute(false)),
            }, null);
        }

        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {

            // A class that is not a kind of Class makes this throw instead of producing a blended
            // effect type.
            if (!contentClass.IsKindOf(BlendedEffect.Class))
                throw new ArgumentException("Content class does not belong to the content class hierarchy of blended effects", "contentClass");

            return new BlendedEffectType(name, identifier, contentClass);
        }

        sealed class BlendedEffectType : ContentObjectType
        {
            public BlendedEffectType(string name, string identifier, ContentClass contentClass)
                : base(name, identifier, contentClass)
            {
            }

            public override string DescribeShort(DesignTimeContentObject spec)
            {
                // Applies only when spec's type equals this type; any other type falls back to the
                // base description. The result is the blend mode slot, a colon, then the effect
                // slot, in that order.
                if (spec.Type == this)
                {
                    var blendModeProperty = spec.FindPropertyByIdentifier(BlendedEffect.PropertyNameBlendmode);
                    var effectProperty = spec.FindPropertyByIdentifier(BlendedEffect.PropertyNameEffect);

                    return ContentObjectType.DescribeSlotShort(blendModeProperty) + ":" + ContentObjectType.DescribeSlotShort(effectProperty);
                }

                return base.DescribeShort(spec);
            }
        }
    }
}
