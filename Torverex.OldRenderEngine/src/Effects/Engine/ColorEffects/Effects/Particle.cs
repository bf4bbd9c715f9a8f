/*
 * Simulates a fixed pool of particles over time and paints them as soft, fading discs onto a color
 * buffer whose elements correspond to effector positions. Prepare moves the simulation to a time
 * position. It retires particles outside their lifespan, moves the live ones by speed,
 * acceleration, gravity and jitter, and respawns free slots up to a limit that ramps up during the
 * startup time. EvaluateNextColorBuffer then uses an EffectorIndex cached per color to find the
 * effectors under each live particle and blends the particle color into them. OnInitializing must
 * run before Prepare because it allocates the pool. Viewport and effector changes rescale
 * positions and drop the cached indexes.
 */
using System;
using System.Collections.Generic;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Contracts.Internal.Utils;
using ParticleEffectModel = Torverex.Content.Model.ColorEffects.Effects.ParticleEffect;

namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
    internal sealed class ParticleEffect : SimpleEvaluatedEffect<Vector2D, ProPhotoColor>
    {
        /// <summary>
        /// Middle of the unit square, which spawn positions are measured from.
        /// </summary>
        private static readonly Vector2D Center = new Vector2D(0.5, 0.5);

        private readonly IValueBufferManager<double> doubleBufferManager;
        private readonly IValueBufferManager<int> intBufferManager;
        /// <summary>
        /// Number of pool slots currently marked Active. Prepare lowers it when a particle expires,
        /// raises it when a slot is respawned, and compares it with the ramp-up limit.
        /// </summary>
        private int numberOfParticles;
        private ProPhotoColor[] particleColors;
        private double decay;
        private double fade;
        private double gravity;
        /// <summary>
        /// Unit vector for gravity. It is computed only in OnViewPortScaleChanged, so it is zero
        /// until that method runs and uses gravityAngle as it was at that call.
        /// </summary>
        private Vector2D gravityDirection;
        private double gravityAngle;
        /// <summary>
        /// Axis factors set in OnViewPortScaleChanged: incidence is X/Y and dimensionality 1 when
        /// the scale is wider in X, otherwise incidence is 1 and dimensionality Y/X. Both are zero
        /// until that method runs.
        /// </summary>
        private double dimensionality;
        private double movementJitter;
        /// <summary>
        /// Time position reached by the previous Prepare call; new particles get birth times inside
        /// the span since then.
        /// </summary>
        private long lastPosition;
        private double accelerationMax;
        private long lifetimeMax;
        private double sizeMax;
        private double accelerationMin;
        private long lifetimeMin;
        private double sizeMin;
        private double movementAngle;
        private double movementAngleVariance;
        private int particlesMax;

        private Particle[] particles;
        /// <summary>
        /// Effector positions with X multiplied by incidence and Y by dimensionality, in the same
        /// units as the particle centres used during evaluation.
        /// </summary>
        private Vector2D[] scaledEffectors;

        /// <summary>
        /// False until the first Prepare after initialization; that call sets lastPosition to its
        /// own position, so no spawn interval comes before it.
        /// </summary>
        private bool prepared;
        private EmitterKind emitterKind;
        private long startupTime;
        private double movementSpeed;
        private double incidence;

        /// <summary>
        /// EffectorIndex for each color value passed to EvaluateNextColorBuffer, built on first use
        /// from scaledEffectors. Every access holds indexLock, and ClearIndexes releases all of
        /// them whenever the scaled effectors change.
        /// </summary>
        private readonly Dictionary<int, EffectorIndex> indexes = new Dictionary<int, EffectorIndex>();
        private readonly object indexLock = new object();

        // Cached instead of using a local one each time to reduce allocations and help GC
        private readonly Random rng = new Random();

        private Vector2D[] effectorsInUsableUnits = new Vector2D[0]; // initially there may be no effectors, so initialize to an empty array

        /// <summary>
        /// Sets defaults that hold until OnInitializing reads the spec. Prepare divides times by
        /// 1e6 to get seconds, so the defaults give a 15 second startup and 10 second lifetimes.
        /// The int and double buffer managers supply scratch arrays for index building and queries.
        /// </summary>
        public ParticleEffect(RuntimeContent owner, Guid id, IValueBufferManager<ProPhotoColor> bufferManager, IValueBufferManager<int> auxBufferManager, IValueBufferManager<double> distanceBufferManager, object designTimeObjectIdentificator)
            : base(owner, Torverex.Content.Model.ColorEffects.Effects.ParticleEffect.Type, id, bufferManager, designTimeObjectIdentificator)
        {
            intBufferManager = auxBufferManager;
            doubleBufferManager = distanceBufferManager;
            emitterKind = EmitterKind.Side;
            particlesMax = 300;
            sizeMin = 0.05;
            sizeMax = 0.15;
            accelerationMin = 0.0;
            accelerationMax = 0.0;
            gravity = 0.03;
            gravityAngle = Math.PI / 2.0;
            decay = 0.7;
            fade = 0.9;
            movementAngle = 3.0 * Math.PI / 2.0;
            movementAngleVariance = 0.2;
            movementSpeed = 0.3;
            movementJitter = 0.0;
            startupTime = 15000000;
            lifetimeMin = 10000000;
            lifetimeMax = 10000000;
        }

        /// <summary>
        /// Color for a new particle: a uniform pick from the configured colors or, when none are
        /// configured, an opaque color with random red, green and blue in [0, 1).
        /// </summary>
        public ProPhotoColor RandomColor
        {
            get
            {
                if (particleColors == null || particleColors.Length == 0)
                {
                    var red = (float)rng.NextDouble();
                    var green = (float)rng.NextDouble();
                    var blue = (float)rng.NextDouble();
                    return new ProPhotoColor(red, green, blue, 1f);
                }
                var index = rng.Next(0, particleColors.Length);
                return particleColors[index];
            }
        }

        /// <summary>
        /// Advances every pool slot to position. A slot retired in this pass can be respawned in
        /// the same iteration, so freed slots are reused at once. Needs particles to have been
        /// allocated by OnInitializing.
        /// </summary>
        public override void Prepare(long position, long length)
        {
            if (prepared)
            {
                // Going backwards counts as a restart: lastPosition becomes 0, so spawn times
                // spread over [0, position], and particles born after position are retired below.
                if (position < lastPosition)
                {
                    lastPosition = 0;
                }
            }
            else
            {
                lastPosition = position;
                prepared = true;
            }

            double elapsed = position - lastPosition;
            var capacity = particles.Length;
            // Ramp-up limit on live particles: before startupTime it grows linearly with position.
            // For example, 7.5 s into a 15 s startup with 300 slots allows 150. After the startup
            // every slot may be live.
            var allowedParticles = position < startupTime ? (int)((double)position / startupTime * capacity) : capacity;

            for (var i = 0; i < particlesMax; i++)
            {
                var particle = particles[i];
                if (particle.Active)
                {
                    // Retires particles not yet born, which happens after a rewind, and particles
                    // whose DeathTime has been reached; DeathTime itself is already outside the
                    // lifespan.
                    if (particle.BirthTime > position || particle.DeathTime <= position)
                    {
                        particle.Active = false;
                        numberOfParticles--;
                    }
                }

                if (particle.Active)
                {
                    // Direction of travel from the particle angle, with X scaled by dimensionality
                    // and Y by incidence before normalizing. perpendicular is built the same way
                    // from the angle plus a quarter turn and carries the jitter offset.
                    var direction = new Vector2D(Math.Cos(particle.Angle) * dimensionality, Math.Sin(particle.Angle) * incidence);
                    direction.Normalize();
                    var perpendicularAngle = particle.Angle + Math.PI / 2.0;
                    var perpendicular = new Vector2D(Math.Cos(perpendicularAngle) * dimensionality, Math.Sin(perpendicularAngle) * incidence);
                    perpendicular.Normalize();

                    // Age in seconds since birth. Speed acts linearly on it, while acceleration
                    // and gravity both act on its square.
                    var seconds = (position - particle.BirthTime) / 1e6;
                    var squaredSeconds = seconds * seconds;
                    // Sideways offset: the particle's random-walk value scaled by movementJitter
                    // and a fixed 0.002.
                    var jitter = particle.JitterProgress * movementJitter * 0.002;

                    particle.CurrentPosition = particle.StartPos
                        + direction * movementSpeed * seconds
                        + direction * particle.Acceleration * squaredSeconds
                        + gravityDirection * gravity * squaredSeconds
                        + perpendicular * jitter;
                    // Random-walk step in (-0.5, 0.5]. The new value takes effect on the next
                    // Prepare, not this one.
                    particle.JitterProgress += 0.5 - rng.NextDouble();
                }
                else if (numberOfParticles < allowedParticles)
                {
                    // Birth time is a random point in the interval since the previous call, so
                    // particles spawned in one call don't all share one birth time. On the first
                    // call elapsed is 0, so they are born at position.
                    var offset = (long)Math.Round(rng.NextDouble() * elapsed);
                    SpawnParticle(particle, lastPosition + offset);
                    numberOfParticles++;
                }
            }

            lastPosition = position;
        }

        protected override void OnDestroy()
        {
            // Releases the pooled buffers held by the cached indexes before the base teardown.
            ClearIndexes();
            base.OnDestroy();
        }

        /// <summary>
        /// Reads every setting from the design-time spec and rebuilds the pool with particlesMax
        /// inactive slots. Resetting prepared makes the next Prepare restart timing from its own
        /// position. particleColors is replaced only when the spec has colors, so a null value
        /// keeps whatever array was there before.
        /// </summary>
        protected override void OnInitializing(DesignTimeContentObject spec)
        {
            base.OnInitializing(spec);

            // Cache all parameters once during initialization
            startupTime = spec.GetPropertyValue(ParticleEffectModel.PropertyStartupTime);
            lifetimeMin = spec.GetPropertyValue(ParticleEffectModel.PropertyLifetimeMin);
            lifetimeMax = spec.GetPropertyValue(ParticleEffectModel.PropertyLifetimeMax);
            sizeMin = spec.GetPropertyValue(ParticleEffectModel.PropertySizeMin);
            sizeMax = spec.GetPropertyValue(ParticleEffectModel.PropertySizeMax);
            particlesMax = spec.GetPropertyValue(ParticleEffectModel.PropertyParticlesMax);
            emitterKind = spec.GetPropertyValue(ParticleEffectModel.PropertyEmitterKind);
            movementAngle = spec.GetPropertyValue(ParticleEffectModel.PropertyMovementAngle);
            movementAngleVariance = spec.GetPropertyValue(ParticleEffectModel.PropertyMovementAngleVariance);
            movementSpeed = spec.GetPropertyValue(ParticleEffectModel.PropertyMovementSpeed);
            accelerationMin = spec.GetPropertyValue(ParticleEffectModel.PropertyAccelMin);
            accelerationMax = spec.GetPropertyValue(ParticleEffectModel.PropertyAccelMax);
            gravity = spec.GetPropertyValue(ParticleEffectModel.PropertyGravity);
            gravityAngle = spec.GetPropertyValue(ParticleEffectModel.PropertyGravityAngle);
            movementJitter = spec.GetPropertyValue(ParticleEffectModel.PropertyMovementJitter);
            decay = spec.GetPropertyValue(ParticleEffectModel.PropertyDecay);
            fade = spec.GetPropertyValue(ParticleEffectModel.PropertyFade);
            var colors = spec.GetPropertyValue(ParticleEffectModel.PropertyColors);
            if (colors != null)
            {
                particleColors = colors.ToArray();
            }

            particles = new Particle[particlesMax];
            for (var i = 0; i < particlesMax; i++)
            {
                particles[i] = new Particle();
            }

            numberOfParticles = 0;
            prepared = false;
        }

        /// <summary>
        /// Stores the new effector positions with Y flipped, then rescales them, which also drops
        /// the indexes built from the old set.
        /// </summary>
        protected override void OnActiveEffectors(Vector2D[] effectors)
        {
            // Create modifiable copy since these values are cached as class variables
            var count = effectors.Length;
            effectorsInUsableUnits = new Vector2D[count];
            for (var i = 0; i < count; i++)
            {
                effectorsInUsableUnits[i] = new Vector2D(effectors[i].X, 1 - effectors[i].Y); // y coordinate is 0 at top
            }
            UpdateScaledEffectors();
        }

        /// <summary>
        /// Example: a scale of (2, 1) gives incidence 2 and dimensionality 1, while (1, 2) gives
        /// incidence 1 and dimensionality 2. Any change also rescales the effectors and discards
        /// the cached indexes.
        /// </summary>
        protected override void OnViewPortScaleChanged(Vector2D newValue)
        {
            // When viewport units change, update incidence and dimensionality
            var proportion = newValue;
            if (proportion.X > proportion.Y)
            {
                incidence = proportion.X / proportion.Y;
                dimensionality = 1;
            }
            else
            {
                incidence = 1;
                dimensionality = proportion.Y / proportion.X;
            }

            // 'Direction vector' for gravity
            gravityDirection = new Vector2D(Math.Cos(gravityAngle) / proportion.X, Math.Sin(gravityAngle) / proportion.Y);
            // Cosine and sine are divided by the scale on each axis before normalizing, so the
            // vector has unit length after that per-axis correction.
            gravityDirection.Normalize();

            UpdateScaledEffectors();
        }

        /// <summary>
        /// Paints every live particle as a disc onto output, which starts with all channels zero,
        /// so pixels outside all discs stay fully transparent.
        /// </summary>
        protected override bool EvaluateNextColorBuffer(long time, long length, int color, IValueBuffer<ProPhotoColor> output)
        {
            Array.Clear(output.Data, 0, output.Length); // need to source transparent pixel values at first

            var counted = particles != null ? particles.Length : 0;
            if (counted > 0)
            {
                EffectorIndex series;
                lock (indexLock)
                {
                    indexes.TryGetValue(color, out series);
                }
                // An index is built the first time a color is seen and kept until ClearIndexes.
                // The dictionary is read and written only while holding indexLock.
                if (series == null)
                {
                    series = new EffectorIndex(scaledEffectors, color, output.Length,
                        new EffectorIndex.IntBufferAllocator(AllocateIntBuffer),
                        new EffectorIndex.BufferReleaser(ReleaseIntBuffer),
                        new EffectorIndex.DoubleBufferAllocator(AllocateDoubleBuffer),
                        new EffectorIndex.BufferReleaser(ReleaseDoubleBuffer));
                    lock (indexLock)
                    {
                        indexes[color] = series;
                    }
                }

                var regionStack = series.GetRegionStack();

                // Scratch array that Query fills with effector indices. It is sized to
                // output.Length and released after all particles are drawn.
                var targetBuffer = intBufferManager.AllocateBuffer(output.Length); // auxiliary buffer instance to hold the table results
                var idxs = targetBuffer.Data;
                unsafe
                {
                    // Good ol' unsafe code to the rescue!
                    fixed (ProPhotoColor* valuesPtr = output.Data)
                    {
                        // Effector positions are read from scaledEffectors starting at the element
                        // numbered color, offset by each index Query returns; the same index picks
                        // the output pixel.
                        fixed (Vector2D* firstEffectorPtr = &scaledEffectors[color])
                        {
                            for (var particleId = 0; particleId < counted; particleId++)
                            {
                                if (particles == null)
                                {
                                    continue;
                                }

                                var thatParticle = particles[particleId];
                                if (thatParticle.Active)
                                {
                                    var particleColor = thatParticle.Color;
                                    var particleHalfSize = thatParticle.Size * 0.5;
                                    // Fraction of the lifetime used, from 0 at birth toward 1 at
                                    // death. With the defaults fade 0.9 and decay 0.7 at progress
                                    // 0.5, contribution is 0.55, and a particle of size 0.1
                                    // shrinks from a half size of 0.05 to 0.05 * 0.65 = 0.0325.
                                    var progress = (double)(time - thatParticle.BirthTime) / thatParticle.LifeTime;
                                    var contribution = (float)(1 - fade * progress); // alpha components of current colors get more and more transparent over time based on config
                                    var fadedHalfSize = particleHalfSize * (1 - decay * progress);
                                    var squaredFadedHalfSize = fadedHalfSize * fadedHalfSize;
                                    var sizeNormalizer = 1 / fadedHalfSize;

                                    // Particle centre in the same scaled units as scaledEffectors.
                                    var asXIndex = thatParticle.CurrentPosition.X * incidence;
                                    var asYIndex = thatParticle.CurrentPosition.Y * dimensionality;

                                    var sizeInUnitsRect = new RegionRect(
                                        asXIndex - fadedHalfSize,
                                        asYIndex - fadedHalfSize,
                                        asXIndex + fadedHalfSize,
                                        asYIndex + fadedHalfSize);

                                    // Query narrows the effectors to those the index returns for
                                    // the particle's bounding square; the exact circle test
                                    // follows.
                                    var numberOfIndices = series.Query(sizeInUnitsRect, idxs, regionStack);
                                    for (var j = 0; j < numberOfIndices; j++)
                                    {
                                        var px = idxs[j];
                                        var effCoords = firstEffectorPtr + px;

                                        var xDelta = asXIndex - effCoords->X;
                                        var yDelta = asYIndex - effCoords->Y;
                                        var squaredEuclidDistance = xDelta * xDelta + yDelta * yDelta;
                                        // Strict test, so effectors exactly on the rim are
                                        // skipped.
                                        if (squaredEuclidDistance < squaredFadedHalfSize)
                                        {
                                            var alpha = (1 - (float)(Math.Sqrt(squaredEuclidDistance) * sizeNormalizer)) * contribution; // normalized and smooth distance from circle's center
                                            var beta = 1 - alpha; // the opposite
                                            // Blends over what earlier particles painted. At half
                                            // the radius from the centre with contribution 1,
                                            // alpha is 0.5, so the pixel becomes an even mix of
                                            // the particle color and its previous value.
                                            var targetPixelValuePtr = valuesPtr + px;

                                            // Remember: we're going RGBA
                                            targetPixelValuePtr->R = particleColor.R * alpha + beta * targetPixelValuePtr->R;
                                            targetPixelValuePtr->G = particleColor.G * alpha + beta * targetPixelValuePtr->G;
                                            targetPixelValuePtr->B = particleColor.B * alpha + beta * targetPixelValuePtr->B;
                                            targetPixelValuePtr->A = alpha + beta * targetPixelValuePtr->A;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Returns the scratch buffer to its manager.
                targetBuffer.Release();
            }

            return true; // blend this effect result onto current pixels
        }

        /// <summary>
        /// Rebuilds scaledEffectors, allocating a new array only when the effector count changes.
        /// It then discards the indexes, because they were constructed from the previous positions.
        /// </summary>
        private void UpdateScaledEffectors()
        {
            // Create incidence copies for normalized coordinates, using viewport scale factors from axes
            var valuesLength = effectorsInUsableUnits.Length;
            if (scaledEffectors == null || scaledEffectors.Length != valuesLength)
            {
                scaledEffectors = new Vector2D[valuesLength];
            }
            for (var i = 0; i < valuesLength; i++)
            {
                var cache = effectorsInUsableUnits[i];
                cache.X *= incidence;
                cache.Y *= dimensionality;
                scaledEffectors[i] = cache;
            }

            ClearIndexes();
        }

        /// <summary>
        /// Allocation callback for EffectorIndex: returns the pooled buffer's array and passes back
        /// the buffer itself as the token that ReleaseIntBuffer later releases.
        /// </summary>
        private int[] AllocateIntBuffer(int length, out object token)
        {
            var m = intBufferManager.AllocateBuffer(length);
            token = m;
            return m.Data;
        }

        private static void ReleaseIntBuffer(object token)
        {
            ((IValueBuffer<int>)token).Release();
        }

        /// <summary>
        /// Same pattern as AllocateIntBuffer, for the double scratch arrays released through
        /// ReleaseDoubleBuffer.
        /// </summary>
        private double[] AllocateDoubleBuffer(int length, out object token)
        {
            var auxDistancesBuffer = doubleBufferManager.AllocateBuffer(length);
            token = auxDistancesBuffer;
            return auxDistancesBuffer.Data;
        }

        private static void ReleaseDoubleBuffer(object token)
        {
            // auxiliary buffer to hold distances
            ((Torverex.Base.Utils.ValueBuffer<double>)token).Release();
        }

        /// <summary>
        /// Releases each cached index and empties the dictionary while holding indexLock. It is
        /// called on teardown and whenever the scaled effectors change.
        /// </summary>
        private void ClearIndexes()
        {
            lock (indexLock)
            {
                foreach (var kvp in indexes)
                {
                    kvp.Value.Release();
                }

                indexes.Clear();
            }
        }

        /// <summary>
        /// Draws a uniform random size, an angle offset within plus or minus movementAngleVariance,
        /// an acceleration and a lifetime from their configured ranges. For example, sizes 0.05 to
        /// 0.15 with a draw of 0.5 give 0.10. The slot is then reset as a live particle born at
        /// time.
        /// </summary>
        private void SpawnParticle(Particle particle, long time)
        {
            var scaleFactor = rng.NextDouble() * (sizeMax - sizeMin) + sizeMin;
            var angle = (rng.NextDouble() * 2.0 - 1.0) * movementAngleVariance; // x*2-1 --> [-1, 1]
            var movementAcceleration = rng.NextDouble() * (accelerationMax - accelerationMin) + accelerationMin;
            // Truncated to a whole time unit; when min and max are equal, as in the defaults,
            // every particle lives exactly lifetimeMin.
            var lifeTimeLength = (long)(rng.NextDouble() * (lifetimeMax - lifetimeMin) + lifetimeMin);

            var startPosition = ComputeSpawnPosition(scaleFactor);

            particle.Init(
                Color: RandomColor,
                StartPos: startPosition,
                birthTime: time,
                lifetime: lifeTimeLength,
                angle: movementAngle,
                angleVariance: angle,
                size: scaleFactor,
                acceleration: movementAcceleration);
        }

        /// <summary>
        /// Start point on the side opposite the direction of movement, with (h, h) subtracted at
        /// the end, where h is half the particle size. The reference square is widened by h
        /// (weDoEfx = 0.5 + h), so the start point lies beyond the unit square by that margin.
        /// </summary>
        private Vector2D ComputeSpawnPosition(double particleSize)
        {
            double baseAngle;
            // baseAngle is movementAngle turned by half a circle; the default 3π/2 gives π/2.
            if (movementAngle > Math.PI) // > 180
            {
                baseAngle = movementAngle - Math.PI;
            }
            else
            {
                baseAngle = movementAngle + Math.PI;
            }

            // Precalc trigonometric stuff
            var sinus = Math.Sin(baseAngle);
            var cosinus = Math.Cos(baseAngle);

            var size = particleSize * 0.5;

            var weDoEfx = 0.5 + size;

            if (emitterKind == EmitterKind.Point)
            {
                // Point emitter: one spot in the baseAngle direction. With baseAngle π/2, cosine 0
                // and sine 1 give distance weDoEfx along (0, 1), so the result is (0.5 - h, 1).
                var pivotDirection = (Math.Abs(cosinus) + Math.Abs(sinus)) * weDoEfx;
                var position = new Vector2D(cosinus * dimensionality, sinus * incidence);
                position.Normalize();
                return Center + position * pivotDirection - new Vector2D(size, size);
            }

            // Side emitter: three angles an eighth of a turn apart around baseAngle. If pivot3
            // falls strictly between two corner directions (odd multiples of π/4), the loop snaps
            // pivot3 to the upper one and sets pivot2 and pivot1 a quarter and a half turn back
            // from it.
            var pivot1 = baseAngle - Math.PI / 4;
            var pivot2 = baseAngle;
            var pivot3 = baseAngle + Math.PI / 4;
            var pivot0 = Math.PI / 4;
            for (var i = 0; i < 4; i++)
            {
                var nextPivot = pivot0 + Math.PI / 2;
                if (pivot3 > pivot0 && pivot3 < nextPivot)
                {
                    pivot3 = nextPivot;
                    pivot2 = pivot3 - Math.PI / 2;
                    pivot1 = pivot3 - Math.PI;
                    break;
                }
                pivot0 += Math.PI / 2;
            }
            var cosine1 = Math.Cos(pivot1);
            var sine1 = Math.Sin(pivot1);
            var cosine2 = Math.Cos(pivot2);
            var sine2 = Math.Sin(pivot2);
            var cosine3 = Math.Cos(pivot3);
            var sine3 = Math.Sin(pivot3);

            // Each fix point lies at distance (|cos| + |sin|) * weDoEfx from Center along its
            // pivot angle. With baseAngle π/2 nothing snaps, because 3π/4 is a boundary, not
            // strictly inside an interval. That gives fix1 = (1 + h, 1 + h), fix2 = (0.5, 1 + h)
            // and fix3 = (-h, 1 + h): two corners of the widened square and the midpoint of the
            // edge between them.
            var fix1 = Center + new Vector2D(cosine1, sine1) * (Math.Abs(cosine1) + Math.Abs(sine1)) * weDoEfx;
            var fix2 = Center + new Vector2D(cosine2, sine2) * (Math.Abs(cosine2) + Math.Abs(sine2)) * weDoEfx;
            var fix3 = Center + new Vector2D(cosine3, sine3) * (Math.Abs(cosine3) + Math.Abs(sine3)) * weDoEfx;

            // Edge lengths from fix1 to fix2 and from fix2 to fix3, measured after scaling X by
            // incidence and Y by dimensionality.
            var ivec1 = fix2 - fix1;
            ivec1.X = Math.Abs(incidence * ivec1.X);
            ivec1.Y = Math.Abs(dimensionality * ivec1.Y);
            var ilen = ivec1.Length;
            var ivec2 = fix3 - fix2;
            ivec2.X = Math.Abs(incidence * ivec2.X);
            ivec2.Y = Math.Abs(dimensionality * ivec2.Y);
            var ilen2 = ivec2.Length;

            // cont1 and cont2 weigh how far the segment ends are pushed along baseAngle. In the
            // π/2 example vx1 is π/2, so cont1 is about 0 and the ends stay at fix3 and fix1.
            var vx1 = pivot3 - baseAngle + Math.PI / 4;
            var cont1 = Math.Abs(Math.Cos(vx1));
            var cont2 = Math.Abs(Math.Sin(vx1));
            var fasa = cosinus / incidence;
            var fise = sinus / dimensionality;
            var calc1 = fix3 + new Vector2D(fasa * ilen2, fise * ilen2) * cont1;
            var calc3 = fix1;
            // For angles that are exact multiples of a quarter turn, the fix1 end is also weighted
            // by cont1; other angles use cont2.
            if (Math.Abs(baseAngle % (Math.PI / 2)) < Double.Epsilon)
            {
                calc3 += new Vector2D(fasa * ilen, fise * ilen) * cont1;
            }
            else
            {
                calc3 += new Vector2D(fasa * ilen, fise * ilen) * cont2;
            }
            var calc4 = calc3 - calc1;
            // Uniform random point on the segment from calc1 toward calc3, shifted by (h, h). In
            // the π/2 example, x runs from -2h up to 1 and y is 1.
            return calc1 + calc4 * rng.NextDouble() - new Vector2D(size, size);
        }

        /// <summary>
        /// Mutable pool slot reused across spawns; Active is false and DeathTime is -1 until the
        /// first Init.
        /// </summary>
        private sealed class Particle
        {
            public Particle()
            {
                DeathTime = -1;
            }

            public Vector2D CurrentPosition { get; set; }
            public double JitterProgress { get; set; }

            public bool Active { get; internal set; }
            public ProPhotoColor Color { get; private set; }
            public Vector2D StartPos { get; private set; }
            public long BirthTime { get; private set; }
            public long LifeTime { get; private set; }
            public long DeathTime { get; private set; }
            public double Angle { get; private set; }

            public double Size { get; private set; }
            public double Acceleration { get; private set; }

            /// <summary>
            /// Resets every per-life field, puts CurrentPosition at the start, sets JitterProgress
            /// to 0 and marks the slot active. Angle is the base angle plus the sampled offset.
            /// </summary>
            public void Init(ProPhotoColor Color, Vector2D StartPos, long birthTime, long lifetime, double angle, double angleVariance,
                double size, double acceleration)
            {
                this.Color = Color;
                this.StartPos = StartPos;
                CurrentPosition = StartPos;
                this.Size = size;
                this.BirthTime = birthTime;
                LifeTime = lifetime;
                DeathTime = birthTime + lifetime;
                this.Angle = angle + angleVariance;
                this.Acceleration = acceleration;
                JitterProgress = 0;
                Active = true;
            }
        }
    }
}
