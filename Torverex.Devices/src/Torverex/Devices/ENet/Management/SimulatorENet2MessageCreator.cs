/*
 * Builds the ENet2 messages that the simulated Sympl device sends, filling each from the device's
 * current state: its port addresses, name and versions, session key, device id and counters.
 * Connection and DALI messages take their session key and sequence number as they stand, from the
 * device or the caller. Every file-transfer reply first advances the device's
 * ResponseSequenceNumber and derives a fresh session key from that new value. Only the
 * file-transfer builders change device state; the others only read it. None of them sends
 * anything, so callers hand the result to SendMessage.
 */
using Torverex.Devices.ENet.Protocol;
using System;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using ECubeSetDaliSymbolValueEvent = Torverex.Devices.ENet.Protocol.ECubeSetDaliSymbolValueEvent;

namespace Torverex.Devices.ENet.Management
{
	/// <summary>
	/// The base device imports these methods with using static; all of them are static and the
	/// constructor holds no state.
	/// </summary>
	public class SimulatorENet2MessageCreator {

		// -----------------------------------------------------------------------------
		public SimulatorENet2MessageCreator() {            
		}

		// -----------------------------------------------------------------------------
		internal static IENet2Message CreateDeviceInfo(SimulatorSymplDevice device, 
			SymplHardwareType symplHardwareType,
			ENetRoutingMode deviceRoutingMode = ENetRoutingMode.Broadcast, 
			ENetPasswordType admin = ENetPasswordType.None, ENetPasswordType user = ENetPasswordType.None,
			ENetDeviceGroup deviceGroup = ENetDeviceGroup.All, 							
			ENetNetworkArea networkArea = ENetNetworkArea.All, 
			ushort nbrReg0 = 9,
			uint deviceId = 0, uint sequenceNumber = 0	, 						
			ECubeRunlevel runlevel = ECubeRunlevel.Application			
			) {
			
			return new ENetDeviceInfoECube() {
				Magic = 1952796229u,            
				MessageLayer1 = MessageLayer1ENet.Deviceinfo,
				MessageLayer2 = MessageLayer2DeviceInfo.Ecube,            
				AnswerToSocketPort = 31772,
				DeviceName = device.Name,
				DeviceTypeSender = device.DeviceType,
				DeviceGroupSender = ENetDeviceGroup.DmxOut | ENetDeviceGroup.DmxIn,
				RoutingModeSender = deviceRoutingMode,
				AddressIpSender = new IpAddress(device.Port.IpAddress),
				IpSubNetMaskSender = new IpAddress(device.Port.SubnetMask),
				AddressMacSender = new MacAddress(device.Port.PhysicalAddress),

				AddressIpConnectedTo = new IpAddress(device.ConnectedToIpAddress), 
				AddressMacConnectedTo = new MacAddress(device.ConnectedToMac),
				DeviceTypeConnectedTo = 0,
				VersionHardware = device.HardwareVersion,
				VersionSoftware = device.SoftwareVersion,
				DeviceGroupId = 0,                // Projektierungsnummer = 0 (nicht projektiert)        
				PasswordTypeAdmin = admin,
				PasswordTypeUser = user,               
				ENetVersionNo = new VersionNo(0, 0, 1),
				Reserved = new byte[64],
				DeviceId = deviceId,
				SessionIdPublic = device.SessionIdPublicPart,
				SymplHardwareType = symplHardwareType,
				HardwareUniqueId = device.HardwareUniqueId,
				Runlevel = runlevel,
				Temperature = new ENetTemperature(),
			};
		}

