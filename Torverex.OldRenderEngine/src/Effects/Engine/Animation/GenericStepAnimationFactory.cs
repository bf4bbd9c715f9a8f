/*
 * Factory that builds a StepAnimationDescImpl of the chosen value type for the content type given
 * at construction, so one class serves step animations of any value type.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  public class GenericStepAnimationFactory<TStepValueType> : ContentObjectFactory
  {
    public GenericStepAnimationFactory(ContentObjectType type) : base(type)
    {
    }

    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
    {
      return new StepAnimationDescImpl<TStepValueType>(owner, base.ManufacturedType, id, designTimeObjectIdentificator);
    }
  }
}
