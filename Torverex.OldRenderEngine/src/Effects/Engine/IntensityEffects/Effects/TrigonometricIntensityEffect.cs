/*
 * Drives intensity along a one-dimensional position axis with a periodic waveform that moves over
 * time. Prepare caches the waveform kind and its parameters, and any property change clears
 * isPrepared so the next Prepare reloads them. DoRender evaluates the waveform for each target
 * from its position, the time and the phase, then clamps the result to 0..1 and writes full alpha.
 */
using System;
using A;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
  public sealed class TrigonometricIntensityEffectFactory : EffectFactory<HdrIntensity>
  {
    public TrigonometricIntensityEffectFactory(IValueBufferManager<HdrIntensity> manager) :
      base(TrigonometricIntensityEffect.Type, manager)
    {
    }

    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
    {
      return new TrigonometricIntensityEffectRenderer(owner, id, this.BufferManager, designTimeObjectIdentificator);
    }
  }

  internal sealed class TrigonometricIntensityEffectRenderer : RenderEffectImpl<double, HdrIntensity>
  {
    private double speed, amplitude, frequency;
    private MathEffectFunctionKind functionKind;
    private double phase;

    private double[] coordinates;

    /// <summary>
    /// Set once Prepare has loaded the properties; OnPropertyChanged clears it.
    /// </summary>
    private bool isPrepared;
    private double offset;

    #region Lifetime

    public TrigonometricIntensityEffectRenderer(RuntimeContent parent, Guid id, IValueBufferManager<HdrIntensity> manager, object tag) :
      base(parent, TrigonometricIntensityEffect.Type, id, manager, tag)
    {
    }

    public override void Prepare(long time, long length)
    {
      if (this.isPrepared)
        return;

      this.functionKind = base.GetPropertyValue<MathEffectFunctionKind, MathEffectFunctionKind>(TrigonometricIntensityEffect.PropertyFunction);
      this.offset = base.GetPropertyValue<double, double>(TrigonometricIntensityEffect.PropertyOffset);
      this.speed = base.GetPropertyValue<double, double>(TrigonometricIntensityEffect.PropertySpeed);
      this.amplitude = base.GetPropertyValue<double, double>(TrigonometricIntensityEffect.PropertyAmplitude);
      this.frequency = base.GetPropertyValue<double, double>(TrigonometricIntensityEffect.PropertyFrequency);
      this.phase = base.GetPropertyValue<double, double>(TrigonometricIntensityEffect.PropertyPhase);

      this.isPrepared = true;
    }

    #endregion

    #region Events

    protected override void DoUpdateTargetPositions(double[] coordinates)
    {
      this.coordinates = coordinates;
    }

    protected override unsafe bool DoRender(long timeStamp, long deltaTimeStamp, int startIndex, IValueBuffer<HdrIntensity> buffer)
    {
      // Time shift in cycles: timeStamp / 100,000 times speed, added to the waveform argument.
      var time = timeStamp / 100000.0 * this.speed;

      // Position pinning starts at startIndex, so coordinates must hold at least startIndex +
      // buffer.Length entries.
      fixed (double* positions = &this.coordinates[startIndex])
      fixed (HdrIntensity* data = buffer.Data)
      for (int i = 0, length = buffer.Length; i < length; i++)
      {
        var value = (float)TrigonometricIntensityEffectRenderer.Evaluate(positions[i], this.functionKind, time, this.frequency, this.offset, this.amplitude, this.phase);
        // Clamped after amplitude and offset are applied: a sine at its peak with amplitude 0.5
        // and offset 0.5 gives exactly 1.
        data[i].I = MathHelper.Clamp<float>(value, 0.0f, 1.0f);
        data[i].A = 1f;
      }

      return true;
    }

    protected override void OnPropertyChanged(RuntimeProperty property)
    {
      this.isPrepared = false;
    }

    #endregion

    private static double Evaluate(double position, MathEffectFunctionKind kind, double time, double frequency, double offset, double amplitude, double phase)
    {
      var result = 0.0;
      // The argument is in cycles, so 1.0 is one full period for every waveform below. A kind not
      // listed leaves result at 0, which yields just the offset.
      var argument = position * frequency + time + phase;
      switch (kind)
      {
        case MathEffectFunctionKind.Sine:
          result = Math.Sin(6.283185307179586 * argument);
          break;

        case MathEffectFunctionKind.Triangle:
          // A triangle between -1 and 1 that peaks at argument 0.25. At 0.25 it gives 1 and at 0
          // it gives 0. At 0.75, Math.Round(0.5) rounds to the even value 0, giving 1 - 4 * 0.5 =
          // -1.
          result = 1.0 - 4.0 * Math.Abs(Math.Round(argument - 0.25) - (argument - 0.25));
          break;

        case MathEffectFunctionKind.Square:
          // The sign of the sine is -1 or 1, and exactly 0 where the sine is zero.
          result = Math.Sign(Math.Sin(6.283185307179586 * argument));
          break;

        case MathEffectFunctionKind.Sawtooth:
        {
          // A sawtooth rising from -1 to 1 in each cycle: argument 0.25 gives 0.5, and argument
          // 0.5 wraps to -1.
          result = 2.0 * (argument - Math.Floor(argument + 0.5));
          break;
        }

        // SinThree and CosThree of this renderer stand where the model's MathEffectFunctionKind has
        // PingPong and Halloween; they are read under the model's names in its order.
        case MathEffectFunctionKind.PingPong:
        {
          double angle = 6.283185307179586 * argument;
          // Weights of 1/2, 1/4 and 1/4 keep the sum of the three sines within -1..1.
          var first = Math.Sin(angle) / 2.0;
          var second = Math.Sin(angle * 3.0) / 4.0;
          var third = Math.Sin(angle * 7.0 + 1.0) / 4.0;
          result = first + second + third;
          break;
        }

        case MathEffectFunctionKind.Halloween:
        {
          double angle = 6.283185307179586 * argument;
          var first = Math.Sin(angle) / 2.0;
          var second = Math.Sin(angle * 2.0) / 4.0;
          var third = Math.Sin(angle * 6.0 + 2.0) / 4.0;
          result = first + second + third;
          break;
        }
      }

      // Scales and shifts the -1..1 waveform; clamping is left to DoRender.
      return result * amplitude + offset;
    }
  }
}
