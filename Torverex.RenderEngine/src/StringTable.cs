using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Torverex.RenderEngine {

  internal class StringTable {
    internal static readonly byte[] data;

    static StringTable() {
      if (object.ReferenceEquals(data, null)) {
        string managedAssemblyResourceName = "RWN1ZS5SZW5kZXJFbmdpbmUk";
        byte[] knownEncodingAssemblyNameBytes = Convert.FromBase64String(managedAssemblyResourceName);
        managedAssemblyResourceName = Encoding.UTF8.GetString(knownEncodingAssemblyNameBytes, 0, knownEncodingAssemblyNameBytes.Length);
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(managedAssemblyResourceName)) {
          data = ResourceDecoder.Decode(0x61, stream);
        }
      }
    }

    /// <summary>
    /// Each entry is a length prefix followed by UTF-16 bytes. A clear top bit means a one-byte
    /// length. The pattern 10 means two bytes, and 11 means four bytes, big-endian, with those tag
    /// bits removed. For example, the bytes 0x81 0x10 give a length of 0x110 = 272 bytes.
    /// </summary>
    internal static string Get(int index) {
      int num = 0;

      if ((data[index] & 128) == 0) {
        num = data[index];
        index++;
      }
      else if ((data[index] & 64) == 0) {
        num = (data[index] & -129) << 8;
        num |= data[index + 1];
        index += 2;
      }
      else {
        num = (data[index] & -193) << 24;
        num |= data[index + 1] << 16;
        num |= data[index + 2] << 8;
        num |= data[index + 3];
        index += 4;
      }
      
      // A zero length yields an empty string without reading any text bytes.
      if (num < 1) {
        return String.Empty;
      }

      string strACL = Encoding.Unicode.GetString(data, index, num);

      // Interning makes repeated lookups of the same index share one string instance.
      return string.Intern(strACL);
    }
  }
}
