/*
 * Loads resources embedded in the executing assembly when types are first initialized, and serves
 * them through app-domain resolve events and a string lookup by offset. It also holds two small
 * immutable classes, one for store endpoints and one for entries. AssemblyResolver's static
 * constructor hooks AssemblyResolve and ResourceResolve, then loads a companion assembly named
 * after the executing assembly's simple name plus '&'. ResolveAssembly meets that load by reading
 * the manifest resource of the same name and passing it through ZTE.H. StringTable reads its own
 * manifest resource through ZTE.H once, and Get reads entries from those bytes.
 */
namespace A
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;

    internal class AssemblyResolver
    {
        private static readonly Assembly resourceAssembly;

        static AssemblyResolver()
        {
            // The handlers are attached before the Assembly.Load below, so that load can be
            // answered by ResolveAssembly; in the reverse order the '&' name would find no
            // handler.
            AppDomain.CurrentDomain.ResourceResolve += AssemblyResolver.ResolveResource;
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver.ResolveAssembly;
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string resourceName = AssemblyResolver.GetResourceName(executingAssembly);
            AssemblyResolver.resourceAssembly = Assembly.Load(resourceName);
        }

        public AssemblyResolver()
        {
        }

        /// <summary>
        /// The body is empty; calling it only forces the static constructor, which registers the
        /// hooks.
        /// </summary>
        internal static void Initialize()
        {
        }

        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string resourceName = AssemblyResolver.GetResourceName(executingAssembly);
            if (args.Name.StartsWith(resourceName))
            {
                Stream stream = executingAssembly.GetManifestResourceStream(resourceName);
                byte[] rawAssembly = ZTE.H(97L, stream);
                return Assembly.Load(rawAssembly);
            }
            return null;
        }

        private static string GetResourceName(Assembly assembly)
        {
            string name = assembly.FullName;
            int commaIndex = name.IndexOf(',');
            if (commaIndex >= 0)
            {
                name = name.Substring(0, commaIndex);
            }
            return name + '&';
        }

        private static Assembly ResolveResource(object sender, ResolveEventArgs args)
        {
            // The assembly is returned only if it lists a resource with exactly the requested
            // name, otherwise null.
            if (AssemblyResolver.resourceAssembly != null)
            {
                string[] array = AssemblyResolver.resourceAssembly.GetManifestResourceNames();
                foreach (string resourceName in array)
                {
                    if (resourceName == args.Name)
                    {
                        return AssemblyResolver.resourceAssembly;
                    }
                }

                return null;
            }
            // Reached only while resourceAssembly is null, for instance during the static
            // constructor, so this returns null too.
            return AssemblyResolver.resourceAssembly;
        }
    }

    /// <summary>
    /// Holds either an IP or a host name plus a port; UseIp tells callers which one was set, and
    /// the other stays null. The port is only checked against zero, with no upper bound.
    /// </summary>
    internal class ConnectorEndpoint : Torverex.Contracts.Internal.KeyValueStore.IConnectorEndpoint
    {
        private readonly bool useIp;
        private readonly string host;
        private readonly System.Net.IPAddress ip;
        private readonly int port;

        public ConnectorEndpoint(System.Net.IPAddress ip, int port)
        {
            if (ip == null)
            {
                throw new ArgumentNullException(StringTable.Get(1715));
            }
            else if (port < 0)
            {
                throw new ArgumentException(MUE.ArgumentExceptionPortBelowZero);
            }
            this.ip = ip;
            this.port = port;
            this.useIp = true;
        }

        public ConnectorEndpoint(string host, int port)
        {
            if (host == null)
            {
                throw new ArgumentNullException(StringTable.Get(1720));
            }
            else if (port < 0)
            {
                throw new ArgumentException(MUE.ArgumentExceptionPortBelowZero);
            }
            this.host = host;
            this.port = port;
            this.useIp = false;
        }

        public bool UseIp
        {
            get
            {
                return this.useIp;
            }
        }

        public string Host
        {
            get
            {
                return this.host;
            }
        }

        public System.Net.IPAddress Ip
        {
            get
            {
                return this.ip;
            }
        }

        public int Port
        {
            get
            {
                return this.port;
            }
        }
    }

    /// <summary>
    /// The key is fixed at construction, while Value is produced by the Lazy on first read and the
    /// same instance is returned afterwards.
    /// </summary>
    internal class KeyValueStoreEntry<TKey> : Torverex.Contracts.Internal.KeyValueStore.IKeyValueStoreEntry<TKey>
    {
        private readonly Lazy<Torverex.Contracts.Internal.KeyValueStore.ILazyValue<TKey>> lazyValue;
        private readonly TKey key;

        public KeyValueStoreEntry(TKey key, Lazy<Torverex.Contracts.Internal.KeyValueStore.ILazyValue<TKey>> lazyValue)
        {
            this.key = key;
            this.lazyValue = lazyValue;
        }

        public TKey Key
        {
            get
            {
                return this.key;
            }
        }

        public Torverex.Contracts.Internal.KeyValueStore.ILazyValue<TKey> Value
        {
            get
            {
                return this.lazyValue.Value;
            }
        }
    }

    internal class StringTable
    {
        internal static readonly byte[] data;

        static StringTable()
        {
            if (StringTable.data == null)
            {
                string resourceName = "RWN1ZS5TeW1waG9saWdodC5SZWRpc0tleVZhbHVlU3RvcmUk";
                byte[] bytes = Convert.FromBase64String(resourceName);
                resourceName = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                // The resource name comes from Base64-decoding UTF-8 text.
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                StringTable.data = ZTE.H(97L, stream);
            }
        }

        public StringTable()
        {
        }

        /// <summary>
        /// offset points at a big-endian length prefix: a clear top bit means one byte (0–127),
        /// bits 10 mean two bytes (14-bit length), and bits 11 mean four bytes (30-bit length). The
        /// length counts bytes of UTF-16LE text.
        /// </summary>
        internal static string Get(int offset)
        {
            int length = 0;
            if ((StringTable.data[offset] & 128) == 0)
            {
                length = StringTable.data[offset];
                offset++;
            }
            else if ((StringTable.data[offset] & 64) == 0)
            {
                // -129 is ~0x80, so this clears the flag bit. Example: 0x81 0x04 gives 0x104,
                // which is 260 bytes or 130 chars.
                length = (StringTable.data[offset] & -129) << 8;
                length |= StringTable.data[offset + 1];
                offset += 2;
            }
            else
            {
                // -193 clears both flag bits, 0x80 and 0x40.
                length = (StringTable.data[offset] & -193) << 24;
                length |= StringTable.data[offset + 1] << 16;
                length |= StringTable.data[offset + 2] << 8;
                length |= StringTable.data[offset + 3];
                offset += 4;
            }
            if (length < 1)
            {
                return string.Empty;
            }
            string text = Encoding.Unicode.GetString(StringTable.data, offset, length);
            // Interning means repeated calls for the same text return one shared instance.
            return string.Intern(text);
        }
    }
}
