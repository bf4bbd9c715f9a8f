/*
 * Turns each 2D target position into a 1D key: its ratio-scaled angle around the centre (0.5,
 * 0.5), as a fraction of a turn. Keys outside the inscribed circle become NaN unless FillExterior
 * is set. Keys are rebuilt eagerly when positions change and lazily in Prepare after a size, ratio
 * or fill change. Prepare shifts the keys by a time-based offset, hands them to the nested 1D
 * effect as its target positions and prepares it, and Render then blanks the NaN channels. Prepare
 * adds a reference that AfterUpdate releases, and _stateAccess guards the state shared by Prepare,
 * property changes and position and size updates.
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
    /// Implements a render effect that maps the effect coordinates in a tangential manner.
    /// </summary>
    internal sealed class TangentialEffectImpl<TValueType> : RenderEffectImpl<Vector2D, TValueType>
    {
        /// <summary>
        /// This is 1/(2*pi), not half of pi.
        /// </summary>
        private const double HalfPi = 0.15915494309189535;

        /// <summary>
        /// The sign sets the direction of rotation and the magnitude sets how many turns are made
        /// over one Prepare length; zero keeps the mapping still.
        /// </summary>
        private double _cycles;
        /// <summary>
        /// Set only through the effect property; _preparedEffect is the copy taken in Prepare, so
        /// Render and AfterUpdate act on the effect that received the reference.
        /// </summary>
        private IRenderEffect<double, TValueType> _effect1D;
        private bool _fillExterior;
        /// <summary>
        /// One key per target position, either in 0..1 or NaN for exterior points.
        /// </summary>
        private double[] _keys;
        private bool _keysValid;
        /// <summary>
        /// CalculateKeys reads this array and not its parameter, so it must hold the positions that
        /// _keys was sized for.
        /// </summary>
        private Vector2D[] _positions;
        /// <summary>
        /// Reused across Prepare calls and passed to the nested effect as its target positions.
        /// </summary>
        private double[] _positions1D;
        private IRenderEffect<double, TValueType> _preparedEffect;
        /// <summary>
        /// Width divided by height, set only in DoUpdateSize and handed to the ratio helper when
        /// keys are rebuilt.
        /// </summary>
        private double _ratio;
        private readonly object _stateAccess = new object();

        /// <summary>
        /// Cycles and fill are read here, while the nested effect and the ratio keep their defaults
        /// until a property change or a size update sets them.
        /// </summary>
        public TangentialEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<TValueType> manager, object designTimeObjectIdentificator)
            : base(owner, type, id, manager, designTimeObjectIdentificator)
        {
            _cycles = GetPropertyValue<double, double>(TangentialEffect.PropertyCycles);
            _fillExterior =  GetPropertyValue<bool, bool>(TangentialEffect.PropertyFillExterior);
        }

        /// <summary>
        /// Uses _keys, so DoUpdateTargetPositions must have run before the first Prepare.
        /// </summary>
        public override void Prepare(long time, long length)
        {
            lock (_stateAccess)
            {
                if (!_keysValid)
                {
                    CalculateKeys(_positions);
                    _keysValid = true;
                }

                _preparedEffect = _effect1D;
                if (_preparedEffect == null)
                    return;

                _preparedEffect.AddReference();

                var numTargetPositions = _keys.Length;
                if (_positions1D == null || _positions1D.Length != numTargetPositions)
                    _positions1D = new double[numTargetPositions];

                double offset = 0;
                // For example, 2 cycles at a quarter of the length give an offset of 0.5, and -0.5
                // cycles at half the length give 1 - 0.25 = 0.75.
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
                            // For example, key 0.9 with offset 0.25 becomes 0.15. A NaN key leaves
                            // its slot at its previous value, which is 0 in a new array, and
                            // Render overwrites those channels.
                            for (var i = 0; i < numTargetPositions; ++i)
                                if (!double.IsNaN(keyValues[i]))
                                    positions1DValues[i] = (keyValues[i] + offset) % 1.0;
                        }
                    }
                }

                // Positions are passed before Prepare so that the nested effect prepares against
                // the new keys.
                _preparedEffect.UpdateTargetPositions(_positions1D);
                _preparedEffect.Prepare(time, length);
            }
        }

        public override void AfterUpdate()
        {
            // Drops the reference added in Prepare.
            RuntimeContentObject.SafeRelease(_preparedEffect);

            base.AfterUpdate();
        }

        public override IValueBuffer<TValueType> Render(long time, long length, int startChannel, int channelCount)
        {
            if (_preparedEffect == null)
                return null;
            var buffer = _preparedEffect.Render(time, length, startChannel, channelCount);
            // _keys is indexed by absolute channel and the buffer by relative channel, so
            // startChannel + channelCount must not exceed the number of keys.
            for (int targetChannel = 0, sourceChannel = startChannel; targetChannel < channelCount; targetChannel++, sourceChannel++)
            {
                // Channels whose key is NaN lie outside the circle and are set to the value type's
                // default, whatever the nested effect rendered there.
                if (double.IsNaN(_keys[sourceChannel]))
                    buffer.Data[targetChannel] = default(TValueType);
            }
            return buffer;
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);
            lock (_stateAccess)
            { 
                if (property.Description.Identifier == TangentialEffect.PropertyNameEffect)
                {
                    _effect1D = (IRenderEffect<double, TValueType>)((RuntimeProperty<RuntimeContentObject>)property).Value;
                    // The property holds the nested effect and lets the previous one go; reading
                    // it adds a reference only when ManageReferenceCounterOnValueAccess is set,
                    // and only that one is released here.
                    if (RuntimeContentObject.ManageReferenceCounterOnValueAccess)
                        RuntimeContentObject.SafeRelease(_effect1D);
                }
                else if (ReferenceEquals(property.Description, TangentialEffect.PropertyFillExterior))
                {
                    _fillExterior = ((RuntimeProperty<bool>)property).Value;
                    // Exterior filling decides NaN versus a real key, so the keys must be
                    // recomputed.
                    _keysValid = false;
                }
                else if (ReferenceEquals(property.Description, TangentialEffect.PropertyCycles)) 
                {
                    // Cycles only change the offset computed in Prepare, so the keys stay valid.
                    _cycles = ((RuntimeProperty<double>)property).Value;
                }
                else if (ReferenceEquals(property.Description, RatioAdaptable.PropertyRatio))
                { 
                    // Only marks the keys for rebuilding at the next Prepare.
                    _keysValid = false;
                }
            }
        }

        /// <summary>
        /// Keys are rebuilt here at once, and _keys is resized first because CalculateKeys writes
        /// straight into it.
        /// </summary>
        protected override void DoUpdateTargetPositions(Vector2D[] positions)
        {
            lock (_stateAccess)
            {
                _positions = positions;
                var numTargetPositions = positions.Length;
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
            // For example, a size of 2 by 1 gives a ratio of 2.
            var ratio = size.X / size.Y;
            lock (_stateAccess)
            {
                _ratio = ratio;
                _keysValid = false;
            }
            // The nested size is the diagonal times 2*pi; for example, a size of 3 by 4 gives 5 *
            // 2 * pi, which is about 31.4. This runs outside the lock.
            if (_effect1D != null)
            {
                /* the maximum possible perimeter = 2x * PI * radius */
                _effect1D.UpdateSize(Math.Sqrt(size.X * size.X + size.Y * size.Y) * 2 * Math.PI);
            }
        }

        /// <summary>
        /// Key is the angle as a fraction of a turn, from 0 at +X counterclockwise. For example,
        /// the point (0.5, 1) gets 0.25.
        /// </summary>
        private void CalculateKeys(System.Collections.Generic.ICollection<Vector2D> positions)
        {
            // Both factors start at 1 and are passed by reference so the ratio helper can scale
            // one axis.
            double scaleX = 1.0, scaleY = 1.0;
            EffectRatioMappingHelper.GetRatioFactors<TValueType>(this, _ratio, ref scaleX, ref scaleY);
            unsafe
            {
                fixed (double* res = _keys)
                {
                    // The loop is bounded by the parameter but indexes _positions and _keys, so
                    // all three must have the same length.
                    for (var key = 0; key < positions.Count; ++key)
                    {
                        /* element == b * cosA + j(b * sinA); unit circle radius == sqrt(cosA^2 + sinA^2) == 1 */
                        var cosA = (_positions[key].X - 0.5) * scaleX;
                        var sinA = (_positions[key].Y - 0.5) * scaleY;
                        // Radius is doubled so the inscribed circle of the unit square has radius
                        // 1.
                        var currentRadius = Math.Sqrt(Math.Abs(cosA * cosA) + Math.Abs(sinA * sinA)) * 2;
                        var alpha = 0.0;
                        // A cosA of zero sets the angle to pi/2 before the sign correction, so
                        // (0.5, 0) gets 3*pi/2 and key 0.75, and the centre itself gets key 0.25.
                        if (-Double.Epsilon < cosA && cosA < Double.Epsilon)
                        {
                            cosA = 0;
                            alpha = Math.PI / 2;
                        }
                        else
                            alpha = Math.Atan(Math.Abs(sinA / cosA));
                        // For example, (0, 0.5) has cosA -0.5 and sinA 0, so Atan gives 0 and the
                        // angle becomes pi, which gives key 0.5.
                        if (sinA < 0)
                        {
                            if (cosA < 0)
                                alpha += Math.PI;
                            else
                                alpha = 2 * Math.PI - alpha;
                        }
                        else if (cosA < 0)
                            alpha = Math.PI - alpha;

                        /* this is the same as alpha / (2 * PI) */
                        var result = alpha * HalfPi;
                        // Alpha already lies in 0..2*pi, so these loops only guard the range, and
                        // a result of exactly 1 is kept.
                        while (result < 0)
                            ++result;
                        while (1 < result)
                            --result;
                        // The corners of the square reach a radius of about 1.414, so without
                        // FillExterior they get NaN.
                        if (currentRadius <= 1 || _fillExterior)
                            res[key] = result;
                        else
                            res[key] = double.NaN;
                    }
                }
            }
        }

    }
}
