/*
 * Runs a particle system over a set of channel positions. OnInitializing reads the settings and
 * builds a fixed pool of particles. Each Prepare call moves the clock forward. It kills expired
 * particles, moves live ones along a path with velocity, acceleration and gravity, and revives
 * idle ones up to a target count that ramps up during startup. DoRender draws each live particle
 * as a shrinking, fading disc blended into the channel colors. It uses a cached 2D tree for each
 * start channel to find the channels near the particle. DoUpdateSize and DoUpdateTargetPositions
 * set the aspect factors and scaled positions that both passes rely on, and they drop the cached
 * trees.
 */
namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
  using System;
  using System.Collections.Generic;

  using Torverex.Base.Utils;
  using Torverex.Contracts.Internal.Utils;
  using Torverex.Content.Model;
  using Torverex.Content.Model.ColorEffects.Effects;
  using Torverex.Scripting.Compatibility;

  /// <summary>
  /// Particle effect.
  /// </summary>
  internal sealed class ParticleEffectImpl : RenderEffectImpl<Vector2D, ProPhotoColor>
  {
    #region Class members.

    /// <summary>
    /// Center of the unit area.
    /// </summary>
    private static readonly Vector2D _center = new Vector2D(0.5, 0.5);

    #endregion

    #region Private classes.

    /// <summary>
    /// "Частица".
    /// </summary>
    private sealed class Particle
    {
      /// <summary>
      /// Default constructor.
      /// </summary>
      public Particle()
      {
        // DeathTime is -1 until SetParameters runs, and Active is false until then, so Prepare
        // treats a new particle as free to revive.
        DeathTime = -1;
      }

      /// <summary>
      /// Gets the color.
      /// </summary>
      /// <value>The color.</value>
      public ProPhotoColor Color { get; private set; }

      /// <summary>
      /// Gets the start position.
      /// </summary>
      /// <value>The start position.</value>
      public Vector2D StartPos { get; private set; }

      /// <summary>
      /// Gets or sets the current position.
      /// </summary>
      /// <value>The current position.</value>
      public Vector2D CurrentPosition { get; set; }

      /// <summary>
      /// Gets the birth time.
      /// </summary>
      /// <value>The birth time.</value>
      public long BirthTime { get; private set; }

      /// <summary>
      /// Gets the life time.
      /// </summary>
      /// <value>The life time.</value>
      public long LifeTime { get; private set; }

      /// <summary>
      /// Gets the death time.
      /// </summary>
      /// <value>The death time.</value>
      public long DeathTime { get; private set; }

      /// <summary>
      /// Gets the angle.
      /// </summary>
      /// <value>The angle.</value>
      public double Angle { get; private set; }

      /// <summary>
      /// Gets the size.
      /// </summary>
      /// <value>The size.</value>
      public double Size { get; private set; }

      /// <summary>
      /// Gets the acceleration.
      /// </summary>
      /// <value>The acceleration.</value>
      public double Acceleration { get; private set; }

      /// <summary>
      /// Gets or sets JitterProgress.
      /// </summary>
      /// <value>JitterProgress.</value>
      public double JitterProgress { get; set; }

      /// <summary>
      /// Gets a value indicating whether this <see cref="Particle"/> is active.
      /// </summary>
      /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
      public bool Active { get; internal set; }

      /// <summary>
      /// Sets the parameters.
      /// </summary>
      /// <param name="color">The color.</param>
      /// <param name="startPos">The start position.</param>
      /// <param name="birthTime">The birth time.</param>
      /// <param name="lifeTime">The life time.</param>
      /// <param name="angle">The angle.</param>
      /// <param name="angleVariance">The angle variance.</param>
      /// <param name="size">The size.</param>
      /// <param name="acceleration">The acceleration.</param>
      public void SetParameters(ProPhotoColor color, Vector2D startPos, long birthTime, long lifeTime, double angle, double angleVariance, double size, double acceleration)
      {
        // Overwrites every piece of per-particle state, so a dead particle can be reused without
        // leftovers from its last life.
        Color = color;
        StartPos = startPos;
        CurrentPosition = startPos;
        Size = size;
        BirthTime = birthTime;
        LifeTime = lifeTime;
        // With birth 2,000,000 and life 10,000,000, DeathTime is 12,000,000, and Prepare kills the
        // particle once position reaches it.
        DeathTime = birthTime + lifeTime;
        // The variance is added once here, so Prepare reads the final angle straight from Angle.
        Angle = angle + angleVariance;
        Acceleration = acceleration;
        // Resets the random-walk offset, so a reused particle starts on its straight path.
        JitterProgress = 0.0;

        // Only this sets Active to true; Prepare raises _activeParticleCount right after calling
        // it.
        Active = true;
      }
    }

    #endregion

    #region Private fields.

    /// <summary>
    /// Maps a start channel to its tree. Access goes through the _cachedTreesAccess lock, and
    /// DiscardTrees empties it whenever the positions or the size change.
    /// </summary>
    private readonly Dictionary<int, Static2DTree> _cachedTrees = new Dictionary<int, Static2DTree>();

    /// <summary>
    /// Uses the same time units as Prepare's position. Before this time has passed, the number of
    /// live particles ramps up linearly.
    /// </summary>
    private long _startupTime;

    private EmitterKind _startPositionType;

    /// <summary>
    /// Sets the pool size and the loop bound in Prepare. OnInitializing sizes _particles to this
    /// value.
    /// </summary>
    private int _particleCount;

    private double _minParticleSize;

    private double _maxParticleSize;

    private double _minAcceleration;

    private double _maxAcceleration;

    private double _gravity;

    private double _gravityDirectionAngle;

    /// <summary>
    /// At the end of a life the radius is multiplied by (1 - _decay); with 0.7 a particle ends at
    /// 30% of its half-size.
    /// </summary>
    private double _decay;

    /// <summary>
    /// At the end of a life alpha is (1 - _fade); with 0.9 it ends at 0.1.
    /// </summary>
    private double _fade;

    private double _movementDirectionAngle;

    private double _movementDirectionAngleVariance;

    private double _velocity;

    private double _jitterFactor;

    /// <summary>
    /// Holds the unit gravity vector, rebuilt by DoUpdateSize from _gravityDirectionAngle and the
    /// target size.
    /// </summary>
    private Vector2D _gravityDirection;

    private long _minLifeTime;

    private long _maxLifeTime;

    private ProPhotoColor[] _colors;

    /// <summary>
    /// Counts particles marked Active. Prepare keeps it in step with the pool as it kills and
    /// revives particles.
    /// </summary>
    private int _activeParticleCount;

    private Particle[] _particles;

    /// <summary>
    /// Holds the previous Prepare position. New particles get birth times between this value and
    /// the current position.
    /// </summary>
    private long _lastTime;

    private bool _prepared;

    private readonly IValueBufferManager<double> _doubleBufferManager;

    private readonly IValueBufferManager<int> _intBufferManager;

    private readonly Random _random = new Random();

    private readonly object _cachedTreesAccess = new object();

    /// <summary>
    /// Holds the input positions with Y flipped, before aspect scaling. _positions holds the scaled
    /// copy that the trees and DoRender use.
    /// </summary>
    private Vector2D[] _positionsOriginal = new Vector2D[0];

    private Vector2D[] _positions;

    /// <summary>
    /// Holds the aspect factors: the longer side gets width/height or height/width, and the other
    /// side gets 1.0.
    /// </summary>
    private double _widthFactor;

    private double _heightFactor;

    #endregion

    #region Construction and disposing.

    /// <summary>
    /// Default constructor.
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="id"></param>
    /// <param name="bufferManager"></param>
    /// <param name="intBufferManager"></param>
    /// <param name="doubleBufferManager"></param>
    /// <param name="designTimeObjectIdentificator"></param>
    public ParticleEffectImpl(RuntimeContent owner, Guid id, IValueBufferManager<ProPhotoColor> bufferManager, IValueBufferManager<int> intBufferManager, IValueBufferManager<double> doubleBufferManager, object designTimeObjectIdentificator)
      : base(owner, ParticleEffect.Type, id, bufferManager, designTimeObjectIdentificator)
    {
      // The values below are defaults only, and OnInitializing overwrites them from the spec.
      _intBufferManager = intBufferManager;
      _doubleBufferManager = doubleBufferManager;

      // Default.
      _startPositionType = EmitterKind.Sides;
      _particleCount = 300;
      _minParticleSize = 0.05;
      _maxParticleSize = 0.15;
      _minAcceleration = 0.0;
      _maxAcceleration = 0.0;
      _gravity = 0.03;
      _gravityDirectionAngle = Math.PI / 2;
      _decay = 0.7;
      _fade = 0.9;
      _movementDirectionAngle = 3 * Math.PI / 2;
      _movementDirectionAngleVariance = 0.2;
      _velocity = 0.3;
      _jitterFactor = 0.0;
      // These time values are counted in the same units that Prepare divides by 1,000,000.
      _startupTime = 15 * 1000000;
      _minLifeTime = 10 * 1000000;
      _maxLifeTime = 10 * 1000000;
    }

    /// <summary>
    /// Destructor.
    /// </summary>
    protected override void OnDestroy()
    {
      // Clears the cached trees first, so their pooled buffers are released before the base
      // teardown.
      DiscardTrees();

      base.OnDestroy();
    }

    #endregion

    #region Properties.

    /// <summary>
    /// Random color.
    /// </summary>
    public ProPhotoColor RandomColor
    {
      get
      {
        // With no configured colors, each of R, G and B is uniform in [0, 1) and alpha is 1.
        if (_colors == null || _colors.Length == 0)
        {
          // Return completely random color.
          var red = (float)_random.NextDouble();
          var green = (float)_random.NextDouble();
          var blue = (float)_random.NextDouble();

          return new ProPhotoColor(red, green, blue, 1.0f);
        }
        else
        {
          // Select from the configured colors.
          var index = _random.Next(0, _colors.Length);
          // Next's upper bound is exclusive, so every configured color can be picked with equal
          // chance.
          return _colors[index];
        }
      }
    }

    #endregion

    #region Engine RenderEffect implementation.

    /// <summary>
    /// Prepares the specified time.
    /// </summary>
    /// <param name="position">The time.</param>
    /// <param name="length">The length.</param>
    public override void Prepare(long position, long length)
    {
      // The first call anchors _lastTime to position, so the first time delta is zero and no birth
      // time falls before it.
      if (_prepared == false)
      {
        _lastTime = position;
        _prepared = true;
      }
      else
      {
        // If position moved backward, _lastTime is reset to 0, so timeDelta stays non-negative and
        // equals position.
        if (position < _lastTime)
        {
          // Time has wrapped around!
          _lastTime = 0;
        }
      }

      // Sets the width of the window in which revived particles get their random birth times.
      double timeDelta = position - _lastTime;

      var activeCount = _particles.Length;
      // Ramps linearly during startup; with startup 15,000,000, position 5,000,000 and 300
      // particles, the target is 100.
      var targetCount =
        position < _startupTime
        ? (int)(((double)position / _startupTime) * activeCount)
        : activeCount;

      // Cycle the particles...
      for (int index = 0; index < _particleCount; ++index)
      {
        // The bound _particleCount equals _particles.Length after OnInitializing, so this index
        // stays within the pool.
        Particle particle = _particles[index];

        if (particle.Active)
        {
          // Kills a particle born after position (possible after the clock wraps) or one whose
          // life has run out, and keeps the count in step.
          if (particle.BirthTime > position || particle.DeathTime <= position)
          {
            // Kill particles of out of birth time range.
            particle.Active = false;
            --_activeParticleCount;
          }
        }

        // Active is checked again, so a particle killed above falls into the revive branch within
        // the same pass.
        if (particle.Active)
        {
          // Active particle.
          var angle = particle.Angle;
          // Cos is scaled by the height factor and sin by the width factor, then normalized, so
          // the unit direction depends on the aspect ratio.
          var direction = new Vector2D(Math.Cos(angle) * _heightFactor, Math.Sin(angle) * _widthFactor);
          direction.Normalize();

          // Turns the angle by 90 degrees to give the sideways direction that the jitter offset
          // moves along.
          angle = particle.Angle + Math.PI / 2;
          var normal = new Vector2D(Math.Cos(angle) * _heightFactor, Math.Sin(angle) * _widthFactor);
          normal.Normalize();

          // Converts elapsed time for the motion formula; 3,000,000 units since birth give 3.0.
          var time = (position - particle.BirthTime) / 1000000.0;
          var time2 = time * time;

          var jitterOffset = particle.JitterProgress * _jitterFactor * 0.002;
          // Sets position to start + v·t + a·t² along direction + g·t² along gravity + jitter.
          // With velocity 0.3, t = 2, acceleration 0 and gravity 0.03, this moves 0.6 along the
          // direction and 0.12 along gravity.
          var position2 = particle.StartPos
            + (direction * _velocity * time)
            + (direction * particle.Acceleration * time2)
            + (_gravityDirection * _gravity * time2)
            + (normal * jitterOffset);

          particle.CurrentPosition = position2;
          // Adds a uniform step in (-0.5, 0.5], so JitterProgress performs a random walk.
          particle.JitterProgress += 0.5 - _random.NextDouble();
        }
        else
        {
          //
          // Resurrect particle if needed.
          //
          if (_activeParticleCount < targetCount)
          {
            // Take birth time linearly distributed between last time and current time.
            var birthTime = _lastTime + (long)Math.Round(_random.NextDouble() * timeDelta);

            // Reanimate particle.
            ReanimateParticle(particle, birthTime);
            ++_activeParticleCount;
          }
        }
      }

      // Must be stored after the loop, because the revive branch reads the old value.
      _lastTime = position;
    }

    private void InternalUpdateTargetPositions()
    {
      var count = _positionsOriginal.Length;
      // Reallocates only when the count changes; otherwise the array is overwritten in place.
      if (_positions == null || _positions.Length != count)
      {
        _positions = new Vector2D[count];
      }

      for (int i = 0; i < count; ++i)
      {
        var original = _positionsOriginal[i];
        // Scales into the same aspect space as pcx and pcy in DoRender, so the distance tests
        // compare like with like.
        original.X *= _widthFactor;
        original.Y *= _heightFactor;
        _positions[i] = original;
      }

      // Drops the trees, since they were built over the old positions.
      DiscardTrees();
    }

    /// <summary>
    /// Returns the buffer object as context, so IntBufferDeallocator can release the same buffer
    /// later.
    /// </summary>
    private int[] IntBufferAllocator(int size, out object context)
    {
      var buf = _intBufferManager.AllocateBuffer(size);
      context = buf;
      return buf.Data;
    }

    private static void IntBufferDeallocator(object context)
    {
      ((IValueBuffer<int>)context).Release();
    }

    /// <summary>
    /// Follows the same context pattern as IntBufferAllocator, for the double buffers.
    /// </summary>
    private double[] DoubleBufferAllocator(int size, out object context)
    {
      var buf = _doubleBufferManager.AllocateBuffer(size);
      context = buf;
      return buf.Data;
    }

    private static void DoubleBufferDeallocator(object context)
    {
      ((ValueBuffer<double>)context).Release();
    }

    /// <summary>
    /// The lock guards against DoRender reading or adding trees at the same time. Each tree is
    /// cleared before the dictionary drops it.
    /// </summary>
    private void DiscardTrees()
    {
      lock (_cachedTreesAccess)
      {
        foreach (var pair in _cachedTrees)
        {
          pair.Value.Clear();
        }

        _cachedTrees.Clear();
      }
    }

    #endregion

    #region Engine application space overrides to implement.

    /// <summary>
    /// Called when [initializing].
    /// </summary>
    /// <param name="spec">The spec.</param>
    protected override void OnInitializing(DesignTimeContentObject spec)
    {
      // Lets the base class read its own settings first.
      base.OnInitializing(spec);

      _startupTime =
        spec.GetPropertyValue(ParticleEffect.PropertyStartupTime);
      _minLifeTime =
        spec.GetPropertyValue(ParticleEffect.PropertyLifetimeMin);
      _maxLifeTime =
        spec.GetPropertyValue(ParticleEffect.PropertyLifetimeMax);
      _minParticleSize =
        spec.GetPropertyValue(ParticleEffect.PropertySizeMin);
      _maxParticleSize =
        spec.GetPropertyValue(ParticleEffect.PropertySizeMax);
      _particleCount =
        spec.GetPropertyValue(ParticleEffect.PropertyParticlesMax);
      _startPositionType =
        spec.GetPropertyValue(ParticleEffect.PropertyEmitterKind);
      _movementDirectionAngle =
        spec.GetPropertyValue(ParticleEffect.PropertyMovementAngle);
      _movementDirectionAngleVariance =
        spec.GetPropertyValue(ParticleEffect.PropertyMovementAngleVariance);
      _velocity =
        spec.GetPropertyValue(ParticleEffect.PropertyMovementSpeed);
      _minAcceleration =
        spec.GetPropertyValue(ParticleEffect.PropertyAccelMin);
      _maxAcceleration =
        spec.GetPropertyValue(ParticleEffect.PropertyAccelMax);
      _gravity =
        spec.GetPropertyValue(ParticleEffect.PropertyGravity);
      _gravityDirectionAngle =
        spec.GetPropertyValue(ParticleEffect.PropertyGravityAngle);
      _jitterFactor = spec.GetPropertyValue(ParticleEffect.PropertyMovementJitter);
      _decay =
        spec.GetPropertyValue(ParticleEffect.PropertyDecay);
      _fade =
        spec.GetPropertyValue(ParticleEffect.PropertyFade);

      var colors =
        spec.GetPropertyValue(ParticleEffect.PropertyColors);
      // A null color list leaves _colors as it was. If that is null or empty, RandomColor falls
      // back to random colors.
      if (colors != null)
      {
        // Copy colors.
        _colors = colors.ToArray();
      }

      // Rebuilds the whole pool with every particle inactive. Together with the count reset and
      // _prepared = false, the next Prepare starts fresh.
      _particles = new Particle[_particleCount];

      for (int index = 0; index < _particleCount; ++index)
      {
        _particles[index] = new Particle();
      }

      _activeParticleCount = 0;
      _prepared = false;
    }

    protected override void DoUpdateTargetPositions(Vector2D[] positions)
    {
      var count = positions.Length;
      _positionsOriginal = new Vector2D[count];

      for (int i = 0; i < count; ++i)
      {
        // Flips Y so that 0 and 1 swap; a position with Y 0.2 is stored as 0.8.
        _positionsOriginal[i] = new Vector2D(positions[i].X, 1.0 - positions[i].Y);
      }

      // Applies the current aspect factors and drops the old trees.
      InternalUpdateTargetPositions();
    }

    /// <summary>
    /// Updates the size.
    /// </summary>
    /// <param name="size">The size.</param>
    protected override void DoUpdateSize(Vector2D size)
    {
      // For a 1920x1080 size, widthFactor is about 1.78 and heightFactor is 1.0.
      if (size.X > size.Y)
      {
        _widthFactor = size.X / size.Y;
        _heightFactor = 1.0;
      }
      else
      {
        _widthFactor = 1.0;
        _heightFactor = size.Y / size.X;
      }

      // Divides each axis by the size before normalizing. An angle of π/2 gives (about 0,
      // 1/size.Y), which normalizes to about (0, 1).
      _gravityDirection =
        new Vector2D(
          Math.Cos(_gravityDirectionAngle) / size.X
          , Math.Sin(_gravityDirectionAngle) / size.Y);
      _gravityDirection.Normalize();

      // Rescales the positions with the new factors and drops the trees.
      InternalUpdateTargetPositions();
    }

    /// <summary>
    /// Does render.
    /// </summary>
    /// <param name="currentTime">The current time.</param>
    /// <param name="length">The length.</param>
    /// <param name="startChannel">The start channel.</param>
    /// <param name="targetBuffer">The channel values.</param>
    protected override bool DoRender(long currentTime, long length, int startChannel, IValueBuffer<ProPhotoColor> targetBuffer)
    {
      // Clear buffer up to its length.
      // NB: must be done prior looking at particle count.
      Array.Clear(targetBuffer.Data, 0, targetBuffer.Length);

      // With no pool yet (before OnInitializing), nothing is drawn and the buffer stays cleared.
      var particleCount = _particles != null ? _particles.Length : 0;

      if (particleCount > 0)
      {
        Static2DTree tree;

        // The lookup runs under the lock, but the tree is built outside it and stored under a
        // second lock.
        lock (_cachedTreesAccess)
        {
          _cachedTrees.TryGetValue(startChannel, out tree);
        }

        if (tree == null)
        {
          // Builds a tree over the channels from startChannel for the buffer's length, using the
          // pooled int and double buffers.
          tree =
            new Static2DTree(
                _positions
              , startChannel
              , targetBuffer.Length
              , IntBufferAllocator
              , IntBufferDeallocator
              , DoubleBufferAllocator
              , DoubleBufferDeallocator);

          lock (_cachedTreesAccess)
          {
            _cachedTrees[startChannel] = tree;
          }
        }

        var context = tree.CreateSearchContext();

        // Receives the channel indices that tree.Find returns; it is sized to the buffer's length.
        var indices = _intBufferManager.AllocateBuffer(targetBuffer.Length);
        var indicesData = indices.Data;

        unsafe
        {
          // ppositions starts at startChannel, so an index from the tree addresses the same slot
          // in both the positions and the output buffer.
          fixed (ProPhotoColor* pbuffer = targetBuffer.Data)
          fixed (Vector2D* ppositions = &_positions[startChannel])
          {
            for (int index = 0; index != particleCount; ++index)
            {
              // Stops drawing if _particles becomes null during the loop.
              if (_particles == null)
              {
                break;
              }

              var particle = _particles[index];

              if (particle.Active)
              {
                var color = particle.Color;
                var pr = particle.Size * 0.5;
                // Runs from 0 at birth to 1 at death; halfway through a 10,000,000 life it is 0.5.
                var lifeRatio = (double)(currentTime - particle.BirthTime) / particle.LifeTime;

                // With fade 0.9 and lifeRatio 0.5, alpha is 0.55.
                var alpha = (float)(1.0 - _fade * lifeRatio);
                // With size 0.1, decay 0.7 and lifeRatio 0.5, the radius is 0.05 × 0.65 = 0.0325.
                var r = pr * (1.0 - (_decay * lifeRatio));
                var r2 = r * r;
                var recpR = 1 / r;
                // Scales the particle center into the aspect space of _positions.
                var pcx = particle.CurrentPosition.X * _widthFactor;
                var pcy = particle.CurrentPosition.Y * _heightFactor;

                // The tree returns channels inside this bounding square; the check on d2 below
                // then narrows them to the disc.
                var bounds = new StableRectangle(pcx - r, pcy - r, pcx + r, pcy + r);

                var count = tree.Find(bounds, indicesData, context);

                for (int nindex = 0; nindex < count; ++nindex)
                {
                  var pindex = indicesData[nindex];

                  Vector2D* pp = ppositions + pindex;

                  var dx = pcx - pp->X;
                  var dy = pcy - pp->Y;
                  var d2 = dx * dx + dy * dy;

                  if (d2 < r2)
                  {
                    var d = Math.Sqrt(d2);

                    // Falls off linearly from alpha at the center to 0 at the radius.
                    var ratio = (1.0f - (float)(d * recpR)) * alpha;
                    var iRatio = 1.0f - ratio;

                    ProPhotoColor* poutColor = pbuffer + pindex;
                    // Blends each component from its current value toward the particle color by
                    // ratio, so overlapping particles stack up.
                    poutColor->R = (color.R * ratio) + (iRatio * poutColor->R);
                    poutColor->G = (color.G * ratio) + (iRatio * poutColor->G);
                    poutColor->B = (color.B * ratio) + (iRatio * poutColor->B);
                    poutColor->A = ratio + (iRatio * poutColor->A);
                  }
                }
              }
            }
          }
        }

        // Returns the pooled index buffer once all particles are drawn.
        indices.Release();
      }

      return true;
    }

    #endregion

    #region Internal implementation.

    private void ReanimateParticle(Particle particle, long time)
    {
      // Draws size, acceleration and lifetime uniformly within their min–max ranges, and the angle
      // offset within ±variance.
      var size = (_random.NextDouble() * (_maxParticleSize - _minParticleSize)) + _minParticleSize;
      var angleVariance = ((_random.NextDouble() * 2.0) - 1.0) * _movementDirectionAngleVariance;
      var acceleration = (_random.NextDouble() * (_maxAcceleration - _minAcceleration)) + _minAcceleration;
      // The lifetime is truncated to a whole time unit.
      var lifeTime = (long)((_random.NextDouble() * (_maxLifeTime - _minLifeTime)) + _minLifeTime);

      var startPosition = CalculateStartPosition(size);

      particle.SetParameters(RandomColor, startPosition, time, lifeTime, _movementDirectionAngle, angleVariance, size, acceleration);
    }

    /// <summary>
    /// Calculates the start position of a particle.
    /// </summary>
    /// <returns>startPosition</returns>
    private Vector2D CalculateStartPosition(double particleSize)
    {
      double startDirectionAngle;
      // Points opposite to the movement angle. A movement angle of 3π/2 gives a start angle of
      // π/2.
      if (_movementDirectionAngle > Math.PI)
      {
        startDirectionAngle = _movementDirectionAngle - Math.PI;
      }
      else
      {
        startDirectionAngle = _movementDirectionAngle + Math.PI;
      }

      var sine = Math.Sin(startDirectionAngle);
      var cosine = Math.Cos(startDirectionAngle);
      var pr = particleSize * 0.5;
      // Half the unit area plus the particle radius, so particles start just outside the area.
      var mag = 0.5 + pr;

      switch (_startPositionType)
      {
        case EmitterKind.Area:
          {
            // Scales by |cos| + |sin| to move from a circle out toward the square's edge. At π/2,
            // dist equals mag, so the point is (0.5, 1 + pr) before the offset and (0.5 - pr, 1)
            // after it.
            var dist = (Math.Abs(cosine) + Math.Abs(sine)) * mag;
            var direction = new Vector2D(cosine * _heightFactor, sine * _widthFactor);
            direction.Normalize();

            return _center + direction * dist - new Vector2D(pr, pr);
          }

        // Emits from the border facing the start direction, choosing a random point on a segment
        // built from three angles.
        case EmitterKind.Sides:
        default:
          {
            // Center angles for the three emitting sides.
            var rightAngle = startDirectionAngle - Math.PI / 4;
            var centerAngle = startDirectionAngle;
            var leftAngle = startDirectionAngle + Math.PI / 4;

            // Find a quadrant.
            var angle = Math.PI / 4;

            // Checks the boundaries π/4, 3π/4 and so on, in steps of π/2. If leftAngle lies
            // strictly inside one interval, it snaps to the upper boundary, and the center and
            // right angles are placed 90 and 180 degrees behind it.
            for (int index = 0; index < 4; ++index)
            {
              var nextAngle = angle + (Math.PI / 2);

              if (leftAngle > angle && leftAngle < nextAngle)
              {
                // This is the closest quadrant.
                leftAngle = nextAngle;
                centerAngle = leftAngle - Math.PI / 2;
                rightAngle = leftAngle - Math.PI;
                break;
              }

              angle += Math.PI / 2;
            }

            var cosine0 = Math.Cos(rightAngle);
            var sine0 = Math.Sin(rightAngle);
            var cosine1 = Math.Cos(centerAngle);
            var sine1 = Math.Sin(centerAngle);
            var cosine2 = Math.Cos(leftAngle);
            var sine2 = Math.Sin(leftAngle);

            // For angles at multiples of 45 degrees, these points land on the square of half-size
            // mag: at π/4 the point is center + (mag, mag), and at π/2 it is center + (0, mag).
            var p0 = _center + new Vector2D(cosine0, sine0) * (Math.Abs(cosine0) + Math.Abs(sine0)) * mag;
            var p1 = _center + new Vector2D(cosine1, sine1) * (Math.Abs(cosine1) + Math.Abs(sine1)) * mag;
            var p2 = _center + new Vector2D(cosine2, sine2) * (Math.Abs(cosine2) + Math.Abs(sine2)) * mag;
            // s0 and s1 are the segments from the center point to its neighbors, measured in
            // aspect-scaled space.
            var s0 = p1 - p0;
            s0.X = Math.Abs(_widthFactor * s0.X);
            s0.Y = Math.Abs(_heightFactor * s0.Y);
            var len0 = s0.Length;
            var s1 = p1 - p2;
            s1.X = Math.Abs(_widthFactor * s1.X);
            s1.Y = Math.Abs(_heightFactor * s1.Y);
            var len1 = s1.Length;

            // Derives masks from how far leftAngle moved away from the start direction. They
            // decide how much of each edge length the offsets below use.
            var scale = (leftAngle - startDirectionAngle) + (Math.PI / 4);
            var oppositeMask = Math.Abs(Math.Cos(scale));
            var sameMask = Math.Abs(Math.Sin(scale));

            var x1 = cosine / _widthFactor;
            var y1 = sine / _heightFactor;

            var leftEdge = p2 + new Vector2D(x1 * len1, y1 * len1) * oppositeMask;

            var top = p0;

            // When the start angle is an exact multiple of π/2, the top offset uses oppositeMask;
            // otherwise it uses sameMask.
            if (Math.Abs(startDirectionAngle % (Math.PI / 2)) < double.Epsilon)
            {
              top = top + new Vector2D(x1 * len0, y1 * len0) * oppositeMask;
            }
            else
            {
              top = top + new Vector2D(x1 * len0, y1 * len0) * sameMask;
            }

            var len = top - leftEdge;
            // Picks a uniform random point along the segment from leftEdge to top.
            var dist = len * _random.NextDouble();

            // Subtracts the radius on both axes, matching the Area case.
            return leftEdge + dist - new Vector2D(pr, pr);
          }
      }
    }

    #endregion
  }
}
