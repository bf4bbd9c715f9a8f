/*
 * Contract for objects that turn themselves into a string through Serialize.
 */
namespace Torverex.Base.Utils
{
    public interface ISerializableData
    {
        string Serialize();
    }
}
