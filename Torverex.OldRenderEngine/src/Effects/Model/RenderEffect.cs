/*
 * Defines the render effect content class as a child of the effect render object class, with no
 * descriptors of its own.
 */
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model
{
  public static class RenderEffect
  {
    public static readonly ContentClass Class =

        new ContentClass(ContentObjectClassNames.RenderEffect,
            ContentObjectClassIdentifiers.RenderEffect, ContentObjectClassDescriptions.RenderEffect,
            OldRenderEngine.Model.EffectRenderObject.Class, null);
  }
}
