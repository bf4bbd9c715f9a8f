/*
 * Vertical placement choices stored as int, with Center as zero.
 */
namespace Torverex.Base.Data.Arrangement
{
    public enum VerticalAlignment : int
    {
        Center = 0,
        Bottom = 1,
        Top = 2,
    }
}
