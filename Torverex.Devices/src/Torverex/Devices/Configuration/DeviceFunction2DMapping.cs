/*
 * Immutable placement data for a function in a two-dimensional grid: an offset, a size and a grid
 * position, all exposed as doubles.
 */
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.Devices.Configuration;

/// <summary>
/// Данные по функциям в двумерной сетке
/// </summary>
public sealed class DeviceFunction2DMapping : IDeviceFunction2DMapping
{
    private readonly double offsetX;
    private readonly double offsetY;
    private readonly double width;
    private readonly double height;
    private readonly double posX;
    private readonly double posY;

    /// <summary>
    /// The grid position arrives as whole numbers and is stored as double, so PosX and PosY always
    /// hold integral values; offsets and sizes are kept as given, without range checks.
    /// </summary>
    public DeviceFunction2DMapping(double offsetX, double offsetY, double width, double height, int posX, int posY)
    {
        this.offsetX = offsetX;
        this.offsetY = offsetY;
        this.width = width;
        this.height = height;
        this.posX = posX;
        this.posY = posY;
    }

    #region IDeviceFunction2DMapping Members

    public double OffsetX => offsetX;

    public double OffsetY => offsetY;

    public double Width => width;

    public double Height => height;

    public double PosX => posX;

    public double PosY => posY;

    #endregion
}
