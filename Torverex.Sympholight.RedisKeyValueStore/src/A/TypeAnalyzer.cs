using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Torverex.Contracts.Internal.PublishSubscribe;
using Torverex.Sympholight.RedisKeyValueStore;

namespace A
{
    /// <inheritdoc />
    /// <summary>
    /// Detects and encodes types that can be stored within the Key-value store.
    /// </summary>
    internal class TypeAnalyzer : ITypeAnalyzer
    {
        /// <summary>
        /// The types that are supported by the key-value store.
        /// '!' = string
        /// '$' = long;Int64
        /// '/' = double
        /// '.' = null
        /// '=' = byte[]
        /// '-' = false
        /// '+' = true
        /// </summary>
        private static readonly HashSet<char> SupportedValueTypes;

        /// <inheritdoc />
        /// <summary>
        /// Initializes a new instance of the <see cref="TypeAnalyzer" /> class.
        /// </summary>
        public TypeAnalyzer()
        {
        }

        /// <summary>
        /// Initializes static members of the <see cref="TypeAnalyzer"/> class.
        /// </summary>
        static TypeAnalyzer()
        {
            HashSet<char> set = new HashSet<char>
            {
                '!',
                '$'
            };

            set.Add('.');
            set.Add('/');

            set.Add('+');
            set.Add('-');
            set.Add('=');
            SupportedValueTypes = set;
        }

        /// <summary>
        /// Gets the type that should be specified in the tuple for the key-value store, based on the type specified by the <paramref name="type"/> parameter.
        /// If the specified type is not supported, an exception is thrown.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="receivedValue">Encoded bytes.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="value">The value.</param>
        /// <returns>The type gotten from the received values.</returns>
        /// <exception cref="System.IO.InvalidDataException">When a data type is not supported.</exception>
        public Type GetType(char type, byte[] receivedValue, int startIndex, out object value)
        {
            switch (type)
            {
                case '$':
                    {
                        value = BitConverter.ToInt64(receivedValue, startIndex);
                        return typeof(long);
                    }

                case '!':
                    {
                        if (startIndex >= receivedValue.Length)
                        {
                            value = string.Empty;
                        }
                        else
                        {
                            value = Encoding.UTF8.GetString(receivedValue, startIndex, receivedValue.Length - startIndex);
                        }

                        return typeof(string);
                    }

                case '/':
                    {
                        value = BitConverter.ToDouble(receivedValue, startIndex);
                        return typeof(double);
                    }

                case '.':
                    {
                        value = null;
                        return null;
                    }

                case '=':
                    {
                        value = receivedValue.SubArray(startIndex, receivedValue.Length - startIndex);
                        return typeof(byte[]);
                    }

                case '+':
                    {
                        value = true;
                        return typeof(bool);
                    }

                case '-':
                    {
                        value = false;
                        return typeof(bool);
                    }

                default:
                    {
                        throw new InvalidDataException(string.Format(MUE.InvalidDataExceptionTypeNotSupported, type));
                    }
            }
        }

        /// <summary>
        /// Gets the character, which the key-value store has, corresponding with the .NET type provided in param
        /// </summary>
        /// <param name="param">The .NET type.</param>
        /// <returns>The character to specify the param in Redis</returns>
        /// <exception cref="System.NotSupportedException">The type for param is not supported</exception>
        public char GetChar(object param)
        {
            if (param == null)
            {
                return '.';
            }

            if (param is long)
            {
                return '$';
            }

            if (param is double)
            {
                return '/';
            }

            if (param is string)
            {
                return '!';
            }

            if (param is byte[])
            {
                return '=';
            }

            if (param is bool?)
            {
                if ((bool)param)
                {
                    return '+';
                }

                return '-';
            }

            throw new NotSupportedException(string.Format(MUE.NotSupportedExceptionTypeUnsupported, param.GetType().FullName));
        }

        /// <inheritdoc />
        /// <summary>
        /// Determines whether [is valid type] [the specified character].
        /// </summary>
        /// <param name="character">The character.</param>
        /// <returns>
        ///   <c>True</c> if the character is a valid type indicator for the key-value store; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValidType(char character)
        {
            return SupportedValueTypes.Contains(character);
        }
    }
}
