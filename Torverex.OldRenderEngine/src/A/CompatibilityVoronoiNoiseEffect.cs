/*
 * Renders animated cellular noise into an intensity buffer, with one value per target position.
 * Prepare copies the distance metric, the noise kind and the balanced flag from the effect's
 * properties into fields. DoUpdateTargetPositions keeps a reference to the position array, and
 * DoRender walks that array from the given index onward. Each position is scaled by 10 and paired
 * with a time-derived third coordinate, and ComputeNoise then finds the nearest feature points in
 * a hashed 3D grid. Balanced rendering also stretches each buffer's values to span 0 to 1.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Contracts.Internal.Utils;

using Torverex.Scripting.Compatibility;
using Torverex.OldRenderEngine.Effects.Engine;

namespace A
{
    internal sealed class CompatibilityVoronoiNoiseEffect : RenderEffectImpl<Vector2D, HdrIntensity>
    {
        #region Fields
		
		/// <summary>
		/// When true, DoRender normalizes each rendered buffer to that buffer's own minimum and
		/// maximum. Prepare sets it from the effect's properties.
		/// </summary>
		private bool balanced;
        private VoronoiDistanceMetric distanceFunction;
		/// <summary>
		/// Holds the array passed to DoUpdateTargetPositions. Rendering reads from the render index
		/// onward, so this must be set before DoRender and must hold at least index plus buffer
		/// length entries.
		/// </summary>
		private Vector2D[] positions = null;
        private VoronoiNoiseKind kind;
		
	    #endregion
    
		#region Construction
		
		public CompatibilityVoronoiNoiseEffect(RuntimeContent owner, Guid id, IValueBufferManager<HdrIntensity> manager, object designTimeObjectIdentificator)
            : base(owner, VoronoiNoiseEffect.Type, id, manager, designTimeObjectIdentificator)
        {
        }
		
		#endregion
    
        #region Methods
		
		/// <summary>
		/// Refreshes the cached property values. The render methods copy these fields into locals,
		/// so a property change takes effect only after the next Prepare.
		/// </summary>
		public override void Prepare(long time, long length)
        {
			base.Prepare(time, length);
            this.distanceFunction = base.GetPropertyValue<VoronoiDistanceMetric, VoronoiDistanceMetric>(VoronoiNoiseEffect.PropertyDistanceFunction);
            this.kind = base.GetPropertyValue<VoronoiNoiseKind, VoronoiNoiseKind>(VoronoiNoiseEffect.PropertyKind);
            this.balanced = base.GetPropertyValue<bool, bool>(VoronoiNoiseEffect.PropertyBalanced);
        }

        protected override void DoUpdateTargetPositions(Vector2D[] positions)
        {
            this.positions = positions;
        }
        
        /// <summary>
        /// Returns true in both cases; the balanced flag only chooses which routine writes the
        /// buffer.
        /// </summary>
        protected override bool DoRender(long time, long length, int index, IValueBuffer<HdrIntensity> buffer)
        {
            if(this.balanced)
			{
				this.RenderBalanced(time, index, buffer);
			}
			else
			{
				this.RenderUnbalanced(time, index, buffer);
			}
			
			return true;
        }
        
        /// <summary>
        /// Rounds down by truncating, then stepping one lower for negatives. For example, 2.7 gives
        /// 2, and -1.5 truncates to -1 and then gives -2. ComputeNoise uses the result as the
        /// integer cell that contains the coordinate.
        /// </summary>
        private static int FastFloor(double v)
        {
			return v > 0.0 ? (int)v : (int)v - 1;
        }
		
        /// <summary>
        /// Writes raw noise into each buffer slot with alpha 1. The values keep ComputeNoise's own
        /// scale instead of being stretched to a range.
        /// </summary>
        private unsafe void RenderUnbalanced(long time, int index, IValueBuffer<HdrIntensity> buffer)
		{
            var distance = this.distanceFunction;
            var kind = this.kind;
			// Time becomes the third noise coordinate, so the pattern drifts as time grows. For
			// example, time 2,000,000 gives z = 1.0, which is one cell step.
			var t = time * 0.0000005;
            // pt points at positions[index], so pt[i] is position index + i. The buffer length
            // decides how many positions are read.
            fixed(Vector2D* pt = &this.positions[index])
			fixed(HdrIntensity* arr = buffer.Data)
			{
				for(int i = 0, l = buffer.Length; i < l; i++)
				{                    
                    var p = pt[i];
					// Scaling by 10 makes one position unit span ten grid cells.
					arr[i].I = (float)CompatibilityVoronoiNoiseEffect.ComputeNoise(p.X * 10, p.Y * 10, t, distance, kind);
					arr[i].A = 1.0f;
				}
			}
		}
        
        /// <summary>
        /// Runs two passes. The first stores raw noise and tracks the smallest and largest value;
        /// the second maps each value to (w - min) / (max - min). For raw values 0.2, 0.5 and 0.8
        /// the range is 0.6, and the outputs are 0, 0.5 and 1.
        /// </summary>
        private unsafe void RenderBalanced(long time, int index, IValueBuffer<HdrIntensity> buffer)
		{
            var distance = this.distanceFunction;
            var kind = this.kind;
			var t = time * 0.0000005;
			var l = buffer.Length;
			// min starts at float.MaxValue and max at float.MinValue (the most negative float), so
			// the first value replaces both.
			var min = float.MaxValue;
			var max = float.MinValue;
            fixed(Vector2D* pt = &this.positions[index])
			fixed(HdrIntensity* arr = buffer.Data)
			{
				for(int i = 0; i < l; i++)
				{
                    var p = pt[i];
					var w = (float)CompatibilityVoronoiNoiseEffect.ComputeNoise(p.X * 10, p.Y * 10, t, distance, kind);
					
					arr[i].I = w;
					
					if(min > w)
						min = w;
					
					if(max < w)
						max = w;
				}
				
				// When all values are equal, including in a one-element buffer, ww is 0. The
				// second pass then writes 0 everywhere instead of dividing by zero.
				var ww = max - min;
				
                for(int i = 0; i < l; i++)
				{
					arr[i].I = ww > 0.0f ? (arr[i].I - min) / ww : 0.0f;
					arr[i].A = 1.0f;
				}
			}
		}
        
        /// <summary>
        /// Computes cellular noise at (x, y, z). Each of the 27 cells around the one containing the
        /// point gets a feature point, placed from randomTable through a hash of the cell
        /// coordinates. The four smallest distances to these points are kept in ascending order in
        /// f1 to f4. The kind then chooses which distance or difference becomes the result, and
        /// that result is scaled by a fixed factor before return.
        /// </summary>
        private unsafe static double ComputeNoise(double x, double y, double z, VoronoiDistanceMetric distanceFunction, VoronoiNoiseKind kind)
        {
            int xi = FastFloor(x);
			int yi = FastFloor(y);
			int zi = FastFloor(z);
			
			// These start at double.MaxValue so the first finite distance lands in f1. With 27
			// candidates, all four slots end up holding real distances.
			double f1 = double.MaxValue;//Closest distance
			double f2 = double.MaxValue;//2nd closest distance
			double f3 = double.MaxValue;//3rd closest distance
			double f4 = double.MaxValue;//4th closest distance
				
			// Pins both static tables so the triple loop can read them through pointers.
			fixed(double* rndTable = &CompatibilityVoronoiNoiseEffect.randomTable[0])
			fixed(byte* permTable = &CompatibilityVoronoiNoiseEffect.permutationTable[0])
			{
				for (int xc = xi - 1; xc <= xi + 1; xc++)
				{
					for (int yc = yi - 1; yc <= yi + 1; yc++)
					{
						for(int zc = zi - 1; zc <= zi + 1; zc++)
						{
							// Hashes the cell coordinates through three chained table lookups.
							// Because + binds tighter than &, each sum is masked to 0..255. This
							// also holds for negative coordinates, where -1 & 0xff gives 255.
							// Multiplying by 3 gives o up to 765, so the reads at o, o + 1 and o +
							// 2 need randomTable to hold at least 768 values.
							var o = 3 * 
								permTable[
									permTable[
										permTable[
											zc & 0xff
										] + yc & 0xff
									] + xc & 0xff
								];
							
							// The cell's feature point is its lower corner plus three offsets from
							// randomTable. dx, dy and dz are the sample's offsets from that point.
							var dx = x - (rndTable[o] + xc);
							var dy = y - (rndTable[o + 1] + yc);
							var dz = z - (rndTable[o + 2] + zc);
							
							double d;
							
							// EuclideanSquare skips the square root, so a gap of 0.5 on one axis
							// gives 0.25 where the default gives 0.5. Any metric value not listed
							// here falls to the default, the plain Euclidean distance.
							switch(distanceFunction)
							{
								case VoronoiDistanceMetric.EuclideanSquare:
									d = (dx * dx) + (dy * dy) + (dz * dz);
									break;
								case VoronoiDistanceMetric.Quadratic:
									// Quadratic adds the three cross products to the squared
									// terms, so the result depends on the signs of the offsets.
									// For example, dx = dy = 0.5 and dz = 0 give 0.75, while dx =
									// 0.5 and dy = -0.5 give 0.25.
									d = (dx * dx) + (dy * dy) + (dz * dz) + (dx * dy) + (dx * dz) + (dy * dz);
									break;
								case VoronoiDistanceMetric.Manhattan:
									d = Math.Abs(dx) + Math.Abs(dy) + Math.Abs(dz);
									break;
								// Chebychev takes the largest absolute offset. When ax equals ay
								// the else branch runs, and it still yields the maximum.
								case VoronoiDistanceMetric.Chebychev:
									double ax = Math.Abs(dx);
									double ay = Math.Abs(dy);
									double az = Math.Abs(dz);
									
									if(ax > ay)
									{
										d = (ax > az) ? ax : az;
									}
									else
									{
										d = (ay > az) ? ay : az;
									}
									break;
								case VoronoiDistanceMetric.Minkowski4:
									var xx = dx*dx;
									var yy = dy*dy;
									var zz = dz*dz;
									// Takes the fourth root of the sum of fourth powers. For
									// offsets (1, 1, 0) this is the fourth root of 2, about 1.19.
									d = Math.Pow(xx*xx+yy*yy+zz*zz,0.25);
									break;
								// The sum of square roots stands where the model's VoronoiDistanceMetric
								// has Minkowski5; it is read under the model's name in its order.
								case VoronoiDistanceMetric.Minkowski5:
									d = Math.Sqrt(Math.Abs(dx)) + Math.Sqrt(Math.Abs(dy)) + Math.Sqrt(Math.Abs(dz));
									break;
								default:
									d = Math.Sqrt((dx * dx) + (dy * dy) + (dz * dz));
									break;
							}
							
							//find the parimal order
							if(d < f1)
							{
								// A new closest distance shifts f1 to f3 down one slot and drops
								// the old f4. For f = (1, 3, max, max), d = 2 fails d < f1 and
								// takes the d < f2 branch, giving (1, 2, 3, max). A distance equal
								// to an existing one goes below it, so ties are kept.
								f4 = f3;
								f3 = f2;
								f2 = f1;
								f1 = d;
							}
							else
								if(d < f2)
								{
									f4 = f3;
									f3 = f2;
									f2 = d;
								}
								else
									if(d < f3)
									{
										f4 = f3;
										f3 = d;
									}
									else
										if(d < f4)
										{
											// d replaces f4 only when it is smaller; larger
											// distances are discarded.
											f4 = d;
										}
						}
					}
				}
			}
			
            // Every case of the switch sets r, and the default returns the nearest distance f1.
            double r;
            
            switch(kind)
            {
                case VoronoiNoiseKind.Second:
                    r = f2;
                    break;
                case VoronoiNoiseKind.Third:
                    r = f3;
                    break;
                case VoronoiNoiseKind.Forth:
                    r = f4;
                    break;
                case VoronoiNoiseKind.Difference21:
                    // This is never negative, because the sort keeps f2 at or above f1. It is 0
                    // where the two nearest points are equally far, including when two candidates
                    // tie.
                    r = f2 - f1;
                    break;
                case VoronoiNoiseKind.Difference32:
                    r = f3 - f2;
                    break;
                case VoronoiNoiseKind.Crackle:
                    // This recurses once with Difference21, so the whole neighbour search runs twice
                    // for this kind.
                    r = Math.Min(1.0, 10.0 * CompatibilityVoronoiNoiseEffect.ComputeNoise(x, y, z, distanceFunction, VoronoiNoiseKind.Difference21));
                    break;
                default:
                    r = f1;
                    break;
            }

			// Every kind passes through this fixed factor; for example, an f1 of 0.5 returns about
			// 0.49.
			return r * 0.9805609178109601;
        }
        
        #endregion
        
        #region Fields
        
        /// <summary>
        /// Read three values at a time as the x, y and z offsets of a cell's feature point, at an
        /// index chosen by the permutation hash.
        /// </summary>
        private static readonly double[] randomTable = new[] { 0.536902, 0.020915, 0.501445, 0.216316, 0.517036, 0.822466, 0.965315, 0.377313, 0.678764, 0.744545, 0.097731, 0.396357, 0.247202, 0.520897, 0.613396, 0.542124, 0.146813, 0.255489, 0.810868, 0.638641, 0.980742, 0.292316, 0.357948, 0.114382, 0.861377, 0.629634, 0.722530, 0.714103, 0.048549, 0.075668, 0.564920, 0.162026, 0.054466, 0.411738, 0.156897, 0.887657, 0.599368, 0.074249, 0.170277, 0.225799, 0.393154, 0.301348, 0.057434, 0.293849, 0.442745, 0.150002, 0.398732, 0.184582, 0.915200, 0.630984, 0.974040, 0.117228, 0.795520, 0.763238, 0.158982, 0.616211, 0.250825, 0.906539, 0.316874, 0.676205, 0.234720, 0.667673, 0.792225, 0.273671, 0.119363, 0.199131, 0.856716, 0.828554, 0.900718, 0.705960, 0.635923, 0.989433, 0.027261, 0.283507, 0.113426, 0.388115, 0.900176, 0.637741, 0.438802, 0.715490, 0.043692, 0.202640, 0.378325, 0.450325, 0.471832, 0.147803, 0.906899, 0.524178, 0.784981, 0.051483, 0.893369, 0.596895, 0.275635, 0.391483, 0.844673, 0.103061, 0.257322, 0.708390, 0.504091, 0.199517, 0.660339, 0.376071, 0.038880, 0.531293, 0.216116, 0.138672, 0.907737, 0.807994, 0.659582, 0.915264, 0.449075, 0.627128, 0.480173, 0.380942, 0.018843, 0.211808, 0.569701, 0.082294, 0.689488, 0.573060, 0.593859, 0.216080, 0.373159, 0.108117, 0.595539, 0.021768, 0.380297, 0.948125, 0.377833, 0.319699, 0.315249, 0.972805, 0.792270, 0.445396, 0.845323, 0.372186, 0.096147, 0.689405, 0.423958, 0.055675, 0.117940, 0.328456, 0.605808, 0.631768, 0.372170, 0.213723, 0.032700, 0.447257, 0.440661, 0.728488, 0.299853, 0.148599, 0.649212, 0.498381, 0.049921, 0.496112, 0.607142, 0.562595, 0.990246, 0.739659, 0.108633, 0.978156, 0.209814, 0.258436, 0.876021, 0.309260, 0.600673, 0.713597, 0.576967, 0.641402, 0.853930, 0.029173, 0.418111, 0.581593, 0.008394, 0.589904, 0.661574, 0.979326, 0.275724, 0.111109, 0.440472, 0.120839, 0.521602, 0.648308, 0.284575, 0.204501, 0.153286, 0.822444, 0.300786, 0.303906, 0.364717, 0.209038, 0.916831, 0.900245, 0.600685, 0.890002, 0.581660, 0.431154, 0.705569, 0.551250, 0.417075, 0.403749, 0.696652, 0.292652, 0.911372, 0.690922, 0.323718, 0.036773, 0.258976, 0.274265, 0.225076, 0.628965, 0.351644, 0.065158, 0.080340, 0.467271, 0.130643, 0.385914, 0.919315, 0.253821, 0.966163, 0.017439, 0.392610, 0.478792, 0.978185, 0.072691, 0.982009, 0.097987, 0.731533, 0.401233, 0.107570, 0.349587, 0.479122, 0.700598, 0.481751, 0.788429, 0.706864, 0.120086, 0.562691, 0.981797, 0.001223, 0.192120, 0.451543, 0.173092, 0.108960, 0.549594, 0.587892, 0.657534, 0.396365, 0.125153, 0.666420, 0.385823, 0.890916, 0.436729, 0.128114, 0.369598, 0.759096, 0.044677, 0.904752, 0.088052, 0.621148, 0.005047, 0.452331, 0.162032, 0.494238, 0.523349, 0.741829, 0.698450, 0.452316, 0.563487, 0.819776, 0.492160, 0.004210, 0.647158, 0.551475, 0.362995, 0.177937, 0.814722, 0.727729, 0.867126, 0.997157, 0.108149, 0.085726, 0.796024, 0.665075, 0.362462, 0.323124, 0.043718, 0.042357, 0.315030, 0.328954, 0.870845, 0.683186, 0.467922, 0.514894, 0.809971, 0.631979, 0.176571, 0.366320, 0.850621, 0.505555, 0.749551, 0.750830, 0.401714, 0.481216, 0.438393, 0.508832, 0.867971, 0.654581, 0.058204, 0.566454, 0.084124, 0.548539, 0.902690, 0.779571, 0.562058, 0.048082, 0.863109, 0.079290, 0.713559, 0.783496, 0.265266, 0.672089, 0.786939, 0.143048, 0.086196, 0.876129, 0.408708, 0.229312, 0.629995, 0.206665, 0.207308, 0.710079, 0.341704, 0.264921, 0.028748, 0.629222, 0.470173, 0.726228, 0.125243, 0.328249, 0.794187, 0.741340, 0.489895, 0.189396, 0.724654, 0.092841, 0.039809, 0.860126, 0.247701, 0.655331, 0.964121, 0.672536, 0.044522, 0.690567, 0.837238, 0.631520, 0.953734, 0.352484, 0.289026, 0.034152, 0.852575, 0.098454, 0.795529, 0.452181, 0.826159, 0.186993, 0.820725, 0.440328, 0.922137, 0.704592, 0.915437, 0.738183, 0.733461, 0.193798, 0.929213, 0.161390, 0.318547, 0.888751, 0.430968, 0.740837, 0.193544, 0.872253, 0.563074, 0.274598, 0.347805, 0.666176, 0.449831, 0.800991, 0.588727, 0.052296, 0.714761, 0.420620, 0.570325, 0.057550, 0.210888, 0.407312, 0.662848, 0.924382, 0.895958, 0.775198, 0.688605, 0.025721, 0.301913, 0.791408, 0.500602, 0.831984, 0.828509, 0.642093, 0.494174, 0.525880, 0.446365, 0.440063, 0.763114, 0.630358, 0.223943, 0.333806, 0.906033, 0.498306, 0.241278, 0.427640, 0.772683, 0.198082, 0.225379, 0.503894, 0.436599, 0.016503, 0.803725, 0.189878, 0.291095, 0.499114, 0.151573, 0.079031, 0.904618, 0.708535, 0.273900, 0.067419, 0.317124, 0.936499, 0.716511, 0.543845, 0.939909, 0.826574, 0.715090, 0.154864, 0.750150, 0.845808, 0.648108, 0.556564, 0.644757, 0.140873, 0.799167, 0.632989, 0.444245, 0.471978, 0.435910, 0.359793, 0.216241, 0.007633, 0.337236, 0.857863, 0.380247, 0.092517, 0.799973, 0.919000, 0.296798, 0.096989, 0.854831, 0.165369, 0.568475, 0.216855, 0.020457, 0.835511, 0.538039, 0.999742, 0.620226, 0.244053, 0.060399, 0.323007, 0.294874, 0.988899, 0.384919, 0.735655, 0.773428, 0.549776, 0.292882, 0.660611, 0.593507, 0.621118, 0.175269, 0.682119, 0.794493, 0.868197, 0.632150, 0.807823, 0.509656, 0.482035, 0.001780, 0.259126, 0.358002, 0.280263, 0.192985, 0.290367, 0.208111, 0.917633, 0.114422, 0.925491, 0.981110, 0.255570, 0.974862, 0.016629, 0.552599, 0.575741, 0.612978, 0.615965, 0.803615, 0.772334, 0.089745, 0.838812, 0.634542, 0.113709, 0.755832, 0.577589, 0.667489, 0.529834, 0.325660, 0.817597, 0.316557, 0.335093, 0.737363, 0.260951, 0.737073, 0.049540, 0.735541, 0.988891, 0.299116, 0.147695, 0.417271, 0.940811, 0.524160, 0.857968, 0.176403, 0.244835, 0.485759, 0.033353, 0.280319, 0.750688, 0.755809, 0.924208, 0.095956, 0.962504, 0.275584, 0.173715, 0.942716, 0.706721, 0.078464, 0.576716, 0.804667, 0.559249, 0.900611, 0.646904, 0.432111, 0.927885, 0.383277, 0.269973, 0.114244, 0.574867, 0.150703, 0.241855, 0.272871, 0.199950, 0.079719, 0.868566, 0.962833, 0.789122, 0.320025, 0.905554, 0.234876, 0.991356, 0.061913, 0.732911, 0.785960, 0.874074, 0.069035, 0.658632, 0.309901, 0.023676, 0.791603, 0.764661, 0.661278, 0.319583, 0.829650, 0.117091, 0.903124, 0.982098, 0.161631, 0.193576, 0.670428, 0.857390, 0.003760, 0.572578, 0.222162, 0.114551, 0.420118, 0.530404, 0.470682, 0.525527, 0.764281, 0.040596, 0.443275, 0.501124, 0.816161, 0.417467, 0.332172, 0.447565, 0.614591, 0.559246, 0.805295, 0.226342, 0.155065, 0.714630, 0.160925, 0.760001, 0.453456, 0.093869, 0.406092, 0.264801, 0.720370, 0.743388, 0.373269, 0.403098, 0.911923, 0.897249, 0.147038, 0.753037, 0.516093, 0.739257, 0.175018, 0.045768, 0.735857, 0.801330, 0.927708, 0.240977, 0.591870, 0.921831, 0.540733, 0.149100, 0.423152, 0.806876, 0.397081, 0.061100, 0.811630, 0.044899, 0.460915, 0.961202, 0.822098, 0.971524, 0.867608, 0.773604, 0.226616, 0.686286, 0.926972, 0.411613, 0.267873, 0.081937, 0.226124, 0.295664, 0.374594, 0.533240, 0.237876, 0.669629, 0.599083, 0.513081, 0.878719, 0.201577, 0.721296, 0.495038, 0.079760, 0.965959, 0.233090, 0.052496, 0.714748, 0.887844, 0.308724, 0.972885, 0.723337, 0.453089, 0.914474, 0.704063, 0.823198, 0.834769, 0.906561, 0.919600, 0.100601, 0.307564, 0.901977, 0.468879, 0.265376, 0.885188, 0.683875, 0.868623, 0.081032, 0.466835, 0.199087, 0.663437, 0.812241, 0.311337, 0.821361, 0.356628, 0.898054, 0.160781, 0.222539, 0.714889, 0.490287, 0.984915, 0.951755, 0.964097, 0.641795, 0.815472, 0.852732, 0.862074, 0.051108, 0.440139, 0.323207, 0.517171, 0.562984, 0.115295, 0.743103, 0.977914, 0.337596, 0.440694, 0.535879, 0.959427, 0.351427, 0.704361, 0.010826, 0.131162, 0.577080, 0.349572, 0.774892, 0.425796, 0.072697, 0.500001, 0.267322, 0.909654, 0.206176, 0.223987, 0.937698, 0.323423, 0.117501, 0.490308, 0.474372, 0.689943, 0.168671, 0.719417, 0.188928, 0.330464, 0.265273, 0.446271, 0.171933, 0.176133, 0.474616, 0.140182, 0.114246, 0.905043, 0.713870, 0.555261, 0.951333};
        /// <summary>
        /// Used for the hash lookups; every index into it is masked to 0..255 before use.
        /// </summary>
        private static readonly byte[] permutationTable = new byte[] { 162, 160, 25, 59, 248, 235, 170, 238, 243, 28, 103, 40, 29, 237, 0, 222, 149, 46, 220, 63, 58, 130, 53, 77, 108, 186, 54, 208, 246, 12, 121, 50, 209, 89, 244, 8, 139, 99, 137, 47, 184, 180, 151, 131, 242, 143, 24, 199, 81, 20, 101, 135, 72, 32, 66, 168, 128, 181, 64, 19, 178, 34, 126, 87, 188, 127, 107, 157, 134, 76, 200, 219, 124, 213, 37, 78, 90, 85, 116, 80, 205, 179, 122, 187, 195, 203, 182, 226, 228, 236, 253, 152, 11, 150, 211, 158, 92, 161, 100, 241, 129, 97, 225, 196, 36, 114, 73, 140, 144, 75, 132, 52, 56, 171, 120, 202, 31, 1, 215, 147, 17, 193, 88, 169, 49, 249, 68, 109, 191, 51, 156, 95, 9, 148, 163, 133, 6, 198, 154, 30, 123, 70, 21, 48, 39, 43, 27, 113, 60, 91, 214, 111, 98, 172, 79, 194, 192, 14, 177, 35, 167, 223, 71, 176, 119, 105, 5, 233, 230, 231, 118, 115, 15, 254, 110, 155, 86, 239, 18, 165, 55, 252, 174, 217, 3, 142, 221, 16, 185, 206, 201, 141, 218, 42, 189, 104, 23, 159, 190, 212, 10, 204, 210, 232, 67, 61, 112, 183, 2, 125, 153, 216, 13, 96, 138, 4, 44, 62, 146, 229, 175, 83, 7, 224, 41, 166, 197, 227, 245, 247, 74, 65, 38, 106, 22, 94, 82, 45, 33, 173, 240, 145, 255, 234, 84, 250, 102, 26, 69, 57, 207, 117, 164, 136, 251, 93, 162, 160, 25, 59, 248, 235, 170, 238, 243, 28, 103, 40, 29, 237, 0, 222, 149, 46, 220, 63, 58, 130, 53, 77, 108, 186, 54, 208, 246, 12, 121, 50, 209, 89, 244, 8, 139, 99, 137, 47, 184, 180, 151, 131, 242, 143, 24, 199, 81, 20, 101, 135, 72, 32, 66, 168, 128, 181, 64, 19, 178, 34, 126, 87, 188, 127, 107, 157, 134, 76, 200, 219, 124, 213, 37, 78, 90, 85, 116, 80, 205, 179, 122, 187, 195, 203, 182, 226, 228, 236, 253, 152, 11, 150, 211, 158, 92, 161, 100, 241, 129, 97, 225, 196, 36, 114, 73, 140, 144, 75, 132, 52, 56, 171, 120, 202, 31, 1, 215, 147, 17, 193, 88, 169, 49, 249, 68, 109, 191, 51, 156, 95, 9, 148, 163, 133, 6, 198, 154, 30, 123, 70, 21, 48, 39, 43, 27, 113, 60, 91, 214, 111, 98, 172, 79, 194, 192, 14, 177, 35, 167, 223, 71, 176, 119, 105, 5, 233, 230, 231, 118, 115, 15, 254, 110, 155, 86, 239, 18, 165, 55, 252, 174, 217, 3, 142, 221, 16, 185, 206, 201, 141, 218, 42, 189, 104, 23, 159, 190, 212, 10, 204, 210, 232, 67, 61, 112, 183, 2, 125, 153, 216, 13, 96, 138, 4, 44, 62, 146, 229, 175, 83, 7, 224, 41, 166, 197, 227, 245, 247, 74, 65, 38, 106, 22, 94, 82, 45, 33, 173, 240, 145, 255, 234, 84, 250, 102, 26, 69, 57, 207, 117, 164, 136, 251, 93};
        #endregion
    }
}
