/*
 * Defines a packed float color struct and a converter contract that maps color arrays to floats
 * under a color profile.
 */
using System.Runtime.InteropServices;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.OldRenderEngine.Rendering.Data
{
    /// <summary>
    /// Sequential layout with Pack = 1 keeps the four floats contiguous, in A, B, G, R order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DaliColor
    {
        public float A;
        public float B;
        public float G;
        public float R;
    }

    public interface IConverter<in T>
    {
        ColorProfile Profile { get; }

        /// <summary>
        /// Either returns a new float array, or writes length colors from start into result at
        /// targetIndex.
        /// </summary>
        float[] Convert(T[] colors);
        void Convert(T[] colors, int start, float[] result, int targetIndex, int length);
    }
}
