/*
 * Describes the blended cue effect in the content model. It holds a base class with no properties
 * of its own, and factories that build derived classes carrying three properties: an effect
 * reference, a blend mode reference and opacity. The static constructor fills the shared names,
 * the opacity descriptor and the base Class before any factory runs, so CreateClass can always
 * name Class as a parent. CreateType accepts only classes in that lineage and wraps them in a
 * CueEffect.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using System;

namespace Torverex.OldRenderEngine.Effects.Model
{
  public static class BlendedEffect
  {
    /// <summary>
    /// These two fields hold only names, not descriptors. Each CreateClass call builds new
    /// reference descriptors from them, because the referenced types differ per call.
    /// </summary>
    public static readonly string PropertyNameBlendmode;

    public static readonly string PropertyNameEffect;

    /// <summary>
    /// Opacity defaults to 100. Both CreateClass overloads attach a 0 to 100 range, so the default
    /// sits at the top of that range.
    /// </summary>
    public static readonly FloatPropertyDescriptor PropertyOpacity;


    public static readonly ContentClass Class;

    static BlendedEffect()
    {
      PropertyNameBlendmode = ContentObjectPropertyNames.BlendmodeEffect_Blendmode;

      PropertyNameEffect = ContentObjectPropertyNames.BlendmodeEffect_Effect;

      PropertyOpacity =
          new FloatPropertyDescriptor(ContentObjectPropertyNames.Opacity,
              ContentObjectPropertyAccess.RuntimePersistentReadWrite,
              100f, ContentObjectPropertyDescriptions.Opacity);

      // The cast picks the constructor overload that takes property descriptors, because a bare
      // null would also match the overload whose fourth argument is a parent class. The base class
      // therefore gets no descriptors, and the classes made by CreateClass add them.
      Class =
          new ContentClass(ContentObjectClassNames.BlendedCueEffect,
              ContentObjectClassIdentifiers.BlendedCueEffect, ContentObjectClassDescriptions.BlendedCueEffect,
              (System.Collections.Generic.IEnumerable<ContentObjectPropertyDescriptor>)null, null);

    }


    /// <summary>
    /// Builds a class whose single parent is Class. The effect reference is marked for inspection
    /// and the timeline, while the blend mode reference is marked for inspection only. The caller
    /// supplies both reference types.
    /// </summary>
    public static ContentClass CreateClass(String name, string identifier, string description, ObjectRefPropertyType effectPropertyType, ObjectRefPropertyType blendModePropertyType)
    {
      return
                  new ContentClass(name, identifier, description, Class, new ContentObjectPropertyDescriptor[]
                  {
              
                    new ObjectRefPropertyDescriptor(PropertyNameEffect, ContentObjectPropertyAccess.RuntimePersistentReadWrite, effectPropertyType , ContentObjectPropertyDescriptions.BlendmodeEffect_Effect).
                    AddAttributes( new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()),

                    new ObjectRefPropertyDescriptor(PropertyNameBlendmode, ContentObjectPropertyAccess.RuntimePersistentReadWrite, blendModePropertyType , ContentObjectPropertyDescriptions.BlendmodeEffect_Blendmode).
                    AddAttributes( new ContentObjectPropertyInspectableAttribute()),

                    PropertyOpacity.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(0f,100f))

                  }, null);
    }

    /// <summary>
    /// Keeps the caller's parents in order and appends Class only when none of them already derives
    /// from it, so the lineage never lists it twice. For example, parents A and B with neither
    /// derived give A, B, Class. If B derives from Class, the list stays A, B. A null or empty
    /// parents argument gives just Class. Here opacity also gets a synchronized attribute set to
    /// false, which the single-parent overload does not add.
    /// </summary>
    public static ContentClass CreateClass(String name, string identifier, string description, System.Collections.Generic.IEnumerable<ContentClass> parents, ObjectRefPropertyType effectPropertyType, ObjectRefPropertyType blendModePropertyType)
    {

      bool found = false;
      System.Collections.Generic.List<ContentClass> passedParents = new System.Collections.Generic.List<ContentClass>();

      if (parents != null)
      {
        foreach (ContentClass parentClass in parents)
        {
          if (parentClass.IsKindOf(BlendedEffect.Class))
            found = true;

          passedParents.Add(parentClass);
        }
      }

      if (found == false)
        passedParents.Add(Class);

      return
         new ContentClass(name, identifier, description, passedParents, new ContentObjectPropertyDescriptor[]
                  {
              
                    new ObjectRefPropertyDescriptor(PropertyNameEffect, ContentObjectPropertyAccess.RuntimePersistentReadWrite, effectPropertyType, ContentObjectPropertyDescriptions.BlendmodeEffect_Effect).
                    AddAttributes( new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyTimelineRepresentedAttribute()),
                    
                    new ObjectRefPropertyDescriptor(PropertyNameBlendmode, ContentObjectPropertyAccess.RuntimePersistentReadWrite, blendModePropertyType, ContentObjectPropertyDescriptions.BlendmodeEffect_Blendmode).
                    AddAttributes( new ContentObjectPropertyInspectableAttribute()),

                    PropertyOpacity.AddAttributes(new ContentObjectPropertyInspectableAttribute(), new ContentObjectPropertyValueRangeAttribute(0f,100f), new ContentObjectPropertySynchronizedAttribute(false))

                  }, null);
    }


    public static ContentObjectType CreateType(string name, string identifier, ContentClass contentClass)
    {
      // A class outside the blended effect lineage is refused with an ArgumentException naming the
      // base class, before any CueEffect is made.
      if (contentClass.IsKindOf(BlendedEffect.Class) == false)
        throw new System.ArgumentException("Content class must derive from " + Class.Name, "contentClass");
      return new CueEffect(name, identifier, contentClass);
    }
  }
}
