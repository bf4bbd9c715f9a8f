namespace A
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Torverex.Devices.Contracts.Internal.Enet.Protocol;
    using Torverex.Devices.ENet.Protocol;

    /// <summary>
    /// Parser of received ENet v2 datagrams. Every concrete <see cref="ENet2Message"/> class with a
    /// parameterless constructor is registered under the values of its layer selectors; a datagram
    /// is decoded as the class whose selectors match it most specifically (three layers, else two,
    /// else one), and that message is then asked to <see cref="ENet2Message.Refine"/> itself.
    /// </summary>
    internal static class ENet2MessageParser
    {
        private static readonly object RegistryLock = new object();
        private static List<Entry> registry;
        private static HashSet<Assembly> scannedAssemblies;

        /// <summary>
        /// Decodes the first size bytes of data. Returns null when the datagram is too short or
        /// no registered message class matches its layer selectors.
        /// </summary>
        internal static IENet2Message Parse(byte[] data, int size)
        {
            if (data == null || size > data.Length)
            {
                return null;
            }

            // The packet type in front of the header is optional, as for LoadDynamicSizeContent.
            int layerOffset = ENet2Message.HeaderSize;
            if (size >= 4 && BitConverter.ToUInt32(data, 0) == ENet2Message.PacketType)
            {
                layerOffset += 4;
            }

            Entry best = Find(GetRegistry(), data, size, layerOffset);

            // Message classes of assemblies loaded since the last scan are registered on a miss.
            if (best == null && ScanNewAssemblies())
            {
                best = Find(GetRegistry(), data, size, layerOffset);
            }

            if (best == null)
            {
                return null;
            }

            ENet2Message message = ENet2Message.Decode(best.Type, data, size);
            return message.Refine(data, size) ?? message;
        }

        private static Entry Find(List<Entry> entries, byte[] data, int size, int layerOffset)
        {
            Entry best = null;
            foreach (Entry entry in entries)
            {
                if (!entry.Matches(data, size, layerOffset))
                {
                    continue;
                }

                // More layers are more specific; among equal keys the least derived class is
                // decoded and refines itself.
                if (best == null || entry.Layers.Length > best.Layers.Length ||
                    (entry.Layers.Length == best.Layers.Length && best.Type.IsSubclassOf(entry.Type)))
                {
                    best = entry;
                }
            }

            return best;
        }

        private static List<Entry> GetRegistry()
        {
            lock (RegistryLock)
            {
                if (registry == null)
                {
                    registry = new List<Entry>();
                    scannedAssemblies = new HashSet<Assembly>();
                    ScanNewAssemblies();
                }

                return registry;
            }
        }

        /// <summary>
        /// Scans the loaded assemblies not scanned yet; true when there were any.
        /// </summary>
        private static bool ScanNewAssemblies()
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            lock (RegistryLock)
            {
                if (assemblies.Length == scannedAssemblies.Count)
                {
                    return false;
                }

                foreach (Assembly assembly in assemblies)
                {
                    Scan(assembly);
                }

                return true;
            }
        }

        /// <summary>
        /// Registers the message classes of this assembly and of every assembly that references it.
        /// </summary>
        private static void Scan(Assembly assembly)
        {
            Assembly own = typeof(ENet2Message).Assembly;
            lock (RegistryLock)
            {
                if (registry == null || !scannedAssemblies.Add(assembly) || assembly.IsDynamic)
                {
                    return;
                }

                if (assembly != own && !assembly.GetReferencedAssemblies().Any(a => AssemblyName.ReferenceMatchesDefinition(a, own.GetName())))
                {
                    return;
                }

                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                List<Entry> entries = new List<Entry>();
                foreach (Type type in types)
                {
                    if (type.IsAbstract || type.IsGenericTypeDefinition || !type.IsSubclassOf(typeof(ENet2Message)) ||
                        type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                    {
                        continue;
                    }

                    try
                    {
                        ENet2Message sample = (ENet2Message)Activator.CreateInstance(type, true);
                        ushort[] layers = sample.GetLayers();
                        if (layers.Length > 0)
                        {
                            entries.Add(new Entry(type, layers, GetLayerSizes(type, layers.Length)));
                        }
                    }
                    catch (Exception)
                    {
                        // A class that cannot be created without arguments is not registered.
                    }
                }

                registry = registry.Concat(entries).ToList();
            }
        }

        /// <summary>
        /// Byte sizes of the leading layer selector fields, base class first.
        /// </summary>
        private static int[] GetLayerSizes(Type type, int count)
        {
            return ENet2Message.GetFields(type)
                .Take(count)
                .Select(f => Marshal.SizeOf(Enum.GetUnderlyingType(f.FieldType)))
                .ToArray();
        }

        private sealed class Entry
        {
            internal Entry(Type type, ushort[] layers, int[] sizes)
            {
                Type = type;
                Layers = layers;
                Sizes = sizes;
            }

            internal Type Type { get; }

            internal ushort[] Layers { get; }

            private int[] Sizes { get; }

            internal bool Matches(byte[] data, int size, int offset)
            {
                for (int i = 0; i < Layers.Length; i++)
                {
                    int length = Sizes[i];
                    if (offset + length > size)
                    {
                        return false;
                    }

                    ulong value = 0;
                    for (int b = 0; b < length; b++)
                    {
                        value |= (ulong)data[offset + b] << (8 * b);
                    }

                    if (value != Layers[i])
                    {
                        return false;
                    }

                    offset += length;
                }

                return true;
            }
        }
    }
}
