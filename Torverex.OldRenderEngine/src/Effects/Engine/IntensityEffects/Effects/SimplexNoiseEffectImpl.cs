using System;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
    /// <summary>
    /// Renders noise based on simplex noise.
    /// </summary>
    internal sealed class SimplexNoiseEffectImpl : RenderEffectImpl<Vector2D, HdrIntensity>
    {
        /// <summary>
        /// The twelve gradients are the cube edge midpoints used by 3D simplex noise; the index is
        /// always taken modulo 12.
        /// </summary>
        private static readonly Vector3D[] _grad3 = new []
        {
            new Vector3D(1, 1, 0), new Vector3D(-1, 1, 0), new Vector3D(1, -1, 0),
            new Vector3D(-1, -1, 0), new Vector3D(1, 0, 1), new Vector3D(-1, 0, 1), new Vector3D(1, 0, -1),
            new Vector3D(-1, 0, -1), new Vector3D(0, 1, 1), new Vector3D(0, -1, 1), new Vector3D(0, 1, -1), new Vector3D(0, -1, -1)
        };
        
        /// <summary>
        /// The table holds two copies of 256 entries so nested lookups of up to 255 plus 256 never
        /// need a wrap.
        /// </summary>
        private static readonly int[] _perm = new int[512];

        /// <summary>
        /// The animation speed.
        /// </summary>
        private double _animationSpeed;

        /// <summary>
        /// The initial amplitude for octaves calculation.
        /// </summary>
        private double _initialAmplitude;

        /// <summary>
        /// The initial frequency for octaves calculation.
        /// </summary>
        private double _initialFrequency;

        /// <summary>
        /// The lacunarity for octaves calculation.
        /// </summary>
        private double _lacunarity;

        /// <summary>
        /// The number of octaves to use.
        /// </summary>
        private int _octaves;

        /// <summary>
        /// The persistence for octaves calculation.
        /// </summary>
        private double _persistence;

        /// <summary>
        /// Target positions to calculate values.
        /// </summary>
        private Vector2D[] _positions;

        /// <summary>
        /// The canvas size.
        /// </summary>
        private Vector2D _size;

        /// <summary>
        /// The value offset.
        /// </summary>
        private float _valueOffset;

        static SimplexNoiseEffectImpl()
        {
            Random rnd = new Random();
            
            int[] p = new int[256];
            
            for (int i = 0; i < p.Length; i++)
            {
                // Entries are random values in 1..254, not a permutation, and the seed differs per
                // process, so the noise pattern changes between runs and is shared by all
                // instances.
                p[i] = rnd.Next(1, 255);
            }
            
            for(int i = 0; i < 512; i++) 
            {
			    _perm[i]=p[i & 255];
            }
        }

        /// <summary>
        /// Creates a new simplex noise effect instance.
        /// </summary>
        public SimplexNoiseEffectImpl(RuntimeContent owner, Guid id, IValueBufferManager<HdrIntensity> bufferManager, object designTimeObjectIdentificator)
            : base(owner, SimplexNoiseEffect.Type, id, bufferManager, designTimeObjectIdentificator)
        {
        }

        /// <summary>
        /// Prepares this effect for rendering.
        /// </summary>
        public override void Prepare(long time, long length)
        {
            base.Prepare(time, length);

            // Properties are reread on each Prepare, so runtime changes take effect on the next
            // frame.
            _initialFrequency = GetPropertyValue(SimplexNoiseEffect.PropertyFrequency);
            _octaves = GetPropertyValue(SimplexNoiseEffect.PropertyOctaves);
            _initialAmplitude = GetPropertyValue(SimplexNoiseEffect.PropertyAmplitude);
            _persistence = GetPropertyValue(SimplexNoiseEffect.PropertyPersistence);
            _animationSpeed = GetPropertyValue(SimplexNoiseEffect.PropertySpeed);
            _valueOffset = GetPropertyValue(SimplexNoiseEffect.PropertyOffset);
            _lacunarity = GetPropertyValue(SimplexNoiseEffect.PropertyLacunarity);
        }

        /// <summary>
        /// Called when the target positions has been updated.
        /// </summary>
        protected override void DoUpdateTargetPositions(Vector2D[] positions)
        {
            _positions = positions;
        }

        /// <summary>
        /// Called when the canvas size has been set.
        /// </summary>
        protected override void DoUpdateSize(Vector2D size)
        {
            double ratio = size.X / size.Y;
            // The noise space is a fixed 200 units high with the width following the aspect ratio,
            // so the pattern scale is independent of the canvas pixel size.
            _size = new Vector2D(ratio * 200, 200); 
        }

        /// <summary>
        /// Renders this effect.
        /// </summary>
        protected override unsafe bool DoRender(long position, long length, int start, IValueBuffer<HdrIntensity> resultBuffer)
        {
            // Position is divided by 100000, so the noise time axis advances 10 units per second
            // at speed 1.
            double timeOffset = position / 100000.0 * _animationSpeed;
            double sizeX = _size.X;
            double sizeY = _size.Y;

            fixed (int* perm = _perm)
            fixed (Vector3D* grad3 = _grad3)
            fixed (Vector2D* pos = _positions)
            fixed (HdrIntensity* val = resultBuffer.Data)
            {
                int n = resultBuffer.Length;
                float valueOffset = _valueOffset;
                // Every channel starts at the offset with full alpha; the octaves are added on
                // top, so zero octaves gives a flat offset.
                for (int i = 0; i < n; i++)
                {
                    val[i].I = valueOffset;
                    val[i].A = 1;
                }

                double frequency = _initialFrequency;
                double amplitude = _initialAmplitude;
                for (int o = 0; o < _octaves; o++)
                {
                    double f1 = sizeX * frequency;
                    double f2 = sizeY * frequency;
                    double f3 = timeOffset * frequency;
                    // Positions are read from start on, so index i in the buffer pairs with
                    // position start + i; the array must hold at least start plus the buffer
                    // length entries.
                    Vector2D* target = &pos[start];
                    for (int i = 0; i < n; i++)
                    {
                        val[i].I += (float)(Noise(perm, grad3, target->X * f1, target->Y * f2, f3) * amplitude);
                        target += 1;
                    }
                    // Each octave multiplies frequency by the lacunarity and amplitude by the
                    // persistence; with 2 and 0.5, octave three runs at 4x frequency and 0.25x
                    // amplitude.
                    frequency *= _lacunarity;
                    amplitude *= _persistence;
                }
            }
            return true;
        }

        /// <summary>
        /// Calculates simplex noise at the specified position.
        /// </summary>
        private unsafe static double Noise(int* perm, Vector3D* grad3, double x, double y, double z)
        {
            double n0, n1, n2, n3; // Noise contributions from the four corners

            // Skew the input space to determine which simplex cell we're in
            double F3 = 1.0/3.0;
            double s = (x+y+z)*F3; // Very nice and simple skew factor for 3D
            // Fastfloor is used instead of Math.Floor to keep the per-sample cost low.
            int i = Fastfloor(x+s);
            int j = Fastfloor(y+s);
            int k = Fastfloor(z+s);
            double G3 = 1.0/6.0; // Very nice and simple unskew factor, too
            double t = (i+j+k)*G3;
            double X0 = i-t; // Unskew the cell origin back to (x,y,z) space
            double Y0 = j-t;
            double Z0 = k-t;
            double x0 = x-X0; // The x,y,z distances from the cell origin
            double y0 = y-Y0;
            double z0 = z-Z0;
            
            // For the 3D case, the simplex shape is a slightly irregular tetrahedron.
            // Determine which simplex we are in.
            int i1, j1, k1; // Offsets for second corner of simplex in (i,j,k) coords
            int i2, j2, k2; // Offsets for third corner of simplex in (i,j,k) coords
            // The ordering of x0, y0 and z0 picks which of the six tetrahedra holds the point, and
            // thus the middle two corners.
            if(x0>=y0) {
                if(y0>=z0) { i1=1; j1=0; k1=0; i2=1; j2=1; k2=0; }
                else if(x0>=z0) { i1=1; j1=0; k1=0; i2=1; j2=0; k2=1; }
                else { i1=0; j1=0; k1=1; i2=1; j2=0; k2=1; }
            } else {
                if(y0<z0) { i1=0; j1=0; k1=1; i2=0; j2=1; k2=1; }
                else if(x0<z0) { i1=0; j1=1; k1=0; i2=0; j2=1; k2=1; }
                else { i1=0; j1=1; k1=0; i2=1; j2=1; k2=0; }
            }
            
            // A step of (1,0,0) in (i,j,k) means a step of (1-c,-c,-c) in (x,y,z),
            // a step of (0,1,0) in (i,j,k) means a step of (-c,1-c,-c) in (x,y,z), and
            // a step of (0,0,1) in (i,j,k) means a step of (-c,-c,1-c) in (x,y,z), where
            // c = 1/6.
            double x1 = x0 - i1 + G3; // Offsets for second corner in (x,y,z) coords
            double y1 = y0 - j1 + G3;
            double z1 = z0 - k1 + G3;
            
            double x2 = x0 - i2 + 2.0*G3; // Offsets for third corner in (x,y,z) coords
            double y2 = y0 - j2 + 2.0*G3;
            double z2 = z0 - k2 + 2.0*G3;
            
            double x3 = x0 - 1.0 + 3.0*G3; // Offsets for last corner in (x,y,z) coords
            double y3 = y0 - 1.0 + 3.0*G3;
            double z3 = z0 - 1.0 + 3.0*G3;
            
            // Work out the hashed gradient indices of the four simplex corners
            int ii = i & 255;
            int jj = j & 255;
            int kk = k & 255;
            // Each lookup index stays below 512 because every entry is at most 254 and the corner
            // offsets add at most 1.
            int gi0 = perm[ii+perm[jj+perm[kk]]] % 12;
            int gi1 = perm[ii+i1+perm[jj+j1+perm[kk+k1]]] % 12;
            int gi2 = perm[ii+i2+perm[jj+j2+perm[kk+k2]]] % 12;
            int gi3 = perm[ii+1+perm[jj+1+perm[kk+1]]] % 12;
            
            // Calculate the contribution from the four corners
            double t0 = 0.6 - x0 * x0 - y0 * y0 - z0 * z0;
            if(t0 < 0) n0 = 0.0;
            else
            {
                t0 *= t0;
                n0 = t0 * t0 * grad3[gi0].Dot(x0, y0, z0);
            }
            
            double t1 = 0.6 - x1 * x1 - y1 * y1 - z1 * z1;
            if(t1 < 0) n1 = 0.0;
            else
            {
                t1 *= t1;
                n1 = t1 * t1 * grad3[gi1].Dot(x1, y1, z1);
            }
            
            double t2 = 0.6 - x2 * x2 - y2 * y2 - z2 * z2;
            if(t2 < 0) n2 = 0.0;
            else
            {
                t2 *= t2;
                n2 = t2 * t2 * grad3[gi2].Dot(x2, y2, z2);
            }
            
            double t3 = 0.6 - x3 * x3 - y3 * y3 - z3 * z3;
            if(t3 < 0) n3 = 0.0;
            else
            {
                t3 *= t3;
                n3 = t3 * t3 * grad3[gi3].Dot(x3, y3, z3);
            }
            
            // Add contributions from each corner to get the final noise value.
            return 37.837227241611316*(n0 + n1 + n2 + n3); 
        }

        /// <summary>
        /// Calculates fast floor.
        /// </summary>
        private static int Fastfloor(double x)
        {
            // For a whole negative input this returns one less than the floor, e.g. -2 gives -3;
            // zero gives -1.
            return x > 0 ? (int) x : (int) x - 1;
        }
    }
}
