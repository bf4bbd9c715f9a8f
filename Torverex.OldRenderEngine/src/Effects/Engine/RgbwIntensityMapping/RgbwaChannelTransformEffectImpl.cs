/*
 * Lets an intensity transform act on a single channel of RGBW colours. Transform copies the
 * channel chosen by the Channel property into an intensity buffer with full alpha and runs the
 * prepared nested intensity transform on it. It then writes intensity times alpha back into that
 * same channel of the incoming colour buffer and leaves the other channels as they were. The
 * channel is read in OnPrepared, so a change takes effect only after the next prepare.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.RgbwIntensityMapping;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.RgbwIntensityMapping
{
  internal class RgbwaChannelTransformEffectImpl<TPositionType> : NestedPositionDependentEffectImpl<TPositionType>, ITransformEffect<TPositionType, RgbwColor>
  {
    /// <summary>
    /// Source of the temporary intensity buffer that carries the extracted channel into the nested
    /// transform.
    /// </summary>
    private readonly IValueBufferManager<HdrIntensity> _bufferManager;
    /// <summary>
    /// Set from the Channel property on each prepare and read by both switch statements in
    /// Transform.
    /// </summary>
    private RgbwaChannel _channel;

    public RgbwaChannelTransformEffectImpl(
      RuntimeContent owner,
      ContentObjectType type,
      System.Guid id,
      IValueBufferManager<HdrIntensity> bufferManager,
      object designTimeObjectIdentificator)
      : base(owner,
        type,
        id,
        RgbwaChannelEffect.PropertyNameEffect,
        designTimeObjectIdentificator)
    {
      _bufferManager = bufferManager;
    }

    public IValueBuffer<RgbwColor> Transform(long position, long length, int startChannel, IValueBuffer<RgbwColor> transformBuffer)
    {
      // When there is no prepared effect, all work is skipped and the colour buffer passes through
      // unchanged.
      var transformEffect = (ITransformEffect<TPositionType, HdrIntensity>)PreparedEffect;
      if (transformEffect != null)
      {
        // Sized from the incoming buffer, so every colour gets one intensity slot at the same
        // index.
        var channelCount = transformBuffer.Length;
        var intensityBuffer = _bufferManager.AllocateBuffer(channelCount);
        var intensityData = intensityBuffer.Data;
        var colorData = transformBuffer.Data;

        switch (_channel)
        {
          case RgbwaChannel.Alpha:
            for (var i = 0; i < channelCount; i++)
            {
              intensityData[i].I = colorData[i].A;
            }

            break;

          case RgbwaChannel.Red:
            for (var i = 0; i < channelCount; i++)
            {
              intensityData[i].I = colorData[i].R;
            }

            break;

          case RgbwaChannel.Green:
            for (var i = 0; i < channelCount; i++)
            {
              intensityData[i].I = colorData[i].G;
            }

            break;

          case RgbwaChannel.Blue:
            for (var i = 0; i < channelCount; i++)
            {
              intensityData[i].I = colorData[i].B;
            }
            break;

          case RgbwaChannel.White:
            for (var i = 0; i < channelCount; i++)
            {
              intensityData[i].I = colorData[i].W;
            }

            break;
        }

        // Full alpha means the nested transform sees the raw channel value as an opaque intensity.
        for (var i = 0; i < channelCount; i++)
        {
          intensityData[i].A = 1;
        }

        var transformedIntensityBuffer = transformEffect.Transform(position, length, startChannel, intensityBuffer);
        // Released straight after the nested call, which has already produced its own output
        // buffer.
        intensityBuffer.Release();
        var transformedData = transformedIntensityBuffer.Data;

        // Writes back in place, scaled by the alpha the nested transform returned: red 0.8
        // transformed to I=0.4 with A=0.5 becomes 0.2.
        switch (_channel)
        {
          case RgbwaChannel.Alpha:
            for (var i = 0; i < channelCount; i++)
            {
              colorData[i].A = transformedData[i].I * transformedData[i].A;
            }

            break;

          case RgbwaChannel.Red:
            for (var i = 0; i < channelCount; i++)
            {
              colorData[i].R = transformedData[i].I * transformedData[i].A;
            }

            break;

          case RgbwaChannel.Green:
            for (var i = 0; i < channelCount; i++)
            {
              colorData[i].G = transformedData[i].I * transformedData[i].A;
            }

            break;

          case RgbwaChannel.Blue:
            for (var i = 0; i < channelCount; i++)
            {
              colorData[i].B = transformedData[i].I * transformedData[i].A;
            }

            break;

          case RgbwaChannel.White:
            for (var i = 0; i < channelCount; i++)
            {
              colorData[i].W = transformedData[i].I * transformedData[i].A;
            }

            break;
        }

        transformedIntensityBuffer.Release();
      }

      // The same buffer, changed in place, is returned with an extra reference, so the caller can
      // release its input and the result independently.
      transformBuffer.AddReference();
      return transformBuffer;
    }

    protected override void OnPrepared(long time, long length)
    {
      base.OnPrepared(time, length);

      // Reading the channel here keeps it fixed for all Transform calls until the next prepare.
      _channel = GetPropertyValue<RgbwaChannel, RgbwaChannel>(RgbwaChannelEffect.PropertyChannel);
    }

    Torverex.Content.Model.ContentObjectType IEffect.Type { get { return base.Type;} }
  }
}
