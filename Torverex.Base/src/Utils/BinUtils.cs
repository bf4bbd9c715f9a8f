using System;
using System.Text;
using Torverex.Contracts.Internal.Data;

namespace Torverex.Base.Utils
{
    /// <summary>
    /// Turns text into the bytes that go out on a port, in the chosen string encoding.
    /// </summary>
    public static class BinUtils
    {
        /// <summary>
        /// Returns null when the string holds a character that the encoding cannot represent
        /// (ASCII above 127, ANSI and Binary above 255).
        /// </summary>
        public static byte[] StringToBin(this string value, StringEncoding encoding)
        {
            if (value == null)
            {
                return null;
            }

            try
            {
                switch (encoding)
                {
                    case StringEncoding.ASCII:
                        return Encoding.GetEncoding("us-ascii", EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback).GetBytes(value);
                    case StringEncoding.UTF8:
                        return new UTF8Encoding(false, true).GetBytes(value);
                    case StringEncoding.ANSI:
                        return Encoding.GetEncoding("iso-8859-1", EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback).GetBytes(value);
                    case StringEncoding.Binary:
                        var octets = new byte[value.Length];
                        for (var i = 0; i < value.Length; i++)
                        {
                            if (value[i] > 0xFF)
                            {
                                return null;
                            }

                            octets[i] = (byte)value[i];
                        }

                        return octets;
                    default:
                        return null;
                }
            }
            catch (EncoderFallbackException)
            {
                return null;
            }
        }
    }
}
