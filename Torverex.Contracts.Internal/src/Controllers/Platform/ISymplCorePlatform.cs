namespace Torverex.Contracts.Internal.Controllers.Platform
{
	/// <summary>
	/// Marks the platform features of a SYMPL Core controller.
	/// </summary>
	public interface ISymplCorePlatform : IPlatformFeatures
	{
	}
}
