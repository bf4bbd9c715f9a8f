/*
 * Maps between one-character type markers and values in the binary update format. GetType decodes
 * the payload after a marker, GetChar picks the marker for a value, and IsValidType lets callers
 * reject unknown markers before GetType would throw.
 */
using Torverex.Contracts.Internal.PublishSubscribe;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Torverex.Sympholight.RedisKeyValueStore.PublishSubscribe
{
	internal class TypeAnalyzer : ITypeAnalyzer
	{
		private static readonly HashSet<Char> _validTypes = new HashSet<Char>() { '!', '$', '.', '/', '+', '-', '=' };

		/// <summary>
		/// Int64 and Double read eight bytes at startIndex in BitConverter's machine byte order and
		/// throw if fewer remain. Strings take the rest of the array. The boolean markers carry
		/// their value in the marker itself and read no bytes.
		/// </summary>
		public Type GetType(Char type, Byte[] receivedValue, Int32 startIndex, out Object value)
		{
			switch (type)
			{
				case '$':
					value = BitConverter.ToInt64(receivedValue, startIndex);
					return typeof(Int64);
				case '/':
					value = BitConverter.ToDouble(receivedValue, startIndex);
					return typeof(Double);
				case '=':
					value = receivedValue.SubArray(startIndex, receivedValue.Length - startIndex + 1);
					return typeof(Byte[]);
				case '!':
					if (startIndex >= receivedValue.Length)
					{
						value = "";
					}
					else
					{
						value = Encoding.UTF8.GetString(receivedValue, startIndex, receivedValue.Length - startIndex);
					}
					return typeof(String);
				case '+':
					value = true;
					return typeof(Boolean);
				case '-':
					value = false;
					return typeof(Boolean);
				// The '.' marker means no value and returns a null type, which
				// UpdateMessageHandler treats as a deletion.
				case '.':
					value = null;
					return null;
				default:
					throw new InvalidDataException(String.Format(Properties.Resources.InvalidDataExceptionTypeNotSupported, type));
			}
		}

		/// <summary>
		/// Null is tested first because no type pattern matches it. Only Int64 is accepted as an
		/// integer, so an Int32 such as 5 throws NotSupportedException.
		/// </summary>
		public Char GetChar(Object param)
		{
			if (param is null)
			{
				return '.';
			}
			if (param is Int64)
			{
				return '$';
			}
			if (param is Double)
			{
				return '/';
			}
			if (param is String)
			{
				return '!';
			}
			if (param is Byte[])
			{
				return '=';
			}
			if (param is Boolean b)
			{
				return b ? '+' : '-';
			}

			throw new NotSupportedException(string.Format(Properties.Resources.NotSupportedExceptionTypeUnsupported, param.GetType().FullName));
		}

		public Boolean IsValidType(Char character)
		{
			return _validTypes.Contains(character);
		}
	}
}
