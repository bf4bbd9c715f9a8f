/*
 * UserStorage is the only value, so it is also the enum's default.
 */
namespace Torverex.Contracts.Internal.UserAccess
{
    public enum UserLocationInternal
    {
        UserStorage
    }
}
