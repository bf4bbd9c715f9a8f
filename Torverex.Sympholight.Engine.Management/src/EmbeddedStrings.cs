namespace Torverex.Sympholight.Engine.Management {
    /// <summary>
    /// Strings are read from one resource blob decoded once in the static constructor. Each entry
    /// is a length prefix followed by UTF-16 bytes.
    /// </summary>
    internal sealed class EmbeddedStrings
    {
        internal static readonly byte[] Data;
        internal readonly int Size;
        static EmbeddedStrings()
        {
            if (Data == null)
            {
                string name = "RWN1ZS5TeW1waG9saWdodC5FbmdpbmUuTWFuYWdlbWVudCQ=";
                byte[] raw = System.Convert.FromBase64String(name);
                name = System.Text.Encoding.UTF8.GetString(raw, 0, raw.Length);
                System.IO.Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
                Data = EmbeddedResourceReader.ReadStream(97, s);
            }
        }
        /// <summary>
        /// The offset must point at a length prefix. The top bits of the first byte pick the prefix
        /// width: 0x80 clear means 1 byte, 0x80 set with 0x40 clear means 2 bytes, and both set
        /// means 4 bytes. The length is in bytes, not characters.
        /// </summary>
        internal static string Get(int offset)
        {
            int start = 0;
            // Length in 7 bits
            if ((EmbeddedStrings.Data[offset] & 0x80) == 0)
            {
                start = Data[offset];
                offset++;
            }
            // Length in 7+8 bits
            else if ((EmbeddedStrings.Data[offset] & 0x40) == 0)
            {
                // Example: bytes 0x81 0x02 give (0x01 << 8) | 0x02 = 258 bytes, which is 129
                // UTF-16 characters.
                start = (EmbeddedStrings.Data[offset] & 0x7F) << 8;
                start |= Data[offset + 1];
                offset = offset + 2;
            }
            // Length in 6+8+8+8 bits
            else
            {
                start = (EmbeddedStrings.Data[offset] & 0x3F) << 24;
                start |= Data[offset + 1] << 16;
                start |= Data[offset + 2] << 8;
                start |= Data[offset + 3];
                offset = offset + 4;
            }
            // A zero length returns an empty string without touching the bytes after the prefix.
            if (start < 1)
            {
                return string.Empty;
            }

            string result = System.Text.Encoding.Unicode.GetString(EmbeddedStrings.Data, offset, start);
            // Interning lets repeated lookups of the same offset share one string instance.
            return string.Intern(result);
        }
        public EmbeddedStrings() { }
    }
}
