namespace Torverex.Devices.Rdm
{
	/// <summary>
	/// Text conversions of the RDM model attributes.
	/// </summary>
	internal static class Converter
	{
		/// <summary>
		/// UTF-8 bytes of the text as Base64; null gives an empty string.
		/// </summary>
		public static string StringToBase64(string text)
		{
			return Base64Helper.Encode(text);
		}

		/// <summary>
		/// Extension form of <see cref="StringToBase64"/>.
		/// </summary>
		public static string ToBase64(this string text)
		{
			return Base64Helper.Encode(text);
		}
	}
}
