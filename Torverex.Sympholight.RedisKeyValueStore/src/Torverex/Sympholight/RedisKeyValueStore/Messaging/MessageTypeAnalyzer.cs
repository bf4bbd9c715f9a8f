using System;
using System.Collections.Generic;
using System.IO;
using A;

namespace Torverex.Sympholight.RedisKeyValueStore.Messaging
{
    /// <summary>
    /// A type analyzer that can determine the identity and serialized structure of types based on their association with message type codes.
    /// </summary>
    internal sealed class MessageTypeAnalyzer : Torverex.Contracts.Internal.PublishSubscribe.ITypeAnalyzer
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance of the MessageTypeAnalyzer class.
        /// </summary>
        public MessageTypeAnalyzer()
        {
        }

        #endregion Constructor

        #region Fields

        private static readonly HashSet<char> _validTypeCharacters = new HashSet<char>
            { '!', '$', '.', '/', '+', '-', '=' };

        #endregion Fields

        #region ITypeAnalyzer Members

        /// <summary>
        /// Gets the type represented by the message's internal byte value.
        /// </summary>
        /// <param name="type">The message's internal byte value</param>
        /// <param name="receivedValue">The message's raw buffered bytes</param>
        /// <param name="startIndex">The index where the value data starts in the message's raw buffered bytes</param>
        /// <param name="value">A return argument for the value represented by the message's byte representation</param>
        /// <returns>The <see cref="Type"/> of the message's represented value</returns>
        public Type GetType(char type, byte[] receivedValue, int startIndex, out object value)
        {
            switch (type)
            {
                case '$': // Long
                    {
                        value = BitConverter.ToInt64(receivedValue, startIndex);
                        return typeof(long);
                    }

                case '/': // double
                    {
                        value = BitConverter.ToDouble(receivedValue, startIndex);
                        return typeof(double);
                    }

                case '=': // Byte[]
                    {
                        value = receivedValue.SubArray(startIndex, receivedValue.Length - startIndex);
                        return typeof(byte[]);
                    }
                case '!': // String
                    {
                        if (startIndex >= receivedValue.Length)
                        {
                            value = string.Empty;
                        }
                        else
                        {
                            value = System.Text.Encoding.UTF8.GetString(receivedValue, startIndex, receivedValue.Length - startIndex);
                        }

                        return typeof(string);
                    }

                case '+': // Boolean (true)
                    {
                        value = true;
                        return typeof(bool);
                    }

                case '-': // Boolean (false)
                    {
                        value = false;
                        return typeof(bool);
                    }

                case '.': // Valueless
                    {
                        value = null;
                        return null;
                    }

                default:
                    break;
            }

            throw new InvalidDataException(string.Format(ADM.InvalidDataExceptionTypeNotSupported, type));
        }

        /// <summary>
        /// Gets the byte code associated with the value of the specified parameter.
        /// </summary>
        /// <param name="param">The parameter value</param>
        /// <returns>The byte code associated with the parameter</returns>
        public char GetChar(object param)
        {
            if (null == param)
            {
                return '.';
            }
            else if (param is long)
            {
                return '$';
            }
            else if (param is double)
            {
                return '/';
            }
            else if (param is String)
            {
                return '!';
            }
            else if (param is Byte[])
            {
                return '=';
            }
            else if (param is bool?)
            {
                if (((bool?)param).Value)
                {
                    return '+';
                }
                else
                {
                    return '-';
                }
            }
            else
            {
                throw new NotSupportedException(string.Format(ADM.NotSupportedExceptionTypeUnsupported, param.GetType().FullName));
            }
        }

        /// <summary>
        /// Determines whether or not the specified character is a valid identifier for a Type serialized in a message
        /// </summary>
        /// <param name="character">The char value</param>
        /// <returns>A value of true if the char is valid, false otherwise</returns>
        public bool IsValidType(char character)
        {
            return _validTypeCharacters.Contains(character);
        }

        #endregion ITypeAnalyzer Members
    }
}
