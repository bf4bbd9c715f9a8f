/*
 * Forwards GetPath to the IUserStorage that ScriptServiceLocator held when this wrapper was
 * constructed.
 */
using Torverex.Contracts.UserAccess;

namespace Torverex.Sympholight.Scripting
{
    internal sealed class UserStorage : IUserStorage
    {
        private readonly IUserStorage storage;

        internal UserStorage()
        {
            storage = ScriptServiceLocator.UserStorage;
        }

        public string GetPath(UserLocation location) => storage.GetPath(location);
    }
}
