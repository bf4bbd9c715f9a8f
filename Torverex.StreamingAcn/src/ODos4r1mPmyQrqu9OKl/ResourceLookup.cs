namespace ODos4r1mPmyQrqu9OKl
{
	/// <summary>
	/// Stand-in for the hidden string lookup of the sACN driver: it does not decode anything and
	/// returns a placeholder made from the key, the same key always giving the same placeholder.
	/// </summary>
	internal static class ResourceLookup
	{
		internal static class Strings
		{
			public static string Get(int key)
			{
				return "str_" + key.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
		}
	}
}
