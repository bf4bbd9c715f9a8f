namespace Torverex.Contracts.Internal
{
    /// <summary>
    /// Familiar builder pattern for building concrete platform features objects.
    /// </summary>
    public interface IPlatformFeaturesBuilder
	{
		/// <summary>
		/// Builds an instance of IPlatformFeatures that is correct for this current platform.
		/// </summary>
		/// <returns>
		/// An instance of IPlatformFeatures containing all features this platform supports.
		/// </returns>
		IPlatformFeatures Build();
	}
}
