/*
 * Simulates a list of moving, fading and shrinking particles and paints them onto a set of 2D
 * target positions. Scripts add particles through CreateParticle. Prepare ages and moves them
 * based on how far the playback position advanced, and DoRender blends each one onto the target
 * points within its radius. Points are found through a spatial tree cached per start channel.
 * DoUpdateSize and DoUpdateTargetPositions rescale the positions into an aspect-corrected space
 * and discard the cached trees. A ReaderWriterLockSlim guards the particle list, because particles
 * may be added while Prepare and DoRender iterate it.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    internal sealed class LiveParticleEffectImpl : RenderEffectImpl<Vector2D, ProPhotoColor>
    {
        /// <summary>
        /// Age scale for fade and decay: an age of this many position units gives a lifeFactor of
        /// 1. With a fade of 1, a particle is fully transparent at that age.
        /// </summary>
        private const double ParticleLifetime = 10000000;

        private readonly IValueBufferManager<int> _intBufferManager;

        private readonly IValueBufferManager<double> _doubleBufferManager;

        /// <summary>
        /// Trees are keyed by start channel, since each one indexes only the slice of _positions
        /// starting at that channel and spanning the render buffer length.
        /// </summary>
        private readonly Dictionary<int, Static2DTree> _cachedTrees = new Dictionary<int, Static2DTree>();

        private readonly object _cachedTreesAccess = new object();

        /// <summary>
        /// Target positions with Y flipped (1 - Y) and not yet scaled by the aspect factors. They
        /// are kept so _positions can be rebuilt whenever the size changes.
        /// </summary>
        private Vector2D[] _positionsOriginal = new Vector2D[0];

        private Vector2D _currentSize;

        private double _gravityAngle;

        private Vector2D _gravityDirection;

        private double _decay;

        private double _fade;

        private double _movementAngle;

        private double _movementAngleVariance;

        private double _movementJitter;

        /// <summary>
        /// The shorter axis has factor 1 and the longer axis has the aspect ratio; see
        /// DoUpdateSize. Positions, particle coordinates and spawn geometry are all multiplied by
        /// these factors.
        /// </summary>
        private double _heightFactor;

        private double _widthFactor;

        private Vector2D[] _positions;

        /// <summary>
        /// The last playback position seen by Prepare, and the step taken then. Together they turn
        /// successive positions into elapsed time.
        /// </summary>
        private long _lastPosition;

        private long _lastTimeDiff;

        private readonly Random _random = new Random();

        private static readonly Vector2D _center = new Vector2D(0.5, 0.5);

        private readonly LinkedList<Particle> _currentParticles = new LinkedList<Particle>();

        private readonly ReaderWriterLockSlim _particleListAccess = new ReaderWriterLockSlim();

        /// <summary>
        /// Per-particle state. StartPos, Velocity, Gravity and Angle are fixed at creation. Age,
        /// CurrentPosition and JitterProgress are advanced by Prepare and read by DoRender.
        /// </summary>
        private sealed class Particle
        {
            public Particle(ProPhotoColor color, Vector2D startPos, double velocity, double gravity, double angle, double angleVariance, double size)
            {
                Color = color;
                StartPos = startPos;
                CurrentPosition = startPos;
                Size = size;
                Velocity = velocity;
                Gravity = gravity;
                // The stored angle already includes this particle's random variance, so later
                // changes to _movementAngle do not turn existing particles.
                Angle = angle + angleVariance;
                JitterProgress = 0;
            }

            public ProPhotoColor Color { get; }

            public Vector2D StartPos { get; }

            public Vector2D CurrentPosition { get; set; }

            public long Age { get; set; }

            public double Velocity { get; }

            public double Gravity { get; }

            public double Angle { get; }

            public double Size { get; }

            public double JitterProgress { get; set; }
        } // class Particle

        public LiveParticleEffectImpl(RuntimeContent owner, Guid id, IValueBufferManager<ProPhotoColor> bufferManager, IValueBufferManager<int> intBufferManager, IValueBufferManager<double> doubleBufferManager, object designTimeObjectIdentifier)
            : base(owner, LiveParticleEffect.Type, id, bufferManager, designTimeObjectIdentifier)
        {
            _intBufferManager = intBufferManager;
            _doubleBufferManager = doubleBufferManager;

            _gravityAngle = LiveParticleEffect.PropertyGravityAngle.InitialValue;
            _decay = LiveParticleEffect.PropertyDecay.InitialValue;
            _fade = LiveParticleEffect.PropertyFade.InitialValue;
            _movementAngle = LiveParticleEffect.PropertyMovementAngle.InitialValue;
            _movementAngleVariance = LiveParticleEffect.PropertyMovementAngleVariance.InitialValue;
            _movementJitter = LiveParticleEffect.PropertyMovementJitter.InitialValue;
        }

        /// <summary>
        /// Offset is clamped to [0, 1] and selects a point along the spawn edge, as traced in
        /// CalculateStartPosition. A start position with a NaN coordinate silently drops the
        /// particle.
        /// </summary>
        [ContentObjectMethod("CreateParticle")]
        public void CreateParticle(double offset, double size, double velocity, double gravity, double colorRed, double colorGreen, double colorBlue)
        {
            if (offset < 0)
            {
                offset = 0;
            }
            else if (offset > 1)
            {
                offset = 1;
            }

            // NextDouble is in [0, 1), so this factor lies in [-1, 1) and the variance spreads
            // evenly around the base angle.
            var angleVariance = (_random.NextDouble()*2 - 1)*_movementAngleVariance;

            var position = CalculateStartPosition(size, offset);
            if (double.IsNaN(position.X) || double.IsNaN(position.Y))
            {
                return;
            }

            try
            {
                _particleListAccess.EnterWriteLock();
                // Alpha is always 1 at creation; fading is applied only at render time from the
                // particle's age.
                _currentParticles.AddLast(new Particle(new ProPhotoColor((float) colorRed, (float) colorGreen, (float) colorBlue, 1f), position, velocity, gravity, _movementAngle, angleVariance, size));
            }
            finally
            {
                _particleListAccess.ExitWriteLock();
            }
        }

        /// <summary>
        /// Elapsed time comes from the step since the last call. A forward step is used and
        /// remembered. A backward jump reuses the previous step so particles keep moving. An
        /// unchanged position gives 0. For example, going from 1000 to 1500 gives 500; a following
        /// jump to 200 gives 500 again.
        /// </summary>
        public override void Prepare(long position, long length)
        {
            long timeDiff = 0;
            if (_lastPosition < position)
            {
                timeDiff = _lastTimeDiff = position - _lastPosition;
            }
            else if (_lastPosition != position)
            {
                timeDiff = _lastTimeDiff;
            }
            _lastPosition = position;

            try
            {
                // The upgradeable read lock lets this loop upgrade to a write lock when it removes
                // a particle. Plain readers in DoRender can still run at the same time.
                _particleListAccess.EnterUpgradeableReadLock();
                var x = _currentParticles.First;
                while (x != null)
                {
                    var particle = x.Value;
                    // Unit vector along the particle's angle, with its components weighted by the
                    // aspect factors before normalizing. dir90 is the perpendicular vector, used
                    // for sideways jitter.
                    var baseDir = new Vector2D(Math.Cos(particle.Angle)*_heightFactor, Math.Sin(particle.Angle)*_widthFactor);
                    baseDir.Normalize();
                    var angle90 = particle.Angle + Math.PI/2;
                    var dir90 = new Vector2D(Math.Cos(angle90)*_heightFactor, Math.Sin(angle90)*_widthFactor);
                    dir90.Normalize();

                    particle.Age += timeDiff;

                    // Motion is evaluated from the start point each time, not integrated. With t =
                    // Age / 1,000,000, the position is start + velocity·t along the angle +
                    // gravity·t² along the gravity direction + jitter. For example, an age of
                    // 2,000,000 gives t = 2 and a gravity term of 4·gravity.
                    var ageFactor = particle.Age/1000000.0;
                    var squaredAgeFactor = ageFactor*ageFactor;

                    // JitterProgress is a random walk, so the sideways offset drifts over time
                    // rather than flickering each frame.
                    var jitter = particle.JitterProgress*_movementJitter*0.002;
                    var size = particle.Size;
                    var ptPos = particle.StartPos + baseDir*particle.Velocity*ageFactor + _gravityDirection*particle.Gravity*squaredAgeFactor + dir90*jitter;
                    var lifeFactor = particle.Age/ParticleLifetime;
                    // A particle is culled once it is more than its size outside the unit square,
                    // so it can leave the frame fully before disappearing. It is also culled once
                    // it has fully faded or shrunk to nothing.
                    if (ptPos.X < -size || ptPos.X > 1 + size || ptPos.Y < -size || ptPos.Y > 1 + size || _fade*lifeFactor >= 1 || _decay*lifeFactor >= 1)
                    {
                        try
                        {
                            _particleListAccess.EnterWriteLock();
                            // Advance the iterator before removing the node so the loop can go on.
                            // The finally block still releases the write lock when continue leaves
                            // the try.
                            var tmp = x;
                            x = x.Next;
                            _currentParticles.Remove(tmp);
                            continue;
                        }
                        finally
                        {
                            _particleListAccess.ExitWriteLock();
                        }
                    }
                    particle.CurrentPosition = ptPos;
                    // The step lies in (-0.5, 0.5], so the walk has no bias to either side.
                    particle.JitterProgress += 0.5 - _random.NextDouble();
                    x = x.Next;
                }
            }
            finally
            {
                _particleListAccess.ExitUpgradeableReadLock();
            }
        }

        protected override void OnDestroy()
        {
            // Trees are cleared before the lock is disposed and before the base teardown.
            DiscardTrees();
            _particleListAccess.Dispose();

            base.OnDestroy();
        }

        protected override void OnInitializing(DesignTimeContentObject spec)
        {
            base.OnInitializing(spec);

            _movementAngle = spec.GetPropertyValue(LiveParticleEffect.PropertyMovementAngle);
            _movementAngleVariance = spec.GetPropertyValue(LiveParticleEffect.PropertyMovementAngleVariance);
            _gravityAngle = spec.GetPropertyValue(LiveParticleEffect.PropertyGravityAngle);
            _movementJitter = spec.GetPropertyValue(LiveParticleEffect.PropertyMovementJitter);
            _decay = spec.GetPropertyValue(LiveParticleEffect.PropertyDecay);
            _fade = spec.GetPropertyValue(LiveParticleEffect.PropertyFade);

            // The gravity direction is divided by the current size per axis, then normalized. This
            // relies on DoUpdateSize having set a non-zero _currentSize.
            _gravityDirection = new Vector2D(Math.Cos(_gravityAngle)/_currentSize.X, Math.Sin(_gravityAngle)/_currentSize.Y);
            _gravityDirection.Normalize();
        }

        protected override void DoUpdateTargetPositions(Vector2D[] positions)
        {
            var count = positions.Length;
            _positionsOriginal = new Vector2D[count];
            for (var i = 0; i < count; i++)
            {
                // Y is flipped so that 0 sits at the opposite edge from the incoming coordinates.
                _positionsOriginal[i] = new Vector2D(positions[i].X, 1 - positions[i].Y);
            }

            InternalUpdateTargetPositions();
        }

        protected override void DoUpdateSize(Vector2D size)
        {
            _currentSize = size;
            // Aspect factors scale the longer axis up. For example, a size of 200×100 gives a
            // width factor of 2 and a height factor of 1, so one unit of distance means the same
            // on both axes.
            if (size.X > size.Y)
            {
                _widthFactor = size.X/size.Y;
                _heightFactor = 1;
            }
            else
            {
                _widthFactor = 1;
                _heightFactor = size.Y/size.X;
            }

            // Recomputed here because it depends on the size; OnInitializing computes it the same
            // way from the property values.
            _gravityDirection = new Vector2D(Math.Cos(_gravityAngle)/size.X, Math.Sin(_gravityAngle)/size.Y);
            _gravityDirection.Normalize();

            InternalUpdateTargetPositions();
        }

        /// <summary>
        /// Always returns true. The buffer is cleared first, so with no particles the output is all
        /// zero.
        /// </summary>
        protected override unsafe bool DoRender(long currentTime, long length, int startChannel, IValueBuffer<ProPhotoColor> targetBuffer)
        {
            Array.Clear(targetBuffer.Data, 0, targetBuffer.Length);

            int lockedParticleCount;
            try
            {
                _particleListAccess.EnterReadLock();
                lockedParticleCount = _currentParticles.Count;
            }
            finally
            {
                _particleListAccess.ExitReadLock();
            }

            if (lockedParticleCount > 0)
            {
                Static2DTree tree;
                lock (_cachedTreesAccess)
                {
                    _cachedTrees.TryGetValue(startChannel, out tree);
                }
                if (tree == null)
                {
                    // The tree gets pooled arrays through the allocation callbacks. Each release
                    // callback receives the context object handed out by AllocTree*Array, which is
                    // the pooled buffer, and returns it to its pool.
                    tree = new Static2DTree(
                        _positions,
                        startChannel,
                        targetBuffer.Length,
                        AllocTreeIntArray,
                        size => ((IValueBuffer<int>)size).Release(),
                        AllocTreeDoubleArray,
                        size => ((IValueBuffer<double>)size).Release()
                    );
                    lock (_cachedTreesAccess)
                    {
                        _cachedTrees[startChannel] = tree;
                    }
                }

                var searchContext = tree.CreateSearchContext();
                // Sized to the render length, enough to hold every index the tree can return for
                // this channel slice.
                var resultBuffer = _intBufferManager.AllocateBuffer(targetBuffer.Length);
                var results = resultBuffer.Data;
                fixed (ProPhotoColor* dstPtr = targetBuffer.Data)
                fixed (Vector2D* posPtr = &_positions[startChannel])
                {
                    try
                    {
                        _particleListAccess.EnterReadLock();

                        var x = _currentParticles.First;
                        while (x != null)
                        {
                            var particle = x.Value;
                            var particleColor = particle.Color;
                            // Size is treated as a diameter. Alpha and radius both shrink linearly
                            // with age; for example, fade 0.5 at age 5,000,000 gives alpha 0.75.
                            var particleSize = particle.Size*0.5;
                            var ageFactor = particle.Age/ParticleLifetime;
                            var alphaFactor = (float) (1 - _fade*ageFactor);
                            var curSize = particleSize*(1 - _decay*ageFactor);
                            if (alphaFactor <= 0 || curSize <= 0)
                            {
                                x = x.Next;
                                continue;
                            }
                            var curSizeSqare = curSize*curSize;
                            var curSizeInvert = 1/curSize;
                            // Particle coordinates are scaled into the same aspect-corrected space
                            // as _positions before searching.
                            var curX = particle.CurrentPosition.X*_widthFactor;
                            var curY = particle.CurrentPosition.Y*_heightFactor;
                            // The tree returns points inside the bounding square. The
                            // squared-distance test below narrows the result to the circle.
                            var rangeRect = new StableRectangle(curX - curSize, curY - curSize, curX + curSize, curY + curSize);
                            var end = tree.Find(rangeRect, results, searchContext);
                            for (var i = 0; i < end; i++)
                            {
                                var idx = results[i];
                                var pos = posPtr + idx;
                                var distX = curX - pos->X;
                                var distY = curY - pos->Y;
                                var squaredDist = distX*distX + distY*distY;
                                if (squaredDist < curSizeSqare)
                                {
                                    // Weight falls linearly from alphaFactor at the center to 0 at
                                    // the rim. For example, at half the radius with full alpha it
                                    // is 0.5, so the color becomes an even mix of the particle and
                                    // the existing value. Alpha accumulates in the same way.
                                    var factor1 = (1f - (float) (Math.Sqrt(squaredDist)*curSizeInvert))*alphaFactor;
                                    var factor2 = 1 - factor1;

                                    var target = dstPtr + idx;
                                    target->R = (particleColor.R*factor1) + (factor2*target->R);
                                    target->G = (particleColor.G*factor1) + (factor2*target->G);
                                    target->B = (particleColor.B*factor1) + (factor2*target->B);
                                    target->A = factor1 + (factor2*target->A);
                                }
                            }
                            x = x.Next;
                        }
                    }
                    finally
                    {
                        _particleListAccess.ExitReadLock();
                    }
                }
                resultBuffer.Release();
            }

            return true;
        }

        /// <summary>
        /// The existing array is reused when the count matches. Cached trees are discarded because
        /// they were built over the old coordinates.
        /// </summary>
        private void InternalUpdateTargetPositions()
        {
            var count = _positionsOriginal.Length;
            if (_positions == null || _positions.Length != count)
            {
                _positions = new Vector2D[count];
            }
            for (var i = 0; i < count; i++)
            {
                var p = _positionsOriginal[i];
                p.X *= _widthFactor;
                p.Y *= _heightFactor;
                _positions[i] = p;
            }

            DiscardTrees();
        }

        private void DiscardTrees()
        {
            lock (_cachedTreesAccess)
            {
                foreach (var tree in _cachedTrees)
                {
                    tree.Value.Clear();
                }
                _cachedTrees.Clear();
            }
        }

        /// <summary>
        /// Picks a start point on the frame edge behind the movement direction, pushed a quarter of
        /// the particle size outward. The direction is reversed, and three angles give points on
        /// the unit square: for an axis angle, the two corners and the midpoint of that edge.
        /// Tracing a movement angle of 0: the points are (0,1), (0,0.5) and (0,0), the center is
        /// (0,0) and start is (0,1). The result is (-size/4, 1 - offset), so offset sweeps the left
        /// edge from top to bottom.
        /// </summary>
        private Vector2D CalculateStartPosition(double particleSize, double offset)
        {
            double angle;
            if (_movementAngle > Math.PI)
            {
                angle = _movementAngle - Math.PI;
            }
            else
            {
                angle = _movementAngle + Math.PI;
            }

            var sin = Math.Sin(angle);
            var cos = Math.Cos(angle);

            var additionalOffset = new Vector2D(cos*particleSize*0.25, sin*particleSize*0.25);

            var angleCornerLeftRaw = angle - Math.PI/4;
            var angleCornerCenterRaw = angle;
            var angleCornerRightRaw = angle + Math.PI/4;

            var curQuarterRawAngle = Math.PI/4;
            // When the right angle falls strictly inside a quarter sector, which happens for
            // diagonal directions, the three angles snap to corners. For a movement angle of π/4,
            // the points become (0,1), (0,0) and (1,0): the corner behind the motion and its two
            // neighbors.
            for (var i = 0; i < 4; i++)
            {
                var nextAngle = curQuarterRawAngle + Math.PI/2;
                if (angleCornerRightRaw > curQuarterRawAngle && angleCornerRightRaw < nextAngle)
                {
                    angleCornerRightRaw = nextAngle;
                    angleCornerCenterRaw = angleCornerRightRaw - Math.PI/2;
                    angleCornerLeftRaw = angleCornerRightRaw - Math.PI;
                    break;
                }
                curQuarterRawAngle += Math.PI/2;
            }

            var cosLeft = Math.Cos(angleCornerLeftRaw);
            var sinLeft = Math.Sin(angleCornerLeftRaw);
            var cosCenter = Math.Cos(angleCornerCenterRaw);
            var sinCenter = Math.Sin(angleCornerCenterRaw);
            var cosRight = Math.Cos(angleCornerRightRaw);
            var sinRight = Math.Sin(angleCornerRightRaw);

            // Scaling the direction by (|cos| + |sin|) / 2 puts axis angles on edge midpoints and
            // diagonal angles on corners of the unit square around (0.5, 0.5).
            var cornerLeft = _center + new Vector2D(cosLeft, sinLeft)*(Math.Abs(cosLeft) + Math.Abs(sinLeft))*0.5;
            var cornerCenter = _center + new Vector2D(cosCenter, sinCenter)*(Math.Abs(cosCenter) + Math.Abs(sinCenter))*0.5;
            var cornerRight = _center + new Vector2D(cosRight, sinRight)*(Math.Abs(cosRight) + Math.Abs(sinRight))*0.5;

            var rangeLeftRight = cornerCenter - cornerLeft;
            rangeLeftRight.X = Math.Abs(_widthFactor*rangeLeftRight.X);
            rangeLeftRight.Y = Math.Abs(_heightFactor*rangeLeftRight.Y);
            var halfWidth = rangeLeftRight.Length;

            var rangeTopBot = cornerCenter - cornerRight;
            rangeTopBot.X = Math.Abs(_widthFactor*rangeTopBot.X);
            rangeTopBot.Y = Math.Abs(_heightFactor*rangeTopBot.Y);
            var halfHeight = rangeTopBot.Length;

            var angleDiffToCenter = angleCornerRightRaw - angle + Math.PI/4;
            var cosAngleDiff = Math.Abs(Math.Cos(angleDiffToCenter));
            var sinAngleDiff = Math.Abs(Math.Sin(angleDiffToCenter));
            var particleSizeNormalizedW = cos/_widthFactor;
            var particleSizeNormalizedH = sin/_heightFactor;
            var center = cornerRight + new Vector2D(particleSizeNormalizedW*halfHeight, particleSizeNormalizedH*halfHeight)*cosAngleDiff;
            var start = cornerLeft;
            // Only an exact multiple of π/2 takes the cosine weighting; every other angle uses the
            // sine of the corner difference.
            if (Math.Abs(angle%(Math.PI/2)) < double.Epsilon)
            {
                start += new Vector2D(particleSizeNormalizedW*halfWidth, particleSizeNormalizedH*halfWidth)*cosAngleDiff;
            }
            else
            {
                start += new Vector2D(particleSizeNormalizedW*halfWidth, particleSizeNormalizedH*halfWidth)*sinAngleDiff;
            }

            // The offset interpolates from center toward start. X uses offset or 1 - offset
            // depending on its sign, while Y always uses 1 - offset.
            var vector = start - center;
            if (vector.X < 0)
            {
                vector.X *= 1 - offset;
            }
            else
            {
                vector.X *= offset;
            }
            vector.Y *= 1 - offset;

            return center + vector + additionalOffset;
        }

        /// <summary>
        /// Pool-backed allocator for the tree. The pooled buffer is passed out as the context, so
        /// the tree's release callback can return it.
        /// </summary>
        private int[] AllocTreeIntArray(int size, out object context)
        {
            var buffer = _intBufferManager.AllocateBuffer(size);
            context = buffer;
            return buffer.Data;
        }

        private double[] AllocTreeDoubleArray(int size, out object context)
        {
            var buffer = _doubleBufferManager.AllocateBuffer(size);
            context = buffer;
            return buffer.Data;
        }
    }
}
