/*
 * Converts strings to and from Base64 over their UTF-8 bytes, treating a null input as an empty
 * string.
 */
using System;
using System.Text;

namespace Torverex.Devices.Rdm
{
	internal sealed class Base64Helper
	{
		public static string Encode(string text)
		{
			text = text ?? "";
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
		}

		public static string Decode(string text)
		{
			text = text ?? "";
			byte[] bytes = Convert.FromBase64String(text);
			return Encoding.UTF8.GetString(bytes);
		}
	}
}
