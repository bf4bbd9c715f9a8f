using System;
using Torverex.Dali;

namespace A
{
	/// <summary>
	/// Changes group membership.
	/// </summary>
	internal sealed class GAA : PN
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GAA"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commandIndex">Index of the command.</param>
		/// <param name="busNo">The dali bus address.</param>
		/// <param name="associatedGroups">Bit array for currently associated groups. One bit per group [0, 15].</param>
		/// <param name="newGroups">Bit array for the new set of groups. One bit per group [0, 15].</param>
		internal GAA(HZ device, int commandIndex, byte busNo, ushort associatedGroups, ushort newGroups) : 
			base(device, commandIndex)
		{
			// Null is rejected before any command is queued, so a half-built group change never
			// reaches the bus.
			if (device == null)
			{
				throw new ArgumentNullException(nameof(device));
			}

			// Walks all 16 group bits. Only groups whose bit differs between the two masks produce
			// a command, so equal masks queue nothing. Example: associated 0x0005 and new 0x0006
			// give a leave for group 0 and a join for group 1, while group 2 is untouched.
			for (int groupNo = 0; groupNo < 16; groupNo++)
			{
				// The mask is rebuilt for every bit. For groupNo 15 it is 0x8000, which still fits
				// the ushort cast.
				uint groupMask = (ushort)(((ushort)1) << groupNo);
				bool isAssociated = (associatedGroups & groupMask) != 0;
				bool isInNewSet = (newGroups & groupMask) != 0;

				GroupChange change = GroupChange.None;
				// A differing bit means the device is in exactly one of the two sets. If it is
				// currently associated it must leave, otherwise it must join.
				if (isAssociated != isInNewSet)
				{
					change = isAssociated ? GroupChange.Leave : GroupChange.Join;
				}

				switch (change)
				{
					case GroupChange.Leave:
						AddCommand(new VL(DaliAddressType.Single, busNo, (byte)groupNo));
						break;
					case GroupChange.Join:
						AddCommand(new SL(DaliAddressType.Single, busNo, (byte)groupNo));
						break;
				}
			}
		}

		private enum GroupChange
		{
			None = 0,
			Leave = 1,
			Join = 2,
		}
	}

	/// <summary>
	/// Query of device Fading Rates.
	/// </summary>
	internal sealed class UAA : PN
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UAA"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commandIndex">Index of the command.</param>
		/// <param name="busNo">The dali bus address.</param>
		internal UAA(HZ device, int commandIndex, byte busNo)
			: base(device, commandIndex)
		{
			if (device == null)
			{
				throw new ArgumentNullException(nameof(device));
			}

			// Queues a single query to the device. The response is split in OnUpdateReceiveValues,
			// which keeps only the upper nibble: a response of 0x3A yields 3.
			AddCommand(new PR(DaliAddressType.Single, busNo));
		}

		/// <summary>
		/// Updates the receive values.
		/// </summary>
		protected override void OnUpdateReceiveValues()
		{
			// Dali value is in the upper nibble. Shift and write to the target.
			Property.S((byte)((Command.Response & 0xF0) >> 4));
		}
	}

	/// <summary>
	/// Query of device Fading Times.
	/// </summary>
	internal sealed class TAA : PN
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TAA"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commandIndex">Index of the command.</param>
		/// <param name="busNo">The dali bus address.</param>
		internal TAA(HZ device, int commandIndex, byte busNo)
			: base(device, commandIndex)
		{
			if (device == null)
			{
				throw new ArgumentNullException(nameof(device));
			}

			// Queues the same query type as the fade rate class. Here only the lower nibble is
			// kept: a response of 0x3A yields 10.
			AddCommand(new PR(DaliAddressType.Single, busNo));
		}

		/// <summary>
		/// Updates the receive values.
		/// </summary>
		protected override void OnUpdateReceiveValues()
		{
			// Dali value is in the lower nibble.
			Property.S((byte)(Command.Response & 0xF));
		}
	}
	
	/// <summary>
	/// Deletes single scene/non-scene level for a specific address.
	/// </summary>
	internal sealed class QAA : PN
	{
		private readonly byte sceneNo;

		/// <summary>
		/// Initializes a new instance of the <see cref="QAA"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commandIndex">Index of the command.</param>
		/// <param name="busNo">The dali Bus Address.</param>
		internal QAA(HZ device, int commandIndex, byte busNo)
			: base(device, commandIndex)
		{
			if (device == null)
			{
				throw new ArgumentNullException(nameof(device));
			}

			// Determine the scene number.
			sceneNo = Byte.MaxValue;

			// SceneNo still returns byte.MaxValue at this point, so the lookup starts from 255. If
			// the lookup fails, nothing is queued and SceneNo stays 255.
			int tempSceneNo = SceneNo;
			if (VN.H(device.Id, ref tempSceneNo))
			{
				// Assigns the field before the commands are built, because the removal command
				// reads SceneNo rather than tempSceneNo.
				sceneNo = (byte) tempSceneNo;

				// Enable changes for the DaliAddress.
				AddCommand(new CP((byte)device.DaliAddress));

				// Remove scene.
				AddCommand(new JL(DaliAddressType.Single, busNo, SceneNo));
			}
		}

		/// <summary>
		/// Scene number of preset.
		/// </summary>
		public byte SceneNo
		{
			get
			{
				return sceneNo;
			}
		}
	}
	
	/// <summary>
	/// Deletes all scene/non-scene levels for a specific address.
	/// </summary>
	internal sealed class MAA : PN
	{
		private readonly byte sceneNo;

		/// <summary>
		/// Initializes a new instance of the <see cref="MAA"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commandIndex">Index of the command.</param>
		/// <param name="busNo">The dali Bus Address.</param>
		internal MAA(HZ device, int commandIndex, byte busNo)
			: base(device, commandIndex)
		{
			if (device == null)
			{
				throw new ArgumentNullException(nameof(device));
			}

			// Determine the scene number.
			sceneNo = byte.MaxValue;

			// Same pattern as the single scene removal. No command is queued when the lookup
			// fails, and SceneNo then reads 255.
			int tempSceneNo = SceneNo;
			if (VN.H(device.Id, ref tempSceneNo))
			{
				// The field must be set before JR is created, since JR takes SceneNo.
				sceneNo = (byte) tempSceneNo;

				// Remove scene.
				AddCommand(new JR(DaliAddressType.Single, busNo, SceneNo));
			}
		}

		/// <summary>
		/// Scene number of the preset.
		/// </summary>
		public byte SceneNo
		{
			get
			{
				return sceneNo;
			}
		}
	}

