using Torverex.Contracts.UserAccess;

// ReSharper disable once CheckNamespace
namespace Torverex.Sympholight.Scripting
{
    /// <summary>
    /// Thin pass-through to the host's user storage. Unlike the other wrappers, it runs no licence
    /// check.
    /// </summary>
    internal sealed class ScriptUserStorage : IUserStorage
    {
        private readonly IUserStorage service;

        internal ScriptUserStorage()
        {
            // Taken from the locator at construction. If nothing was registered yet, this stays
            // null and GetPath throws.
            this.service = ScriptServiceLocator.UserStorage;
        }

        /// <summary>
        /// Gets path of a user storage location.
        /// </summary>
        /// <param name="location">User storage location</param>
        /// <returns>Storage location path</returns>
        public string GetPath(UserLocation location) => service.GetPath(location);
    }
}
