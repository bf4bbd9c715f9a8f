/*
 * Simulates and draws particles over a set of target points. Scripts call CreateParticle to spawn
 * a particle on the viewport edge opposite the movement angle. Prepare advances each particle's
 * age by the time since its last call, recomputes its position from start point, velocity, gravity
 * and jitter, and removes it once it has left the unit square by more than its size. DoRender then
 * blends a shrinking, fading disc per particle onto nearby points, found through per-buffer query
 * objects built from the aspect-corrected point array. DoUpdateSize and DoUpdateTargetPositions
 * rebuild that array and discard the query objects, and a reader-writer lock guards the particle
 * list while a plain lock guards the query map.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using A;

    using Torverex.Contracts.Internal.Utils;
    using Torverex.Content.Model;
    using Torverex.Content.Model.ColorEffects.Effects;
    using Torverex.Scripting.Compatibility;

    /// <summary>
    /// Particle effect driven by scripts: CreateParticle adds particles, Prepare moves them and
    /// drops those that leave the area, and DoRender blends each live particle as a soft disc onto the
    /// points near it.
    /// </summary>
    internal sealed class RuntimeLiveParticleEffect : RenderEffectImpl<Vector2D, ProPhotoColor>
    {
        /// <summary>
        /// Middle of the unit viewport; CalculateSpawnPosition measures its edge and corner points
        /// from here.
        /// </summary>
        private static readonly Vector2D Center = new Vector2D(0.5D, 0.5D);

        /// <summary>
        /// One query object per buffer handle, built lazily in DoRender from scaledPoints;
        /// ClearDataHandlers calls K() on each and empties the map whenever the geometry changes or
        /// the effect is destroyed.
        /// </summary>
        private readonly Dictionary<int, QPD> dataHandlers = new Dictionary<int, QPD>();
        private readonly object dataHandlersLock = new object();
        /// <summary>
        /// Shared by CreateParticle, which draws the angle variance, and Prepare, which draws the
        /// jitter steps.
        /// </summary>
        private readonly Random random = new Random();
        /// <summary>
        /// Every read or write of this list holds particlesLock, because scripts add particles
        /// while Prepare and DoRender walk the list.
        /// </summary>
        private readonly LinkedList<Particle> particles = new LinkedList<Particle>();
        /// <summary>
        /// Prepare holds the upgradeable read lock while walking and takes the write lock only to
        /// unlink a particle that has left the area; DoRender and the count check hold plain read
        /// locks.
        /// </summary>
        private readonly ReaderWriterLockSlim particlesLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Sources for the int and double buffers that the query objects request through
        /// AllocateKeyBuffer and AllocateValueBuffer; the int manager also supplies the index
        /// buffer DoRender fills on each render.
        /// </summary>
        private readonly IValueBufferManager<double> valueBufferManager;
        private readonly IValueBufferManager<int> keyBufferManager;
        /// <summary>
        /// Target points with Y flipped (1 - Y); starts empty so UpdateScaledPoints can run before
        /// any positions arrive.
        /// </summary>
        private Vector2D[] points = new Vector2D[0];
        private Vector2D viewportSize;
        private double gravityAngle;
        private Vector2D gravityDirection;
        private double decay;
        private double fade;
        private double movementAngle;
        private double movementAngleVariance;
        private double movementJitter;
        /// <summary>
        /// Aspect-ratio factors set by DoUpdateSize: the longer axis gets the ratio and the shorter
        /// gets 1, e.g. 1920×1080 gives scaleX 1.777… and scaleY 1. Both stay 0 until DoUpdateSize
        /// first runs.
        /// </summary>
        private double scaleY;
        private double scaleX;
        /// <summary>
        /// points multiplied by scaleX and scaleY, so distances measured here are equal on both
        /// axes; DoRender compares scaled particle positions with these points.
        /// </summary>
        private Vector2D[] scaledPoints;
        /// <summary>
        /// Timeline position and step from the previous Prepare call; the step is reused when the
        /// timeline moves backwards.
        /// </summary>
        private long lastPosition;
        private long lastTimeDelta;

        public RuntimeLiveParticleEffect(RuntimeContent content, Guid id, IValueBufferManager<ProPhotoColor> bufferManager, IValueBufferManager<int> keyBufferManager, IValueBufferManager<double> valueBufferManager, object designTimeObjectIdentificator)
            : base(content, LiveParticleEffect.Type, id, bufferManager, designTimeObjectIdentificator)
        {
            this.keyBufferManager = keyBufferManager;
            this.valueBufferManager = valueBufferManager;
            // Starting values from the property descriptions, replaced by the specification values
            // in OnInitializing.
            this.gravityAngle = LiveParticleEffect.PropertyGravityAngle.InitialValue;
            this.decay = LiveParticleEffect.PropertyDecay.InitialValue;
            this.fade = LiveParticleEffect.PropertyFade.InitialValue;
            this.movementAngle = LiveParticleEffect.PropertyMovementAngle.InitialValue;
            this.movementAngleVariance = LiveParticleEffect.PropertyMovementAngleVariance.InitialValue;
            this.movementJitter = LiveParticleEffect.PropertyMovementJitter.InitialValue;
        }

        /// <summary>
        /// Script entry point. The particle takes r, g, b as its color with alpha 1, keeps
        /// velocity, gravity and size, and starts with age 0; its heading is the current
        /// movementAngle plus a random variance, fixed for its lifetime.
        /// </summary>
        [ContentObjectMethod("CreateParticle")]
        public void CreateParticle(double age, double size, double velocity, double gravity, double r, double g, double b)
        {
            // The age argument is clamped to [0, 1] but is not stored as the particle's age: it
            // becomes the width argument of CalculateSpawnPosition, where it picks the spawn point
            // along the edge. E.g. 1.4 becomes 1.
            if (age < 0D)
            {
                age = 0D;
            }
            else if (age > 1D)
            {
                age = 1D;
            }

            // Uniform in [-movementAngleVariance, movementAngleVariance): NextDouble is in [0, 1),
            // so 2x - 1 is in [-1, 1).
            var variance = (this.random.NextDouble() * 2D - 1D) * this.movementAngleVariance;

            var position = this.CalculateSpawnPosition(size, age);
            // A NaN coordinate drops the request silently; no particle is added.
            if (double.IsNaN(position.X) || double.IsNaN(position.Y))
            {
                return;
            }

            try
            {
                // The write lock keeps the add from overlapping Prepare's walk and removals and
                // DoRender's read.
                this.particlesLock.EnterWriteLock();

                this.particles.AddLast(new Particle(
                    new ProPhotoColor((float)r, (float)g, (float)b, 1F),
                    position,
                    velocity,
                    gravity,
                    this.movementAngle,
                    variance,
                    size));
            }
            finally
            {
                this.particlesLock.ExitWriteLock();
            }
        }

        public override void Prepare(long position, long length)
        {
            // Time step: forward motion uses the real difference and remembers it, a backward jump
            // reuses the last remembered step so particles keep moving forward, and an unchanged
            // position gives 0. E.g. 1,000,000 then 1,040,000 gives 40,000; a following 500,000
            // also gives 40,000.
            var timeDelta = 0L;

            if (this.lastPosition < position)
            {
                this.lastTimeDelta = timeDelta = position - this.lastPosition;
            }
            else if (this.lastPosition != position)
            {
                timeDelta = this.lastTimeDelta;
            }

            this.lastPosition = position;

            try
            {
                // The upgradeable read lock lets DoRender keep reading during the walk while this
                // thread can still upgrade to the write lock for removals.
                this.particlesLock.EnterUpgradeableReadLock();

                var node = this.particles.First;
                while (node != null)
                {
                    var particle = node.Value;

                    // Multiplying the X component by scaleY and the Y component by scaleX is
                    // proportional to dividing by scaleX and scaleY, so once DoRender multiplies
                    // positions back by scaleX and scaleY the on-screen heading matches
                    // particle.Angle.
                    var direction = new Vector2D(System.Math.Cos(particle.Angle) * this.scaleY, System.Math.Sin(particle.Angle) * this.scaleX);
                    direction.Normalize();

                    // The jitter offset runs perpendicular to the heading.
                    double jitterAngle = particle.Angle + System.Math.PI / 2D;

                    var jitterDir = new Vector2D(System.Math.Cos(jitterAngle) * this.scaleY, System.Math.Sin(jitterAngle) * this.scaleX);
                    jitterDir.Normalize();

                    // The position is recomputed from StartPos and the total age rather than
                    // stepped, so each call only adds timeDelta to the age. Age is divided by
                    // 1,000,000 to give t; e.g. age 500,000 gives t 0.5 and t² 0.25, placing the
                    // particle at start + 0.5·velocity·direction + 0.25·gravity·gravityDirection
                    // plus jitter.
                    particle.Age += timeDelta;
                    var timeInSeconds = particle.Age / 1000000D;
                    var timeInSecondsSq = timeInSeconds * timeInSeconds;
                    // JitterProgress is a random walk, each kept frame adding a value in (-0.5,
                    // 0.5]; here it is scaled by movementJitter and 0.002 into an offset along
                    // jitterDir.
                    var jitter = particle.JitterProgress * this.movementJitter * 0.002D;

                    var size = particle.Size;

                    var newPos = particle.StartPos + direction * particle.Velocity * timeInSeconds + this.gravityDirection * particle.Gravity * timeInSecondsSq + jitterDir * jitter;

                    // Removed once either coordinate leaves [-size, 1 + size], so a particle
                    // drifts fully off the unit square before it goes; e.g. with size 0.1 it is
                    // removed at X -0.15 but kept at X -0.05.
                    if (newPos.X < -size || newPos.X > 1D + size || newPos.Y < -size || newPos.Y > 1D + size)
                    {
                        try
                        {
                            // Upgrade from the upgradeable read lock. The next node is taken
                            // before Remove unlinks the current one, and the continue skips the
                            // advance at the loop end while the finally still releases the write
                            // lock.
                            this.particlesLock.EnterWriteLock();

                            var tmp = node;
                            node = node.Next;
                            this.particles.Remove(tmp);

                            continue; // jump to next node
                        }
                        finally
                        {
                            this.particlesLock.ExitWriteLock();
                        }
                    }
                    else
                    {
                        particle.CurrentPosition = newPos;
                        // Jitter only advances for particles that stay.
                        particle.JitterProgress += 0.5D - this.random.NextDouble();
                    }

                    node = node.Next;
                }
            }
            finally
            {
                this.particlesLock.ExitUpgradeableReadLock();
            }
        }

        protected override void OnDestroy()
        {
            this.ClearDataHandlers();
            this.particlesLock.Dispose();

            base.OnDestroy();
        }

        protected override void OnInitializing(DesignTimeContentObject spec)
        {
            base.OnInitializing(spec);

            // A new movementAngle or variance only affects particles created afterwards, since
            // each particle fixes its heading at creation; jitter, decay and fade are read on
            // every Prepare or DoRender and so apply to existing particles too.
            this.movementAngle = spec.GetPropertyValue(LiveParticleEffect.PropertyMovementAngle);
            this.movementAngleVariance = spec.GetPropertyValue(LiveParticleEffect.PropertyMovementAngleVariance);
            this.gravityAngle = spec.GetPropertyValue(LiveParticleEffect.PropertyGravityAngle);

            this.movementJitter = spec.GetPropertyValue(LiveParticleEffect.PropertyMovementJitter);
            this.decay = spec.GetPropertyValue(LiveParticleEffect.PropertyDecay);
            this.fade = spec.GetPropertyValue(LiveParticleEffect.PropertyFade);

            // viewportSize is only set by DoUpdateSize, so this result depends on DoUpdateSize having already run.
            // Otherwise the division by zero makes the direction NaN.
            this.gravityDirection = new Vector2D(System.Math.Cos(this.gravityAngle) / this.viewportSize.X, System.Math.Sin(this.gravityAngle) / this.viewportSize.Y);
            this.gravityDirection.Normalize();
        }

        protected override void DoUpdateTargetPositions(Vector2D[] transformedPoints)
        {
            var l = transformedPoints.Length;

            // A new array on each call, with Y flipped, so (0.2, 0.3) becomes (0.2, 0.7).
            this.points = new Vector2D[l];

            for (var i = 0; i < l; i++)
            {
                this.points[i] = new Vector2D(transformedPoints[i].X, 1D - transformedPoints[i].Y);
            }

            // Rescales the new positions and drops query objects built on the old ones.
            this.UpdateScaledPoints();
        }

        protected override void DoUpdateSize(Vector2D size)
        {
            this.viewportSize = size;

            // Portrait sizes take the else branch, e.g. 1080×1920 gives scaleX 1 and scaleY
            // 1.777…; a square gives 1 and 1.
            if (size.X > size.Y)
            {
                this.scaleX = size.X / size.Y;
                this.scaleY = 1D;
            }
            else
            {
                this.scaleX = 1D;
                this.scaleY = size.Y / size.X;
            }

            // Dividing by the pixel size and normalizing gives a unit-space direction that, once
            // DoRender applies scaleX and scaleY, points along gravityAngle on screen, the same
            // relation Prepare uses for the heading. E.g. 1920×1080 with gravityAngle 0 gives (1,
            // 0).
            this.gravityDirection = new Vector2D(System.Math.Cos(this.gravityAngle) / size.X, System.Math.Sin(this.gravityAngle) / size.Y);
            this.gravityDirection.Normalize();

            // Points must be rescaled whenever the scale changes; this also clears the query
            // objects.
            this.UpdateScaledPoints();
        }

        protected override unsafe bool DoRender(long position, long length, int buffHndl, IValueBuffer<ProPhotoColor> result)
        {
            // Cleared to zero first, so with no particles, or where no disc reaches a point, the
            // output is transparent black and the method still returns true.
            Array.Clear(result.Data, 0, result.Length);

            int particleCnt;
            try
            {
                this.particlesLock.EnterReadLock();

                // Only the count is read here; the lock is released while the query object is set
                // up and taken again for the drawing loop.
                particleCnt = this.particles.Count;
            }
            finally
            {
                this.particlesLock.ExitReadLock();
            }

            if (particleCnt > 0)
            {
                // Query objects are cached per buffHndl and built here on first use after a
                // geometry change, from the current scaledPoints with this buffer's offset and
                // length; their buffers come from the two allocators and go back through the
                // matching release lambdas.
                QPD dataHandler;
                lock (this.dataHandlersLock)
                {
                    this.dataHandlers.TryGetValue(buffHndl, out dataHandler);
                }

                if (dataHandler == null)
                {
                    dataHandler = new QPD(
                        this.scaledPoints,
                        buffHndl,
                        result.Length,
                        this.AllocateKeyBuffer,
                        buffer => ((IValueBuffer<int>)buffer).Release(),
                        this.AllocateValueBuffer,
                        buffer => ((IValueBuffer<double>)buffer).Release());

                    lock (this.dataHandlersLock)
                    {
                        this.dataHandlers[buffHndl] = dataHandler;
                    }
                }

                // afo() is called once per render and its result is passed to every K query below.
                var kdInfo = dataHandler.afo();

                // Index buffer of result.Length entries for the query results; released after all
                // particles are drawn.
                var buffer = this.keyBufferManager.AllocateBuffer(result.Length);
                var nbrsBuffer = buffer.Data;

                fixed (ProPhotoColor* colors = result.Data)
                {
                    // The pointer starts at scaledPoints[buffHndl], so points[n] reads
                    // scaledPoints[buffHndl + n] while colors[n] writes result.Data[n]: buffHndl
                    // is this buffer's offset into the full point array, and indices returned by K
                    // are relative to it.
                    fixed (Vector2D* points = &this.scaledPoints[buffHndl])
                    {
                        try
                        {
                            this.particlesLock.EnterReadLock();

                            for (var node = this.particles.First; node != null; node = node.Next)
                            {
                                var particle = node.Value;

                                // particle main color without alpha
                                var particleColor = particle.Color;

                                // width of the lens (approximated with a rectangle)
                                var lensWidth = particle.Size * 0.5D;

                                // current ageing
                                var ageing = (double)particle.Age / 10000000D;

                                // current alpha
                                var alpha = (float)(1D - this.fade * ageing);

                                // The age divisor here is ten times the one in Prepare, so fade
                                // and decay act over a longer time scale than movement. When decay
                                // × ageing reaches 1, or fade × ageing reaches 1, the particle has
                                // faded out and is not drawn.
                                lensWidth *= 1D - this.decay * ageing;

                                // E.g. size 0.2, decay 0.5, fade 1 and age 4,000,000: ageing 0.4,
                                // alpha 0.6 and lensWidth 0.1 × 0.8 = 0.08.
                                if (alpha <= 0F || lensWidth <= 0D)
                                {
                                    continue;
                                }

                                var squaredWidth = lensWidth * lensWidth;
                                var lensWidthInv = 1D / lensWidth;

                                // The particle position is moved into the same scaled space as
                                // scaledPoints, where lensWidth is one radius on both axes, so the
                                // disc is round on screen.
                                var driftX = particle.CurrentPosition.X * this.scaleX;
                                var driftY = particle.CurrentPosition.Y * this.scaleY;

                                // The square around the disc goes to K, which writes candidate
                                // indices into nbrsBuffer and returns how many; the exact circle
                                // test follows.
                                var area = new EPD(driftX - lensWidth, driftY - lensWidth, driftX + lensWidth, driftY + lensWidth);

                                var nbrCnt = dataHandler.K(area, nbrsBuffer, kdInfo);
                                for (var i = 0; i < nbrCnt; i++)
                                {
                                    var nbrIndx = nbrsBuffer[i];

                                    double posX = driftX - points[nbrIndx].X;
                                    double posY = driftY - points[nbrIndx].Y;

                                    double distSqSigned = (posX * posX) + (posY * posY);

                                    // Only points strictly inside the radius change; a point at
                                    // exactly lensWidth gets nothing.
                                    if (distSqSigned < squaredWidth)
                                    {
                                        var dist = System.Math.Sqrt(distSqSigned);

                                        // Weight falls linearly from alpha at the center to 0 at
                                        // the rim, and the particle is composited over what is
                                        // already there, so later particles in the list land on
                                        // top. E.g. dist 0.04, lensWidth 0.08, alpha 0.6: f = 0.3,
                                        // so R becomes 0.3·particle R + 0.7·old R and A becomes
                                        // 0.3 + 0.7·old A.
                                        var f = (1F - (float)(dist * lensWidthInv)) * alpha;

                                        var f2 = (1F - f);

                                        colors[nbrIndx].R = (particleColor.R * f) + (f2 * colors[nbrIndx].R);
                                        colors[nbrIndx].G = (particleColor.G * f) + (f2 * colors[nbrIndx].G);
                                        colors[nbrIndx].B = (particleColor.B * f) + (f2 * colors[nbrIndx].B);
                                        colors[nbrIndx].A = f + (f2 * colors[nbrIndx].A);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            this.particlesLock.ExitReadLock();
                        }
                    }
                }

                buffer.Release();
            }

            return true;
        }

        /// <summary>
        /// Applies the current scale to the points. It must run after both DoUpdateTargetPositions and DoUpdateSize, and it throws
        /// away the data handlers that hold the old geometry.
        /// </summary>
        private void UpdateScaledPoints()
        {
            var l = this.points.Length;

            // The array is reused when the count is unchanged and replaced otherwise. While scaleX
            // and scaleY are still 0, before the first DoUpdateSize, every scaled point is (0, 0).
            if (this.scaledPoints == null || this.scaledPoints.Length != l)
            {
                this.scaledPoints = new Vector2D[l];
            }

            for (var i = 0; i < l; i++)
            {
                var tmp = this.points[i];
                tmp.X *= this.scaleX;
                tmp.Y *= this.scaleY;

                this.scaledPoints[i] = tmp;
            }

            this.ClearDataHandlers();
        }

        private void ClearDataHandlers()
        {
            lock (this.dataHandlersLock)
            {
                // K() is called on each object before the map is emptied, under the same lock
                // DoRender uses to look them up.
                foreach (var pair in this.dataHandlers)
                {
                    pair.Value.K();
                }

                this.dataHandlers.Clear();
            }
        }

        private Vector2D CalculateSpawnPosition(double diameter, double width)
        {
            // delta is the heading turned by π, so particles spawn on the side they move away
            // from; for movementAngle in [0, 2π] it lies in (0, 2π], e.g. 0 gives π and 3π/2 gives
            // π/2.
            double delta;
            if (this.movementAngle > System.Math.PI)
            {
                delta = this.movementAngle - System.Math.PI;
            }
            else
            {
                delta = this.movementAngle + System.Math.PI;
            }

            var sin = System.Math.Sin(delta);
            var cos = System.Math.Cos(delta);

            // An extra offset of a quarter of the size further back along delta pushes the spawn
            // point outward; e.g. movementAngle 0 and size 0.2 give (-0.05, 0).
            var particleDelta = new Vector2D((cos * diameter) / 4D, (sin * diameter) / 4D);

            // calculate spawn point on viewport
            var shiftedDelta = delta - (0.25D * System.Math.PI);
            var basicDelta = delta;
            var shiftDelta = delta + (0.25D * System.Math.PI);
            var deltaShift = (0.25D * System.Math.PI);

            // The directions start at delta - π/4, delta and delta + π/4. The intervals (π/4,
            // 3π/4), (3π/4, 5π/4), (5π/4, 7π/4) and (7π/4, 9π/4) cover delta + π/4 except their
            // exact ends; when it falls strictly inside one, the directions become its end - π,
            // end - π/2 and end. E.g. movementAngle π/6: delta 7π/6, delta + π/4 = 17π/12 lies in
            // the third, giving 3π/4, 5π/4 and 7π/4. For axis-aligned delta the sum hits an end
            // exactly and the starting values stay.
            for (var i = 0; i < 4; i++)
            {
                var nextDeltaShift = deltaShift + (0.5D * System.Math.PI);

                if ((shiftDelta > deltaShift) && (shiftDelta < nextDeltaShift))
                {
                    shiftDelta = nextDeltaShift;
                    basicDelta = shiftDelta - (0.5D * System.Math.PI);
                    shiftedDelta = shiftDelta - System.Math.PI;

                    break;
                }

                deltaShift += 0.5D * System.Math.PI;
            }

            var cos1 = System.Math.Cos(shiftedDelta);
            var sin1 = System.Math.Sin(shiftedDelta);
            var cos2 = System.Math.Cos(basicDelta);
            var sin2 = System.Math.Sin(basicDelta);
            var cos3 = System.Math.Cos(shiftDelta);
            var sin3 = System.Math.Sin(shiftDelta);

            // Each direction θ becomes Center + (cos θ, sin θ)·(|cos θ| + |sin θ|)/2; at multiples
            // of π/4 this lands on the unit square, e.g. 3π/4 gives (0, 1), π gives (0, 0.5) and
            // 5π/4 gives (0, 0).
            var offsetFactor = Center + (new Vector2D(cos1, sin1) * (System.Math.Abs(cos1) + System.Math.Abs(sin1)) * 0.5D);
            var width2Nbr = Center + (new Vector2D(cos2, sin2) * (System.Math.Abs(cos2) + System.Math.Abs(sin2)) * 0.5D);
            var width1Nbr = Center + (new Vector2D(cos3, sin3) * (System.Math.Abs(cos3) + System.Math.Abs(sin3)) * 0.5D);

            // Lengths from width2Nbr to the other two points in scaled units, so the aspect ratio
            // enters the spawn offsets below; e.g. movementAngle 0 on a square viewport gives 0.5
            // for both.
            var firstWidth = width2Nbr - offsetFactor;
            firstWidth.X = System.Math.Abs(this.scaleX * firstWidth.X);
            firstWidth.Y = System.Math.Abs(this.scaleY * firstWidth.Y);
            var firstWidthAbs = firstWidth.Length;

            var secWidth = width2Nbr - width1Nbr;
            secWidth.X = System.Math.Abs(this.scaleX * secWidth.X);
            secWidth.Y = System.Math.Abs(this.scaleY * secWidth.Y);
            var secWidthAbs = secWidth.Length;

            // For axis-aligned delta, e.g. π, bufferAngle is π/2, so shieldOffsetFactor is 0 and
            // rightAngleShield is 1; for movementAngle π/6 it is 5π/6, giving about 0.866 and 0.5.
            var bufferAngle = shiftDelta - delta + (0.25D * System.Math.PI);

            var shieldOffsetFactor = System.Math.Abs(System.Math.Cos(bufferAngle));
            var rightAngleShield = System.Math.Abs(System.Math.Sin(bufferAngle));

            var cosToH = cos / this.scaleX;
            var sinToV = sin / this.scaleY;

            var firstCenter = width1Nbr + (new Vector2D(cosToH * secWidthAbs, sinToV * secWidthAbs) * shieldOffsetFactor);
            var secCenter = offsetFactor;

            // Exact test against double.Epsilon: only a delta whose floating remainder by π/2 is
            // zero takes the first branch.
            if (System.Math.Abs(delta % (0.5D * System.Math.PI)) < double.Epsilon)
            {
                secCenter += new Vector2D(cosToH * firstWidthAbs, sinToV * firstWidthAbs) * shieldOffsetFactor;
            }
            else
            {
                secCenter += new Vector2D(cosToH * firstWidthAbs, sinToV * firstWidthAbs) * rightAngleShield;
            }

            // Worked case, movementAngle 0 on a square viewport: firstCenter (0, 0), secCenter (0,
            // 1), ray (0, 1); with width 0.25 and size 0.2 the result is (0, 0.75) + (-0.05, 0) =
            // (-0.05, 0.75), just outside the left edge.
            var spawnRayDir = secCenter - firstCenter;

            if (spawnRayDir.X < 0D)
            {
                spawnRayDir.X *= 1D - width;
            }
            else
            {
                spawnRayDir.X *= width;
            }

            spawnRayDir.Y *= 1D - width;

            return firstCenter + spawnRayDir + particleDelta;
        }

        /// <summary>
        /// Allocator handed to each query object: it returns the array and passes the owning buffer
        /// out as handler, which the matching release lambda in DoRender casts back to
        /// IValueBuffer&lt;int&gt; and releases.
        /// </summary>
        private int[] AllocateKeyBuffer(int capacity, out object handler)
        {
            var buffer = this.keyBufferManager.AllocateBuffer(capacity);

            handler = buffer;

            return buffer.Data;
        }

        /// <summary>
        /// Same as AllocateKeyBuffer for double buffers; the release lambda casts the handler to
        /// IValueBuffer&lt;double&gt;.
        /// </summary>
        private double[] AllocateValueBuffer(int capacity, out object handler)
        {
            var buffer = this.valueBufferManager.AllocateBuffer(capacity);

            handler = buffer;

            return buffer.Data;
        }

        /// <summary>
        /// Color, start point, heading (angle plus variance), velocity, gravity and size are fixed
        /// at creation; Prepare updates Age, CurrentPosition and JitterProgress.
        /// </summary>
        private sealed class Particle
        {
            private readonly ProPhotoColor color;
            private readonly Vector2D startPosition;
            private readonly double gravity;
            private readonly double angle;
            private readonly double velocity;
            private readonly double size;

            /// <summary>
            /// Starts at 0 and grows only through Prepare; both the movement time and the fade and
            /// shrink in DoRender derive from it.
            /// </summary>
            private long age;
            private double jitterProgress;
            private Vector2D currentPosition;

            public Particle(ProPhotoColor color, Vector2D pos, double velocity, double gravity, double angle, double variance, double size)
            {
                this.color = color;

                this.startPosition = pos;
                // CurrentPosition equals the spawn point until the first Prepare moves it.
                this.CurrentPosition = pos;

                this.size = size;
                this.velocity = velocity;
                this.gravity = gravity;
                this.angle = angle + variance;

                this.JitterProgress = 0D;
            }

            public long Age
            {
                get
                {
                    return this.age;
                }

                set
                {
                    this.age = value;
                }
            }

            public Vector2D CurrentPosition
            {
                get
                {
                    return this.currentPosition;
                }

                set
                {
                    this.currentPosition = value;
                }
            }

            public double JitterProgress
            {
                get
                {
                    return this.jitterProgress;
                }

                set
                {
                    this.jitterProgress = value;
                }
            }

            public ProPhotoColor Color
            {
                get
                {
                    return this.color;
                }
            }

            public Vector2D StartPos
            {
                get
                {
                    return this.startPosition;
                }
            }

            public double Velocity
            {
                get
                {
                    return this.velocity;
                }
            }

            public double Gravity
            {
                get
                {
                    return this.gravity;
                }
            }

            public double Angle
            {
                get
                {
                    return this.angle;
                }
            }

            public double Size
            {
                get
                {
                    return this.size;
                }
            }
        }
    }
}
