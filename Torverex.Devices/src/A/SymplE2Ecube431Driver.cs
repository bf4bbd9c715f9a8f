/*
 * Adapts ENet2 live interfaces into functional interfaces for analog inputs, legacy digital inputs
 * and DALI lines. Each concrete class hooks live-interface events in its constructor and unhooks
 * them in Dispose. The Sympl classes also hook runlevel and license events. Incoming messages are
 * turned into event arguments that are handed to base-class methods. The analog class caches one
 * value per input and derives a packed digital slot from per-input hysteresis thresholds. The DALI
 * class converts frames in both directions and tracks receive sequence numbers. Sends go through
 * the accessor: J(out device, false) must return EWA.E before the message is sent, and the
 * parameterless J() call follows.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Contracts.Internal.EventArgs;
namespace A
{
	using Torverex.Base;
	using Torverex.Base.Protection;
	using Torverex.Base.Utils;
	using Torverex.Contracts.Internal.Common;
	using Torverex.Dali.Engine;
	using Torverex.Devices.Configuration;
	using Torverex.Devices.DeviceManagement;
	using Torverex.Devices.ENet.Management;
	using Torverex.Devices.ENet.Protocol;
	using Torverex.Devices.Interfaces;
	using Torverex.Devices.Interfaces.AnalogIo;
	using Torverex.Devices.Interfaces.Dali;
	using Torverex.Devices.Interfaces.DigitalInput;
	using Torverex.Devices.Interfaces.Protocols.ENet.Management;
	using log4net;
	using System;
	using System.Collections.ObjectModel;

	/// <summary>
	/// Keeps one cached value, one threshold pair, one digital state and one changed flag per
	/// input. All four arrays are sized by InputCount and updated in place by the message handler
	/// and by H.
	/// </summary>
	internal sealed class SymplAnalogInputInterface : AnalogInputFunctionalInterface
	{
		private readonly HWA deviceAccessor;
		private readonly System.Timers.Timer refreshTimer;
		/// <summary>
		/// GetCurrentAnalogValues hands out this same array, so holders of it see later updates.
		/// </summary>
		private readonly int[] analogValues;
		/// <summary>
		/// Covers the current message only and is cleared at the start of each analog message.
		/// </summary>
		private readonly bool[] changedInputs;
		/// <summary>
		/// Item1 is the low threshold and Item2 the high one; both are read from the bus interface
		/// attributes.
		/// </summary>
		private readonly Tuple<int, int>[] thresholds;
		private readonly bool[] digitalStates;
		/// <summary>
		/// Holds the last packed value for slot 1. Both threshold evaluation and incoming digital
		/// messages write it, so a value from either source suppresses a repeat of the same value
		/// from the other.
		/// </summary>
		private int digitalSlotValue;
		private readonly IProtectionService protectionService = IoC.Get<IProtectionService>();

		public SymplAnalogInputInterface(ISystemDevice systemDevice, LiveENet2InterfaceSympl liveInterface) : base(systemDevice, liveInterface)
		{
			if (liveInterface == null)
			{
				throw new ArgumentNullException(KAE.H(55735));
			}
			else
			{
				this.deviceAccessor = new HWA(liveInterface);
				this.analogValues = new int[ this.InputCount ];
				this.changedInputs = new bool[ this.InputCount ];
				this.thresholds = new Tuple<int, int>[ this.InputCount ];
				this.digitalStates = new bool[ this.InputCount ];
				ReadOnlyCollection<BusInterface> busInterfaces = systemDevice.GetInterfaces(Torverex.Devices.Interfaces.AnalogIo.Topology.AnalogInputBusInterface.Type);
				// Inputs are matched to bus interfaces by position, so the two counts must agree
				// exactly.
				if (busInterfaces.Count != this.InputCount)
				{
					throw new InvalidOperationException(KAE.H(57121));
				}
				else
				{
					for (int i = 0; i < this.InputCount; i++)
					{
						this.thresholds[ i ] = new Tuple<int, int>(busInterfaces[ i ].GetAttributeValueOrDefault<int>(Torverex.Devices.Interfaces.AnalogIo.Topology.AnalogInputBusInterface.AttributeThresholdLow), busInterfaces[ i ].GetAttributeValueOrDefault<int>(Torverex.Devices.Interfaces.AnalogIo.Topology.AnalogInputBusInterface.AttributeThresholdHigh));
					}
					liveInterface.MessageReceived += new EventHandler<ENet2MessageReceivedEventArgs>(this.OnMessageReceived);
					liveInterface.IsConnectedChanged += new EventHandler<ValueChangedEventArgs<bool>>(this.OnIsConnectedChanged);
					this.deviceAccessor.add_J(new EventHandler<ValueChangedEventArgs<ECubeRunlevel>>(this.OnRunlevelChanged));
					// A new System.Timers.Timer stays stopped until Enabled is set, and only
					// OnIsConnectedChanged sets it. Once enabled, it calls RefreshInputs every 500
					// ms on a thread-pool thread.
					this.refreshTimer = new System.Timers.Timer(500d);
					this.refreshTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnRefreshTimerElapsed);
					this.protectionService.CurrentLicenseLevelChanged += new EventHandler<ValueChangedEventArgs<LicenseLevel>>(this.OnLicenseLevelChanged);
					return;
				}
			}
		}

		public override void Dispose()
		{
			// Disposing the timer stops further refresh ticks before the event handlers are
			// removed.
			this.refreshTimer.Dispose();
			this.deviceAccessor.remove_J(new EventHandler<ValueChangedEventArgs<ECubeRunlevel>>(this.OnRunlevelChanged));
			this.protectionService.CurrentLicenseLevelChanged -= new EventHandler<ValueChangedEventArgs<LicenseLevel>>(this.OnLicenseLevelChanged);
			LiveENet2InterfaceSympl liveInterface = this.LiveInterface as LiveENet2InterfaceSympl;
			if (liveInterface != null)
			{
				liveInterface.MessageReceived -= new EventHandler<ENet2MessageReceivedEventArgs>(this.OnMessageReceived);
				liveInterface.IsConnectedChanged -= new EventHandler<ValueChangedEventArgs<bool>>(this.OnIsConnectedChanged);
			}
			((AWA)this.deviceAccessor).J();
		}

		public override void RefreshInputs()
		{
			RemoteENet2DeviceSympl remoteENet2DeviceSympl;
			// Sends only when the accessor reports EWA.E. Any other result skips both the send and
			// the trailing J() call.
			if (this.deviceAccessor.J(out remoteENet2DeviceSympl, false) == EWA.E)
			{
				remoteENet2DeviceSympl.H(ENet2MessageCreator.bxn(0u), null);
				this.deviceAccessor.J();
			}
		}

		public override int[] GetCurrentAnalogValues()
		{
			// Returns the internal array itself, not a copy.
			return this.analogValues;
		}

		public override void H(int index, BusInterface busInterface)
		{
			base.H(index, busInterface);
			// Indexes at or beyond InputCount still reach the base call but leave the thresholds
			// untouched.
			if (index < this.InputCount)
			{
				this.thresholds[ index ] = new Tuple<int, int>(busInterface.GetAttributeValueOrDefault<int>(Torverex.Devices.Interfaces.AnalogIo.Topology.AnalogInputBusInterface.AttributeThresholdLow), busInterface.GetAttributeValueOrDefault<int>(Torverex.Devices.Interfaces.AnalogIo.Topology.AnalogInputBusInterface.AttributeThresholdHigh));
			}
			// Re-evaluates against the current values, so a changed threshold can flip a state
			// without waiting for new data.
			this.UpdateDigitalStates();
		}

		/// <summary>
		/// Applies hysteresis per input: a state turns off at or below the low threshold, turns on
		/// at or above the high one, and keeps its value in between. With low 100 and high 200, a
		/// reading of 250 sets the state, 150 keeps it set and 100 clears it. Set states become
		/// bits of slotValue, input i at bit i, so inputs 0 and 2 set give 5.
		/// </summary>
		private void UpdateDigitalStates()
		{
			bool stateChanged = false;
			int slotValue = 0;
			for (int i = 0; i < this.InputCount; i++)
			{
				if (this.analogValues[ i ] <= this.thresholds[ i ].Item1 && this.digitalStates[ i ])
				{
					this.digitalStates[ i ] = false;
					stateChanged = true;
				}
				else if (this.analogValues[ i ] >= this.thresholds[ i ].Item2 && !this.digitalStates[ i ])
				{
					this.digitalStates[ i ] = true;
					stateChanged = true;
				}
				if (this.digitalStates[ i ])
				{
					slotValue |= (1 << i);
				}
			}
			// Raises an event only when some state actually flipped and the packed value differs
			// from the stored one. The value is reported as slot 1.
			if (stateChanged && this.digitalSlotValue != slotValue)
			{
				this.J(new DigitalSlotValueChangedEventArgs(1, slotValue));
				this.digitalSlotValue = slotValue;
			}
		}

		private void OnIsConnectedChanged(object sender, ValueChangedEventArgs<bool> args)
		{
			// The timer follows whichever event arrived last. Connection, license and runlevel are
			// not combined here, unlike in the DALI class.
			this.refreshTimer.Enabled = args.NewValue;
			if (args.NewValue)
			{
				// Refreshes at once instead of waiting up to 500 ms for the first tick.
				this.RefreshInputs();
			}
		}

		private void OnLicenseLevelChanged(object sender, ValueChangedEventArgs<LicenseLevel> args)
		{
			// Treats ORANGE or above as true and reuses the connection handler, so the license
			// alone can start or stop polling.
			this.OnIsConnectedChanged(sender, new ValueChangedEventArgs<bool>(args.OldValue >= LicenseLevel.ORANGE, args.NewValue >= LicenseLevel.ORANGE));
		}

		private void OnRunlevelChanged(object sender, ValueChangedEventArgs<ECubeRunlevel> args)
		{
			// Only the Application runlevel counts as true.
			this.OnIsConnectedChanged(sender, new ValueChangedEventArgs<bool>(args.OldValue == ECubeRunlevel.Application, args.NewValue == ECubeRunlevel.Application));
		}

		private void OnRefreshTimerElapsed(object sender, System.Timers.ElapsedEventArgs args)
		{
			this.RefreshInputs();
		}

		private void OnMessageReceived(object sender, ENet2MessageReceivedEventArgs args)
		{
			ORA analogEventsMessage;
			HPA analogValuesMessage;
			if ((analogValuesMessage = (args.Message as HPA)) != null)
			{
				bool valueChanged = false;
				for (int i = 0; i < this.changedInputs.Length; i++)
				{
					this.changedInputs[ i ] = false;
				}
				for (int i = 0; i < analogValuesMessage.H; i++)
				{
					EPA analogValue = analogValuesMessage.asy[ i ];
					if (analogValue.E < this.analogValues.Length && this.analogValues[ analogValue.E ] != (int)analogValue.I)
					{
						this.analogValues[ analogValue.E ] = (int)analogValue.I;
						this.changedInputs[ analogValue.E ] = true;
						valueChanged = true;
					}
				}
				if (valueChanged)
				{
					this.P(new AnalogValuesChangedEventArgs(this.analogValues, this.changedInputs));
					this.UpdateDigitalStates();
					return;
				}
			}
			else if ((analogEventsMessage = (args.Message as ORA)) != null)
			{
				// In this branch, entries are stored and flagged even when their value is
				// unchanged.
				for (int i = 0; i < this.changedInputs.Length; i++)
				{
					this.changedInputs[ i ] = false;
				}
				for (int i = 0; i < analogEventsMessage.H; i++)
				{
					VRA analogEvent = analogEventsMessage.asw[ i ];
					if (analogEvent.asx.E < this.analogValues.Length)
					{
						this.analogValues[ analogEvent.asx.E ] = (int)analogEvent.asx.I;
						this.changedInputs[ analogEvent.asx.E ] = true;
					}
					// P is called once per entry, and the flags are cleared only before the loop.
					// With two entries, the second call therefore carries both flags.
					this.P(new AnalogValuesChangedEventArgs(this.analogValues, this.changedInputs));
				}
				return;
			}
			VPA digitalMessage;
			if ((digitalMessage = (args.Message as VPA)) != null)
			{
				for (int i = 0; i < digitalMessage.H; i++)
				{
					SPA slot = digitalMessage.atq[ i ];
					// Slot 1 is deduplicated against the stored value. Other slots are always
					// forwarded and leave digitalSlotValue unchanged.
					if (slot.E != 1u || this.digitalSlotValue != slot.I)
					{
						this.J(new DigitalSlotValueChangedEventArgs((int)slot.E, (int)slot.I));
						if (slot.E == 1u)
						{
							this.digitalSlotValue = (int)slot.I;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds an abstract Dispose to the analog base chain; the constructor only forwards its
	/// arguments.
	/// </summary>
	internal abstract class AnalogInputFunctionalInterface : MMA, BWA, IFunctionalInterface, IDisposable
	{
		public abstract void Dispose();
		protected AnalogInputFunctionalInterface(ISystemDevice systemDevice, LiveDevice liveDevice) : base(systemDevice, liveDevice)
		{
		}
	}

	/// <summary>
	/// Forwards digital input messages from a legacy ENet2 interface. Unlike the Sympl classes, it
	/// has no timer and no runlevel or license checks.
	/// </summary>
	internal sealed class LegacyDigitalInputInterface : DigitalInputFunctionalInterface
	{
		private readonly NDA deviceAccessor;

		public LegacyDigitalInputInterface(ISystemDevice systemDevice, LiveENet2InterfaceLegacy liveInterface) : base(systemDevice, liveInterface)
		{
			if (liveInterface == null)
			{
				throw new ArgumentNullException(KAE.H(55735));
			}
			this.deviceAccessor = new NDA(liveInterface);
			liveInterface.ENet2MessageReceived += new EventHandler<ENet2MessageReceivedEventArgs>(this.OnMessageReceived);
		}

		public override void Dispose()
		{
			LiveENet2InterfaceLegacy liveENet2InterfaceLegacy = this.LiveInterface as LiveENet2InterfaceLegacy;
			if (liveENet2InterfaceLegacy != null)
			{
				liveENet2InterfaceLegacy.ENet2MessageReceived -= new EventHandler<ENet2MessageReceivedEventArgs>(this.OnMessageReceived);
			}
			((AWA)this.deviceAccessor).J();
		}
		private void OnMessageReceived(object sender, ENet2MessageReceivedEventArgs args)
		{
			FVA inputMessage = args.Message as FVA;
			// Passes on only FVA messages whose axk equals 129. H becomes the ushort argument and
			// axl the int argument.
			if (inputMessage != null && inputMessage.axk == 129)
			{
				this.D(new DigitalInputChangedEventArgs((ushort)inputMessage.H, (int)inputMessage.axl));
			}
		}
	}

	internal abstract class DigitalInputFunctionalInterface : GMA, BWA, IFunctionalInterface, IDisposable
	{
		public abstract void Dispose();
		protected DigitalInputFunctionalInterface(ISystemDevice systemDevice, LiveDevice liveDevice) : base(systemDevice, liveDevice)
		{
		}
	}

	/// <summary>
	/// Sending stops outside the Application runlevel, and receiving additionally needs a license
	/// of ORANGE or higher. Receive-side state resets whenever the runlevel leaves Application.
	/// </summary>
	internal sealed class SymplDaliInterface : DaliFunctionalInterface
	{
		private readonly HWA deviceAccessor;
		private readonly IProtectionService protectionService = IoC.Get<IProtectionService>();
		/// <summary>
		/// Zero means there is no baseline, so the next frame is accepted without a gap check.
		/// </summary>
		private uint lastSequenceNumber;
		private long lostFrameCount;
		/// <summary>
		/// Microsecond time before which further lost-frame errors are not logged. It starts at 0,
		/// so the first gap logs at once.
		/// </summary>
		private long nextLostFrameLogTime;
		private LicenseLevel licenseLevel;
		private ECubeRunlevel runlevel;
		private volatile bool isConnected;
		/// <summary>
		/// Starts as EWA.E, so a first failing access counts as a change and can log.
		/// </summary>
		private EWA lastAccessResult = EWA.E;

		public SymplDaliInterface(ISystemDevice systemDevice, Torverex.Devices.Interfaces.Protocols.ENet.Management.LiveENet2InterfaceSympl liveInterface) : base(systemDevice, liveInterface)
		{
			if (liveInterface == null)
			{
				throw new ArgumentNullException(KAE.H(55735));
			}
			// The runlevel starts as Application, so sends are allowed before the first runlevel
			// event arrives.
			this.runlevel = ECubeRunlevel.Application;
			this.lastSequenceNumber = 0u;
			this.deviceAccessor = new HWA(liveInterface);
			liveInterface.MessageReceived += new EventHandler<ENet2MessageReceivedEventArgs>(this.OnMessageReceived);
			liveInterface.IsConnectedChanged += new EventHandler<ValueChangedEventArgs<bool>>(this.OnIsConnectedChanged);
			this.deviceAccessor.add_J(new EventHandler<ValueChangedEventArgs<ECubeRunlevel>>(this.OnRunlevelChanged));
			// Connection and license are read once here; after that, only their change events
			// update them.
			this.isConnected = liveInterface.IsConnected;
			this.licenseLevel = this.protectionService.LicenseLevel;
			this.protectionService.CurrentLicenseLevelChanged += new EventHandler<ValueChangedEventArgs<LicenseLevel>>(this.OnLicenseLevelChanged);
		}

		public override void Dispose()
		{
			this.deviceAccessor.remove_J(new EventHandler<ValueChangedEventArgs<ECubeRunlevel>>(this.OnRunlevelChanged));
			this.protectionService.CurrentLicenseLevelChanged -= new EventHandler<ValueChangedEventArgs<LicenseLevel>>(this.OnLicenseLevelChanged);
			((AWA)this.deviceAccessor).J();
			Torverex.Devices.Interfaces.Protocols.ENet.Management.LiveENet2InterfaceSympl liveENet2InterfaceSympl = this.LiveInterface as Torverex.Devices.Interfaces.Protocols.ENet.Management.LiveENet2InterfaceSympl;
			if (liveENet2InterfaceSympl != null)
			{
				liveENet2InterfaceSympl.MessageReceived -= new EventHandler<ENet2MessageReceivedEventArgs>(this.OnMessageReceived);
				liveENet2InterfaceSympl.IsConnectedChanged -= new EventHandler<ValueChangedEventArgs<bool>>(this.OnIsConnectedChanged);
			}
		}

		public override void SendDaliCommandFrame(IDaliCommandFrame commandFrame)
		{
			if (this.runlevel != ECubeRunlevel.Application)
			{
				return;
			}
			else
			{
				RemoteENet2DeviceSympl remoteENet2DeviceSympl;
				EWA accessResult = this.deviceAccessor.J(out remoteENet2DeviceSympl, false);
				if (accessResult == EWA.E)
				{
					// Rounds bits up to whole bytes: 16 bits give 2 bytes and 17 bits give 3.
					int byteCount = (commandFrame.BitCount + 7) / 8;
					// A zero bit count sends nothing, but the J() call below still runs.
					if (byteCount > 0)
					{
						if (commandFrame.Data.Length < byteCount)
						{
							byteCount = commandFrame.Data.Length;
						}
						byte[] frameBytes = new byte[3];
						int targetIndex = 0;
						int sourceIndex = byteCount - 1;
						// Copies at most three bytes, walking backwards from the last data byte.
						// For example, Data {0x12, 0x34} with 16 bits yields {0x34, 0x12, 0}.
						while (sourceIndex >= 0 && targetIndex < 3)
						{
							frameBytes[ targetIndex ] = commandFrame.Data[ sourceIndex ];
							targetIndex++;
							sourceIndex--;
						}
						PPA frameMessage = ENet2MessageCreator.H(commandFrame.LineNo, commandFrame.CommandPriority, 100u, commandFrame.BitCount, commandFrame.SendTwice, new byte[]{frameBytes[ 0 ], frameBytes[ 1 ], frameBytes[ 2 ]});
						remoteENet2DeviceSympl.H(frameMessage, null);
					}
					this.deviceAccessor.J();
				}
				// Warns only when the result first becomes EWA.K, not on every repeat, because
				// lastAccessResult holds the previous result.
				if (accessResult == EWA.K && accessResult != this.lastAccessResult)
				{
					string str = ((this.Device != null) ? this.Device.Name : KAE.H(55932));
					SymplDaliInterface.Log.Warn(KAE.H(55975) + str + KAE.H(56052));
				}
				this.lastAccessResult = accessResult;
				return;
			}
		}

		private void OnMessageReceived(object sender, ENet2MessageReceivedEventArgs args)
		{
			if (this.runlevel != ECubeRunlevel.Application)
			{
				// Clearing the baseline here means a restart into Application is not counted as a
				// gap.
				this.lostFrameCount = 0L;
				this.lastSequenceNumber = 0u;
				return;
			}
			else if (this.licenseLevel < LicenseLevel.ORANGE)
			{
				// Below ORANGE, frames are dropped but the sequence baseline is kept.
				return;
			}
			LPA frameMessage;
			if ((frameMessage = (args.Message as LPA)) != null)
			{
				byte[] frameBytes = new byte[3];
				int byteCount = (frameMessage.ath + 7) / 8;
				if (byteCount > 0)
				{
					// Frame bytes are read ending at index 15 plus byteCount in ati. With ath 16,
					// ati[16] and ati[15] become frameBytes[0] and frameBytes[1].
					int endIndex = 15 + byteCount;
					if (endIndex > frameMessage.ati.Length)
					{
						endIndex = frameMessage.ati.Length;
					}
					// When ati is short, fewer bytes are read. A one-byte ati with ath 16 gives
					// endIndex 1 and byteCount 1, so only ati[0] is copied.
					if (endIndex < byteCount)
					{
						byteCount = endIndex;
					}
					int targetIndex = 0;
					int sourceIndex = endIndex - 1;
					while (sourceIndex >= endIndex - byteCount && targetIndex < 3)
					{
						frameBytes[ targetIndex ] = frameMessage.ati[ sourceIndex ];
						targetIndex++;
						sourceIndex--;
					}
				}
				// Skips the check when there is no baseline or the last number was uint.MaxValue.
				// Otherwise, last 41 followed by 43 adds one to lostFrameCount, whatever the size
				// of the gap.
				if (this.lastSequenceNumber != 0u && this.lastSequenceNumber != uint.MaxValue && this.lastSequenceNumber + 1u != frameMessage.SequenceNumber)
				{
					this.lostFrameCount += 1L;
					// Logs at most once per minute, while the counter keeps rising between logs.
					if (this.nextLostFrameLogTime < HighResolutionCounter.MicrosValue)
					{
						this.nextLostFrameLogTime = HighResolutionCounter.AddMinutesToMicros(HighResolutionCounter.MicrosValue, 1L);
						string name = (this.Device != null) ? this.Device.Name : KAE.H(55932);
						SymplDaliInterface.Log.Error(KAE.H(56202) + name + KAE.H(56269) + this.lastSequenceNumber.ToString() + KAE.H(56603) + frameMessage.SequenceNumber.ToString() + KAE.H(56610) + this.lostFrameCount.ToString());
					}
				}
				// Updated on every frame, gaps included, so each gap is counted once.
				this.lastSequenceNumber = frameMessage.SequenceNumber;
				// These two atg values are logged as errors, but the frame is still forwarded
				// below.
				if (frameMessage.atg == ZPA.DPA.Q)
				{
					string name2 = ((this.Device != null) ? this.Device.Name : KAE.H(55932));
					SymplDaliInterface.Log.Error(KAE.H(56665) + name2 + KAE.H(56720));
				}
				if (frameMessage.atg == ZPA.DPA.T)
				{
					string name3 = ((this.Device != null) ? this.Device.Name : KAE.H(55932));
					SymplDaliInterface.Log.Error(KAE.H(56940) + name3 + KAE.H(57007));
				}
				// The frame is stamped with the receive time from HighResolutionCounter.
				this.W(new ValueEventArgs<IDaliCommandFrame>(DaliInterfaceCommandFrame.CreateToEngineFrame(frameMessage.atf, frameBytes[ 0 ], frameBytes[ 1 ], frameBytes[ 2 ], frameMessage.ath, HighResolutionCounter.MicrosValue, frameMessage.H, (byte)frameMessage.atg)));
			}
		}

		private void OnLicenseLevelChanged(object sender, ValueChangedEventArgs<LicenseLevel> args)
		{
			// Reads the level from the service rather than from args.
			this.licenseLevel = this.protectionService.LicenseLevel;
			// O is called only when all three conditions hold. The connection and runlevel
			// handlers repeat the same check after updating their own field.
			if (this.licenseLevel >= LicenseLevel.ORANGE && this.isConnected && this.runlevel == ECubeRunlevel.Application)
			{
				this.O(this);
			}
		}

		private void OnIsConnectedChanged(object sender, ValueChangedEventArgs<bool> args)
		{
			this.isConnected = args.NewValue;
			if (this.licenseLevel >= LicenseLevel.ORANGE && this.isConnected && this.runlevel == ECubeRunlevel.Application)
			{
				this.O(this);
			}
		}

		private void OnRunlevelChanged(object sender, ValueChangedEventArgs<ECubeRunlevel> args)
		{
			this.runlevel = args.NewValue;
			if (this.licenseLevel >= LicenseLevel.ORANGE && this.isConnected && this.runlevel == ECubeRunlevel.Application)
			{
				this.O(this);
			}
		}

		private static readonly ILog Log = LogManager.GetLogger(KAE.H(4277), KAE.H(57112));
		private static readonly ILog AlternateLog = LogManager.GetLogger(KAE.H(7980), KAE.H(57112));
	}

	/// <summary>
	/// Adds an abstract Dispose to the DALI base chain; the constructor only forwards its
	/// arguments.
	/// </summary>
	internal abstract class DaliFunctionalInterface : UMA, BWA, IFunctionalInterface, IDisposable
	{
		public abstract void Dispose();
		protected DaliFunctionalInterface(ISystemDevice systemDevice, LiveDevice liveDevice) : base(systemDevice, liveDevice)
		{
		}
	}
}
