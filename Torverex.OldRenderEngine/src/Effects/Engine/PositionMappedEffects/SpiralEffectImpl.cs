/*
 * Turns 2D target positions into one value per position along a spiral and renders through a
 * nested 1D effect. Position updates compute a key per position from its angle and distance around
 * (0.5, 0.5), and radius or ratio changes invalidate those keys. Prepare then shifts every key by
 * a time-dependent offset, hands the results to the 1D effect as its positions and prepares it.
 * State shared between these calls is guarded by _stateAccess. The reference taken on the prepared
 * effect in Prepare is released in AfterUpdate.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.PositionMappedEffects;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;
using log4net;

namespace Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects
{
    /// <summary>
    /// Implements a render effect that maps the effect coordinates into a polar spiral.
    /// </summary>
    internal sealed class SpiralEffectImpl<TValueType> : RenderEffectImpl<Vector2D, TValueType>
    {
        private const double HalfPi = 0.15915494309189535;
        private const double Sqrt2 = 1.4142135623730951;

        /// <summary>
        /// The number of cycles per render length: the sign sets the direction, and zero keeps the
        /// spiral still.
        /// </summary>
        private double _cycles;
        private IRenderEffect<double, TValueType> _effect1D;
        /// <summary>
        /// Holds one key in [0, 1] per target position. When _keysValid is false, the keys must be
        /// recomputed from _positions before use.
        /// </summary>
        private double[] _keys;
        private bool _keysValid;
        private double _radius = 1.0;
        private Vector2D[] _positions;
        private double[] _positions1D;
        private IRenderEffect<double, TValueType> _preparedEffect;
        /// <summary>
        /// Width divided by height of the last size, used when scaling positions in CalculateKeys.
        /// </summary>
        private double _ratio;
        private readonly object _stateAccess = new object();

        public SpiralEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<TValueType> manager, object designTimeObjectIdentificator)
            : base(owner, type, id, manager, designTimeObjectIdentificator)
        {
        }

        public override void Prepare(long time, long length)
        {
            lock (_stateAccess)
            {
                // Recomputing here picks up any radius or ratio change made since the last
                // position update.
                if (!_keysValid)
                {
                    CalculateKeys(_positions);
                    _keysValid = true;
                }

                _preparedEffect = _effect1D;
                if (_preparedEffect == null)
                    return;

                // This reference is released in AfterUpdate, so each Prepare that reaches this
                // point must be followed by AfterUpdate.
                _preparedEffect.AddReference();

                var numTargetPositions = _keys.Length;
                if (_positions1D == null || _positions1D.Length != numTargetPositions)
                    _positions1D = new double[numTargetPositions];

                double offset = 0;
                // Example: cycles 2, time 300 and length 1000 give 0.6; cycles -2 gives 1 - 0.6 =
                // 0.4; cycles 0 keeps the offset at 0.
                switch (Math.Sign(_cycles))
                {
                    case 1:
                        offset = (_cycles * time / length) % 1;
                        break;
                    case -1:
                        offset = (1 - ((-_cycles * time / length) % 1));
                        break;
                }

                unsafe
                {
                    fixed (double* positions1DValues = _positions1D)
                    {
                        fixed (double* keyValues = _keys)
                        {
                            for (var i = 0; i < numTargetPositions; ++i)
                                positions1DValues[i] = (keyValues[i] + offset) % 1.0;
                        }
                    }
                }

                _preparedEffect.UpdateTargetPositions(_positions1D);
                _preparedEffect.Prepare(time, length);
            }
        }

        public override void AfterUpdate()
        {
            RuntimeContentObject.SafeRelease(_preparedEffect as RuntimeContentObject);

            base.AfterUpdate();
        }

        public override IValueBuffer<TValueType> Render(long time, long length, int startChannel, int channelCount)
        {
            // Returns null when the last Prepare found no 1D effect.
            return _preparedEffect?.Render(time, length, startChannel, channelCount);
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);
            lock(_stateAccess)
            { 
                if (property.Description.Identifier == "Effect")
                {
                    _effect1D = (IRenderEffect<double, TValueType>)((RuntimeProperty<RuntimeContentObject>)property).Value;
                    RuntimeContentObject.SafeRelease(_effect1D as RuntimeContentObject);
                }
                else if (ReferenceEquals(property.Description, SpiralEffect.PropertyRadius))
                {
                    _radius = ((RuntimeProperty<double>)property).Value;
                    _keysValid = false;
                }
                else if (ReferenceEquals(property.Description, SpiralEffect.PropertyCycles))
                { 
                    _cycles = ((RuntimeProperty<double>)property).Value;
                }
                else if (ReferenceEquals(property.Description, RatioAdaptable.PropertyRatio))
                { 
                    _keysValid = false;
                }
            }
        }

        protected override void DoUpdateTargetPositions(Vector2D[] positions)
        {
            lock (_stateAccess)
            {
                _positions = positions;
                var numTargetPositions = positions.Length;
                // The key array is reallocated only when the number of positions changes.
                if (_keys == null || _keys.Length != numTargetPositions)
                {
                    _keys = new double[numTargetPositions];
                }
                CalculateKeys(positions);
                _keysValid = true;
            }
        }

        protected override void DoUpdateSize(Vector2D size)
        {
            var ratio = size.X / size.Y;
            lock (_stateAccess)
            {
                _ratio = ratio;
                _keysValid = false;
            }
            // The 1D effect's size is set to the diagonal times 2π; for example, a size of 3 by 4
            // gives 5 * 2π ≈ 31.4.
            if (_effect1D != null)
            {
                /* the maximum possible perimeter = 2x * PI * radius */
                _effect1D.UpdateSize(Math.Sqrt(size.X * size.X + size.Y * size.Y) * 2 * Math.PI);
            }
        }
        private void CalculateKeys(System.Collections.Generic.ICollection<Vector2D> positions)
        {
            var maxRadius = _radius * Sqrt2;
            double scaleX = 1.0, scaleY = 1.0;
            // The scale factors start at 1 and are adjusted from _ratio by the helper before
            // positions are centred and scaled.
            EffectRatioMappingHelper.GetRatioFactors<TValueType>(this, _ratio, ref scaleX, ref scaleY);
            unsafe
            {
                fixed (double* res = _keys)
                {
                    for (var key = 0; key < positions.Count; ++key)
                    {
                        /* element == b * cosA + j(b * sinA); unit circle radius == sqrt(cosA^2 + sinA^2) == 1 */
                        var cosA = (_positions[key].X - 0.5) * scaleX;
                        var sinA = (_positions[key].Y - 0.5) * scaleY;
                        // This is the distance from the centre, doubled so that an unscaled point
                        // at distance 0.5 gives 1.
                        var currentRadius = Math.Sqrt(cosA * cosA + sinA * sinA) * 2;
                        var alpha = 0.0;
                        // A near-zero horizontal component is treated as a quarter turn, or three
                        // quarters when sinA is negative, which avoids dividing by zero in the
                        // arctangent.
                        if (-Double.Epsilon < cosA && cosA < Double.Epsilon)
                        {
                            cosA = 0;
                            alpha = Math.PI / 2;
                        }
                        else
                            alpha = Math.Atan(Math.Abs(sinA / cosA));
                        // Atan of the absolute ratio lies in 0..π/2. These branches move it into
                        // the right quadrant, so alpha covers 0..2π counterclockwise from the
                        // positive X axis.
                        if (sinA < 0)
                        {
                            if (cosA < 0)
                                alpha += Math.PI;
                            else
                                alpha = 2 * Math.PI - alpha;
                        }
                        else if (cosA < 0)
                            alpha = Math.PI - alpha;

                        // Example with radius 1 and no scaling: position (1, 0.5) has alpha 0 and
                        // currentRadius 1, so the result is 0 - 1.414 = -1.414. The loops below
                        // then wrap it into [0, 1], giving 0.586.
                        var result = alpha * HalfPi - currentRadius * maxRadius;
                        while (result < 0)
                            ++result;
                        while (1 < result)
                            --result;
                        res[key] = result;
                    }
                }
            }
        }
    }
}