		// -----------------------------------------------------------------------------
		internal static ECubeEstablishConnectionResponse
			CreateECubeEstablishConnectionResponse(
				SimulatorSymplDevice device,
				uint state, ECubeRunlevel runlevel, uint sequenceNumber
			) {
			// The acknowledge reply carries the session key stored on the device and the caller's
			// sequence number unchanged, plus the given state and runlevel. DeviceIdSender and
			// DeviceId both hold DeviceIdSlave.
			var ecubeEstablishConnectionResponse = new ECubeEstablishConnectionResponse {
				MessageLayer1 = MessageLayer1ENet.Ecube,
				MessageLayer2 = MessageLayer2ECube.Connection,
				MessageLayer3 = MessageLayer3ECubeConnect.Acknowledge,
				SessionKey = device.SessionKey,
				DeviceIdSender = device.DeviceIdSlave,
				SequenceNumber = sequenceNumber,
				AddressIpSender = new IpAddress(device.Port.IpAddress),
				AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
				DeviceId = device.DeviceIdSlave,

				State = state,
				Runlevel = runlevel
			};

			return ecubeEstablishConnectionResponse;
		}

		// -----------------------------------------------------------------------------
		internal static ECubeSetDaliSymbolValueEvent
			CreateSetDaliSymbolValueRequest(
				SimulatorSymplDevice device,
				byte lineNo,
				ECubeDaliReflection reflectionState,
				byte bitCount,
				byte[] data
			){
			// Uses the device's current SessionKey and SequenceNumber without changing them, so
			// the caller sets the key before this call and advances the number after it, as
			// SendDaliCommandFrameResponse does. DaliSlot takes the low 32 bits of the current
			// local clock ticks.
			var ecubeSetDaliSymbolValueRequest =
				new ECubeSetDaliSymbolValueEvent {
					MessageLayer1 = MessageLayer1ENet.Ecube,
					MessageLayer2 = MessageLayer2ECube.Dali,
					MessageLayer3 = MessageLayer3ECubeDali.SetSymbolValue,

					SessionKey = device.SessionKey,
					DeviceIdSender = device.DeviceIdSlave,
					SequenceNumber = device.SequenceNumber,
					State = lineNo,
					DaliSlot = (uint)DateTime.Now.Ticks & 0xffffffff,
					ReflectionState = reflectionState,
					DaliBitCount = bitCount
				};

			// Rounds the bit count up to whole bytes: 24 bits give 3, 16 give 2, 9 give 2, 8 give
			// 1, and 0 gives 0.
			int byteCount = (ecubeSetDaliSymbolValueRequest.DaliBitCount + 7) / 8;
			// The first 16 bytes stay zero, and the frame bytes follow at offset 16, the same
			// offset where OnDaliCommandReceived reads incoming frames.
			ecubeSetDaliSymbolValueRequest.Data = new byte[16 + byteCount];
			// data must hold at least byteCount bytes or BlockCopy throws. Extra bytes are
			// ignored, so a 3-byte buffer for an 8-bit frame copies only data[0].
			Buffer.BlockCopy(data, 0, ecubeSetDaliSymbolValueRequest.Data, 16, byteCount);

			return ecubeSetDaliSymbolValueRequest;
		}

		// -----------------------------------------------------------------------------
		internal static ECubeEstablishConnectionRequest
			CreateECubeEstablishConnectionRequest(
				SimulatorSymplDevice device,
				uint state, uint sequenceNumber
			) {
			// Same addressing as the acknowledge reply, but with layer 3 Establish and without
			// DeviceId or runlevel.
			var ecubeEstablishConnectionRequest = new ECubeEstablishConnectionRequest {
				MessageLayer1 = MessageLayer1ENet.Ecube,
				MessageLayer2 = MessageLayer2ECube.Connection,
				MessageLayer3 = MessageLayer3ECubeConnect.Establish,
				SessionKey = device.SessionKey,
				DeviceIdSender = device.DeviceIdSlave,
				SequenceNumber = sequenceNumber,
				AddressIpSender = new IpAddress(device.Port.IpAddress),
				AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
				State = state
			};

			return ecubeEstablishConnectionRequest;
		}

