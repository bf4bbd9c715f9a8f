using System;
using System.Runtime.InteropServices;
using System.Text;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.ENet.Protocol
{
	/// <summary>
	/// Datagram of the first ENet generation: a fixed block of <see cref="SIZE"/> bytes that starts
	/// with the magic "EUCE" (read as a little-endian uint). It carries the sender's device type,
	/// event, static key and MAC, and two zero-padded texts: the file name the device reports and
	/// an extra text (the sender's name).
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public sealed class ENet1Message : IENet1Message
	{
		/// <summary>
		/// Magic of an ENet v1 datagram ("EUCE").
		/// </summary>
		public const uint MAGIC = 1162040645u;

		/// <summary>
		/// Length of the file name and of the extra text on the wire.
		/// </summary>
		public const int TEXT_SIZE = 32;

		/// <summary>
		/// Size of every ENet v1 datagram: magic, device type, event, static key (4 bytes each),
		/// MAC (6), 2 reserved bytes, file name and extra text.
		/// </summary>
		public const int SIZE = 4 + 4 + 4 + 4 + 6 + 2 + TEXT_SIZE + TEXT_SIZE;

		/// <summary>
		/// Kind of an ENet v1 datagram. Status broadcasts carry None.
		/// </summary>
		public enum ENet1EventID : uint
		{
			None = 0,
			Response = 1
		}

		public uint magic = MAGIC;
		public uint device_type;
		public ENet1EventID EventID;
		public uint static_key;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public byte[] mac = new byte[6];

		private string _fileName = string.Empty;
		private string _extra = string.Empty;

		public string FileName
		{
			get => _fileName;
			set => _fileName = value ?? string.Empty;
		}

		public string Extra
		{
			get => _extra;
			set => _extra = value ?? string.Empty;
		}

		/// <summary>
		/// Reads a datagram of at least <see cref="SIZE"/> bytes; the magic is taken as it stands.
		/// </summary>
		public static ENet1Message CreateFrom(byte[] data)
		{
			if (data == null || data.Length < SIZE)
			{
				throw new ArgumentException("An ENet v1 datagram has " + SIZE + " bytes.", nameof(data));
			}

			ENet1Message message = new ENet1Message
			{
				magic = BitConverter.ToUInt32(data, 0),
				device_type = BitConverter.ToUInt32(data, 4),
				EventID = (ENet1EventID)BitConverter.ToUInt32(data, 8),
				static_key = BitConverter.ToUInt32(data, 12)
			};

			Array.Copy(data, 16, message.mac, 0, 6);
			message.FileName = ReadText(data, 24);
			message.Extra = ReadText(data, 24 + TEXT_SIZE);
			return message;
		}

		public byte[] ToByteArray()
		{
			byte[] data = new byte[SIZE];
			BitConverter.GetBytes(magic).CopyTo(data, 0);
			BitConverter.GetBytes(device_type).CopyTo(data, 4);
			BitConverter.GetBytes((uint)EventID).CopyTo(data, 8);
			BitConverter.GetBytes(static_key).CopyTo(data, 12);

			if (mac != null)
			{
				Array.Copy(mac, 0, data, 16, Math.Min(mac.Length, 6));
			}

			WriteText(data, 24, FileName);
			WriteText(data, 24 + TEXT_SIZE, Extra);
			return data;
		}

		private static string ReadText(byte[] data, int offset)
		{
			int length = 0;
			while (length < TEXT_SIZE && data[offset + length] != 0)
			{
				length++;
			}

			return Encoding.ASCII.GetString(data, offset, length);
		}

		/// <summary>
		/// Longer texts are cut; the last byte stays 0.
		/// </summary>
		private static void WriteText(byte[] data, int offset, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text ?? string.Empty);
			Array.Copy(bytes, 0, data, offset, Math.Min(bytes.Length, TEXT_SIZE - 1));
		}
	}
}
