/*
 * Loads a byte table once from an embedded resource and reads length-prefixed UTF-16 strings out
 * of it by byte offset. The static constructor fills delBytes before Get can run, and Get decodes
 * a big-endian length header of one, two or four bytes.
 */
using System;
using System.Reflection;
using System.Text;

namespace A {
    internal sealed class ResourceStrings {
        internal readonly int delInt;
        internal static readonly byte[] delBytes;

        static ResourceStrings() {
            if (delBytes == null) {
                var deleg = "RWN1ZS5Nb2RidXMk";
                var bs = Convert.FromBase64String(deleg);

                deleg = Encoding.UTF8.GetString(bs, 0, bs.Length);

                var st = Assembly.GetExecutingAssembly().GetManifestResourceStream(deleg);

                delBytes = HUD.K(97L, st);
            }
        }

        internal static string Get(int i) {
            Int32 l = 0;
            // High bit clear means a one-byte length, so 0x05 gives 5.
            if ((delBytes[i] & 0x80) == 0) {
                l = delBytes[i];
                ++i;
            } else if ((delBytes[i] & 0x40) == 0) {
                // For example, 0x81 0x02 gives (0x01 << 8) | 0x02 = 258.
                l = (delBytes[i] & ~0x80) << 8;
                l |= delBytes[i + 1];
                i += 2;
            } else {
                l = (delBytes[i] & ~0xC0) << 24;
                l |= (delBytes[i + 1])<<16;
                l |= (delBytes[i + 2])<<8;
                l |= (delBytes[i + 3]);
                i += 4;
            }

            if (l < 1) return String.Empty;

            // The length counts bytes, not characters.
            var st = Encoding.Unicode.GetString(delBytes, i, l);
            return String.Intern(st);
        }
    }
}