		// -----------------------------------------------------------------------------
		internal static ECubeFileTransferReadyToReceiveReply
			CreateECubeFileTransferReadyToReceiveReply(
				SimulatorSymplDevice device,
				uint state,
				uint blockLen,
				ENetTransferReply transferReply,
				uint replyTo
			) {
			// next sequence number to global is req.SeqNo + offset (+1)
			uint responseNo = ++device.ResponseSequenceNumber;

			// The counter is advanced before building, and the same new value feeds both the key
			// and SequenceNumber. With ResponseSequenceNumber at 41, the reply carries 42 and a
			// key computed from 42 and KeySlave. Each call advances the counter even if the reply
			// is never sent.
			var ecubeFileTransferReadyToReceiveReply = new ECubeFileTransferReadyToReceiveReply {
				MessageLayer1 = MessageLayer1ENet.Ecube,
				MessageLayer2 = MessageLayer2ECube.Filetransfer,
				MessageLayer3 = MessageLayer3ECubeFileTransfer.ReadyToRecv,
				SessionKey = AgiosElias.CalcResponseKey(responseNo, device.KeySlave),
				DeviceIdSender = device.DeviceIdSlave,
				SequenceNumber = device.ResponseSequenceNumber,
				ReplyTo = replyTo,
				BlockLen = blockLen,
				TransferReply = transferReply,
				State = state
			};

			return ecubeFileTransferReadyToReceiveReply;
		}

		// -----------------------------------------------------------------------------
		internal static ECubeFileTransferStartReadResponse
			CreateECubeFileTransferStartReadResponse(
				SimulatorSymplDevice device,
				uint state,
				ENetTransferReply transferReply,
				uint replyTo
			) {
			// next sequence number to global is req.SeqNo + offset (+1)
			uint responseNo = ++device.ResponseSequenceNumber;

			// Same counter step and key derivation as the ready-to-receive reply, with layer 3
			// StartRead and no block length.
			var eCubeFileTransferStartReadResponse = new ECubeFileTransferStartReadResponse {
				MessageLayer1 = MessageLayer1ENet.Ecube,
				MessageLayer2 = MessageLayer2ECube.Filetransfer,
				MessageLayer3 = MessageLayer3ECubeFileTransfer.StartRead,
				SessionKey = AgiosElias.CalcResponseKey(responseNo, device.KeySlave),
				DeviceIdSender = device.DeviceIdSlave,
				SequenceNumber = device.ResponseSequenceNumber,
				ReplyTo = replyTo,
				State = state,
				TransferReply = transferReply
			};

			return eCubeFileTransferStartReadResponse;
		}

		// -----------------------------------------------------------------------------
		internal static ECubeFileTransferWriteResponse
			CreateECubeFileTransferWriteResponse(
				SimulatorSymplDevice device,
				uint state,
				ENetTransferReply transferReply,
				uint replyTo,
				uint seqNo,
				uint sequenceNo
			) {
			// next sequence number is seqNo + offset (+1)
			uint responseNo = ++device.ResponseSequenceNumber;

			// Same counter step and key as the other file-transfer replies. seqNo is echoed as
			// TransferSequenceNo and sequenceNo as TransferId.
			var ecubeFileTransferWriteResponse = new ECubeFileTransferWriteResponse {
				MessageLayer1 = MessageLayer1ENet.Ecube,
				MessageLayer2 = MessageLayer2ECube.Filetransfer,
				MessageLayer3 = MessageLayer3ECubeFileTransfer.Write,
				SessionKey = AgiosElias.CalcResponseKey(responseNo, device.KeySlave),
				DeviceIdSender = device.DeviceIdSlave,
				SequenceNumber = device.ResponseSequenceNumber,
				ReplyTo = replyTo,
				TransferSequenceNo = seqNo,

				TransferReply = transferReply,
				State = state,
				TransferId = sequenceNo
			};

			return ecubeFileTransferWriteResponse;
		}
	}
}
