using System;

namespace Torverex.Contracts.Internal.PublishSubscribe
{
	/// <summary>
	/// Maps the one-character type tags of store messages to values and back.
	/// </summary>
	public interface ITypeAnalyzer
	{
		/// <summary>
		/// Reads the value tagged <paramref name="type"/> from <paramref name="receivedValue"/>.
		/// </summary>
		/// <returns>The type of the value, null for a deleted value.</returns>
		Type GetType( char type, byte[] receivedValue, int startIndex, out object value );

		char GetChar( object param );

		bool IsValidType( char character );
	}
}
