/*
 * Sends raw bytes, or text in a chosen encoding, out of a numbered port; each method reports its
 * outcome as a bool.
 */
using Torverex.Base.Data;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;

namespace Torverex.Devices.Interfaces.Serial
{
	public interface ISerialInterface : IFunctionalInterface
	{
		bool SendData(int port, byte[] buffer);
		bool SendString(int port, string stringToSend, StringEncoding encoding);
	}
}
