/*
 * Builds layered effect content classes and types. CreateClass derives a class from both a given
 * parent and LayeredEffect.Class and gives it a layers collection, a background effect reference
 * and a background-enabled flag, with the caller choosing the reference property types. CreateType
 * then wraps any class that is a kind of Class in a LayeredEffectType, whose short description
 * names the layers type and the background slot.
 */
using System;

using Torverex.Content.Model.Attributes;

namespace Torverex.Content.Model
{
    public static class LayeredEffect
    {
        public static readonly ContentClass Class =
            new ContentClass("Torverex.Content.LayeredEffect", "LayeredEffect", Resources.Torverex_LayeredEffect_Description, RenderEffect.Class, null, null);

        public static readonly string PropertyNameLayers = "Layers";
        public static readonly string PropertyNameBackground = "BackgroundEffect";
        /// <summary>
        /// One descriptor instance with default true is shared by every class CreateClass builds,
        /// and attributes are added to that same instance on each call.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyIsBackgroundEnabled = new BoolPropertyDescriptor("IsBackgroundEnabled", ContentObjectPropertyAccess.FullAccess, true, Resources.Torverex_LayeredEffect_BackgroundVisible_Description);

        public static ContentClass CreateClass(string name, string identifier, string description, ContentClass parent, ObjectRefCollectionPropertyType layersPropertyType, ObjectRefPropertyType backgroundEffectPropertyType)
        {
            // Listing Class among the parents makes the result pass the IsKindOf check in
            // CreateType. The layers collection starts empty.
            return new ContentClass(name,
                                    identifier,
                                    description,
                                    new ContentClass[] { parent, Class },
                                    new ContentObjectPropertyDescriptor[]
                                        {
                                            new ObjectRefCollectionPropertyDescriptor(PropertyNameLayers, "Layers", ContentObjectPropertyAccess.FullAccess, layersPropertyType, new CollectionPropertyValue<DesignTimeContentObject>(), null, null)
                                                .AddAttributes(new ContentObjectPropertyTimelineRepresentedAttribute()),
                                            new ObjectRefPropertyDescriptor(PropertyNameBackground, A.HC.K(25384), ContentObjectPropertyAccess.FullAccess, backgroundEffectPropertyType, Resources.Torverex_LayeredEffect_BackgroundEffect_Description, null)
                                                .AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                                                               new ContentObjectPropertyTimelineRepresentedAttribute()),
                                            PropertyIsBackgroundEnabled
                                                .AddAttributes(new ContentObjectPropertyTimelineRepresentedAttribute())
                                        },
                                    null);
        }

        public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
        {
            // Rejects a class that does not derive from Class with an ArgumentException before any
            // type is made.
            if (!contentClass.IsKindOf(Class))
            {
                throw new ArgumentException(A.HC.K(1375));
            }

            return new LayeredEffectType(name, identifier, contentClass);
        }
    }

    internal sealed class LayeredEffectType : ContentObjectType
    {
        public LayeredEffectType(string name, string identifier, ContentClass contentClass)
            : base(name, identifier, contentClass)
        {
        }

        public override string DescribeShort(DesignTimeContentObject spec)
        {
            // Applies only when this exact type object is the spec's type; other specs fall back
            // to the base description. It expects the spec to have both the Layers and
            // BackgroundEffect properties, which classes from CreateClass declare.
            if (spec.Type == this)
            {
                return A.HC.K(26701) + spec.FindPropertyByIdentifier(LayeredEffect.PropertyNameLayers).Description.Type.Name + A.HC.K(26718) + ContentObjectType.DescribeSlotShort(spec.FindPropertyByIdentifier(LayeredEffect.PropertyNameBackground));
            }

            return base.DescribeShort(spec);
        }
    }
}
