/*
 * Keeps one text buffer per serial channel, addressed by list index, and turns raw received bytes
 * into text and then into chunks. DecodeData converts bytes under the chosen encoding, and
 * AddDataToBuffer appends the decoded text to a channel's buffer. GetPartialData cuts the
 * accumulated text by separator and length threshold, returning every piece and keeping the last
 * one as the buffer's new content. GetData empties a buffer in one piece. Only IsPortValid checks
 * the index; the other methods index the list directly, so an out-of-range channel throws.
 */
using System;
using System.Collections.Generic;

using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Data;

namespace SympholightCore.Workflow.Blocks.Interfaces.Engine
{
    internal class SerialPortLogic
    {
        /// <summary>
        /// Entry i is the pending text of channel i.
        /// </summary>
        private readonly List<String> _bufferedData = new List<string>();

        /// <summary>
        /// Decodes data
        /// </summary>
        /// <param name="data">Data</param>
        /// <param name="encoding">Encoding</param>
        /// <returns>Decoded data</returns>
        internal static string DecodeData(byte[] data, StringEncoding encoding)
        {
            switch (encoding)
            {
                case StringEncoding.ANSI:
                    return System.Text.Encoding.Default.GetString(data);
                case StringEncoding.ASCII:
                    return System.Text.Encoding.ASCII.GetString(data);
                case StringEncoding.UTF8:
                    return System.Text.Encoding.UTF8.GetString(data);
                case StringEncoding.Binary:
                    // Bytes {0x01, 0xAB} give BitConverter "01-AB", the replace gives "01 0xAB",
                    // and the prefix gives "0x01 0xAB"; an empty array gives an empty string.
                    return (data.Length > 0 ? "0x" : String.Empty) + BitConverter.ToString(data).Replace("-", " "+"0x");
                default:
                    // Any value not listed above throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Adds a buffer for a new port
        /// </summary>
        internal void AddBuffer()
        {
            _bufferedData.Add(String.Empty);
        }

        internal void RemoveBuffer(int port)
        {
            // Later buffers shift down by one index, so the caller's per-channel list must drop
            // the same index.
            _bufferedData.RemoveAt(port);
        }

        internal void AddDataToBuffer(int port, string data)
        {
            _bufferedData[port] += data;
        }

        internal bool IsPortValid(int port)
        {
            return port < _bufferedData.Count
                   && port >= 0;
        }

        /// <summary>
        /// Returns null for an empty buffer, a threshold of zero or less, or text that has neither
        /// the separator nor threshold length; otherwise the caller gets all pieces, the last of
        /// which is still held in the buffer.
        /// </summary>
        internal string[] GetPartialData(int port, string seperator, int threshold)
        {
            if (String.IsNullOrEmpty(_bufferedData[port]))
            {
                return null;
            }

            if (threshold <= 0)
            {
                return null;
            }

            if (!String.IsNullOrEmpty(seperator)
                 && _bufferedData[port].Contains(seperator))
            {
                var substrings = new List<string>();
                // Example: "ab|cdefg" with separator "|" and threshold 3 splits into "ab" and
                // "cdefg", and cutting gives "ab", "cde", "fg".
                var strings = _bufferedData[port].Split(new[] { seperator }, StringSplitOptions.None);
                foreach (var substring in strings)
                {
                    CutString(threshold, substring, substrings);
                }

                // The last piece, "fg" in the example, stays buffered as the start of the next
                // chunk; a trailing separator leaves an empty buffer.
                _bufferedData[port] = substrings[substrings.Count - 1];
                return substrings.ToArray();
            }

            if (_bufferedData[port].Length >= threshold)
            {
                var substrings = new List<string>();
                // Example: "abcdefg" with threshold 3 yields "abc" and "def" and leaves "g"; "abc"
                // alone yields "abc" and an empty remainder.
                while (_bufferedData[port].Length >= threshold)
                {
                    var substring = _bufferedData[port].Substring(0, threshold);
                    _bufferedData[port] = _bufferedData[port].Substring(substring.Length, _bufferedData[port].Length - substring.Length);
                    substrings.Add(substring);
                }

                // The remainder, possibly empty, is returned as the last entry and also stays in
                // the buffer.
                substrings.Add(_bufferedData[port]);
                return substrings.ToArray();
            }

            return null;
        }

        public bool IsDataPresent(int portIndex)
        {
            return _bufferedData[portIndex].Length > 0;
        }

        internal string GetData(int port)
        {
            var data = _bufferedData[port];
            _bufferedData[port] = String.Empty;
            return data;
        }

        private static void CutString(int threshold, string substring, List<string> substrings)
        {
            // The strict comparison keeps a piece of exactly threshold length whole, while the
            // threshold branch above splits it off.
            while (substring.Length > threshold)
            {
                var first = substring.Substring(0, threshold);
                substring = substring.Substring(threshold, substring.Length-threshold);
                substrings.Add(first);
            }

            substrings.Add(substring);
        }
    }
}
