/*
 * Parses update messages from repository channels and reports each one to a repository observer as
 * a property change or deletion. ParseMessage reads the fixed header and identifier fields, stores
 * the results in the public properties, and uses the type analyzer to decode the value.
 * HandleMessage then chooses the observer call from the decoded type. The properties therefore
 * hold whatever the most recent call parsed.
 */
using Torverex.Contracts.Internal.PublishSubscribe;
using log4net;
using System;
using System.Text;

namespace Torverex.Sympholight.RedisKeyValueStore.PublishSubscribe
{
	internal class UpdateMessageHandler : IMessageHandler
	{
		private readonly ITypeAnalyzer _typeAnalyzer;
		private readonly ILog _logger;

		public string MessageIdentifier
		{
			get { return "upd:"; }
		}

		public int ObjectIdentifierLength { get; private set; }
		public int NamespaceIdentifierLength { get; private set; }
		public int PropertyIdentifierLength { get; private set; }
		public string NamespaceIdentifier { get; private set; }
		public string ObjectIdentifier { get; private set; }
		public string PropertyIdentifier { get; private set; }
		public Type Type { get; private set; }
		public object Value { get; private set; }

		public UpdateMessageHandler(ITypeAnalyzer typeAnalyzer, ILog logger)
		{
			if (typeAnalyzer == null)
			{
				throw new ArgumentNullException("typeAnalyzer");
			}

			if (logger == null)
			{
				throw new ArgumentNullException("logger");
			}

			_typeAnalyzer = typeAnalyzer;
			_logger = logger;
		}

		/// <summary>
		/// Layout: bytes 0-3 hold the command and bytes 4-15 hold three Int32 lengths for the
		/// object, namespace and property identifiers. Each identifier follows in UTF-8 with one
		/// skipped byte after it, then a one-byte type marker and the value bytes. For example,
		/// lengths 3, 2 and 4 put the identifiers at 16, 20 and 23, the marker at 28 and the value
		/// from 29, so the message must be at least 29 bytes.
		/// </summary>
		private bool ParseMessage(Byte[] message)
		{
			if (message == null || message.Length < 16)
			{
				_logger.Warn("Ignored update message because it is too short");
				return false;
			}

			ObjectIdentifierLength = BitConverter.ToInt32(message, 4);
			NamespaceIdentifierLength = BitConverter.ToInt32(message, 8);
			PropertyIdentifierLength = BitConverter.ToInt32(message, 12);

			// The sum is computed as long so very large lengths cannot overflow int and pass the
			// check. It rejects any message in which the type marker would fall at or past the
			// end, but an empty value after the marker is still allowed.
			if (ObjectIdentifierLength < 0 || NamespaceIdentifierLength < 0 || PropertyIdentifierLength < 0 ||
				16L + ObjectIdentifierLength + 1 + NamespaceIdentifierLength + 1 + PropertyIdentifierLength + 1 >= message.Length)
			{
				_logger.Warn("Ignored update message because of invalid identifier lengths");
				return false;
			}

			int nameBeginIndex = 16;
			int namespaceBeginIndex = nameBeginIndex + ObjectIdentifierLength + 1;
			int propertyNameBeginIndex = namespaceBeginIndex + NamespaceIdentifierLength + 1;
			int valueTypeBeginIndex = propertyNameBeginIndex + PropertyIdentifierLength + 1;
			int valueBeginIndex = valueTypeBeginIndex + 1;

			ObjectIdentifier = Encoding.UTF8.GetString(message, nameBeginIndex, ObjectIdentifierLength);
			NamespaceIdentifier = Encoding.UTF8.GetString(message, namespaceBeginIndex, NamespaceIdentifierLength);
			PropertyIdentifier = Encoding.UTF8.GetString(message, propertyNameBeginIndex, PropertyIdentifierLength);

			// Only one byte is decoded, so a marker must be a single-byte character; any other
			// byte fails IsValidType below.
			char typeChar = Encoding.UTF8.GetChars(message, valueTypeBeginIndex, 1)[0];

			if (!_typeAnalyzer.IsValidType(typeChar))
			{
				_logger.Warn($"Ignored update message because of invalid type \"{typeChar}\"");
				return false;
			}

			Type = _typeAnalyzer.GetType(typeChar, message, valueBeginIndex, out object value);

			Value = value;

			return true;
		}

		/// <summary>
		/// Returns false when the message fails to parse or the decoded value does not match its
		/// type. A null type from the '.' marker becomes a deletion, and each supported type calls
		/// the matching OnPropertyChanging overload.
		/// </summary>
		public bool HandleMessage(Byte[] message, IRepositorySubscriptionObserver observer)
		{
			if (!ParseMessage(message))
			{
				return false;
			}

			if (Type is null)
			{
				observer.OnPropertyDeleting(ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier);
				return true;
			}

			if (Type == typeof(string) && Value is string updatedString)
			{
				observer.OnPropertyChanging(ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, updatedString);
				return true;
			}
			if (Type == typeof(bool) && Value is bool updatedBool)
			{
				observer.OnPropertyChanging(ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, updatedBool);
				return true;
			}
			if (Type == typeof(double) && Value is double updatedDouble)
			{
				observer.OnPropertyChanging(ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, updatedDouble);
				return true;
			}
			if (Type == typeof(long) && Value is long UpdatedInt64)
			{
				observer.OnPropertyChanging(ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, UpdatedInt64);
				return true;
			}
			if (Type == typeof(byte[]) && Value is byte[] updatedBytes)
			{
				observer.OnPropertyChanging(ObjectIdentifier, NamespaceIdentifier, PropertyIdentifier, updatedBytes);
				return true;
			}

			return false;
		}
	}
}
