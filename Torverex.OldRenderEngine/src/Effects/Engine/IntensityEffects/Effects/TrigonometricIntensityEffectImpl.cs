/*
 * Renders a periodic intensity pattern along a set of positions, writing one HDR intensity per
 * element of the result buffer. Prepare caches the effect's six properties in fields and reloads
 * them only after OnPropertyChanged has marked them stale. DoUpdateTargetPositions stores the
 * position array that DoRender later reads from its start index. DoRender turns elapsed time and
 * speed into a phase shift, evaluates the chosen waveform at each position, and clamps the result
 * to 0..1 with full alpha.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;
using System;
using Torverex.Base.Utils;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
    internal sealed class TrigonometricIntensityEffectImpl : RenderEffectImpl<double, HdrIntensity>
    {
        public TrigonometricIntensityEffectImpl(RuntimeContent owner, Guid id,
            IValueBufferManager<HdrIntensity> manager, object designTimeObjectIdentificator)
            : base(owner, TrigonometricIntensityEffect.Type, id, manager, designTimeObjectIdentificator)
        {
        }

        public override void Prepare(long time, long length)
        {
            if (_propertiesValid == false)
            {
                _functionKind = GetPropertyValue(TrigonometricIntensityEffect.PropertyFunction);
                _valueOffset = GetPropertyValue(TrigonometricIntensityEffect.PropertyOffset);
                _animationSpeed = GetPropertyValue(TrigonometricIntensityEffect.PropertySpeed);
                _functionAmplitude = GetPropertyValue(TrigonometricIntensityEffect.PropertyAmplitude);
                _functionFrequency = GetPropertyValue(TrigonometricIntensityEffect.PropertyFrequency);
                _functionPhaseShift = GetPropertyValue(TrigonometricIntensityEffect.PropertyPhase);

                _propertiesValid = true;
            }
        }

        protected override void DoUpdateTargetPositions(double[] positions)
        {
            _positions = positions;
        }

        protected override unsafe bool DoRender(long timeOffset, long length, int start, IValueBuffer<HdrIntensity> resultBuffer)
        {
            // Time offset is divided by 100000 and scaled by speed; e.g. offset 200000 at speed
            // 0.5 gives 1.0, one full cycle of shift.
            double timeProgress = timeOffset / 100000.0 * _animationSpeed;

            // Reads resultBuffer.Length positions beginning at start, so the stored array must
            // hold at least start plus that many entries.
            fixed(double* positions = &_positions[start])
            fixed(HdrIntensity *resultPtr = resultBuffer.Data)
            {
                for(int i = 0, iCount = resultBuffer.Length; i < iCount; ++i)
                {
                    float value = (float)CalculateFx(positions[i], _functionKind, timeProgress, _functionFrequency, _valueOffset, _functionAmplitude, _functionPhaseShift);

                    // Amplitude and offset can push values outside 0..1; e.g. sine with amplitude
                    // 1 and offset 0 spans -1..1, and its negative half clamps to 0.
                    resultPtr[i].I = MathHelper.Clamp(value, 0f, 1f);
                    resultPtr[i].A = 1;
                }
            }

            return true;
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            // Any property change invalidates the cache, so the next Prepare reloads all six
            // values.
            _propertiesValid = false;
        }

        private static double CalculateFx(double pos, MathEffectFunctionKind function, double timeProgress, double frequency, double offset, double amplitude, double phase)
        {
            double result = 0;

            // Input is measured in cycles: every function kind repeats once per unit of input.
            double input = pos * frequency + timeProgress + phase;
            switch(function)
            {
                case MathEffectFunctionKind.Sine:
                    result = Math.Sin(2 * Math.PI * input);
                    break;
                case MathEffectFunctionKind.Triangle:
                    // Triangle spans -1..1; input 0.25 gives 1 - 4*|0 - 0| = 1, and input 0.75
                    // gives 1 - 4*|Round(0.5) - 0.5| = 1 - 4*0.5 = -1.
                    result = 1 - 4 * Math.Abs(Math.Round(input - 1 / 4.0) - (input - 1 / 4.0));
                    break;
                case MathEffectFunctionKind.Square:
                    // Math.Sign yields -1 or 1, and 0 exactly at zero crossings.
                    result = Math.Sign(Math.Sin(2 * Math.PI * input));
                    break;
                case MathEffectFunctionKind.Sawtooth:
                    // Sawtooth spans -1 up to just below 1; input 0.25 gives 2*(0.25 - 0) = 0.5,
                    // and input 0.5 gives 2*(0.5 - 1) = -1.
                    result = 2 * (input - Math.Floor(0.5 + input));
                    break;
                case MathEffectFunctionKind.Grid:
                {
                    double inputMod = 2 * Math.PI * input;

                    // Weights 1/2, 1/4 and 1/4 keep the summed magnitude at or below 1.
                    double v0 = Math.Sin(inputMod) / 2;
                    double v1 = Math.Sin(inputMod * 3) / 4;
                    double v2 = Math.Sin(inputMod * 7 + 1) / 4;

                    result = v0 + v1 + v2;
                    break;
                }
                case MathEffectFunctionKind.Meadow:
                {
                    double inputMod = 2 * Math.PI * input;

                    double v0 = Math.Sin(inputMod) / 2;
                    double v1 = Math.Sin(inputMod * 2) / 4;
                    double v2 = Math.Sin(inputMod * 6 + 2) / 4;

                    result = v0 + v1 + v2;
                    break;
                }
            }

            // An unlisted function kind leaves result at 0, so the output is just the offset.
            return result * amplitude + offset;
        }

        private MathEffectFunctionKind _functionKind;
        private double _valueOffset;
        private double _animationSpeed;
        private double _functionAmplitude;
        private double _functionFrequency;
        private double _functionPhaseShift;

        private double[] _positions;
        private bool _propertiesValid;
    }
}
