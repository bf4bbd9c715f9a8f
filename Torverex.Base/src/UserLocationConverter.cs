using System.ComponentModel;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;

// ReSharper disable once CheckNamespace
namespace Torverex.Base
{
    /// <summary>
    /// Maps the public user locations to the internal ones.
    /// </summary>
    internal static class UserLocationConverter
    {
        /// <summary>
        /// Returns the internal location matching a public one.
        /// </summary>
        public static UserLocationInternal ToInternal(UserLocation location)
        {
            switch (location)
            {
                case UserLocation.UserStorage:
                    return UserLocationInternal.UserStorage;
                default:
                    throw new InvalidEnumArgumentException(nameof(location), (int)location, typeof(UserLocation));
            }
        }
    }
}
