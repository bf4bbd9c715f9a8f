/*
 * Describes the layered effect class, a render effect made of a layer collection plus a background
 * effect with an on/off switch. CreateClass gives each derived class two parents: the caller's
 * parent and Class. CreateType refuses classes outside that lineage and returns a
 * LayeredEffectType.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using System;

namespace Torverex.OldRenderEngine.Effects.Model
{
    public static class LayeredEffect
    {
      /// <summary>
      /// Static field initializers run in text order, so Class is set before the name and
      /// descriptor fields below; it uses none of them.
      /// </summary>
      public static readonly ContentClass Class =

            new ContentClass(ContentObjectClassNames.LayeredEffect,
                ContentObjectClassIdentifiers.LayeredEffect, ContentObjectClassDescriptions.LayeredEffect,
                OldRenderEngine.Effects.Model.RenderEffect.Class, null);

      public static readonly string PropertyNameLayers = ContentObjectPropertyNames.LayeredEffect_Layers;

      public static readonly string PropertyNameBackground = ContentObjectPropertyNames.LayeredEffect_Background;

      public static readonly BoolPropertyDescriptor PropertyIsBackgroundEnabled =
          new BoolPropertyDescriptor(ContentObjectPropertyNames.LayeredEffect_IsBackgroundEnabled, ContentObjectPropertyAccess.RuntimePersistentReadWrite,
              true, ContentObjectPropertyDescriptions.LayeredEffect_IsBackgroundEnabled);

      /// <summary>
      /// Class is always added as the second parent, even when the given parent already derives
      /// from it. Each call creates a new empty CollectionPropertyValue as the layers default, so
      /// created classes never share one default collection. The layers and the enabled flag are
      /// marked only for the timeline, while the background reference is also inspectable.
      /// </summary>
      public static ContentClass CreateClass(string name, string identifier, string description, ContentClass parent, ObjectRefCollectionPropertyType layersPropertyType, ObjectRefPropertyType backgroundEffectPropertyType)
      {
          return new ContentClass(name, identifier, description,
              new ContentClass[] { parent, LayeredEffect.Class },                                                        
          new ContentObjectPropertyDescriptor[]
                  {
                    new ObjectRefCollectionPropertyDescriptor(PropertyNameLayers, ContentObjectPropertyNames.LayeredEffect_Layers, ContentObjectPropertyAccess.RuntimePersistentReadWrite,
                      layersPropertyType, new CollectionPropertyValue<DesignTimeContentObject>(), null, null).                    
                    AddAttributes(new ContentObjectPropertyTimelineRepresentedAttribute()),
                    
                    new ObjectRefPropertyDescriptor(PropertyNameBackground, ContentObjectPropertyNames.LayeredEffect_BackgroundEffect, ContentObjectPropertyAccess.RuntimePersistentReadWrite,
                      backgroundEffectPropertyType, ContentObjectPropertyDescriptions.LayeredEffect_BackgroundEffect).
                    AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()),
                    
                    PropertyIsBackgroundEnabled.AddAttributes(new ContentObjectPropertyTimelineRepresentedAttribute())

                  }, null);
      }

      public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
      {
          // A class not derived from Class is refused before any LayeredEffectType is made.
          if (contentClass.IsKindOf(Class) == false)
              throw new System.ArgumentException("contentClass");
          return new LayeredEffectType(name, identifier, contentClass);
      }
    }
}
