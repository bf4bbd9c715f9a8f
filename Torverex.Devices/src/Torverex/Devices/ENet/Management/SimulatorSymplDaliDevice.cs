/*
 * Specializes the simulated Sympl device for DALI. Incoming set-symbol-value requests are turned
 * into DALI command frames and raised through DaliCommandFrameReceived, and frames passed to
 * SendDaliCommandFrameResponse go back to the connected peer as set-symbol-value messages. In the
 * message data the frame bytes sit from offset 16 in reverse order, so both directions swap the
 * order: a 16-bit frame A, B is written as B at 16 and A at 17, and reading it back yields A, B
 * again. Each received request refreshes the connection timeout, and each sent frame advances
 * SequenceNumber, from which the next session key is computed.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.ENet.Protocol;
using BusReflectionState = Torverex.Devices.Contracts.Internal.Dali.Engine.BusReflectionState;
using ECubeSetDaliSymbolValueEvent = Torverex.Devices.ENet.Protocol.ECubeSetDaliSymbolValueEvent;
using SignalDirection = Torverex.Devices.Contracts.Internal.Dali.Engine.SignalDirection;

namespace Torverex.Devices.ENet.Management
{
	public class SimulatorSymplDaliDevice : SimulatorSymplDevice {

		private EventHandler<IDaliCommandFrame> _daliCommandFrameReceived;

		/// <summary>
		/// Add and remove swap the delegate with Interlocked.CompareExchange and retry when another
		/// thread changed it between the read and the swap, so concurrent subscriptions are not
		/// lost without a lock.
		/// </summary>
		public event EventHandler<IDaliCommandFrame> DaliCommandFrameReceived {
			add {
				EventHandler<IDaliCommandFrame> handler = _daliCommandFrameReceived;
				EventHandler<IDaliCommandFrame> previousHandler;
				EventHandler<IDaliCommandFrame> newHandler;
				do {
					previousHandler = handler;
					newHandler = (EventHandler<IDaliCommandFrame>)Delegate.Combine(previousHandler, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _daliCommandFrameReceived, newHandler, previousHandler);
				} while (handler != previousHandler);
			}
			remove {
				EventHandler<IDaliCommandFrame> handler = _daliCommandFrameReceived;
				EventHandler<IDaliCommandFrame> previousHandler;
				EventHandler<IDaliCommandFrame> newHandler;

				do {
					previousHandler = handler;
					newHandler = (EventHandler<IDaliCommandFrame>)Delegate.Remove(previousHandler, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _daliCommandFrameReceived, newHandler, previousHandler);
				} while (handler != previousHandler);
			}
		}
	
		// ---------------------------------------------------------------------
		private SimulatorSymplDaliDevice (string deviceName, 
			string networkDescription, 
			PhysicalAddress physicalAddress, IPAddress ipAddress, IPAddress ipSubNetMask,
			VersionNo softwareVersion, VersionNo hardwareVersion) : 
			base(deviceName, networkDescription, 
				physicalAddress, ipAddress, ipSubNetMask,
				softwareVersion, hardwareVersion, SymplHardwareType.Dali) 
		{}


		// ---------------------------------------------------------------------
		public static SimulatorSymplDaliDevice Create (string deviceName, 
			string networkDescription,
			PhysicalAddress physicalAddress, IPAddress ipAddress, IPAddress ipSubNetMask,
			VersionNo softwareVersion, VersionNo hardwareVersion,
			Guid hardwareUniqueId) {

			// Construction goes through Create since the constructor is private, and the base
			// constructor receives SymplHardwareType.Dali.
			return new SimulatorSymplDaliDevice(deviceName, networkDescription,
				physicalAddress, ipAddress, ipSubNetMask,
				softwareVersion, hardwareVersion);
		}
		
		public void SendDaliCommandFrameResponse(IDaliCommandFrame commandFrame) {
			// A null frame sends nothing.
			if (commandFrame == null) return;
			
			byte[] daliCommand = new byte[3];
			// Frames of 1 to 24 bits are sent. A frame of 0 bits or more than 24 bits falls to the
			// default case, and nothing is sent.
			int byteCount = (commandFrame.BitCount + 7) / 8;
			// The frame's bytes are written in reverse order and padded with zeros to three, so a
			// 16-bit frame {A, B} becomes {B, A, 0}.
			switch (byteCount) {
				case 1:
					daliCommand[0] = commandFrame.Data[0];
					daliCommand[1] = 0;
					daliCommand[2] = 0;
					break;
				case 2:
					daliCommand[0] = commandFrame.Data[1];
					daliCommand[1] = commandFrame.Data[0];
					daliCommand[2] = 0;
					break;
				case 3:
					daliCommand[0] = commandFrame.Data[2];
					daliCommand[1] = commandFrame.Data[1];
					daliCommand[2] = commandFrame.Data[0];
					break;
				default:
					return;
			}
			
			// create key based on amount of event recieved
			SessionKey = AgiosElias.CalcResponseKey(SequenceNumber, KeySlave);

			// The creator copies only the used bytes to offset 16 and reads SessionKey and
			// SequenceNumber from this device, which is why the key is set just before this call.
			ECubeSetDaliSymbolValueEvent message =
				SimulatorENet2MessageCreator.CreateSetDaliSymbolValueRequest(this,
					commandFrame.LineNo, ConvertToDaliSendFrameState(commandFrame.ReflectionState),
					commandFrame.BitCount, new byte[] {daliCommand[0], daliCommand[1], daliCommand[2]});

			// Goes to the address and port recorded for the connected peer.
			SendMessage(message, new IPEndPoint(ConnectedToIpAddress, ConnectedToPort));

			// Advanced only after sending, so the key and the message carry the same number and
			// the next frame uses the next one.
			SequenceNumber++;
		}

		// ---------------------------------------------------------------------
		protected override void OnENet2MsgReceived(IENet2Message msg, IPAddress senderIp) {
			// Only set-symbol-value requests are decoded here; every message, including those, is
			// then passed on to the base hook.
			var daliCommandRequest = msg as ECubeSetDaliSymbolValueRequest;
			
			if(daliCommandRequest != null) {
				OnDaliCommandReceived(daliCommandRequest);
				
				// A request with a positive ReflectionCount raises the frame event a second time
				// with the same decoded frame.
				if (daliCommandRequest.ReflectionCount > 0) {
					OnDaliCommandReceived(daliCommandRequest);
				}
				
				// Traffic from the peer pushes the connection deadline forward.
				RefreshConnectionExpirationTime();
			}
			
			base.OnENet2MsgReceived(msg, senderIp);
		}
	
		// ---------------------------------------------------------------------
		private static ECubeDaliReflection ConvertToDaliSendFrameState (BusReflectionState state) {
			// None and any unlisted state map to Ack, and CollisionAckNack maps to plain
			// Collision.
			return state switch {
				BusReflectionState.None => ECubeDaliReflection.Ack,
				BusReflectionState.OneBit => ECubeDaliReflection.OneBit,
				BusReflectionState.Nack => ECubeDaliReflection.Nack,
				BusReflectionState.AckNack => ECubeDaliReflection.AckNack,
				BusReflectionState.CollisionAckNack => ECubeDaliReflection.Collision,
				BusReflectionState.CollisionNack => ECubeDaliReflection.CollisionNack,
				BusReflectionState.CollisionAck => ECubeDaliReflection.CollisionAck,
				BusReflectionState.CollisionAckNackShort => ECubeDaliReflection.CollisionAckNackShort,
				_ => ECubeDaliReflection.Ack
			};
		}
	
		// ---------------------------------------------------------------------
		private void OnDaliCommandReceived(ECubeSetDaliSymbolValueRequest eCubeSetDaliSymbolValueRequest) {
			if (eCubeSetDaliSymbolValueRequest.Data.Length < 19) {
				// 19 = max. size of daliCommand & 3 -> data = 0
				return;
			}

			// we have to revert the DaliCommand to get it in the correct order for constructing our DaliCommand
			var daliCommand = new byte[3];

			// Over 16 bits, the three bytes at 16 to 18 are read reversed, so {0x12, 0x34, 0x56}
			// gives {0x56, 0x34, 0x12}. At 16 bits or fewer only offsets 16 and 17 are read, and
			// the third byte stays 0.
			if (eCubeSetDaliSymbolValueRequest.DaliBitCount > 16) {
				daliCommand[0] = eCubeSetDaliSymbolValueRequest.Data[18];
				daliCommand[1] = eCubeSetDaliSymbolValueRequest.Data[17];
				daliCommand[2] = eCubeSetDaliSymbolValueRequest.Data[16];
			} else {
				daliCommand[0] = eCubeSetDaliSymbolValueRequest.Data[17];
				daliCommand[1] = eCubeSetDaliSymbolValueRequest.Data[16];
				daliCommand[2] = 0;
			}

			// create command frame and notify the subscribers
			DaliCommandFrame commandFrame =
				DaliCommandFrame.CreateCommandFrame(
					daliCommand[0],
					daliCommand[1],
					daliCommand[2],
					eCubeSetDaliSymbolValueRequest.DaliBitCount,
					eCubeSetDaliSymbolValueRequest.ReflectionCount > 0,
					eCubeSetDaliSymbolValueRequest.DaliSlot,
					eCubeSetDaliSymbolValueRequest.State,
					SignalDirection.SendByMaster);

			// The null-conditional reads the field once, so a handler removed concurrently cannot
			// leave a null call. The frame's direction is always SendByMaster.
			_daliCommandFrameReceived?.Invoke(this, commandFrame);
		}
	}
}
