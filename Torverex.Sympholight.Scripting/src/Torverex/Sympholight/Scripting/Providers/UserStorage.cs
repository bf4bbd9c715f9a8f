/*
 * Passes storage path queries from scripts to the user storage service from the service locator,
 * with no license check.
 */
namespace Torverex.Sympholight.Scripting.Providers
{
	using Torverex.Contracts.UserAccess;
	using Sympholight.Scripting.Management;
	using Torverex.License.Contracts.Internal;

	internal sealed class UserStorage : IUserStorage
	{
		private readonly IUserStorage _userStorage;

		#region Create + Cleanup
		//---------------------------------------------------

		internal UserStorage()
		{
			// Captured once at construction, so later changes in the locator are not seen here.
			_userStorage = ScriptServiceLocator.UserStorage;
		}
		//---------------------------------------------------
		#endregion


		public string GetPath(UserLocation location)
		{
			return _userStorage.GetPath(location);
		}
	}
}