/// <summary>
	/// Removes a device from all groups.
	/// </summary>
	internal sealed class DAA : PN
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DAA"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commandIndex">Index of the command.</param>
		/// <param name="busNo">The dali bus address.</param>
		/// <param name="value">The value.</param>
		internal DAA(HZ device, int commandIndex, byte busNo, PZ.QZ value) 
			: base(device, commandIndex)
		{
			if (device == null)
			{
				throw new ArgumentNullException(nameof(device));
			}

			// The three commands are queued in this order: the value is set first, then the value
			// 8, then the addressed command.
			AddCommand(new CP((byte)value));

			AddCommand(new DP(8));

			AddCommand(new DO(DaliAddressType.Single, busNo));
		}

	}

	/// <summary>
	/// Resets eco settings.
	/// </summary>
	internal sealed class WAA : PN
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WAA"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commandIndex">Index of the command.</param>
		/// <param name="addressTypeCurve">The dali address type curve.</param>
		/// <param name="daliAddressCurve">The dali address curve.</param>
		/// <param name="addressTypeSwitch">The dali address type switch.</param>
		/// <param name="daliAddressSwitch">The dali address switch.</param>
		internal WAA(HZ device, int commandIndex,
			DaliAddressType addressTypeCurve, byte daliAddressCurve, 
			DaliAddressType addressTypeSwitch, byte daliAddressSwitch)
			: base(device, commandIndex)
		{
			// Nothing is queued when the switch address cannot be put in canonical form, which
			// leaves the command sequence empty.
			byte daliAddressSwitchCanonical;
			// Convert switch address to canonical form.
			if (PZ.H(addressTypeSwitch, daliAddressSwitch, true,
						DaliProtocolType.SyrovioInput, out daliAddressSwitchCanonical))
			{
				// The canonical switch address is queued ahead of the curve-addressed command.
				AddCommand(new QS(daliAddressSwitchCanonical));
				AddCommand(new DV(addressTypeCurve, daliAddressCurve));
			}
		}
	}

	/// <summary>
	/// Switches DALI light buttons on or off, if there is an input device available at the DALI Address.
	/// </summary>
	internal sealed class ZAA : PN
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ZAA"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commandIndex">Index of the command.</param>
		/// <param name="addressType">Type of daliAddressCurve.</param>
		/// <param name="daliAddress">The dali address.</param>
		/// <param name="instance">The instance.</param>
		/// <param name="instanceMode">The instance mode.</param>
		/// <param name="instanceType">Type of ECO device.</param>
		internal ZAA(HZ device, int commandIndex,
			DaliAddressType addressType, byte daliAddress, byte instance,
			byte instanceMode, byte instanceType)
			: base(device, commandIndex)
		{
			// Instances above 127 are ignored. The object is then built with no commands.
			if (instance > 127)
			{
				return;
			}

			// Mode and type are queued before the addressed instance command, in that order.
			AddCommand(new NS(instanceMode));
			AddCommand(new QS(instanceType));
			AddCommand(new XN(addressType, daliAddress, instance));
		}
	}

	/// <summary>
	/// Switches DALI light buttons on or off, if there is an input device available at the DALI Address.
	/// </summary>
	internal sealed class LAA : PN
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LAA"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commandIndex">Index of the command.</param>
		/// <param name="addressType">Type of daliAddressCurve.</param>
		/// <param name="daliAddress">The dali address.</param>
		internal LAA(HZ device, int commandIndex, DaliAddressType addressType, byte daliAddress)
			: base(device, commandIndex)
		{
			AddCommand(new VV(addressType, daliAddress));
		}
	}

	/// <summary>
	/// Switches DALI light buttons on or off, if there is an input device available at the DALI Address.
	/// </summary>
	internal sealed class RAA : PN
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RAA"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commandIndex">Index of the command.</param>
		/// <param name="addressType">Type of daliAddressCurve.</param>
		/// <param name="daliAddress">The dali address.</param>
		internal RAA(HZ device, int commandIndex, DaliAddressType addressType, byte daliAddress)
			: base(device, commandIndex)
		{
			AddCommand(new OV(addressType, daliAddress));
		}
	}

	/// <summary>
	/// Requests DALI input device data.
	/// </summary>
	internal sealed class PAA : PN
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PAA"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commandIndex">Index of the command.</param>
		/// <param name="addressType">Type of daliAddressCurve.</param>
		/// <param name="daliAddress">The dali address.</param>
		internal PAA(HZ device, int commandIndex, DaliAddressType addressType, byte daliAddress)
			: base(device, commandIndex)
		{
			AddCommand(new NV(addressType, daliAddress));
		}
	}

	/// <summary>
	/// Gets the DALI Sunroofsensor data.
	/// </summary>
	internal sealed class JAA : PN
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="JAA"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commandIndex">Index of the command.</param>
		/// <param name="daliAddress">The dali address.</param>
		internal JAA(HZ device, int commandIndex, byte daliAddress)
			: base(device, commandIndex)
		{
			// Three queries are sent to the same single address, in a fixed order.
			AddCommand(new GS(DaliAddressType.Single, daliAddress));
			AddCommand(new YS(DaliAddressType.Single, daliAddress));
			AddCommand(new FS(DaliAddressType.Single, daliAddress));
		}
	}

	/// <summary>
	/// Factory Reset DALI system.
	/// </summary>
	internal sealed class OAA : PN
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OAA"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commandIndex">Index of the command.</param>
		internal OAA(HZ device, int commandIndex)
			: base(device, commandIndex)
		{
			// Each of the three commands is broadcast; 255 is passed with the Broadcast address
			// type.
			AddCommand(new QV(DaliAddressType.Broadcast, 255));
			AddCommand(new LN(DaliAddressType.Broadcast, 255, 0));
			AddCommand(new TV(DaliAddressType.Broadcast, 255));
		}
	}

	/// <summary>
	/// Factory Reset DALI system.
	/// </summary>
	internal sealed class VAA : PN
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="VAA"/> class.
		/// </summary>
		/// <param name="device">The device.</param>
		/// <param name="commandIndex">Index of the command.</param>
		internal VAA(HZ device, int commandIndex)
			: base(device, commandIndex)
		{
			// Follows the same three-step broadcast pattern as the class above, using different
			// command types.
			AddCommand(new MV(DaliAddressType.Broadcast, 255));
			AddCommand(new ZN(DaliAddressType.Broadcast, 255, 0));
			AddCommand(new UV(DaliAddressType.Broadcast, 255));
		}
	}

	#region Commands related to devices without addresses: Blinkadapter

	/// <summary>
	/// Pings Blinkadapter.
	/// </summary>
	internal sealed class SAA : PN
	{
		internal SAA(HZ device, int commandIndex)
			: base(device, commandIndex)
		{
			AddCommand(new TS());
		}
	}

	/// <summary>
	/// Sets brightness.
	/// </summary>
	internal sealed class NAA : PN
	{
		internal NAA(HZ device, int commandIndex, DaliAddressType addressType, byte daliAddress)
			: base(device, commandIndex)
		{
			AddCommand(new MS(addressType, daliAddress));
		}
	}

	/// <summary>
	/// Requests data.
	/// </summary>
	internal sealed class HEA : PN
	{
		internal HEA(HZ device, int commandIndex)
			: base(device, commandIndex)
		{
			AddCommand(new DS());
		}
	}

	/// <summary>
	/// Setting of states.
	/// </summary>
	internal sealed class AEA : PN
	{
		internal AEA(HZ device, int commandIndex, uint newStates, uint currentStates)
			: base(device, commandIndex)
		{
			// Compares each byte of the 24-bit state word separately, low byte first. A command is
			// sent only for the bytes that changed, and bits above 23 are ignored. Example: new
			// 0x010203 against current 0x010200 queues only PS(0x03).
			byte newStatesByte = (byte)((newStates) & 0xFF);
			byte currentStatesByte = (byte)((currentStates) & 0xFF);
			if (newStatesByte != currentStatesByte)
			{
				AddCommand(new PS(newStatesByte));
			}

			newStatesByte = (byte)((newStates >> 8) & 0xFF);
			currentStatesByte = (byte)((currentStates >> 8) & 0xFF);
			if (newStatesByte != currentStatesByte)
			{
				AddCommand(new RS(newStatesByte));
			}

			newStatesByte = (byte)((newStates >> 16) & 0xFF);
			currentStatesByte = (byte)((currentStates >> 16) & 0xFF);
			if (newStatesByte != currentStatesByte)
			{
				AddCommand(new LS(newStatesByte));
			}

			// Make sure that the set mode is still on 
			if (CommandCount == 0)
			{
				newStatesByte = (byte)((newStates >> 16) & 0xFF);
				AddCommand(new LS(newStatesByte));
			}
		}

		internal AEA(HZ device, int commandIndex, uint states)
			: base(device, commandIndex)
		{
			// Unconditional variant: all three bytes are always sent, low byte first.
			byte newStatesByte = (byte)((states) & 0xFF);
			AddCommand(new PS(newStatesByte));
			newStatesByte = (byte)((states >> 8) & 0xFF);
			AddCommand(new RS(newStatesByte));
			newStatesByte = (byte)((states >> 16) & 0xFF);
			AddCommand(new LS(newStatesByte));
		}
	}

	/// <summary>
	/// Rescans bus.
	/// </summary>
	internal sealed class EEA : PN
	{
		internal EEA(HZ device, int commandIndex)
			: base(device, commandIndex)
		{
			AddCommand(new WS());
		}
	}

	/// <summary>
	/// Resets the state.
	/// </summary>
	internal sealed class BEA : PN
	{
		internal BEA(HZ device, int commandIndex, byte daliAddress)
			: base(device, commandIndex)
		{
			AddCommand(new JS(daliAddress));
		}
	}

	/// <summary>
	/// Activates keys.
	/// </summary>
	internal sealed class CEA : PN
	{
		internal CEA(HZ device, int commandIndex)
			: base(device, commandIndex)
		{
			AddCommand(new VS());
		}
	}

	/// <summary>
	/// Deletes all types of states.
	/// </summary>
	internal sealed class IEA : PN
	{
		internal IEA(HZ device, int commandIndex, byte daliAddress)
			: base(device, commandIndex)
		{
			AddCommand(new OS(daliAddress));
		}
	}

	/// <summary>
	/// Wipes address.
	/// </summary>
	internal sealed class XEA : PN
	{
		internal XEA(HZ device, int commandIndex)
			: base(device, commandIndex)
		{
			AddCommand(new ZS());
		}
	}

	/// <summary>
	/// Sets on state.
	/// </summary>
	internal sealed class KEA : PN
	{
		internal KEA(HZ device, int commandIndex, byte level, byte state, byte daliAddress)
			: base(device, commandIndex)
		{
			// The address and the state are queued before the level command.
			AddCommand(new QS(daliAddress));
			AddCommand(new NS(state));
			AddCommand(new US(DaliAddressType.Single, level));
		}
	}

	/// <summary>
	/// Sets on level.
	/// </summary>
	internal sealed class FEA : PN
	{
		internal FEA(HZ device, int commandIndex, byte level)
			: base(device, commandIndex)
		{
			AddCommand(new US(DaliAddressType.Single, level));
		}
	}

	/// <summary>
	/// Starts autodetection.
	/// </summary>
	internal sealed class YEA : PN
	{
		internal YEA(HZ device, int commandIndex, DaliAddressType addressType, byte daliAddress)
			: base(device, commandIndex)
		{
			AddCommand(new YV(addressType, daliAddress));
		}
	}

	/// <summary>
	/// Downloads hardware properties.
	/// </summary>
	internal sealed class GEA : PN
	{
		internal GEA(HZ device, int commandIndex, DaliAddressType addressType, byte daliAddress)
			: base(device, commandIndex)
		{
			AddCommand(new KV(addressType, daliAddress));
		}
	}
	#endregion
}
