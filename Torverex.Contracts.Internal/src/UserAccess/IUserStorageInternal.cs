/*
 * Maps a UserLocationInternal value to a path string.
 */
namespace Torverex.Contracts.Internal.UserAccess
{
    public interface IUserStorageInternal
    {
        string GetPath(UserLocationInternal locationInternal);
    }
}
