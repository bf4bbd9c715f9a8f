/*
 * Global opacity, read and written as a float.
 */
namespace Torverex.Contracts
{
    public interface IGrandmaster
    {
        float Opacity { get; set; }
    }
}
