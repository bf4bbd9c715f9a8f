/*
 * Specializes the channel buffer layer for HdrIntensity values, saving them with a plain copy and
 * recombining them with alpha compositing.
 */
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.Scripting.Compatibility;

namespace A
{
  internal sealed class HdrIntensityBufferLayer : ChannelBufferLayer<HdrIntensity>
  {
    public HdrIntensityBufferLayer()
      : base(new ValueBufferManager<HdrIntensity>(32))
    {
    }

    protected override void Blend(IValueBuffer<HdrIntensity> buffer, ChannelsValues<HdrIntensity> values, float opacity)
    {
      int count = values.Values.Length;
      unsafe
      {
        fixed (HdrIntensity* current = values.Values)
        {
          fixed (HdrIntensity* saved = buffer.Data)
          {
            for (int index = 0; index < count; ++index)
            {
              float alpha = current[index].A * opacity;
              float inverse = 1f - alpha;
              current[index].I = current[index].I * alpha + saved[index].I * inverse;
              current[index].A = alpha + saved[index].A * inverse;
            }
          }
        }
      }
    }

    protected override void Copy(IValueBuffer<HdrIntensity> buffer, ChannelsValues<HdrIntensity> values, int count)
    {
      unsafe
      {
        fixed (HdrIntensity* target = buffer.Data)
        {
          fixed (HdrIntensity* source = values.Values)
          {
            // Copies exactly count entries, which is the channel count taken at Initialize.
            for (int index = 0; index < count; ++index)
              target[index] = source[index];
          }
        }
      }
    }
  }
}
