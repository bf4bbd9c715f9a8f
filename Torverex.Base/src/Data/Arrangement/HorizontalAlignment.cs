/*
 * Horizontal placement choices stored as int, with Center as zero.
 */
namespace Torverex.Base.Data.Arrangement
{
    public enum HorizontalAlignment : int
    {
        Center = 0,
        Left = 1,
        Right = 2,
    }
}
