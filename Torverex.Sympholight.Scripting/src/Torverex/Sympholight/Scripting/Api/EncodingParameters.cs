/*
 * Carries the width, height and bit rate for an encoding, either defaulted or given, and all three
 * stay settable.
 */
using Torverex.Contracts.Content;

namespace Torverex.Sympholight.Scripting.Api;

internal sealed class EncodingParameters : IEncodingParameters
{
    public EncodingParameters()
    {
        Width = 1280;
        Height = 720;
        BitRate = 8000;
    }

    /// <summary>
    /// Stores the values as given; zero or negative numbers are not rejected.
    /// </summary>
    public EncodingParameters(int width, int height, int bitRate)
    {
        Width = width;
        Height = height;
        BitRate = bitRate;
    }

    public int Width { get; set; }

    public int Height { get; set; }

    public int BitRate { get; set; }
}
