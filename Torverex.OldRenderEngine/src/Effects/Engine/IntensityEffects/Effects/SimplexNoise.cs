/*
 * Produces animated fractal noise over 2D target positions, using 3D simplex noise with time as
 * the third axis. The factory creates one renderer per content object. Prepare re-reads the noise
 * properties on every call, and DoUpdateSize sets the coordinate scale from the aspect ratio.
 * DoRender fills the buffer with the offset and then adds one Noise sample per octave. Every
 * instance shares one static gradient table and one permutation table, and the permutation table
 * is filled randomly when the type is first initialised.
 */
using System;
using A;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
  public sealed class SimplexNoiseEffectFactory : EffectFactory<HdrIntensity>
  {
    public SimplexNoiseEffectFactory(IValueBufferManager<HdrIntensity> bufferManager) :
      base(SimplexNoiseEffect.Type, bufferManager)
    {
    }

    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
    {
      return new SimplexNoiseEffectRenderer(owner, id, this.BufferManager, designTimeObjectIdentificator);
    }
  }

  internal sealed class SimplexNoiseEffectRenderer : RenderEffectImpl<Vector2D, HdrIntensity>
  {
    /// <summary>
    /// Twelve gradient directions pointing to the edge midpoints of a cube; Noise picks one for
    /// each simplex corner by a hash taken modulo 12.
    /// </summary>
    private static readonly Vector3D[] Gradients = new Vector3D[]
    {
            new Vector3D(1.0, 1.0, 0.0),
            new Vector3D(-1.0, 1.0, 0.0),
            new Vector3D(1.0, -1.0, 0.0),
            new Vector3D(-1.0, -1.0, 0.0),
            new Vector3D(1.0, 0.0, 1.0),
            new Vector3D(-1.0, 0.0, 1.0),
            new Vector3D(1.0, 0.0, -1.0),
            new Vector3D(-1.0, 0.0, -1.0),
            new Vector3D(0.0, 1.0, 1.0),
            new Vector3D(0.0, -1.0, 1.0),
            new Vector3D(0.0, 1.0, -1.0),
            new Vector3D(0.0, -1.0, -1.0)
    };

    /// <summary>
    /// The values are doubled to 512 entries so nested lookups never need wrapping: the largest
    /// index is 255 + 1 + 254 = 510.
    /// </summary>
    private static readonly int[] Permutation = new int[512];

    private double speed;
    private double amplitude, frequency, lacunarity;
    private int octaves;
    private double persistence;

    private Vector2D[] coordinates;
    private Vector2D scale;
    private float offset;

    #region Lifetime

    static SimplexNoiseEffectRenderer()
    {
      // Values run from 1 to 254, because the upper bound of Next is exclusive, and are drawn
      // afresh on each type initialisation, so the pattern differs between runs.
      var random = new Random();
      var values = new int[256];
      for (var i = 0; i < values.Length; i++)
        values[i] = random.Next(1, 255);
      for (var j = 0; j < 512; j++)
        SimplexNoiseEffectRenderer.Permutation[j] = values[(j & 255)];
    }

    public SimplexNoiseEffectRenderer(RuntimeContent parent, Guid id, IValueBufferManager<HdrIntensity> manager, object tag) :
      base(parent, SimplexNoiseEffect.Type, id, manager, tag)
    {
    }

    public override void Prepare(long time, long length)
    {
      // Properties are read again on every Prepare, so changes take effect without any change
      // handler.
      base.Prepare(time, length);

      this.frequency = base.GetPropertyValue<double, double>(SimplexNoiseEffect.PropertyFrequency);
      this.octaves = base.GetPropertyValue<int, int>(SimplexNoiseEffect.PropertyOctaves);
      this.amplitude = base.GetPropertyValue<double, double>(SimplexNoiseEffect.PropertyAmplitude);
      this.persistence = base.GetPropertyValue<double, double>(SimplexNoiseEffect.PropertyPersistence);
      this.speed = base.GetPropertyValue<double, double>(SimplexNoiseEffect.PropertySpeed);
      this.offset = base.GetPropertyValue<float, float>(SimplexNoiseEffect.PropertyOffset);
      this.lacunarity = base.GetPropertyValue<double, double>(SimplexNoiseEffect.PropertyLacunarity);
    }

    #endregion

    #region Events

    protected override void DoUpdateTargetPositions(Vector2D[] coordinates)
    {
      this.coordinates = coordinates;
    }

    protected override void DoUpdateSize(Vector2D resolution)
    {
      var cor = resolution.X / resolution.Y;
      // X is scaled by the aspect ratio so a noise cell spans the same distance on both axes; 16:9
      // gives (355.6, 200).
      this.scale = new Vector2D(cor * 200.0, 200.0);
    }

    protected override unsafe bool DoRender(long timeStamp, long deltaTimeStamp, int startIndex, IValueBuffer<HdrIntensity> buffer)
    {
      // Time becomes the third noise coordinate: timeStamp 1,000,000 at speed 0.5 gives 5.
      var timeOffset = timeStamp / 100000.0 * this.speed;

      fixed (int* permutation = SimplexNoiseEffectRenderer.Permutation)
      fixed (Vector3D* gradients = SimplexNoiseEffectRenderer.Gradients)
      fixed (Vector2D* positions = &this.coordinates[startIndex])
      fixed (HdrIntensity* data = buffer.Data)
      {
        var length = buffer.Length;
        var baseIntensity = this.offset;
        int octave;

        // Every entry starts at the offset with full alpha, and octaves add to that. With zero or
        // fewer octaves only the offset remains, and the sum is never clamped.
        for (var i = 0; i < length; i++)
        {
          data[i].I = baseIntensity;
          data[i].A = 1f;
        }

        var octaveFrequency = this.frequency;
        var octaveAmplitude = this.amplitude;

        for (octave = 0; octave < this.octaves; octave++)
        {
          var scaleX = this.scale.X * octaveFrequency;
          var scaleY = this.scale.Y * octaveFrequency;
          var scaledTime = timeOffset * octaveFrequency;

          var position = positions;
          for (var i = 0; i < length; i++)
          {
            var intensity = data + i;
            intensity->I = intensity->I + (float)(SimplexNoiseEffectRenderer.Noise(permutation, gradients, position->X * scaleX, position->Y * scaleY, scaledTime) * octaveAmplitude);
            position++;
          }

          // With frequency 1, lacunarity 2 and persistence 0.5, the octaves run at frequencies 1,
          // 2 and 4 with the full amplitude, then half, then a quarter.
          octaveFrequency *= this.lacunarity;
          octaveAmplitude *= this.persistence;
        }

      }

      return true;
    }

    #endregion

    private unsafe static double Noise(int* permutation, Vector3D* gradients, double x, double y, double z)
    {
      // Skews the input by (x+y+z)/3 to find the integer cube cell, then unskews by (i+j+k)/6 to
      // get the cell origin; x0..z0 are the offsets from that origin.
      var skew = (x + y + z) * 0.33333333333333331;
      var i = SimplexNoiseEffectRenderer.FastFloor(x + skew);
      var j = SimplexNoiseEffectRenderer.FastFloor(y + skew);
      var k = SimplexNoiseEffectRenderer.FastFloor(z + skew);

      var unskew = (i + j + k) * 0.16666666666666666;

      var originX = i - unskew;
      var originY = j - unskew;
      var originZ = k - unskew;

      var x0 = x - originX;
      var y0 = y - originY;
      var z0 = z - originZ;

      int i1;
      int j1;
      int k1;
      int i2;
      int j2;
      int k2;

      // The order of x0, y0 and z0 selects one of six tetrahedra. i1..k1 and i2..k2 are its second
      // and third corners, and the fourth corner is (1,1,1).
      if (x0 >= y0)
      {
        if (y0 >= z0)
        {
          i1 = 1;
          j1 = 0;
          k1 = 0;
          i2 = 1;
          j2 = 1;
          k2 = 0;
        }
        else if (x0 >= z0)
        {
          i1 = 1;
          j1 = 0;
          k1 = 0;
          i2 = 1;
          j2 = 0;
          k2 = 1;
        }
        else
        {
          i1 = 0;
          j1 = 0;
          k1 = 1;
          i2 = 1;
          j2 = 0;
          k2 = 1;
        }
      }
      else if (y0 < z0)
      {
        i1 = 0;
        j1 = 0;
        k1 = 1;
        i2 = 0;
        j2 = 1;
        k2 = 1;
      }
      else if (x0 < z0)
      {
        i1 = 0;
        j1 = 1;
        k1 = 0;
        i2 = 0;
        j2 = 1;
        k2 = 1;
      }
      else
      {
        i1 = 0;
        j1 = 1;
        k1 = 0;
        i2 = 1;
        j2 = 1;
        k2 = 0;
      }

      // Each step away from the origin corner adds another 1/6 from the unskew, giving 1/6, 2/6
      // and 3/6 for the three remaining corners.
      var x1 = x0 - i1 + 0.16666666666666666;
      var y1 = y0 - j1 + 0.16666666666666666;
      var z1 = z0 - k1 + 0.16666666666666666;
      var x2 = x0 - i2 + 0.33333333333333331;
      var y2 = y0 - j2 + 0.33333333333333331;
      var z2 = z0 - k2 + 0.33333333333333331;
      var x3 = x0 - 1.0 + 0.5;
      var y3 = y0 - 1.0 + 0.5;
      var z3 = z0 - 1.0 + 0.5;

      var ii = i & 255;
      var jj = j & 255;
      var kk = k & 255;

      // Each corner's gradient index comes from nested permutation lookups on the cell coordinates
      // wrapped to 0..255.
      var gi0 = permutation[ii + permutation[jj + permutation[kk]]] % 12;
      var gi1 = permutation[ii + i1 + permutation[jj + j1 + permutation[kk + k1]]] % 12;
      var gi2 = permutation[ii + i2 + permutation[jj + j2 + permutation[kk + k2]]] % 12;
      var gi3 = permutation[ii + 1 + permutation[jj + 1 + permutation[kk + 1]]] % 12;

      double n0;
      // A corner contributes only within squared distance 0.6, weighted by (0.6 - r squared) to
      // the fourth power times its gradient dot product, so its influence fades to zero at that
      // edge.
      var t0 = 0.6 - x0 * x0 - y0 * y0 - z0 * z0;
      if (t0 < 0.0)
      {
        n0 = 0.0;
      }
      else
      {
        t0 *= t0;
        n0 = t0 * t0 * gradients[gi0].Dot(x0, y0, z0);
      }

      double n1;
      var t1 = 0.6 - x1 * x1 - y1 * y1 - z1 * z1;
      if (t1 < 0.0)
      {
        n1 = 0.0;
      }
      else
      {
        t1 *= t1;
        n1 = t1 * t1 * gradients[gi1].Dot(x1, y1, z1);
      }

      double n2;
      var t2 = 0.6 - x2 * x2 - y2 * y2 - z2 * z2;
      if (t2 < 0.0)
      {
        n2 = 0.0;
      }
      else
      {
        t2 *= t2;
        n2 = t2 * t2 * gradients[gi2].Dot(x2, y2, z2);
      }
      double n3;
      var t3 = 0.6 - x3 * x3 - y3 * y3 - z3 * z3;
      if (t3 < 0.0)
      {
        n3 = 0.0;
      }
      else
      {
        t3 *= t3;
        n3 = t3 * t3 * gradients[gi3].Dot(x3, y3, z3);
      }
      return 37.837227241611316 * (n0 + n1 + n2 + n3);
    }

    private static int FastFloor(double value)
    {
      // Casting truncates toward zero, so subtracting one gives the floor for negative
      // non-integers: -1.5 becomes -2, while 2.7 becomes 2.
      return (value > 0.0) ? (int)value : ((int)value - 1);
    }
  }
}
