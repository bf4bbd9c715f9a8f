/*
 * Forwards path lookups for user storage locations to the scripting runtime singleton captured at
 * construction.
 */
using Torverex.Contracts.UserAccess;
using License.Attributes;
namespace Torverex.Sympholight.Scripting.Api;

internal sealed class UserStorage : IUserStorage
{
	private readonly IUserStorage userStorage;

	public string GetPath(UserLocation location)
	{
		return userStorage.GetPath(location);
	}

	internal UserStorage()
	{
		userStorage = ScriptingRuntime.Instance;
	}
}
