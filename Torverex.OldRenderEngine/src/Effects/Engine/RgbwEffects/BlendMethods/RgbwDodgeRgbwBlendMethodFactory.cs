/*
 * Pairs the dodge blend-method content type with a factory that builds
 * RgbwDodgeRgbwBlendMethodImpl objects from an owner, an id and a design-time identificator.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
  #region Using directives

  using System;
  using Torverex.Content.Model;
  using Torverex.Content.Model.RgbwEffects.BlendMethods;

  #endregion

  /// <summary>
  /// Creates dodge blend-method instances.
  /// </summary>
  internal sealed class RgbwDodgeRgbwBlendMethodFactory : ContentObjectFactory
  {
    /// <summary>
    /// The type handed to the base must match the class CreateInstance builds.
    /// </summary>
    internal RgbwDodgeRgbwBlendMethodFactory()
      : base(RgbwDodgeRgbwBlendMethod.Type)
    {
    }

    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
    {
      // All three arguments pass through unchanged.
      return new RgbwDodgeRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
    }
  }
}
