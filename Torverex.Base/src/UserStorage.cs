/*
 * Maps user storage locations to directory paths read from the injected configuration. The public
 * GetPath converts its location to the internal enum and delegates to the internal overload, which
 * holds the only mapping.
 */
using Torverex.Contracts;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using System;

// ReSharper disable once CheckNamespace
namespace Torverex.Base
{
    internal class UserStorage : IUserStorage, IUserStorageInternal
    {
        private readonly ISympholightConfiguration _configurationService;

        public UserStorage(ISympholightConfiguration configurationService)
        {
            if (configurationService == null)
            {
                throw new ArgumentNullException(StringTable.Get(3413));
            }
            _configurationService = configurationService;
        }

        public string GetPath(UserLocation location)
        {
            return GetPath(UserLocationConverter.ToInternal(location));
        }

        public string GetPath(UserLocationInternal locationInternal)
        {
            switch(locationInternal)
            {
                case UserLocationInternal.UserStorage:
                    return _configurationService.UserStorageDirectory;
                default:
                    // Any internal location other than UserStorage ends here with
                    // InvalidEnumArgumentException, so a new location needs its own case.
                    throw new System.ComponentModel.InvalidEnumArgumentException(StringTable.Get(3330));
            }
        }
    }
}
