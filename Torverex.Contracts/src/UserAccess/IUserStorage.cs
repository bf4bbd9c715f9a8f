/*
 * Resolves a UserLocation, currently only UserStorage, to a path string.
 */
namespace Torverex.Contracts.UserAccess;

public interface IUserStorage
{
    string GetPath(UserLocation location);
}

public enum UserLocation
{
    UserStorage
}
