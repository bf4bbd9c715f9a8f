/*
 * Computes and checks 16-bit additive checksums over raw RDM byte buffers. Sums are held in a
 * ushort, so they wrap modulo 65536.
 */
using Torverex.Base.Utils;
using Torverex.Devices.Rdm.Model;

namespace Torverex.Devices.Rdm
{
	internal static class RdmMessageVerification
	{
		public static ushort RdmSum(byte[] data)
		{
			ushort sum = 0;
			// Skips the first byte and the last four; for a 17-byte buffer it sums indices 1
			// through 12.
			for (int i = 1; i < data.Length - 4; i++)
			{
				sum += data[i];
			}
			return sum;
		}

		public static byte[] RdmCheckSumBytes(byte[] data)
		{
			// Seeding with 204 unless the first byte already is 204 makes 204 count exactly once:
			// {204, 1, 2} and {1, 2} both give 207.
			ushort checksum = 204;
			if (data[0] == 204)
			{
				checksum = 0;
			}
			for (int j = 0; j < data.Length; j++)
			{
				checksum += data[j];
			}
			byte[] checkSumContent = new byte[2];
			RdmMessageHelper.GetU16bitBytes(checksum, checkSumContent, 2);
			return checkSumContent;
		}

		public static ushort RdmCheckSumCallback(byte[] data)
		{
			ushort checksum = 204;
			if (data[0] == 204)
			{
				checksum = 0;
			}
			// Stops before the last two bytes, which hold the checksum being verified.
			for (int i = 0; i < data.Length - 2; i++)
			{
				checksum += data[i];
			}
			return checksum;
		}

		public static bool RdmCheckCallback(byte[] data, int length)
		{
			// Buffers shorter than 24 bytes are rejected. Copying exactly length bytes keeps any
			// extra buffer bytes out of the sum, and a length beyond the array makes BlockCopy
			// throw.
			if (data != null && length >= 24)
			{
				byte[] testEntryByte = new byte[length];
				System.Buffer.BlockCopy(data, 0, testEntryByte, 0, length);
				ushort checksum = RdmCheckSumCallback(testEntryByte);
				ushort checkCont = RdmMessageHelper.UByteMyTrans(new byte[2]
				{
					testEntryByte[length - 2],
					testEntryByte[length - 1]
				});
				return checksum == checkCont;
			}
			return false;
		}

		public static bool HearingDirectionCheck(byte[] data)
		{
			// GetPreambleLength reports where the data after the preamble starts; a false result
			// rejects the buffer.
			if (data != null && Logic.RdmResponseHelper.GetPreambleLength(data, out int senderOffset))
			{
				int responseDataLen = data.Length - senderOffset;
				// Accepts only exactly 17 bytes after that offset, the first of them being 170.
				if (responseDataLen == 17 && data[senderOffset] == 170)
				{
					byte[] entry = new byte[responseDataLen];
					System.Buffer.BlockCopy(data, senderOffset, entry, 0, responseDataLen);
					ushort sumByte = RdmSum(entry);
					// Each checksum byte is rebuilt by ANDing a pair of trailing bytes, then
					// compared with RdmSum of the entry.
					ushort sumCont = RdmMessageHelper.UByteMyTrans(new byte[2]
					{
						(byte)(entry[responseDataLen - 4] & entry[responseDataLen - 3]),
						(byte)(entry[responseDataLen - 2] & entry[responseDataLen - 1])
					});
					return sumByte == sumCont;
				}
			}
			return false;
		}
	}
}
