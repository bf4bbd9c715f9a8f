/*
 * ScriptingException subtype for media of the wrong type; its constructors only forward message
 * and inner exception.
 */
using System;
namespace Torverex.Contracts.Exceptions
{
    public class WrongMediaTypeException : ScriptingException
    {
        public WrongMediaTypeException()
        {
        }

        public WrongMediaTypeException(string message) : base(message)
        {
        }

        public WrongMediaTypeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
