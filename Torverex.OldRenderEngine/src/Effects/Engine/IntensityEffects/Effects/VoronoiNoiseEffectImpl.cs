/*
 * Computes a cellular noise intensity for each channel from its 2D position scaled by ten, with
 * render time as the depth axis. Prepare copies the distance metric, result kind and balanced flag
 * into fields. DoUpdateTargetPositions stores the position array, and DoRender reads these fields
 * to pick one of two render passes. Both passes call Voronoi once per channel. Voronoi searches
 * the 27 cells around the sample and uses two static lookup tables to place one feature point in
 * each cell. The balanced pass then rescales the results across the buffer, while the unbalanced
 * pass writes them as computed.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects
{
    /// <summary>
    /// Cellular noise over the 2D channel positions, with time as the third dimension. Each
    /// channel's intensity comes from its distances to nearby feature points.
    /// </summary>
    internal sealed class VoronoiNoiseEffectImpl : RenderEffectImpl<Vector2D, HdrIntensity>
    {
        /// <summary>
        /// Forwards every argument to the base constructor along with VoronoiNoiseEffect.Type. No
        /// field is set here, so the three settings keep their language defaults until Prepare
        /// runs.
        /// </summary>
        public VoronoiNoiseEffectImpl(RuntimeContent owner, Guid id, IValueBufferManager<HdrIntensity> bufferMananger,
            object designTimeObjectIdentificator) : base(owner, VoronoiNoiseEffect.Type, id, bufferMananger,
            designTimeObjectIdentificator)
        {
        }

        /// <summary>
        /// Runs the base preparation first, then copies the settings into fields. After that, the
        /// render methods read only these fields and never look up properties per channel.
        /// </summary>
        public override void Prepare(long time, long length)
        {
            // Unlike the trigonometric effect, properties here are read again on every Prepare
            // with no change flag.
            base.Prepare(time, length);

            // Chooses which distance formula Voronoi applies to each feature point, which changes
            // both the cell shapes and the scale of the output.
            _distanceMetric = GetPropertyValue(VoronoiNoiseEffect.PropertyDistanceFunction);
            // Chooses which of the four sorted distances, or which difference between them,
            // Voronoi returns.
            _resultKind = GetPropertyValue(VoronoiNoiseEffect.PropertyKind);
            // Decides whether DoRender calls RenderBalanced or RenderUnbalanced.
            _balanced = GetPropertyValue(VoronoiNoiseEffect.PropertyBalanced);
        }

        /// <summary>
        /// Keeps a reference to the caller's array, not a copy, so later changes to its contents
        /// show up on the next render.
        /// </summary>
        protected override void DoUpdateTargetPositions(Vector2D[] positions)
        {
            _positions = positions;
        }

        /// <summary>
        /// Fills every entry of values for the channels starting at startChannel. Only position
        /// reaches the noise, where it becomes the depth coordinate.
        /// </summary>
        protected override bool DoRender(long position, long length, int startChannel,
            IValueBuffer<HdrIntensity> values)
        {
            // Balanced output is rescaled on every render so the lowest channel maps to 0 and the
            // highest to 1. Unbalanced output writes the raw values without any clamping.
            if(_balanced)
                RenderBalanced(position, startChannel, values);
            else
                RenderUnbalanced(position, startChannel, values);

            return true;
        }

        private const double Sqrt2 = 1.4142135623730951;
        private const double Sqrt3 = 1.4422495703074083;
        /// <summary>
        /// Multiplier applied to every value Voronoi returns, whatever the result kind.
        /// </summary>
        private const double Factor = 0.9805609178109601;

        /// <summary>
        /// Holds three offsets (x, y, z) per feature point. Index values reach 255, so entries up
        /// to 255 * 3 + 2 are read.
        /// </summary>
        private static readonly double[] _coords = 
{
0.536902,0.020915,0.501445,0.216316,0.517036,0.822466,0.965315,0.377313,0.678764,0.744545,0.097731,0.396357,0.247202,0.520897,0.613396,0.542124,0.146813,0.255489,0.810868,0.638641,0.980742,0.292316,0.357948,0.114382,0.861377,0.629634,0.722530,0.714103,0.048549,0.075668,0.564920,0.162026,
0.054466,0.411738,0.156897,0.887657,0.599368,0.074249,0.170277,0.225799,0.393154,0.301348,0.057434,0.293849,0.442745,0.150002,0.398732,0.184582,0.915200,0.630984,0.974040,0.117228,0.795520,0.763238,0.158982,0.616211,0.250825,0.906539,0.316874,0.676205,0.234720,0.667673,0.792225,0.273671,
0.119363,0.199131,0.856716,0.828554,0.900718,0.705960,0.635923,0.989433,0.027261,0.283507,0.113426,0.388115,0.900176,0.637741,0.438802,0.715490,0.043692,0.202640,0.378325,0.450325,0.471832,0.147803,0.906899,0.524178,0.784981,0.051483,0.893369,0.596895,0.275635,0.391483,0.844673,0.103061,
0.257322,0.708390,0.504091,0.199517,0.660339,0.376071,0.038880,0.531293,0.216116,0.138672,0.907737,0.807994,0.659582,0.915264,0.449075,0.627128,0.480173,0.380942,0.018843,0.211808,0.569701,0.082294,0.689488,0.573060,0.593859,0.216080,0.373159,0.108117,0.595539,0.021768,0.380297,0.948125,
0.377833,0.319699,0.315249,0.972805,0.792270,0.445396,0.845323,0.372186,0.096147,0.689405,0.423958,0.055675,0.117940,0.328456,0.605808,0.631768,0.372170,0.213723,0.032700,0.447257,0.440661,0.728488,0.299853,0.148599,0.649212,0.498381,0.049921,0.496112,0.607142,0.562595,0.990246,0.739659,
0.108633,0.978156,0.209814,0.258436,0.876021,0.309260,0.600673,0.713597,0.576967,0.641402,0.853930,0.029173,0.418111,0.581593,0.008394,0.589904,0.661574,0.979326,0.275724,0.111109,0.440472,0.120839,0.521602,0.648308,0.284575,0.204501,0.153286,0.822444,0.300786,0.303906,0.364717,0.209038,
0.916831,0.900245,0.600685,0.890002,0.581660,0.431154,0.705569,0.551250,0.417075,0.403749,0.696652,0.292652,0.911372,0.690922,0.323718,0.036773,0.258976,0.274265,0.225076,0.628965,0.351644,0.065158,0.080340,0.467271,0.130643,0.385914,0.919315,0.253821,0.966163,0.017439,0.392610,0.478792,
0.978185,0.072691,0.982009,0.097987,0.731533,0.401233,0.107570,0.349587,0.479122,0.700598,0.481751,0.788429,0.706864,0.120086,0.562691,0.981797,0.001223,0.192120,0.451543,0.173092,0.108960,0.549594,0.587892,0.657534,0.396365,0.125153,0.666420,0.385823,0.890916,0.436729,0.128114,0.369598,
0.759096,0.044677,0.904752,0.088052,0.621148,0.005047,0.452331,0.162032,0.494238,0.523349,0.741829,0.698450,0.452316,0.563487,0.819776,0.492160,0.004210,0.647158,0.551475,0.362995,0.177937,0.814722,0.727729,0.867126,0.997157,0.108149,0.085726,0.796024,0.665075,0.362462,0.323124,0.043718,
0.042357,0.315030,0.328954,0.870845,0.683186,0.467922,0.514894,0.809971,0.631979,0.176571,0.366320,0.850621,0.505555,0.749551,0.750830,0.401714,0.481216,0.438393,0.508832,0.867971,0.654581,0.058204,0.566454,0.084124,0.548539,0.902690,0.779571,0.562058,0.048082,0.863109,0.079290,0.713559,
0.783496,0.265266,0.672089,0.786939,0.143048,0.086196,0.876129,0.408708,0.229312,0.629995,0.206665,0.207308,0.710079,0.341704,0.264921,0.028748,0.629222,0.470173,0.726228,0.125243,0.328249,0.794187,0.741340,0.489895,0.189396,0.724654,0.092841,0.039809,0.860126,0.247701,0.655331,0.964121,
0.672536,0.044522,0.690567,0.837238,0.631520,0.953734,0.352484,0.289026,0.034152,0.852575,0.098454,0.795529,0.452181,0.826159,0.186993,0.820725,0.440328,0.922137,0.704592,0.915437,0.738183,0.733461,0.193798,0.929213,0.161390,0.318547,0.888751,0.430968,0.740837,0.193544,0.872253,0.563074,
0.274598,0.347805,0.666176,0.449831,0.800991,0.588727,0.052296,0.714761,0.420620,0.570325,0.057550,0.210888,0.407312,0.662848,0.924382,0.895958,0.775198,0.688605,0.025721,0.301913,0.791408,0.500602,0.831984,0.828509,0.642093,0.494174,0.525880,0.446365,0.440063,0.763114,0.630358,0.223943,
0.333806,0.906033,0.498306,0.241278,0.427640,0.772683,0.198082,0.225379,0.503894,0.436599,0.016503,0.803725,0.189878,0.291095,0.499114,0.151573,0.079031,0.904618,0.708535,0.273900,0.067419,0.317124,0.936499,0.716511,0.543845,0.939909,0.826574,0.715090,0.154864,0.750150,0.845808,0.648108,
0.556564,0.644757,0.140873,0.799167,0.632989,0.444245,0.471978,0.435910,0.359793,0.216241,0.007633,0.337236,0.857863,0.380247,0.092517,0.799973,0.919000,0.296798,0.096989,0.854831,0.165369,0.568475,0.216855,0.020457,0.835511,0.538039,0.999742,0.620226,0.244053,0.060399,0.323007,0.294874,
0.988899,0.384919,0.735655,0.773428,0.549776,0.292882,0.660611,0.593507,0.621118,0.175269,0.682119,0.794493,0.868197,0.632150,0.807823,0.509656,0.482035,0.001780,0.259126,0.358002,0.280263,0.192985,0.290367,0.208111,0.917633,0.114422,0.925491,0.981110,0.255570,0.974862,0.016629,0.552599,
0.575741,0.612978,0.615965,0.803615,0.772334,0.089745,0.838812,0.634542,0.113709,0.755832,0.577589,0.667489,0.529834,0.325660,0.817597,0.316557,0.335093,0.737363,0.260951,0.737073,0.049540,0.735541,0.988891,0.299116,0.147695,0.417271,0.940811,0.524160,0.857968,0.176403,0.244835,0.485759,
0.033353,0.280319,0.750688,0.755809,0.924208,0.095956,0.962504,0.275584,0.173715,0.942716,0.706721,0.078464,0.576716,0.804667,0.559249,0.900611,0.646904,0.432111,0.927885,0.383277,0.269973,0.114244,0.574867,0.150703,0.241855,0.272871,0.199950,0.079719,0.868566,0.962833,
0.789122,0.320025,0.905554,0.234876,0.991356,0.061913,0.732911,0.785960,0.874074,0.069035,0.658632,0.309901,0.023676,0.791603,0.764661,0.661278,0.319583,0.829650,0.117091,0.903124,0.982098,0.161631,0.193576,0.670428,0.857390,0.003760,0.572578,0.222162,0.114551,0.420118,0.530404,0.470682,
0.525527,0.764281,0.040596,0.443275,0.501124,0.816161,0.417467,0.332172,0.447565,0.614591,0.559246,0.805295,0.226342,0.155065,0.714630,0.160925,0.760001,0.453456,0.093869,0.406092,0.264801,0.720370,0.743388,0.373269,0.403098,0.911923,0.897249,0.147038,0.753037,0.516093,0.739257,0.175018,
0.045768,0.735857,0.801330,0.927708,0.240977,0.591870,0.921831,0.540733,0.149100,0.423152,0.806876,0.397081,0.061100,0.811630,0.044899,0.460915,0.961202,0.822098,0.971524,0.867608,0.773604,0.226616,0.686286,0.926972,0.411613,0.267873,0.081937,0.226124,0.295664,0.374594,0.533240,0.237876,
0.669629,0.599083,0.513081,0.878719,0.201577,0.721296,0.495038,0.079760,0.965959,0.233090,0.052496,0.714748,0.887844,0.308724,0.972885,0.723337,0.453089,0.914474,0.704063,0.823198,0.834769,0.906561,0.919600,0.100601,0.307564,0.901977,0.468879,0.265376,0.885188,0.683875,0.868623,0.081032,
0.466835,0.199087,0.663437,0.812241,0.311337,0.821361,0.356628,0.898054,0.160781,0.222539,0.714889,0.490287,0.984915,0.951755,0.964097,0.641795,0.815472,0.852732,0.862074,0.051108,0.440139,0.323207,0.517171,0.562984,0.115295,0.743103,0.977914,0.337596,0.440694,0.535879,0.959427,0.351427,
0.704361,0.010826,0.131162,0.577080,0.349572,0.774892,0.425796,0.072697,0.500001,0.267322,0.909654,0.206176,0.223987,0.937698,0.323423,0.117501,0.490308,0.474372,0.689943,0.168671,0.719417,0.188928,0.330464,0.265273,0.446271,0.171933,0.176133,0.474616,0.140182,0.114246,0.905043,0.713870,
0.555261,0.951333
        };

        /// <summary>
        /// Cell coordinates are looked up in this table to pick a feature point per cell. Every
        /// index into it is masked with 0xff, so only entries 0..255 are read.
        /// </summary>
        private static readonly byte[] _index =
{
    0xa2,0xa0,0x19,0x3b,0xf8,0xeb,0xaa,0xee,0xf3,0x1c,0x67,0x28,0x1d,0xed,0x00,0xde,0x95,0x2e,0xdc,0x3f,0x3a,0x82,0x35,0x4d,0x6c,0xba,0x36,0xd0,0xf6,0x0c,0x79,0x32,0xd1,0x59,0xf4,0x08,0x8b,0x63,0x89,0x2f,0xb8,0xb4,0x97,0x83,0xf2,0x8f,0x18,0xc7,0x51,0x14,0x65,0x87,0x48,0x20,0x42,0xa8,0x80,0xb5,0x40,0x13,0xb2,0x22,0x7e,0x57,0xbc,0x7f,0x6b,0x9d,0x86,0x4c,0xc8,0xdb,0x7c,0xd5,0x25,0x4e,0x5a,0x55,0x74,0x50,0xcd,0xb3,0x7a,0xbb,0xc3,0xcb,0xb6,0xe2,0xe4,0xec,0xfd,0x98,0x0b,0x96,0xd3,0x9e,0x5c,0xa1,0x64,0xf1,0x81,0x61,0xe1,0xc4,0x24,0x72,0x49,0x8c,0x90,0x4b,0x84,0x34,0x38,0xab,0x78,0xca,0x1f,0x01,0xd7,0x93,0x11,0xc1,0x58,0xa9,0x31,0xf9,0x44,0x6d,0xbf,0x33,0x9c,0x5f,0x09,0x94,0xa3,0x85,0x06,0xc6,0x9a,0x1e,0x7b,0x46,0x15,0x30,0x27,0x2b,0x1b,0x71,0x3c,0x5b,0xd6,0x6f,0x62,0xac,0x4f,0xc2,0xc0,0x0e,0xb1,0x23,0xa7,0xdf,0x47,0xb0,0x77,0x69,0x05,0xe9,0xe6,0xe7,0x76,0x73,0x0f,0xfe,0x6e,0x9b,0x56,0xef,0x12,0xa5,0x37,0xfc,0xae,0xd9,0x03,0x8e,0xdd,0x10,0xb9,0xce,0xc9,0x8d,0xda,0x2a,0xbd,0x68,0x17,0x9f,0xbe,0xd4,0x0a,0xcc,0xd2,0xe8,0x43,0x3d,0x70,0xb7,0x02,0x7d,0x99,0xd8,0x0d,0x60,0x8a,0x04,0x2c,0x3e,0x92,0xe5,0xaf,0x53,0x07,0xe0,0x29,0xa6,0xc5,0xe3,0xf5,0xf7,0x4a,0x41,0x26,0x6a,0x16,0x5e,0x52,0x2d,0x21,0xad,0xf0,0x91,0xff,0xea,0x54,0xfa,0x66,0x1a,0x45,0x39,0xcf,0x75,0xa4,0x88,0xfb,0x5d,0xa2,0xa0,0x19,0x3b,0xf8,0xeb,0xaa,0xee,0xf3,0x1c,0x67,0x28,0x1d,0xed,0x00,0xde,0x95,0x2e,0xdc,0x3f,0x3a,0x82,0x35,0x4d,0x6c,0xba,0x36,0xd0,0xf6,0x0c,0x79,0x32,0xd1,0x59,0xf4,0x08,0x8b,0x63,0x89,0x2f,0xb8,0xb4,0x97,0x83,0xf2,0x8f,0x18,0xc7,0x51,0x14,0x65,0x87,0x48,0x20,0x42,0xa8,0x80,0xb5,0x40,0x13,0xb2,0x22,0x7e,0x57,0xbc,0x7f,0x6b,0x9d,0x86,0x4c,0xc8,0xdb,0x7c,0xd5,0x25,0x4e,0x5a,0x55,0x74,0x50,0xcd,0xb3,0x7a,0xbb,0xc3,0xcb,0xb6,0xe2,0xe4,0xec,0xfd,0x98,0x0b,0x96,0xd3,0x9e,0x5c,0xa1,0x64,0xf1,0x81,0x61,0xe1,0xc4,0x24,0x72,0x49,0x8c,0x90,0x4b,0x84,0x34,0x38,0xab,0x78,0xca,0x1f,0x01,0xd7,0x93,0x11,0xc1,0x58,0xa9,0x31,0xf9,0x44,0x6d,0xbf,0x33,0x9c,0x5f,0x09,0x94,0xa3,0x85,0x06,0xc6,0x9a,0x1e,0x7b,0x46,0x15,0x30,0x27,0x2b,0x1b,0x71,0x3c,0x5b,0xd6,0x6f,0x62,0xac,0x4f,0xc2,0xc0,0x0e,0xb1,0x23,0xa7,0xdf,0x47,0xb0,0x77,0x69,0x05,0xe9,0xe6,0xe7,0x76,0x73,0x0f,0xfe,0x6e,0x9b,0x56,0xef,0x12,0xa5,0x37,0xfc,0xae,0xd9,0x03,0x8e,0xdd,0x10,0xb9,0xce,0xc9,0x8d,0xda,0x2a,0xbd,0x68,0x17,0x9f,0xbe,0xd4,0x0a,0xcc,0xd2,0xe8,0x43,0x3d,0x70,0xb7,0x02,0x7d,0x99,0xd8,0x0d,0x60,0x8a,0x04,0x2c,0x3e,0x92,0xe5,0xaf,0x53,0x07,0xe0,0x29,0xa6,0xc5,0xe3,0xf5,0xf7,0x4a,0x41,0x26,0x6a,0x16,0x5e,0x52,0x2d,0x21,0xad,0xf0,0x91,0xff,0xea,0x54,0xfa,0x66,0x1a,0x45,0x39,0xcf,0x75,0xa4,0x88,0xfb,0x5d
};
        /// <summary>
        /// Single pass in which each channel is computed independently of the others: it gets its
        /// Voronoi value narrowed to float and full alpha.
        /// </summary>
        private unsafe void RenderUnbalanced(long position, int startChannel, IValueBuffer<HdrIntensity> valuesBuffer)
        {
            // The settings are copied to locals once, before the loop, so they are not read from
            // fields for each channel.
            var distanceMetric = _distanceMetric;
            var kind = _resultKind;

            // Positions are scaled by 10, so one unit of position space spans ten noise cells.
            var rX = 10.0;
            // Equal scales on both axes keep the cells square in position space. Changing one of
            // them would stretch the pattern along that axis.
            var rY = 10.0;

            // Time moves the sample through the third dimension: position 2,000,000 gives z = 1.0,
            // one cell deep.
            var zCoord = position * 0.0000005;

            // The positions array must hold startChannel plus the buffer length entries, because
            // pPtr[i] is channel startChannel + i.
            fixed(HdrIntensity* valuesPtr = valuesBuffer.Data)
            fixed(Vector2D* pPtr = &_positions[startChannel])
            {
                // The loop runs over the buffer length, not the position count, so the buffer
                // decides how many channels are rendered.
                for(int i = 0, iCount = valuesBuffer.Length; i < iCount; ++i)
                {
                    Vector2D positions = pPtr[i];

                    // The only change to the value is the narrowing to float. Non-negative
                    // distances give non-negative output, and Crackle is the only kind with an
                    // upper cap, at Factor.
                    valuesPtr[i].I = (float)Voronoi(positions.X * rX, positions.Y * rY, zCoord, distanceMetric, kind);
                    // Alpha is set to 1 for every channel, so the noise drives intensity alone.
                    valuesPtr[i].A = 1;
                }
            }
        }

        /// <summary>
        /// Two passes over one buffer: raw values are written first and then overwritten in place
        /// with their normalised versions. Between the passes, the buffer holds unnormalised data.
        /// </summary>
        private unsafe void RenderBalanced(long position, int startChannel, IValueBuffer<HdrIntensity> valuesBuffer)
        {
            var distanceMetric = _distanceMetric;
            var kind = _resultKind;

            // Uses the same scale and time mapping as RenderUnbalanced, so both paths compute
            // identical raw values for the same time and positions.
            const double rX = 10.0;
            const double rY = 10.0;

            var zCoord = position * 0.0000005;

            // With a zero count, both loops are skipped, the extremes keep their start values and
            // nothing is written.
            int count = valuesBuffer.Length;

            // The first pass writes raw values and tracks their extremes. Both extremes must be
            // known before any value can be normalised in the second pass.
            float minValue = float.MaxValue;
            // float.MinValue is the most negative float, not the smallest positive one, so the
            // first value always replaces it, and so does any later value above it.
            float maxValue = float.MinValue;

            // Both arrays stay pinned across both passes, so the second pass reads back, through
            // the same pointer, the intensities the first pass wrote.
            fixed (HdrIntensity* valuesPtr = valuesBuffer.Data)
            fixed (Vector2D* pPtr = &_positions[startChannel])
            {
                for (int i = 0; i < count; ++i)
                {
                    Vector2D positions = pPtr[i];

                    var value = (float)Voronoi(positions.X * rX, positions.Y * rY, zCoord, distanceMetric, kind);
                    valuesPtr[i].I = value;

                    if (minValue > value)
                        minValue = value;
                    if (maxValue < value)
                        maxValue = value;
                }

                // This holds the range itself, not its inverse. For example, values spanning
                // 0.2..0.7 give 0.5, and a raw 0.45 then maps to 0.5.
                var invRange = maxValue - minValue;

                for (int i = 0; i < count; ++i)
                {
                    // When every channel got the same value, the range is zero and every channel
                    // is set to 0 instead of being divided by zero. Otherwise the output spans
                    // exactly 0 to 1, with the lowest channel at 0 and the highest at 1.
                    valuesPtr[i].I = invRange > 0 ? (valuesPtr[i].I - minValue) / invRange : 0;
                    // Alpha is written only in this second pass, because the first pass stores
                    // intensity alone.
                    valuesPtr[i].A = 1;
                }
            }


        }

        /// <summary>
        /// Truncation rounds towards zero, so negative inputs are moved down by one. For example,
        /// -0.3 maps to -1.
        /// </summary>
        private static int Fastfloor(double x)
        {
            return x > 0 ? (int) x : (int) x - 1;
        }

        /// <summary>
        /// Searches the 3x3x3 block of cells around the point, taking one feature point per cell.
        /// It keeps the four smallest distances in ascending order, and the chosen kind picks from
        /// them before the final scaling.
        /// </summary>
        private static unsafe double Voronoi(double x, double y, double z, VoronoiDistanceMetric distanceMetric, VoronoiNoiseKind kind)
        {
            // These give the cell holding the point. The loops below visit that cell and every
            // neighbour one step away on each axis.
            int xStart = Fastfloor(x);
            int yStart = Fastfloor(y);
            int zStart = Fastfloor(z);

            // All four slots start at double.MaxValue, so the first candidate always lands in the
            // smallest slot and later ones shift it down.
            var smallest = double.MaxValue;
            var second = double.MaxValue;
            var third = double.MaxValue;
            var fourth = double.MaxValue;

            // Pinning both tables lets the loops index them through pointers, which skips the
            // array bounds checks.
            fixed (byte* idxPtr = _index)
            fixed (double* coordsPtr = _coords)
            {
                // xi, yi and zi each take three values, so 27 cells are tested on every call.
                for (int xi = xStart - 1; xi <= xStart + 1; ++xi)
                {
                    // Each cell coordinate is converted to double once per loop level and reused
                    // as that cell's corner.
                    double xBase = xi;
                    for (int yi = yStart - 1; yi <= yStart + 1; ++yi)
                    {
                        double yBase = yi;
                        for (int zi = zStart - 1; zi <= zStart + 1; ++zi)
                        {
                            // Chained lookups hash the cell coordinates into a feature point
                            // index. Masking with 0xff keeps negative coordinates in range and
                            // makes the pattern repeat every 256 cells on each axis.
                            int xyzIdx = idxPtr[(idxPtr[(idxPtr[zi & 0xff] + yi) & 0xff] + xi) & 0xff];

                            // Each feature point takes three consecutive doubles, so the hashed
                            // index is turned into the offset of its x entry.
                            xyzIdx *= 3;

                            // The feature point is the cell corner plus its table offsets, so it
                            // always lies within that cell.
                            var xDiff = x - (coordsPtr[xyzIdx + 0] + xBase);
                            var yDiff = y - (coordsPtr[xyzIdx + 1] + yBase);
                            var zDiff = z - (coordsPtr[xyzIdx + 2] + zi);

                            double result;

                            // Every branch gives a non-negative result, and all results are ranked
                            // the same way below. The metric therefore changes both which points
                            // rank nearest and the scale of the returned values.
                            switch (distanceMetric)
                            {
                                case VoronoiDistanceMetric.Unbalanced:
                                    // Squared distance ranks points the same way as Euclidean
                                    // distance but skips the square root, so the returned values
                                    // are squared.
                                    result = xDiff * xDiff + yDiff * yDiff + zDiff * zDiff;
                                    break;
                                case VoronoiDistanceMetric.BalancedX:
                                    // The cross terms weight the diagonals unevenly: a difference
                                    // of (1, 1, 0) gives 1 + 1 + 1 = 3, while (1, -1, 0) gives 1 +
                                    // 1 - 1 = 1. Like the squared case, there is no root, so the
                                    // values are on a squared scale.
                                    result = xDiff * xDiff + yDiff * yDiff + zDiff * zDiff + xDiff * yDiff +
                                                         xDiff * zDiff + yDiff * zDiff;
                                    break;
                                case VoronoiDistanceMetric.Manhattan:
                                    // A difference of (0.3, -0.4, 0) gives 0.7 here, against 0.5
                                    // for the Euclidean default.
                                    result = Math.Abs(xDiff) + Math.Abs(yDiff) + Math.Abs(zDiff);
                                    break;
                                case VoronoiDistanceMetric.Telecab:
                                    {
                                        // For a difference of (0.3, -0.4, 0.1), the result below
                                        // is 0.4, the largest absolute component.
                                        double xDist = Math.Abs(xDiff);
                                        double yDist = Math.Abs(yDiff);
                                        double zDist = Math.Abs(zDiff);

                                        // Largest of the three axis distances.
                                        result = xDist > yDist ? (xDist > zDist ? xDist : zDist) : (yDist > zDist ? yDist : zDist);
                                        break;
                                    }
                                case VoronoiDistanceMetric.Quartic:
                                    {
                                        // The squares are kept so that squaring them again gives
                                        // the fourth powers without calling Math.Pow for each
                                        // axis.
                                        double xx = xDiff * xDiff;
                                        double yy = yDiff * yDiff;
                                        double zz = zDiff * zDiff;
                                         
                                        // Fourth root of the sum of fourth powers, which keeps the
                                        // result in distance units.
                                        result = Math.Pow(xx * xx + yy * yy + zz * zz, 0.25);
                                        break;
                                    }
                                case VoronoiDistanceMetric.Wiggly:
                                    // Square roots of small differences are large relative to the
                                    // differences themselves: (0.01, 0, 0) gives 0.1, ten times
                                    // the 0.01 from the linear metrics.
                                    result = Math.Sqrt(Math.Abs(xDiff)) + Math.Sqrt(Math.Abs(yDiff)) + Math.Sqrt(Math.Abs(zDiff));
                                    break;
                                default:
                                    // Any other metric value falls back to true Euclidean
                                    // distance, with its square root.
                                    result = Math.Sqrt(xDiff * xDiff + yDiff * yDiff + zDiff * zDiff);
                                    break;
                                
                            }

                            // Insertion keeps smallest <= second <= third <= fourth, and each
                            // shift drops the previous fourth. With 27 candidates, all four slots
                            // are always filled.
                            if (result < smallest)
                            {
                                // A new nearest point pushes each earlier slot down one place.
                                // fourth has to be assigned first so that no slot is overwritten
                                // before its value has been copied on.
                                fourth = third;
                                third = second;
                                second = smallest;
                                smallest = result;
                            }
                            else if (result < second)
                            {
                                fourth = third;
                                third = second;
                                second = result;
                            }
                            else if (result < third)
                            {
                                fourth = third;
                                third = result;
                            }
                            else if (result < fourth)
                            {
                                // A result equal to a slot's value is not less than it, so it
                                // moves on to the next test. Equal distances therefore occupy
                                // separate slots, and a result that is not below fourth is
                                // dropped.
                                fourth = result;
                            }
                        }
                    }
                }
            }

            double value;

            // Only the four sorted distances are kept, so each kind picks one of them or the
            // difference of two adjacent ones.
            switch (kind)
            {
                case VoronoiNoiseKind.F1:
                    value = second;
                    break;
                case VoronoiNoiseKind.F2:
                    value = third;
                    break;
                case VoronoiNoiseKind.F3:
                    value = fourth;
                    break;
                case VoronoiNoiseKind.F2MinusF1:
                    // The sorted order makes this non-negative. It comes close to 0 where the two
                    // nearest points are almost equally far away, which happens along the borders
                    // between cells.
                    value = second - smallest;
                    break;
                case VoronoiNoiseKind.F3MinusF2:
                    value = third - second; 
                    break;
                case VoronoiNoiseKind.Crackle:
                    // Runs the whole 27-cell search again with F2MinusF1 instead of reusing the
                    // local distances. That result already includes one Factor. Multiplying by 10
                    // and capping at 1 means any recursive result of 0.1 or more saturates.
                    value = Math.Min(1, 10 * Voronoi(x, y,  z, distanceMetric, VoronoiNoiseKind.F2MinusF1));
                    break;
                default:
                    // Any other kind returns the nearest distance.
                    value = smallest;
                    break;
            }

            // The same scale factor is applied to every kind, including Crackle.
            return value * Factor;
        }

        /// <summary>
        /// Defaults to false until Prepare runs, so a render before Prepare takes the unbalanced
        /// path.
        /// </summary>
        private bool _balanced;
        private VoronoiDistanceMetric _distanceMetric;
        /// <summary>
        /// Shared with the caller of DoUpdateTargetPositions. It is indexed by absolute channel
        /// number, and both render methods offset it by startChannel.
        /// </summary>
        private Vector2D[] _positions;
        private VoronoiNoiseKind _resultKind;
    }
}
