/*
 * Finds a render effect by depth-first search: it returns the object itself when its class is kind
 * of RenderEffect.Class. Otherwise it returns the first match found by recursing through property
 * values that are design-time objects, in property order, or null if there is none.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model
{
    public static class ContentObjectSpecExtensions
    {
      public static DesignTimeContentObject GetNestedRenderEffect( this DesignTimeContentObject spec)
      {
        DesignTimeContentObject effect = null;

        if (spec.Type.ContentClass.IsKindOf(OldRenderEngine.Effects.Model.RenderEffect.Class))
        {
          effect = spec;
        }
        else
        {
          foreach (DesignTimeProperty pm in spec.Properties)
          {
            DesignTimeContentObject pcoi = pm.Value as DesignTimeContentObject;
            if (pcoi != null)
            {
              effect = pcoi.GetNestedRenderEffect();
              if (effect != null)
              {
                break;
              }
            }
          }
        }
        return effect;
      }
    }
}
