using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

using Torverex.Contracts.Internal.Utils;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
    /// <summary>
    /// Base of the ENet v2 message classes. On the wire a message is the packet type
    /// <see cref="PacketType"/> ("ENet"), a header (listening port, session number, part number,
    /// part count) followed by the instance fields of the message
    /// class in declaration order, base class first: the layer selectors (the leading enum fields
    /// named MessageLayer1, MessageLayer2, MessageLayer3) and then the payload. Numbers are little
    /// endian, enums are written as their underlying type, <see cref="Guid"/> as 16 bytes and
    /// <see cref="DateTime"/> as its ticks. A string or array with a
    /// <see cref="MarshalAsAttribute"/> SizeConst has that fixed size (strings zero-padded UTF-8),
    /// any other carries a 16-bit length first. Structs and classes are written field by field.
    /// Fields marked <see cref="NonSerializedAttribute"/> are not sent.
    /// </summary>
    public abstract class ENet2Message : IENet2Message
    {
        /// <summary>
        /// Size of the header in front of the layer selectors.
        /// </summary>
        public const int HeaderSize = 10;

        /// <summary>
        /// First four bytes of every ENet v2 datagram ("ENet" read as a little-endian uint); the
        /// receiving port tells ENet v1 and v2 datagrams apart by them.
        /// </summary>
        public const uint PacketType = 1952796229u;

        private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();

        private static readonly ConcurrentDictionary<FieldInfo, MarshalAsAttribute> MarshalCache = new ConcurrentDictionary<FieldInfo, MarshalAsAttribute>();

        [NonSerialized]
        private int _nextLayer;

        /// <summary>
        /// UDP port on which the sender listens for answers.
        /// </summary>
        public ushort ListeningPort { get; private set; }

        public uint SessionNo { get; private set; }

        public ushort PartNo { get; private set; }

        public ushort PartCount { get; private set; } = 1;

        public IENet2Message Prepare(ushort listeningPort = (ushort)Ports.Enet2StatusPort, uint sessionNo = 0, ushort partNo = 0, ushort partCount = 1)
        {
            ListeningPort = listeningPort;
            SessionNo = sessionNo;
            PartNo = partNo;
            PartCount = partCount;
            _nextLayer = 0;
            return this;
        }

        public bool GetNextLayer(out ushort layer)
        {
            ushort[] layers = GetLayers();
            if (_nextLayer < layers.Length)
            {
                layer = layers[_nextLayer++];
                return true;
            }

            layer = 0;
            return false;
        }

        /// <summary>
        /// Values of the leading MessageLayerN fields.
        /// </summary>
        public ushort[] GetLayers()
        {
            return GetFields(GetType())
                .TakeWhile(f => f.Name.StartsWith("MessageLayer", StringComparison.Ordinal) && f.FieldType.IsEnum)
                .Select(f => Convert.ToUInt16(f.GetValue(this)))
                .ToArray();
        }

        public bool CopyToBuffer(IValueBuffer<byte> buffer)
        {
            byte[] data = ToByteArray();
            if (buffer?.Data == null || buffer.Data.Length < data.Length)
            {
                return false;
            }

            Array.Copy(data, buffer.Data, data.Length);
            buffer.Length = data.Length;
            return true;
        }

        /// <summary>
        /// The complete datagram: header and fields.
        /// </summary>
        public byte[] ToByteArray()
        {
            List<byte> output = new List<byte>(256);
            output.AddRange(BitConverter.GetBytes(PacketType));
            output.AddRange(BitConverter.GetBytes(ListeningPort));
            output.AddRange(BitConverter.GetBytes(SessionNo));
            output.AddRange(BitConverter.GetBytes(PartNo));
            output.AddRange(BitConverter.GetBytes(PartCount));
            foreach (FieldInfo field in GetFields(GetType()))
            {
                Write(output, field.FieldType, field.GetValue(this), MarshalOf(field));
            }

            return output.ToArray();
        }

        /// <summary>
        /// Reads header and fields from the first validDataSize bytes of messageBuffer into this
        /// message. A datagram shorter than the message leaves the remaining fields at their
        /// defaults. A leading <see cref="PacketType"/> is skipped.
        /// </summary>
        public IENet2Message LoadDynamicSizeContent(byte[] messageBuffer, int validDataSize)
        {
            int offset = validDataSize >= 4 && BitConverter.ToUInt32(messageBuffer, 0) == PacketType ? 4 : 0;
            ListeningPort = (ushort)Read(messageBuffer, validDataSize, ref offset, typeof(ushort), null);
            SessionNo = (uint)Read(messageBuffer, validDataSize, ref offset, typeof(uint), null);
            PartNo = (ushort)Read(messageBuffer, validDataSize, ref offset, typeof(ushort), null);
            PartCount = (ushort)Read(messageBuffer, validDataSize, ref offset, typeof(ushort), null);
            foreach (FieldInfo field in GetFields(GetType()))
            {
                if (offset >= validDataSize)
                {
                    break;
                }

                field.SetValue(this, Read(messageBuffer, validDataSize, ref offset, field.FieldType, MarshalOf(field)));
            }

            return this;
        }

        /// <summary>
        /// Where several message classes share their layer selectors, the parser decodes the
        /// least derived one and asks it for the class the datagram really holds.
        /// </summary>
        protected internal virtual ENet2Message Refine(byte[] messageBuffer, int validDataSize)
        {
            return this;
        }

        /// <summary>
        /// Decodes a datagram as the given message class.
        /// </summary>
        protected internal static ENet2Message Decode(Type messageType, byte[] messageBuffer, int validDataSize)
        {
            ENet2Message message = (ENet2Message)Activator.CreateInstance(messageType, true);
            message.LoadDynamicSizeContent(messageBuffer, validDataSize);
            return message;
        }

        /// <summary>
        /// The <see cref="MarshalAsAttribute"/> of a field, read from the metadata once.
        /// </summary>
        private static MarshalAsAttribute MarshalOf(FieldInfo field)
        {
            return MarshalCache.GetOrAdd(field, f => f.GetCustomAttribute<MarshalAsAttribute>());
        }

        /// <summary>
        /// The serialized instance fields of a message class or nested type, base class first, in
        /// declaration order.
        /// </summary>
        internal static FieldInfo[] GetFields(Type type)
        {
            lock (FieldCache)
            {
                if (!FieldCache.TryGetValue(type, out FieldInfo[] fields))
                {
                    List<FieldInfo> list = new List<FieldInfo>();
                    for (Type t = type; t != null && t != typeof(ENet2Message) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                    {
                        list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .Where(f => !f.IsNotSerialized)
                            .OrderBy(f => f.MetadataToken));
                    }

                    fields = list.ToArray();
                    FieldCache[type] = fields;
                }

                return fields;
            }
        }

        private static void Write(List<byte> output, Type type, object value, MarshalAsAttribute marshal)
        {
            if (type.IsEnum)
            {
                type = Enum.GetUnderlyingType(type);
                value = value == null ? Activator.CreateInstance(type) : Convert.ChangeType(value, type);
            }

            int fixedSize = marshal != null && marshal.SizeConst > 0 ? marshal.SizeConst : -1;
            switch (value)
            {
                case bool b: output.Add(b ? (byte)1 : (byte)0); return;
                case byte b: output.Add(b); return;
                case sbyte sb: output.Add((byte)sb); return;
                case short s: output.AddRange(BitConverter.GetBytes(s)); return;
                case ushort us: output.AddRange(BitConverter.GetBytes(us)); return;
                case int i: output.AddRange(BitConverter.GetBytes(i)); return;
                case uint ui: output.AddRange(BitConverter.GetBytes(ui)); return;
                case long l: output.AddRange(BitConverter.GetBytes(l)); return;
                case ulong ul: output.AddRange(BitConverter.GetBytes(ul)); return;
                case float f: output.AddRange(BitConverter.GetBytes(f)); return;
                case double d: output.AddRange(BitConverter.GetBytes(d)); return;
                case char c: output.AddRange(BitConverter.GetBytes(c)); return;
                case Guid g: output.AddRange(g.ToByteArray()); return;
                case DateTime dt: output.AddRange(BitConverter.GetBytes(dt.Ticks)); return;
            }

            if (type == typeof(string))
            {
                byte[] text = Encoding.UTF8.GetBytes((string)value ?? string.Empty);
                if (fixedSize >= 0)
                {
                    byte[] padded = new byte[fixedSize];
                    Array.Copy(text, padded, Math.Min(text.Length, fixedSize));
                    output.AddRange(padded);
                }
                else
                {
                    output.AddRange(BitConverter.GetBytes((ushort)text.Length));
                    output.AddRange(text);
                }

                return;
            }

            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                Array array = (Array)value ?? Array.CreateInstance(elementType, 0);
                int count = fixedSize >= 0 ? fixedSize : array.Length;
                if (fixedSize < 0)
                {
                    output.AddRange(BitConverter.GetBytes((ushort)count));
                }

                for (int i = 0; i < count; i++)
                {
                    Write(output, elementType, i < array.Length ? array.GetValue(i) : Default(elementType), null);
                }

                return;
            }

            if (value == null)
            {
                value = Default(type);
            }

            foreach (FieldInfo field in GetFields(type))
            {
                Write(output, field.FieldType, field.GetValue(value), MarshalOf(field));
            }
        }

        private static object Read(byte[] data, int size, ref int offset, Type type, MarshalAsAttribute marshal)
        {
            if (type.IsEnum)
            {
                return Enum.ToObject(type, Read(data, size, ref offset, Enum.GetUnderlyingType(type), null));
            }

            int fixedSize = marshal != null && marshal.SizeConst > 0 ? marshal.SizeConst : -1;
            if (type.IsPrimitive || type == typeof(Guid) || type == typeof(DateTime))
            {
                int length = type == typeof(bool) ? 1 : type == typeof(Guid) ? 16 : type == typeof(DateTime) ? 8 : Marshal.SizeOf(type);
                if (offset + length > size)
                {
                    offset = size;
                    return Default(type);
                }

                byte[] bytes = new byte[length];
                Array.Copy(data, offset, bytes, 0, length);
                offset += length;
                if (type == typeof(bool)) return bytes[0] != 0;
                if (type == typeof(byte)) return bytes[0];
                if (type == typeof(sbyte)) return (sbyte)bytes[0];
                if (type == typeof(short)) return BitConverter.ToInt16(bytes, 0);
                if (type == typeof(ushort)) return BitConverter.ToUInt16(bytes, 0);
                if (type == typeof(int)) return BitConverter.ToInt32(bytes, 0);
                if (type == typeof(uint)) return BitConverter.ToUInt32(bytes, 0);
                if (type == typeof(long)) return BitConverter.ToInt64(bytes, 0);
                if (type == typeof(ulong)) return BitConverter.ToUInt64(bytes, 0);
                if (type == typeof(float)) return BitConverter.ToSingle(bytes, 0);
                if (type == typeof(double)) return BitConverter.ToDouble(bytes, 0);
                if (type == typeof(char)) return BitConverter.ToChar(bytes, 0);
                if (type == typeof(Guid)) return new Guid(bytes);
                return new DateTime(BitConverter.ToInt64(bytes, 0));
            }

            if (type == typeof(string))
            {
                int length = fixedSize >= 0 ? fixedSize : (ushort)Read(data, size, ref offset, typeof(ushort), null);
                length = Math.Min(length, size - offset);
                string text = Encoding.UTF8.GetString(data, offset, length);
                offset += length;
                return fixedSize >= 0 ? text.TrimEnd('\0') : text;
            }

            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                int count = fixedSize >= 0 ? fixedSize : (ushort)Read(data, size, ref offset, typeof(ushort), null);
                if (elementType == typeof(byte) && fixedSize < 0)
                {
                    count = Math.Min(count, size - offset);
                }

                Array array = Array.CreateInstance(elementType, count);
                for (int i = 0; i < count; i++)
                {
                    array.SetValue(Read(data, size, ref offset, elementType, null), i);
                }

                return array;
            }

            object value = Default(type);
            foreach (FieldInfo field in GetFields(type))
            {
                field.SetValue(value, Read(data, size, ref offset, field.FieldType, MarshalOf(field)));
            }

            return value;
        }

        private static object Default(Type type)
        {
            return type == typeof(string) ? string.Empty : Activator.CreateInstance(type, true);
        }
    }
}
