/*
 * Describes the effect layer content class, a child of the property animator class, together with
 * factories for classes and types built on it. CreateClass combines the shared start, length and
 * enabled descriptors with an effect reference type chosen by the caller. CreateType only checks
 * the lineage and returns a plain ContentObjectType.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.OldRenderEngine.Effects.Model.Animation;
using System;

namespace Torverex.OldRenderEngine.Effects.Model
{
  public static class EffectLayer
  {
    public static string PropertyNameEffect;

    public static readonly TimePropertyDescriptor PropertyStart =
        new TimePropertyDescriptor(ContentObjectPropertyNames.Start, ContentObjectPropertyNames.Start, ContentObjectPropertyAccess.RuntimePersistentReadWrite,
            0L, ContentObjectPropertyDescriptions.EffectLayer_Start);

    /// <summary>
    /// Length defaults to 10000000 while start defaults to 0, so a new layer begins at zero with a
    /// non-zero length.
    /// </summary>
    public static readonly TimePropertyDescriptor PropertyLength =
        new TimePropertyDescriptor(ContentObjectPropertyNames.Length, ContentObjectPropertyNames.Length, ContentObjectPropertyAccess.RuntimePersistentReadWrite,
            10000000L, ContentObjectPropertyDescriptions.EffectLayer_Length);

    public static readonly BoolPropertyDescriptor PropertyIsEnabled =
        new BoolPropertyDescriptor(ContentObjectPropertyNames.IsEnabled, ContentObjectPropertyNames.IsEnabled, ContentObjectPropertyAccess.RuntimePersistentReadWrite,
            true, ContentObjectPropertyDescriptions.EffectLayer_IsEnabled);

    /// <summary>
    /// Built with no descriptors of its own; the layer properties appear only in classes made by
    /// CreateClass.
    /// </summary>
    public static readonly ContentClass Class =

          new ContentClass(ContentObjectClassNames.EffectLayer,
              ContentObjectClassIdentifiers.EffectLayer, ContentObjectClassDescriptions.EffectLayer,
              PropertyAnimator.Class, null);

    /// <summary>
    /// Each created class has Class as its single parent and four descriptors, all marked for the
    /// timeline. Start and length are limited to 0 through long.MaxValue, so a negative time falls
    /// outside the declared range.
    /// </summary>
    public static ContentClass CreateClass(String name, string identifier, string description, ObjectRefPropertyType effectPropertyType)
    {
        return
            new ContentClass(name, identifier, description, Class, new ContentObjectPropertyDescriptor[]
                  {
                    new ObjectRefPropertyDescriptor(ContentObjectPropertyNames.EffectLayer_Effect, ContentObjectPropertyAccess.RuntimePersistentReadWrite, effectPropertyType, ContentObjectPropertyDescriptions.EffectLayer_Effect).
                    AddAttributes( new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()),

                    PropertyStart.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute(), new ContentObjectPropertyValueRangeAttribute(0L,long.MaxValue)),
                    
                    PropertyLength.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute(), new ContentObjectPropertyValueRangeAttribute(0L,long.MaxValue)),
                    
                    PropertyIsEnabled.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute())

                  }, null);
    }

    public static ContentObjectType CreateType(String name, string identifier, ContentClass contentClass)
    {
        // The one-argument ArgumentException constructor treats this string as the message and
        // sets no parameter name.
        if (contentClass.IsKindOf(Class) == false)
            throw new System.ArgumentException("contentClass");
        return new ContentObjectType(name, identifier, contentClass);
    }
  }
}
