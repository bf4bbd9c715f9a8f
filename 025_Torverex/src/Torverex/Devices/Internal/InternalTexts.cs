namespace Torverex.Devices.Internal
{
	/// <summary>
	/// Fixed texts used when generating unique names.
	/// </summary>
	internal static class InternalTexts
	{
		public const string Slash = "/";
		public const string Underscore = "_";
	}
}
