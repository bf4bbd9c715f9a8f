/*
 * A mutable pair of a string key and any object value.
 */
using System.Reflection.Emit;

namespace Torverex.Dali.Engine
{
	public class DaliKeyValuePair
	{
		public string Key;
		public object Value;

		public DaliKeyValuePair(string key, object value)
		{
			Key = key;
			Value = value;
		}
	}
}
