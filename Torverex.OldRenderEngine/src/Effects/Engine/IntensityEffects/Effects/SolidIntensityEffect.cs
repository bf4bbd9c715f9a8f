/*
 * Fills the buffer with one fixed intensity value taken from the effect's Value property. The
 * generic factory builds a renderer for whatever content type and position type it is given. The
 * renderer caches the property object when constructed and copies its value on each Prepare, so
 * DoRender only repeats that copy.
 */
using System;
using A;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
  public sealed class SolidIntensityEffectFactory<TPositionType> : EffectFactory<HdrIntensity>
  {
    public SolidIntensityEffectFactory(ContentObjectType type, IValueBufferManager<HdrIntensity> bufferManager) :
      base(type, bufferManager)
    {
    }

    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
    {
      return new SolidIntensityEffectRenderer<TPositionType>(owner, this.ManufacturedType, id, this.BufferManager, designTimeObjectIdentificator);
    }
  }

  internal sealed class SolidIntensityEffectRenderer<TPositionType> : RenderEffectImpl<TPositionType, HdrIntensity>
  {
    private readonly RuntimeProperty<HdrIntensity> valueProperty;
    private HdrIntensity value;

    public SolidIntensityEffectRenderer(RuntimeContent parent, ContentObjectType objectType, Guid id, IValueBufferManager<HdrIntensity> manager, object tag) :
      base(parent, objectType, id, manager, tag)
    {
      // Looked up once by identifier and cast to the HdrIntensity property type; Prepare reads its
      // current value later.
      this.valueProperty = (RuntimeProperty<HdrIntensity>)this.FindPropertyByIdentifier(SolidChannelValueEffect.PropertyNameValue);
    }

    public override void Prepare(long time, long length)
    {
      base.Prepare(time, length);

      this.value = this.valueProperty.Value;
    }

    protected override bool DoRender(long timeStamp, long deltaTimeStamp, int startIndex, IValueBuffer<HdrIntensity> buffer)
    {
      var data = buffer.Data;

      // Every target gets the same value, so startIndex is not needed, and the loop covers the
      // whole Data array rather than buffer.Length.
      for (var i = 0; i < data.Length; i++)
        data[i] = this.value;

      return true;
    }
  }
}
