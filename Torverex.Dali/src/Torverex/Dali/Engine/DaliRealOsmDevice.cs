using System;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Dali.Commands;
using Torverex.Dali;
using Torverex.Base.Utils;
using log4net;

namespace Torverex.Dali.Engine
{
	/// <summary>
	/// Class representing an OSM input device
	/// </summary>
	internal sealed class DaliRealOsmDevice : DaliRealDevice
	{
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="shortAddress">Short address</param>
		/// <param name="deviceId">Unique device ID</param>
		/// <param name="commDefId">Unique communication-definition ID</param>
		/// <param name="state">Device state</param>
		/// <param name="isKnown">True if the device is fixed in the device registry, false if it is emulated</param>
		/// <param name="isOnUpdate">True if the device is on update</param>
		/// <param name="deviceType">Device type</param>
		public DaliRealOsmDevice(byte shortAddress, uint deviceId, Guid commDefId, Dali.Engine.DaliDeviceState state, bool isKnown, bool isOnUpdate, Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType deviceType) :
			base(DaliProtocolType.Two, shortAddress, deviceId, commDefId, state, isKnown, isOnUpdate, deviceType)
		{
			// The field is readonly, so it can only be set here; None stays for any device type
			// not listed in the switch below.
			osmInputDeviceType = DaliRealOsmInputDeviceType.None;

			// Zero makes the first KeepDeviceAlive tick with an available device enqueue a
			// keep-alive at once, and leaves no indicator flash pending, because both fields are
			// compared against HighResolutionCounter.Microseconds.
			keepDeviceAliveNextTick = 0L;
			signalIndicationEndTime = 0L;

			// Both spans are in microseconds and are added to HighResolutionCounter.Microseconds:
			// transitionTimeout sets the flash length after a reported signal or a new light
			// value, limiterTimeout the flash after a light-sensor event frame.
			transitionTimeout = 5000; // 5 ms
			limiterTimeout = 1500; // 1.5 ms

			// isToggleOddEven flips on each ArgbToggle call to make the flash blink;
			// isWhitePushKeyDown keeps the last key colour between ticks; stopSignalTime of 0
			// means signals are enabled and no quiescent period is running.
			isToggleOddEven = false;
			isWhitePushKeyDown = false;
			stopSignalTime = 0;

			// Only these three device types select an input kind; with None, ArgbToggle leaves the
			// colour at 0, HandlePropertyUpdated applies no per-kind settings and event frames
			// raise no signal event.
			switch (deviceType)
			{
				case Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType.DaliOSMInputManualKeySwitch:
					osmInputDeviceType = DaliRealOsmInputDeviceType.ButtonSwitchInput;
					break;
				case Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType.DaliOSMPirMotionDetector:
					osmInputDeviceType = DaliRealOsmInputDeviceType.MotionDetector;
					break;
				case Torverex.Devices.Contracts.Internal.Dali.Engine.DaliDeviceType.DaliOSMLightSensor:
					osmInputDeviceType = DaliRealOsmInputDeviceType.LightSensor;
					break;
				default:
					break;
			}

			// Random address and version number reuse base-class properties but are read through
			// the OSM-specific command sequences; the random address is read at Critical priority.
			PropObjRandomAddress.GetterDaliCommandSequenceType = DaliCommandSequence.Types.OsmGetRandomAddress;
			PropObjRandomAddress.Priority = DaliRealDeviceProperty.Priorities.Critical;

			PropObjVersionNo.GetterDaliCommandSequenceType = DaliCommandSequence.Types.OsmGetVersionNo;

			// Each property object registers in Properties under its id. By the sequence names,
			// the first sequence type writes and the second reads, so features id, configuration
			// features, resolution, event low byte and input channel are read from the device,
			// while the master configuration id is only written.
			propObjMasterConfigFeaturesId = new DaliRealDevicePropertyByte(Properties, PropIdMasterConfigFeaturesId, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.OsmGetPlugAndPlayType, 0, 0, 255, DaliRealDeviceProperty.Priorities.High);
			// Value 2 marks the plug-and-play state as unknown; SetIsAvailable restores it, and
			// HandlePropertyUpdated treats any non-zero value, 2 included, as a reason to skip the
			// per-kind settings path.
			propObjIsPlugAndPlay = new DaliRealDevicePropertyByte(Properties, DaliDevicePropertyIds.PropIdIsPlugAndPlay, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 2, 0, 2, DaliRealDeviceProperty.Priorities.High); // initially don't know
			propObjConfigFeatures = new DaliRealDevicePropertyInt(Properties, PropIdConfigFeatures, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.OsmGetConfigurationFeatures, 0x0000, 0x0000, 0xFFFF, DaliRealDeviceProperty.Priorities.High);
			// This is the 16-bit word that UpdateMasterConfigBit and the motion detector and light
			// sensor encoders edit one bit field at a time; setting its State to Modified marks
			// those edits.
			propObjMasterConfigId = new DaliRealDevicePropertyInt(Properties, PropIdMasterConfigId, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.OsmSetMasterConfigurationId, DaliCommandSequence.Types.None, 0x0000, 0x0000, 0xFFFF, DaliRealDeviceProperty.Priorities.Low);

			// Status starts Invalid rather than Unknown and is flagged ReadableAlways; SetUpdate
			// sets it back to Invalid on every device update.
			PropObjStatus = new DaliRealDevicePropertyByte(Properties, DaliDevicePropertyIds.PropIdStatus, DaliRealDeviceProperty.States.Invalid, DaliCommandSequence.Types.None, DaliCommandSequence.Types.OsmGetStatus, 0x00, 0x00, 0xFF, DaliRealDeviceProperty.Priorities.Critical);
			PropObjStatus.ReadableAlways = true;

			// Created with values 1, 1 and 16. MemoryAddressMax, UpdateInputChannel,
			// CalibrateLsLuxCurrent and ArgbToggle all shift by this value, so a resolution of 16
			// gives a channel shift of 0 and a resolution of 8 gives 8.
			propObjMasterResolution = new DaliRealDevicePropertyByte(Properties, PropIdMasterResolution, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.OsmGetMasterResolution, 0x01, 0x01, 0x10, DaliRealDeviceProperty.Priorities.High);
			// Raw value has no command sequences: it is filled locally, from the event byte for
			// buttons and motion detectors and by UpdateInputChannel for light sensors, and
			// ArgbToggle reads it for the colour.
			propObjRawValue = new DaliRealDevicePropertyUInt(Properties, PropIdRawValue, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 0x00000000, 0x00000000, 0x0000FFFF, DaliRealDeviceProperty.Priorities.Medium);
			// The high byte is stored from each light-sensor event frame and answers
			// QueryEventHigh; the low byte answers QueryEventLow and can also be read from the
			// device.
			propObjEventHighByte = new DaliRealDevicePropertyByte(Properties, PropIdEventHighByte, DaliRealDeviceProperty.States.Invalid, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 0x00, 0x00, 0xFF, DaliRealDeviceProperty.Priorities.Medium);
			propObjEventLowByte = new DaliRealDevicePropertyByte(Properties, PropIdEventLowByte, DaliRealDeviceProperty.States.Invalid, DaliCommandSequence.Types.None, DaliCommandSequence.Types.OsmGetEventLow, 0x00, 0x00, 0xFF, DaliRealDeviceProperty.Priorities.Medium);
			propObjInputChannel0 = new DaliRealDevicePropertyUInt(Properties, PropIdInputChannel0, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.OsmGetInputChannel0, 0, 0, 0xFFFF, DaliRealDeviceProperty.Priorities.Medium);
			// The button, motion and light-sensor settings from here on carry no command
			// sequences; they take effect only by being encoded into propObjMasterConfigId through
			// the Update* methods.
			propObjBtnShortPress = new DaliRealDevicePropertyByte(Properties, DaliDevicePropertyIds.PropIdBtnShortPress, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 1, 0, 1, DaliRealDeviceProperty.Priorities.Medium);
			propObjBtnLongPress = new DaliRealDevicePropertyByte(Properties, DaliDevicePropertyIds.PropIdBtnLongPress, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 1, 0, 1, DaliRealDeviceProperty.Priorities.Medium);
			propObjBtnDoublePress = new DaliRealDevicePropertyByte(Properties, DaliDevicePropertyIds.PropIdBtnDoublePress, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 1, 0, 1, DaliRealDeviceProperty.Priorities.Medium);
			propObjBtnSwitch = new DaliRealDevicePropertyByte(Properties, DaliDevicePropertyIds.PropIdBtnSwitch, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 0, 0, 1, DaliRealDeviceProperty.Priorities.Medium);
			propObjPirMotion = new DaliRealDevicePropertyByte(Properties, DaliDevicePropertyIds.PropIdPirMotion, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 0, 0, 0xFF, DaliRealDeviceProperty.Priorities.Medium, 0u, true);
			propObjPirBlockTimeMin = new DaliRealDevicePropertyByte(Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMin, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 0, 0, 0xFF, DaliRealDeviceProperty.Priorities.Medium);
			propObjPirBlockTimeMax = new DaliRealDevicePropertyByte(Properties, DaliDevicePropertyIds.PropIdPirBlockTimeMax, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 0, 0, 0xFF, DaliRealDeviceProperty.Priorities.Medium);
			// Current lux is recomputed by CalibrateLsLuxCurrent from each raw light value, scaled
			// linearly between LsLuxMin and LsLuxMax.
			propObjLsLuxCurrent = new DaliRealDevicePropertyInt(Properties, DaliDevicePropertyIds.PropIdLsLuxCurrent, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 0, 0, int.MaxValue, DaliRealDeviceProperty.Priorities.Medium, 0u, true);
			propObjLsLuxMin = new DaliRealDevicePropertyInt(Properties, DaliDevicePropertyIds.PropIdLsLuxMin, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 0, 0, int.MaxValue, DaliRealDeviceProperty.Priorities.Medium);
			propObjLsLuxMax = new DaliRealDevicePropertyInt(Properties, DaliDevicePropertyIds.PropIdLsLuxMax, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 800, 1, int.MaxValue, DaliRealDeviceProperty.Priorities.Medium);
			// The 3..24 range here is the one UpdateLightSensorDelta packs into the lowest three
			// bits of the master configuration.
			propObjLsDelta = new DaliRealDevicePropertyByte(Properties, DaliDevicePropertyIds.PropIdLsDelta, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 0, 3, 24, DaliRealDeviceProperty.Priorities.Medium);
			// Minimum send time is a double because UpdateLightSensorSendTimeMin divides it by
			// 0.25; the bound 15.75 then equals 63 steps, the largest value of its 6-bit field.
			propObjLsSendTimeMin = new DaliRealDevicePropertyDouble(Properties, DaliDevicePropertyIds.PropIdLsSendTimeMin, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 0, 0, 15.75000, DaliRealDeviceProperty.Priorities.Medium, 0u, false, 255, null, 0.00001);
			// The bound 155 divided by 5 in UpdateLightSensorSendTimeMax gives 31, the largest
			// value of its 5-bit field.
			propObjLsSendTimeMax = new DaliRealDevicePropertyByte(Properties, DaliDevicePropertyIds.PropIdLsSendTimeMax, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 0, 0, 155, DaliRealDeviceProperty.Priorities.Medium);
			// A 0/1 flag; together with a master resolution above 8 it makes light-sensor event
			// frames start a full input channel read instead of using the event byte.
			propObjLsHighResolution = new DaliRealDevicePropertyByte(Properties, DaliDevicePropertyIds.PropIdLsHighResolution, DaliRealDeviceProperty.States.Unknown, DaliCommandSequence.Types.None, DaliCommandSequence.Types.None, 0, 0, 1, DaliRealDeviceProperty.Priorities.Medium);

			// GTIN, firmware major, firmware minor and id occupy consecutive cells: 3..8, 9, 10
			// and 11..14.
			PropObjGtin.CellIndex = 3;
			PropObjGtin.CellCount = 6;
			PropObjFirmwareMajor.CellIndex = 9;
			PropObjFirmwareMajor.CellCount = 1;
			PropObjFirmwareMinor.CellIndex = 10;
			PropObjFirmwareMinor.CellCount = 1;
			PropObjId.CellIndex = 11;
			PropObjId.CellCount = 4;
		}
		#endregion Constructor

		#region Public constants
		/// <summary>
		/// Master configuration features property id
		/// </summary>
		public static readonly string PropIdMasterConfigFeaturesId = "master_configuration_features_id";
		/// <summary>
		/// Master resolution property id
		/// </summary>
		public static readonly string PropIdMasterResolution = "master_resolution";
		/// <summary>
		/// Raw value property id
		/// </summary>
		public static readonly string PropIdRawValue = "raw_value";
		/// <summary>
		/// Event high byte property id
		/// </summary>
		public static readonly string PropIdEventHighByte = "event_high_byte";
		/// <summary>
		/// Event low byte property id
		/// </summary>
		public static readonly string PropIdEventLowByte = "event_low_byte";
		/// <summary>
		/// Input channel property id
		/// </summary>
		public static readonly string PropIdInputChannel0 = "psm_input_channel_000";
		/// <summary>
		/// Configuration features property id
		/// </summary>
		public static readonly string PropIdConfigFeatures = "configuration_features";
		/// <summary>
		/// Master configuration id property id
		/// </summary>
		public static readonly string PropIdMasterConfigId = "master_configuration_id";
		#endregion Public constants

		#region Static data members
		/// <summary>
		/// One logger for all instances, used to report features ids that do not match the device's
		/// input kind.
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(Log4NetXmlConfigManager.Dali, "OM");
		#endregion Static data members

		#region Data members
		private readonly long transitionTimeout;
		private readonly long limiterTimeout;
		/// <summary>
		/// Microsecond signal control time: 0 means enabled, long.MaxValue disabled, any other
		/// value is the end of a quiescent period.
		/// </summary>
		private long stopSignalTime;
		internal DaliRealDevicePropertyByte propObjMasterConfigFeaturesId;
		internal DaliRealDevicePropertyByte propObjMasterResolution;
		internal DaliRealDevicePropertyUInt propObjRawValue;
		internal DaliRealDevicePropertyByte propObjEventLowByte;
		internal DaliRealDevicePropertyByte propObjEventHighByte;
		internal DaliRealDevicePropertyUInt propObjInputChannel0;
		internal DaliRealDevicePropertyInt propObjConfigFeatures;
		internal DaliRealDevicePropertyInt propObjMasterConfigId;
		internal DaliRealDevicePropertyByte propObjIsPlugAndPlay;
		internal DaliRealDevicePropertyByte propObjBtnShortPress;
		internal DaliRealDevicePropertyByte propObjBtnLongPress;
		internal DaliRealDevicePropertyByte propObjBtnDoublePress;
		internal DaliRealDevicePropertyByte propObjBtnSwitch;
		internal DaliRealDevicePropertyByte propObjPirMotion;
		internal DaliRealDevicePropertyByte propObjPirBlockTimeMin;
		internal DaliRealDevicePropertyByte propObjPirBlockTimeMax;
		internal DaliRealDevicePropertyInt propObjLsLuxCurrent;
		internal DaliRealDevicePropertyInt propObjLsLuxMin;
		internal DaliRealDevicePropertyInt propObjLsLuxMax;
		internal DaliRealDevicePropertyByte propObjLsDelta;
		internal DaliRealDevicePropertyDouble propObjLsSendTimeMin;
		internal DaliRealDevicePropertyByte propObjLsSendTimeMax;
		internal DaliRealDevicePropertyByte propObjLsHighResolution;
		/// <summary>
		/// Microsecond time after which KeepDeviceAlive enqueues the next keep-alive transaction;
		/// SetBasicState sets it back to 0.
		/// </summary>
		private long keepDeviceAliveNextTick;
		/// <summary>
		/// Microsecond time until which ArgbToggle flashes the indicator; set by signal events and
		/// light value updates.
		/// </summary>
		private long signalIndicationEndTime;
		private bool isToggleOddEven;
		/// <summary>
		/// Kept across ArgbToggle calls: a black short or double press sets it, a white press,
		/// white switch or stop clears it, and other values leave it.
		/// </summary>
		private bool isWhitePushKeyDown;
		private readonly DaliRealOsmInputDeviceType osmInputDeviceType;
		#endregion Data members

		#region Properties
		/// <summary>
		/// Min. memory address
		/// </summary>
		public UInt32 MemoryAddressMin
		{
			get { return 0x0000; }
		}
		/// <summary>
		/// Max. memory address
		/// </summary>
		public UInt32 MemoryAddressMax
		{
			get
			{
				// With resolution 8 this gives (1 << 8) - 1 = 255, with 16 it gives 65535; it is
				// passed as the upper range in every signal event.
				return (1u << propObjMasterResolution.Value) - 1;
			}
		}
		#endregion Properties

		#region Internal properties
		/// <summary>
		/// OSM device type
		/// </summary>
		internal DaliRealOsmInputDeviceType OsmInputDeviceType
		{
			get { return osmInputDeviceType; }
		}
		#endregion Internal properties

		#region Overridden methods
		/// <summary>
		/// Handle specific DALI commands addressed to the device.
		/// </summary>
		/// <param name="command">DALI command</param>
		/// <param name="extra">DALI command extra information</param>
		/// <param name="ignoreMessage">If input is true the command will be ignored and
		///                        no analysis, validation or command execution is performed. If true on return,
		///                        the command is being ignored.</param>
		/// <returns></returns>
		public override bool HandleCommand(DaliForwardFrame command, DaliCommandExtra extra, ref bool ignoreMessage)
		{
			// Frames of any other command set leave r true. For sets 101/104 and 106 the result is
			// the handler's ignore flag, for set 105 it is the event handler's result.
			bool r = true;
			switch (command.CommandSetType)
			{
				case DaliForwardFrame.CommandSetTypes.Type101Type104:
					r = HandleCommandsType101Type104(command, extra);
					break;
				case DaliForwardFrame.CommandSetTypes.Type106:
					r = HandleCommandsType106(command, extra);
					break;
				case DaliForwardFrame.CommandSetTypes.Type105:
					r = HandleSpecialCommandsType105(command, extra);
					break;
			}
			return r;
		}
		/// <summary>
		/// Handle device periodic task
		/// </summary>
		/// <param name="extra">Extra information</param>
		public override void TaskHandle(DaliCommandExtra extra)
		{
			// Toggle argb
			ArgbToggle();

			// Do not call the base class
			KeepDeviceAlive(extra);
		}
		/// <summary>
		/// Set the device off-line
		/// </summary>
		/// <param name="isAvailable"></param>
		public override void SetOffLine(bool isAvailable)
		{
			// Only the change to unavailable acts, and only once CommandExtra has been stored: a
			// transaction holding a single DTR in-the-loop info request is queued on the channel's
			// wait queue. Becoming available does nothing here and the base class is not called.
			if ((!isAvailable) && (CommandExtra != null))
			{
				var txState = new TransactionQueueEntry(null, CommandExtra.CommunicationChannel.NextSequenceTransactionId, null);
				txState.AddTxCommand(new DaliCommandDtrInfoRequestInTheLoop());
				CommandExtra.CommunicationChannel.WaitForwardQueue.Enqueue(txState);
			}
		}
		#endregion Overridden methods

		#region Internal functions
		/// <summary>
		/// Bound a value to an unsigned 8-bit unsigned integer value
		/// </summary>
		/// <param name="value">Input value</param>
		/// <returns></returns>
		public static byte ToByte(uint value)
		{
			// Values above 255 clamp to 255, so 300 gives 255 while 200 stays 200; ArgbToggle
			// relies on this when the scaled raw value would exceed a byte.
			if (value > 0xFF)
			{
				return 0xFF;
			}
			return (byte)value;
		}
		#endregion Internal functions

		#region Overridden methods
		/// <summary>
		/// Handle a new device property value coming from the target hardware device.
		/// </summary>
		/// <param name="property"></param>
		public override void HandlePropertyUpdate(DaliRealDeviceProperty property)
		{
			// The base handler runs before the null check, so it is also called with null. Only an
			// input channel value that has become Available is converted, which is how the
			// full-channel read started for high-resolution light events is completed.
			base.HandlePropertyUpdate(property);
			if (property == null)
			{
				return;
			}
			if ((property.Id == PropIdInputChannel0) && (property.State == DaliRealDeviceProperty.States.Available))
			{
				UpdateInputChannel();
			}
		}
		/// <summary>
		/// Plug and play state is unknown again when the device becomes available
		/// </summary>
		/// <param name="isDeviceAvailable"></param>
		public override void SetIsAvailable(bool isDeviceAvailable)
		{
			// Each time the device becomes available the plug-and-play state returns to 2
			// (unknown), which blocks the per-kind settings in HandlePropertyUpdated until a new
			// value replaces it; going unavailable changes nothing and the base is not called.
			if (isDeviceAvailable)
			{
				propObjIsPlugAndPlay.Value = 2;
			}
		}
		/// <summary>
		/// Handle device property updates
		/// </summary>
		/// <param name="e">Event arguments</param>
		public override void HandlePropertyUpdated(DaliDevicePropertyEventArgs e)
		{
			// Notifications for other devices are dropped before the base handler runs, so the
			// base only sees this device's events.
			if (!IsMyPropertyUpdate(e.ProtocolType, e.ShortAddress))
			{
				return;
			}

			base.HandlePropertyUpdated(e);

			// Status updates also refresh the local availability; every branch below returns after
			// the first matching property id.
			if (e.PropertyId == DaliDevicePropertyIds.PropIdStatus)
			{
				// Also update the availability status
				UpdateLocalDataSynchronizerAvailability(e.EventType);
			}
			else
			{
				// Update configuration features
				if ((e.PropertyId == PropIdMasterConfigFeaturesId) && (e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.NotifyChangedValue))
				{
					// Features ids 1, 2 and 3 are expected for button, motion and light-sensor
					// inputs; a mismatch or any other value is only logged, and the device kind
					// stays as chosen in the constructor.
					byte propVal = (byte)e.Value;
					switch (propVal)
					{
						case 1:
							if (OsmInputDeviceType != DaliRealOsmInputDeviceType.ButtonSwitchInput)
							{
								logger.Error("Received master configuration features id 1, which doesn't conform to standard OSM behaviour of device '" + OsmInputDeviceType + "' @" + ShortAddress + " on " + GetDeviceInterfaceName() + ". Error ignored.");
							}
							break;
						case 2:
							if (OsmInputDeviceType != DaliRealOsmInputDeviceType.MotionDetector)
							{
								logger.Error("Received master configuration features id 2, which doesn't conform to standard OSM behaviour of device '" + OsmInputDeviceType + "' @" + ShortAddress + " on " + GetDeviceInterfaceName() + ". Error ignored.");
							}
							break;
						case 3:
							if (OsmInputDeviceType != DaliRealOsmInputDeviceType.LightSensor)
							{
								logger.Error("Received master configuration features id 3, which doesn't conform to standard OSM behaviour of device '" + OsmInputDeviceType + "' @" + ShortAddress + " on " + GetDeviceInterfaceName() + ". Error ignored.");
							}
							break;
						default:
							logger.Error("Received master configuration features id " + propVal + " which isn't in range @" + ShortAddress + " on " + GetDeviceInterfaceName() + ". Error ignored.");
							break;
					}
					// After any changed features id, matching or not, configuration features drops
					// to Unknown, so its limits are no longer reported as Available.
					propObjConfigFeatures.State = DaliRealDeviceProperty.States.Unknown;
					return;
				}

				// Is plug and play
				if (e.PropertyId == DaliDevicePropertyIds.PropIdIsPlugAndPlay)
				{
					// Only byte-valued read notifications apply, and the notified value decides:
					// non-zero resets the master configuration to 0, zero re-encodes the stored
					// settings for the kind obtained by casting the features id to the device type
					// enum.
					if ((e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.ValueTypeByte) && (e.EventType == DaliDevicePropertyEventArgs.PropertyEventType.NotifyReadValue))
					{
						byte val = (byte)e.Value;
						UpdateProperties((DaliRealOsmInputDeviceType)propObjMasterConfigFeaturesId.Value, val != 0);
					}
					return;
				}

				// Get configuration features
				if (e.PropertyId == PropIdConfigFeatures)
				{
					try
					{
						// When configuration features change, the stored settings are encoded
						// again against the new limits with the current plug-and-play value; any
						// exception from this step is discarded and the method returns.
						UpdateProperties((DaliRealOsmInputDeviceType)propObjMasterConfigFeaturesId.Value, propObjIsPlugAndPlay.Value != 0);
					}
					catch
					{
					}
					return;
				}

				// The remaining property updates are only handled for devices that are not plug and play
				if (propObjIsPlugAndPlay.Value != 0) return;

				// Each setting goes only to the encoder of this device's own kind, with isUpdate
				// true so the master configuration is marked Modified; ids of other kinds are
				// ignored. Convert.ToByte throws OverflowException for values outside 0..255.
				switch (OsmInputDeviceType)
				{
					case DaliRealOsmInputDeviceType.ButtonSwitchInput:
						{
							if (e.PropertyId == DaliDevicePropertyIds.PropIdBtnShortPress)
							{
								UpdateButtonShortPress(Convert.ToByte(e.Value), true);
								return;
							}
							if (e.PropertyId == DaliDevicePropertyIds.PropIdBtnLongPress)
							{
								UpdateButtonLongPress(Convert.ToByte(e.Value), true);
								return;
							}
							if (e.PropertyId == DaliDevicePropertyIds.PropIdBtnDoublePress)
							{
								UpdateButtonDoublePress(Convert.ToByte(e.Value), true);
								return;
							}
							if (e.PropertyId == DaliDevicePropertyIds.PropIdBtnSwitch)
							{
								UpdateButtonSwitch(Convert.ToByte(e.Value), true);
								return;
							}
							return;
						}
					case DaliRealOsmInputDeviceType.MotionDetector:
						{
							if (e.PropertyId == DaliDevicePropertyIds.PropIdPirBlockTimeMin)
							{
								UpdateMotionDetectorMinBlockTime(Convert.ToByte(e.Value), true);
								return;
							}
							if (e.PropertyId == DaliDevicePropertyIds.PropIdPirBlockTimeMax)
							{
								UpdateMotionDetectorMaxBlockTime(Convert.ToByte(e.Value), true);
								return;
							}
							return;
						}
					case DaliRealOsmInputDeviceType.LightSensor:
						{
							if (e.PropertyId == DaliDevicePropertyIds.PropIdLsDelta)
							{
								UpdateLightSensorDelta(Convert.ToByte(e.Value), true);
								return;
							}
							if (e.PropertyId == DaliDevicePropertyIds.PropIdLsSendTimeMin)
							{
								// This value is converted to a double rather than a byte because
								// its encoder counts 0.25 steps.
								UpdateLightSensorSendTimeMin(Convert.ToDouble(e.Value), true);
								return;
							}
							if (e.PropertyId == DaliDevicePropertyIds.PropIdLsSendTimeMax)
							{
								UpdateLightSensorSendTimeMax(Convert.ToByte(e.Value), true);
								return;
							}
							return;
						}
				}
			}
		}
		/// <summary>
		/// Convert a value from an int to an unsigned integer
		/// </summary>
		/// <param name="value">Int value to be bounded</param>
		/// <returns></returns>
		public static uint ToUInt(int value)
		{
			// Negative inputs clamp to 0, so -5 gives 0 while 7 gives 7.
			if (value >= 0)
			{
				return Convert.ToUInt32(value);
			}
			return 0;
		}
		/// <summary>
		/// Convert a value from an unsigned integer to an int
		/// </summary>
		/// <param name="value">UInt value to be converted</param>
		/// <returns></returns>
		public static int ToInt(uint value)
		{
			// Values above int.MaxValue clamp, so 0x80000000 gives int.MaxValue while 5 gives 5.
			if (value <= 0x7FffFFff)
			{
				return Convert.ToInt32(value);
			}
			return int.MaxValue;
		}
		/// <summary>
		/// Content of DTR0
		/// </summary>
		/// <returns>value pipe property</returns>
		protected byte UpdateProp0()
		{
			// Answers QueryContentDtr0 with DTR0, which the Dtr0 frame in HandleCommandsType106
			// writes; DTR1 and DTR2 below work the same way.
			return Dtr0;
		}
		/// <summary>
		/// Content of DTR1
		/// </summary>
		/// <returns>value pipe property</returns>
		protected byte UpdateProp1()
		{
			return Dtr1;
		}
		/// <summary>
		/// Content of DTR2
		/// </summary>
		/// <returns>value pipe property</returns>
		protected byte UpdateProp2()
		{
			return Dtr2;
		}
		/// <summary>
		/// Device status
		/// </summary>
		/// <returns>value pipe property</returns>
		protected byte UpdatePropStatus()
		{
			// Answers QueryStatus from the cached status property, not from a fresh read.
			return PropObjStatus.Value;
		}
		/// <summary>
		/// Plug and play type
		/// </summary>
		/// <returns>value pipe property</returns>
		protected byte UpdatePropPlugAndPlayType()
		{
			// Answers QueryPlugAndPlayType with the master configuration features id, not with the
			// plug-and-play flag.
			return propObjMasterConfigFeaturesId.Value;
		}
		/// <summary>
		/// Random address, high byte
		/// </summary>
		/// <returns>value pipe property</returns>
		protected byte UpdatePropRandomAddressHi()
		{
			// The three random address bytes answer QueryRandomAddressH, M and L respectively.
			return RandomAddressHigh;
		}
		/// <summary>
		/// Random address, middle byte
		/// </summary>
		/// <returns>value pipe property</returns>
		protected byte UpdatePropRandomAddressMid()
		{
			return RandomAddressMid;
		}
		/// <summary>
		/// Random address, low byte
		/// </summary>
		/// <returns>value pipe property</returns>
		protected byte UpdatePropRandomAddressLo()
		{
			return RandomAddressLow;
		}
		/// <summary>
		/// Update important property
		/// </summary>
		/// <param name="shortAddress"></param>
		protected void UpdateImportantProperties(byte shortAddress)
		{
			// Only simulated devices store the address, and only when TryGetShortAddress accepts
			// the DTR0 value; in every other case the short address property is left unchanged.
			byte calculatedShortAddress = 0;
			if (IsSimulatorDevice && DaliCommand.TryGetShortAddress(shortAddress, ref calculatedShortAddress, false))
			{
				PropObjShortAddress.Value = calculatedShortAddress;
			}
		}
		#endregion Overridden methods

		#region Additional methods

		/// <summary>
		/// Read needed memory banks
		/// </summary>
		internal override void CheckMemoryBanks()
		{

		}
		/// <summary>
		/// Handle the result of the device property reads
		/// </summary>
		internal override void HandlePropertyValuesNew()
		{
			// Missed or failed reads are replaced by value 2 with state Available when the device
			// is online and configuration features did arrive; Unknown and all-reads-ok states are
			// left as they are.
			switch ((DevicePropertyInitializationState)PropObjValuesInitialized.Value)
			{
				case DevicePropertyInitializationState.MissedDevicePropertyReads:
				case DevicePropertyInitializationState.FailedDevicePropertyReads:
					if (IsOnLine && (propObjConfigFeatures.State == DaliRealDeviceProperty.States.Available))
					{
						PropObjValuesInitialized.UpdateValue(2, DaliRealDeviceProperty.States.Available, false, Guid.Empty);
					}
					break;
				case DevicePropertyInitializationState.Unknown:
				case DevicePropertyInitializationState.AllDevicePropertyReadsOk:
					// Nothing more to be done here
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Initialize device
		/// </summary>
		internal override void Initialize()
		{
			// Nothing more to do here, call base class
			base.Initialize();
		}
		/// <summary>
		/// Device update (e.g. new version or device type passes by in the pool)
		/// </summary>
		/// <param name="shortAddress"></param>
		/// <param name="isOnUpdate"></param>
		internal override void SetUpdate(long shortAddress, bool isOnUpdate)
		{
			// Status is invalidated on every update and the random address only when isOnUpdate is
			// true; both happen before ResetDevice runs with the new short address.
			PropObjStatus.State = DaliRealDeviceProperty.States.Invalid;
			if (isOnUpdate)
			{
				PropObjRandomAddress.State = DaliRealDeviceProperty.States.Invalid;
			}
			// Reset
			base.ResetDevice(shortAddress);
		}
		/// <summary>
		/// Toggle ARGB for visualization
		/// </summary>
		private void ArgbToggle()
		{
			// argb stays 0 for an unknown kind. intensity is 255 only on every second call while
			// signalIndicationEndTime is still ahead, so the indicator blinks for the flash span
			// and stays dark otherwise.
			uint argb = 0;
			byte intensity = 0;
			isToggleOddEven = !isToggleOddEven;
			if (isToggleOddEven)
			{
				if (signalIndicationEndTime > HighResolutionCounter.Microseconds)
				{
					intensity = 255;
				}
			}
			switch (OsmInputDeviceType)
			{
				case DaliRealOsmInputDeviceType.ButtonSwitchInput:
					// The latest raw value is mapped to a push type to update the key-down flag
					// before the colour is built.
					var latestSignal = DaliOsmInputSignalEventArgs.UIntToPushValueType(propObjRawValue.Value);
					switch (latestSignal)
					{
						case DaliOsmInputSignalEventArgs.PushValueType.ShortPressWhite:
						case DaliOsmInputSignalEventArgs.PushValueType.LongPressWhite:
						case DaliOsmInputSignalEventArgs.PushValueType.SwitchWhite:
						case DaliOsmInputSignalEventArgs.PushValueType.DoublePressWhite:
						case DaliOsmInputSignalEventArgs.PushValueType.Stop:
							isWhitePushKeyDown = false;
							break;
						case DaliOsmInputSignalEventArgs.PushValueType.ShortPressBlack:
						case DaliOsmInputSignalEventArgs.PushValueType.DoublePressBlack:
							isWhitePushKeyDown = true;
							break;
					}
					// Blue is shown only while not flashing and the black key is down; the first
					// colour argument is 255 during a flash and 254 otherwise.
					byte blue = (byte)(intensity > 0 ? 0 : (isWhitePushKeyDown ? 255 : 0));
					argb = DaliGeneric.ArgbToUInt(intensity >= 255 ? (byte)255 : (byte)254, intensity, blue, 0);
					break;
				case DaliRealOsmInputDeviceType.MotionDetector:
					argb = DaliGeneric.ArgbToUInt(intensity >= 255 ? (byte)255 : (byte)254, intensity, 0, 0);
					break;
				case DaliRealOsmInputDeviceType.LightSensor:
					// Light values are shown as grey scaled to 0..254: with resolution 8 and raw
					// 128, (128 * 254) / 256 = 127; during a flash the flash colour replaces the
					// grey.
					uint raw = 1u << propObjMasterResolution.Value;
					byte vis = ToByte((propObjRawValue.Value * 254) / raw);
					argb = intensity > 0 ? DaliGeneric.ArgbToUInt(0xFF, intensity, 0, 0) : DaliGeneric.ArgbToUInt(0xFE, vis, vis, vis);
					break;
				default:
					break;
			}
			// The property is written and set Available only when the colour changes, so unchanged
			// ticks cause no property update.
			if (PropObjArgbVisualization.Value != argb)
			{
				PropObjArgbVisualization.Value = argb;
				PropObjArgbVisualization.State = DaliRealDeviceProperty.States.Available;
			}
		}
		/// <summary>
		/// Handle application-level DALI command set 101:104 (not OSM specific)
		/// </summary>
		/// <param name="command">DALI command</param>
		/// <param name="extra">DALI command extra information</param>
		/// <returns></returns>
		private bool HandleCommandsType101Type104(DaliForwardFrame command, DaliCommandExtra extra)
		{
			// ignoreMessage starts true and is returned unchanged unless QueryResponseAlreadySet
			// alters it; the non-query opcodes never change it.
			bool ignoreMessage = true;
			switch ((DaliCommand.CommandOpcode)(byte)command.Command)
			{
				// These opcodes are accepted without any state change or reply.
				case DaliCommand.CommandOpcode.IdentifyDevices:
				case DaliCommand.CommandOpcode.IdentifySelectedDevice:
				case DaliCommand.CommandOpcode.DeliveryReset:
				case DaliCommand.CommandOpcode.EnableWriteMemory:
				case DaliCommand.CommandOpcode.QueryDeviceError:
				case DaliCommand.CommandOpcode.QueryInTheLoop:
				case DaliCommand.CommandOpcode.QueryChannelSize:
				case DaliCommand.CommandOpcode.QueryMasterResolution:
				case DaliCommand.CommandOpcode.ReadMemoryLocation:
					// No action
					break;
				case DaliCommand.CommandOpcode.Reset:
					// Reset clears the signal stop time and the keep-alive timer, so a keep-alive
					// is due on the next tick of an available device.
					SetBasicState();
					break;
				// The next four opcodes write stopSignalTime: enable and stop quiescent set 0,
				// disable sets long.MaxValue, start quiescent sets a time one minute ahead;
				// UpdatePropEnabled and UpdatePropQuiescent decode it.
				case DaliCommand.CommandOpcode.EnableSignal:
					stopSignalTime = 0L;
					break;
				case DaliCommand.CommandOpcode.DisableSignal:
					stopSignalTime = long.MaxValue;
					break;
				case DaliCommand.CommandOpcode.StartQuiescentMode:
					stopSignalTime = TimeUtils.AddMinutesToMicros(HighResolutionCounter.Microseconds, 1L);
					break;
				case DaliCommand.CommandOpcode.StopQuiescentMode:
					stopSignalTime = 0L;
					break;
				case DaliCommand.CommandOpcode.StoreDtrAsShortAddress:
					// The store only acts when the frame was received twice in a row.
					if (command.IsSentTwice)
					{
						// Store DTR0 as short address
						UpdateImportantProperties(Dtr0);
					}
					break;
				case DaliCommand.CommandOpcode.QueryStatus:
					// Each query uses the same pattern: if no response has been set yet for this
					// frame, a bus reflection frame carrying the one-byte answer is built towards
					// the controller.
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdatePropStatus(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
				case DaliCommand.CommandOpcode.QuerySignalGenerationEnabled:
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdatePropEnabled(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
				case DaliCommand.CommandOpcode.QueryQuiescentModeEnabled:
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdatePropQuiescent(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
				case DaliCommand.CommandOpcode.QueryMissingShortAddress:
					// Only a device with short address 0xFF answers, and UpdatePropShortAddress
					// then returns 0xFF because 0xFF is not below 64.
					if (ShortAddress == 0xFF)
					{
						if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
						{
							extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
								UpdatePropShortAddress(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
						}
					}
					break;
				case DaliCommand.CommandOpcode.QueryVersionNumber:
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdatePropVersionNo(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
				case DaliCommand.CommandOpcode.QueryContentDtr0:
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdateProp0(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
				case DaliCommand.CommandOpcode.QueryPlugAndPlayType:
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdatePropPlugAndPlayType(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
				case DaliCommand.CommandOpcode.QueryContentDtr1:
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdateProp1(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
				case DaliCommand.CommandOpcode.QueryContentDtr2:
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdateProp2(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
				case DaliCommand.CommandOpcode.QueryConfigurationFeatureHigh:
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdatePropConfigFeaturesHi(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
				case DaliCommand.CommandOpcode.QueryConfigurationFeatureLow:
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdatePropConfigFeaturesLo(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
				case DaliCommand.CommandOpcode.QueryEventHigh:
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdateCommandHi(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
				case DaliCommand.CommandOpcode.QueryEventLow:
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdateCommandLo(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
				case DaliCommand.CommandOpcode.QueryRandomAddressH:
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdatePropRandomAddressHi(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
				case DaliCommand.CommandOpcode.QueryRandomAddressM:
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdatePropRandomAddressMid(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
				case DaliCommand.CommandOpcode.QueryRandomAddressL:
					if (!QueryResponseAlreadySet(extra.SendResponseFrame, ref ignoreMessage))
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							UpdatePropRandomAddressLo(), 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
					}
					break;
			}
			return ignoreMessage;
		}

		/// <summary>
		/// Return short address if OM device has not received a short address
		/// </summary>
		/// <returns></returns>
		private byte UpdatePropShortAddress()
		{
			// Short addresses 0..63 give 0x00 and any other value 0xFF, so 10 gives 0x00 and 0xFF
			// gives 0xFF.
			return (ShortAddress < 64 ? (byte)0x00 : (byte)0xFF);
		}
		/// <summary>
		/// Event high byte
		/// </summary>
		/// <returns></returns>
		private byte UpdateCommandHi()
		{
			return propObjEventHighByte.Value;
		}
		/// <summary>
		/// Event low byte
		/// </summary>
		/// <returns>value pipe property</returns>
		private byte UpdateCommandLo()
		{
			return propObjEventLowByte.Value;
		}
		/// <summary>
		/// Configuration features, low byte
		/// </summary>
		/// <returns></returns>
		private byte UpdatePropConfigFeaturesLo()
		{
			// With configuration features 0x1234 this returns 0x34, and the high-byte getter below
			// returns 0x12.
			return (byte)(propObjConfigFeatures.Value & 0xFF);
		}
		/// <summary>
		/// Configuration features, high byte
		/// </summary>
		/// <returns></returns>
		private byte UpdatePropConfigFeaturesHi()
		{
			return (byte)((propObjConfigFeatures.Value >> 8) & 0xFF);
		}
		/// <summary>
		/// Quiescent mode state
		/// </summary>
		/// <returns></returns>
		private byte UpdatePropQuiescent()
		{
			// Signal state: 0 means no stop time is set and gives 0. A stop time still in the
			// future gives 0xFF, and one that has passed gives 0.
			if (stopSignalTime != 0 && stopSignalTime >= HighResolutionCounter.Microseconds)
			{
				return 0xFF;
			}
			return 0;
		}
		/// <summary>
		/// Basic state method
		/// </summary>
		private void SetBasicState()
		{
			// Only the signal stop time and keep-alive timer are reset; DTRs, search address and
			// properties keep their values.
			stopSignalTime = 0;
			keepDeviceAliveNextTick = 0;
		}
		/// <summary>
		/// Signal generation state
		/// </summary>
		/// <returns></returns>
		private byte UpdatePropEnabled()
		{
			// Disabled (long.MaxValue) answers 0, while enabled (0) and any quiescent end time
			// answer 0xFF, so quiescent mode still reports signal generation enabled.
			if (stopSignalTime != 0)
			{
				if (stopSignalTime != long.MaxValue)
				{
					return 0xFF;
				}
				return 0;
			}
			return 0xFF;
		}
		/// <summary>
		/// Return version number
		/// </summary>
		/// <returns></returns>
		private byte UpdatePropVersionNo()
		{
			return PropObjVersionNo.Value;
		}
		/// <summary>
		/// Handle OSM special commands (addressing)
		/// </summary>
		/// <param name="command">DALI command</param>
		/// <param name="extra">DALI command extra information</param>
		/// <returns></returns>
		private bool HandleCommandsType106(DaliForwardFrame command, DaliCommandExtra extra)
		{
			// ignoreMessage becomes false only when this device adds a collision to an earlier
			// compare reply or answers verify or query short address.
			bool ignoreMessage = true;
			switch ((DaliCommand.DaliOsmSpecialCommandType)(byte)command.Command)
			{
				case DaliCommand.DaliOsmSpecialCommandType.Terminate:
					// Terminate acts on a single frame; Initialise and Randomise act only when
					// sent twice, and Randomise is also skipped when
					// extra.IgnoreRandomizeDeviceCommand is set.
					InitializationActivityPeriod(DaliOsmRandomizeModes.Terminate);
					break;
				case DaliCommand.DaliOsmSpecialCommandType.Dtr0:
					Dtr0 = command.Data[0];
					break;
				case DaliCommand.DaliOsmSpecialCommandType.Initialise:
					if (command.IsSentTwice)
					{
						InitializationActivityPeriod(DaliOsmRandomizeModes.Initialise);
					}
					break;
				case DaliCommand.DaliOsmSpecialCommandType.Randomise:
					if ((command.IsSentTwice) && (!extra.IgnoreRandomizeDeviceCommand))
					{
						InitializationActivityPeriod();
					}
					break;
				case DaliCommand.DaliOsmSpecialCommandType.Compare:
					// The three search bytes form a 24-bit value, so 0x12, 0x34 and 0x56 give
					// 0x123456, which ReplyRandomAddress checks against this device.
					uint valueToCompare = ((uint)SearchAddressHigh << 16) |
									 ((uint)SearchAddressMid << 8) |
									 (uint)SearchAddressLow;
					if (ReplyRandomAddress(valueToCompare))
					{
						// The first matching device sets a 0xFF reply; a later match on the same
						// frame marks that reply as a collision instead of replacing it.
						if (extra.SendResponseFrame == null)
						{
							extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							0xFF, 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
						}
						else
						{
							extra.SendResponseFrame.ReflectionState = BusReflectionState.Collision;
							ignoreMessage = false;
						}
					}
					break;
				case DaliCommand.DaliOsmSpecialCommandType.Withdraw:
					Withdraw(SearchAddress);
					break;
				case DaliCommand.DaliOsmSpecialCommandType.SearchAddressH:
					SearchAddressHigh = command.Data[0];
					break;
				case DaliCommand.DaliOsmSpecialCommandType.SearchAddressM:
					SearchAddressMid = command.Data[0];
					break;
				case DaliCommand.DaliOsmSpecialCommandType.SearchAddressL:
					SearchAddressLow = command.Data[0];
					break;
				case DaliCommand.DaliOsmSpecialCommandType.ProgramShortAddress:
					byte inputValue = command.Data[0];
					byte acceptedValue = 0xFF;
					// The byte is scheduled as a write for the device matching SearchAddress only
					// when TryGetShortAddress accepts it.
					if (DaliCommand.TryGetShortAddress(inputValue, ref acceptedValue, false))
					{
						ScheduleCommandPropertyWrite(SearchAddress, acceptedValue);
					}
					break;
				case DaliCommand.DaliOsmSpecialCommandType.VerifyShortAddress:
					// A zero result means no match and no answer; any other value is sent back as
					// the reply byte.
					byte addressMatch = VerifyShortAddress(command.Address);
					if (addressMatch != 0)
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							addressMatch, 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
						ignoreMessage = false;
					}
					break;
				case DaliCommand.DaliOsmSpecialCommandType.QueryShortAddress:
					byte responseMatch = QueryShortAddress(SearchAddress);
					if (responseMatch != 0)
					{
						extra.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame(
							responseMatch, 0, 0, 8, DaliCommandFrame.GetTickCount(), 0xFF, SignalDirection.ToController);
						ignoreMessage = false;
					}
					break;
				case DaliCommand.DaliOsmSpecialCommandType.Dtr1:
					Dtr1 = command.Data[0];
					break;
				case DaliCommand.DaliOsmSpecialCommandType.Dtr2:
					Dtr2 = command.Data[0];
					break;
				// Physical selection and memory writes are accepted without action.
				case DaliCommand.DaliOsmSpecialCommandType.PhysicalSelection:
					break;
				case DaliCommand.DaliOsmSpecialCommandType.WriteMemoryLocation:
					break;
			}
			return ignoreMessage;
		}
		/// <summary>
		/// Handle input device event messages
		/// </summary>
		/// <param name="command">DALI command</param>
		/// <param name="extra">DALI command extra information</param>
		/// <returns></returns>
		private bool HandleSpecialCommandsType105(DaliForwardFrame command, DaliCommandExtra extra)
		{
			// A frame must be protocol two, of unaddressed type and carry this device's short
			// address, or the method returns true without acting.
			if (command.ProtocolType != DaliProtocolType.Two)
			{
				return true;
			}
			if (command.AddressType != DaliAddressType.Unaddressed)
			{
				return true;
			}
			if (command.Address != ShortAddress)
			{
				return true;
			}
			// Without a communication channel no event can be raised, so false is returned before
			// any property changes.
			if (extra?.CommunicationChannel == null)
			{
				return false;
			}
			// Check the device type
			if ((command.Data[1] & 0x80) == 0x80)
			{
				// Only for DALI OSM input devices, with same device type
				if ((byte)(command.Data[1] & 0x7F) != (byte)OsmInputDeviceType)
				{
					// Not for me
					return false;
				}
			}
			else
			{
				// Only for DALI input devices, with same device type
				if ((byte)(command.Data[1] & 0x7F) > 1)
				{
					// Not for me
					return false;
				}
			}
			// Map to event
			DaliOsmInputSignalEventArgs.InputSignalType inputSignalType = 0;
			// Buttons and motion detectors produce a signal event, and motion also sets the motion
			// property to 1; light sensors keep inputSignalType 0 and update their values through
			// the input channel instead.
			switch (OsmInputDeviceType)
			{
				case DaliRealOsmInputDeviceType.ButtonSwitchInput:
					inputSignalType = DaliOsmInputSignalEventArgs.InputSignalType.ButtonSwitch;
					break;
				case DaliRealOsmInputDeviceType.MotionDetector:
					inputSignalType = DaliOsmInputSignalEventArgs.InputSignalType.MotionDetector;
					propObjPirMotion.UpdateValue(1, DaliRealDeviceProperty.States.Available, true, Guid.Empty);
					break;
				case DaliRealOsmInputDeviceType.LightSensor:
					propObjEventHighByte.UpdateValue(command.Data[0], DaliRealDeviceProperty.States.Available, false, Guid.Empty);
					// Above 8 bits with high resolution on, the event byte is not used as the
					// value: the input channel is marked Unknown and read, and
					// HandlePropertyUpdate converts it once the read becomes Available.
					if ((propObjMasterResolution.Value > 8) && (propObjLsHighResolution.Value > 0))
					{
						// Read the full input channel value
						propObjInputChannel0.State = DaliRealDeviceProperty.States.Unknown;
						UpdateJobQueue.Enqueue(new DevicePropertyJob(DevicePropertyJob.JobTypes.Read, PropIdInputChannel0, null, DaliRealDeviceProperty.Priorities.Medium, false));
					}
					else
					{
						// The event byte becomes the high byte of the 16-bit channel: with
						// resolution 8, 0x40 becomes 0x4000, which UpdateInputChannel shifts back
						// to 0x40.
						propObjInputChannel0.Value = (UInt32)command.Data[0] << 8;
						UpdateInputChannel();
					}
					inputSignalType = 0;
					break;
			}
			// Signal events store Data[0] as raw value, raise the event and flash for
			// transitionTimeout; light-sensor frames flash for limiterTimeout, overwriting the end
			// time UpdateInputChannel may have just set.
			if (inputSignalType != 0)
			{
				propObjRawValue.UpdateValue(command.Data[0], DaliRealDeviceProperty.States.Available, false, Guid.Empty);
				extra.CommunicationChannel.RaiseDevicePropertyUpdateEvent(new DaliOsmInputSignalEventArgs(inputSignalType, extra.CommunicationChannel.Id, DeviceId, command.Address, 
													   (ushort)command.Data[0], (uint)command.Data[0], MemoryAddressMin, MemoryAddressMax, propObjMasterResolution.Value));
				signalIndicationEndTime = DaliCommand.IncrementUntilMax(HighResolutionCounter.Microseconds, transitionTimeout);
			}
			else
			{
				signalIndicationEndTime = DaliCommand.IncrementUntilMax(HighResolutionCounter.Microseconds, limiterTimeout);
			}
			return true;
		}
		/// <summary>
		/// Set the property values for different input types
		/// </summary>
		/// <param name="devType"></param>
		/// <param name="reset"></param>
		private void UpdateProperties(DaliRealOsmInputDeviceType devType, bool reset)
		{
			// A non-zero plug-and-play value clears the whole master configuration. Zero
			// re-encodes each stored setting for the kind with isUpdate false and marks Modified
			// once at the end; an unknown kind returns without marking.
			if (reset)
			{
				// Reset master configuration
				propObjMasterConfigId.Value = 0;
				propObjMasterConfigId.State = DaliRealDeviceProperty.States.Modified;
			}
			else
			{
				switch (devType)
				{
					case DaliRealOsmInputDeviceType.ButtonSwitchInput:
						UpdateButtonShortPress(propObjBtnShortPress.Value, false);
						UpdateButtonLongPress(propObjBtnLongPress.Value, false);
						UpdateButtonDoublePress(propObjBtnDoublePress.Value, false);
						UpdateButtonSwitch(propObjBtnSwitch.Value, false);
						break;
					case DaliRealOsmInputDeviceType.MotionDetector:
						UpdateMotionDetectorMinBlockTime(propObjPirBlockTimeMin.Value, false);
						UpdateMotionDetectorMaxBlockTime(propObjPirBlockTimeMax.Value, false);
						break;
					case DaliRealOsmInputDeviceType.LightSensor:
						UpdateLightSensorDelta(propObjLsDelta.Value, false);
						UpdateLightSensorSendTimeMin(propObjLsSendTimeMin.Value, false);
						UpdateLightSensorSendTimeMax(propObjLsSendTimeMax.Value, false);
						break;
					default:
						return;
				}
			}

			propObjMasterConfigId.State = DaliRealDeviceProperty.States.Modified;
		}
		/// <summary>
		/// Convert the input channel value into a raw value and signal it
		/// </summary>
		private void UpdateInputChannel()
		{
			// Keeps the top resolution bits of the 16-bit channel: 0xABCD at resolution 12 shifts
			// by 4 to 0xABC, at resolution 8 by 8 to 0xAB.
			uint channel = propObjInputChannel0.Value;
			int shift = 16 - propObjMasterResolution.Value;
			int rawValue = (int)channel >> shift;
			propObjRawValue.UpdateValue((uint)rawValue, DaliRealDeviceProperty.States.Available, false, Guid.Empty);
			signalIndicationEndTime = DaliCommand.IncrementUntilMax(HighResolutionCounter.Microseconds, transitionTimeout);
			// The stored CommandExtra is used because this also runs from property updates that
			// carry no frame; without it no event is raised, but raw value and lux are still
			// updated.
			DaliCommandExtra commandExtra = CommandExtra;
			if (commandExtra != null)
			{
				commandExtra.CommunicationChannel.RaiseDevicePropertyUpdateEvent(new DaliOsmInputSignalEventArgs(DaliOsmInputSignalEventArgs.InputSignalType.LightSensor, commandExtra.CommunicationChannel.Id, DeviceId, ShortAddress,
													   (ushort)propObjRawValue.Value, propObjRawValue.Value, MemoryAddressMin, MemoryAddressMax, propObjMasterResolution.Value));
			}
			CalibrateLsLuxCurrent(rawValue);
		}
		/// <summary>
		/// Maps a raw channel value linearly to lux between LsLuxMin and LsLuxMax: with 0..800 lux,
		/// resolution 8 and raw 128, 800 * (128 / 256) + 0 = 400.
		/// </summary>
		private void CalibrateLsLuxCurrent(int lsChannel)
		{
			// Calculate lux
			int minLux = propObjLsLuxMin.Value;
			int maxLux = propObjLsLuxMax.Value;
			// Filter
			if (minLux >= maxLux)
			{
				propObjLsLuxCurrent.Value = 0;
			}

			double RawValueRange = 1 << propObjMasterResolution.Value;
			double luxRangeNow = maxLux - minLux;
			double scaledRawValue = lsChannel / RawValueRange;
			propObjLsLuxCurrent.UpdateValue((Int32)(luxRangeNow * scaledRawValue + minLux), DaliRealDeviceProperty.States.Available, false, Guid.Empty);
		}
		/// <summary>
		/// Keep device on line: refresh it periodically
		/// </summary>
		/// <param name="extra"></param>
		/// <returns></returns>
		private void KeepDeviceAlive(DaliCommandExtra extra)
		{
			// The passed extra only gates the call; the transaction itself goes through the stored
			// CommandExtra.
			if (extra?.CommunicationChannel == null)
			{
				return;
			}
			// This is not part of the standard, but to be able to detect that this device is off-line
			// we have to update its status once in a while
			if (IsAvailable &&
				(keepDeviceAliveNextTick < HighResolutionCounter.Microseconds))
			{
				// After enqueueing, the next keep-alive is due 5000 microseconds later; a device
				// that is not available is never refreshed.
				CommandExtra?.CommunicationChannel?.EnqueueKeepDeviceAliveTransaction(ShortAddress);
				// Set new time
				keepDeviceAliveNextTick = DaliCommand.IncrementUntilMax(HighResolutionCounter.Microseconds, 5000L);
			}
		}
		/// <summary>
		/// Button short press configuration bit
		/// </summary>
		/// <param name="value"></param>
		/// <param name="isUpdate"></param>
		private void UpdateButtonShortPress(byte value, bool isUpdate)
		{
			// Short press uses bit 0 of the master configuration; long press uses bit 3, double
			// press bit 6 and switch bit 7.
			UpdateMasterConfigBit(0, value != 0, isUpdate);
		}
		/// <summary>
		/// Button long press configuration bit
		/// </summary>
		/// <param name="value"></param>
		/// <param name="isUpdate"></param>
		private void UpdateButtonLongPress(byte value, bool isUpdate)
		{
			UpdateMasterConfigBit(3, value != 0, isUpdate);
		}
		/// <summary>
		/// Button double press configuration bit
		/// </summary>
		/// <param name="value"></param>
		/// <param name="isUpdate"></param>
		private void UpdateButtonDoublePress(byte value, bool isUpdate)
		{
			UpdateMasterConfigBit(6, value != 0, isUpdate);
		}
		/// <summary>
		/// Button switch configuration bit
		/// </summary>
		/// <param name="value"></param>
		/// <param name="isUpdate"></param>
		private void UpdateButtonSwitch(byte value, bool isUpdate)
		{
			UpdateMasterConfigBit(7, value != 0, isUpdate);
		}
		/// <summary>
		/// Motion detector minimum block time (low byte of the master configuration)
		/// </summary>
		/// <param name="output"></param>
		/// <param name="isUpdate"></param>
		private void UpdateMotionDetectorMinBlockTime(byte output, bool isUpdate)
		{
			// The low byte of configuration features caps the minimum block time and a cap of 0
			// skips the setting entirely; cap 60, output 100 and master 0x1200 give 0x123C.
			int val = propObjMasterConfigId.Value;
			int off = propObjConfigFeatures.Value & 0xFF;
			if (off > 0)
			{
				if (output > off)
				{
					output = (byte)off;
				}
				val = output | (val & 0xFF00);
				propObjMasterConfigId.Value = val;
				if (isUpdate)
				{
					propObjMasterConfigId.State = DaliRealDeviceProperty.States.Modified;
				}
			}
		}
		/// <summary>
		/// Motion detector maximum block time (high byte of the master configuration)
		/// </summary>
		/// <param name="output"></param>
		/// <param name="isUpdate"></param>
		private void UpdateMotionDetectorMaxBlockTime(byte output, bool isUpdate)
		{
			int val = propObjMasterConfigId.Value;
			// The high byte of configuration features caps the maximum block time and 0 skips it;
			// cap 40, output 50 and master 0x0034 give 0x2834.
			int off = (propObjConfigFeatures.Value & 0xFF00) >> 8;
			if (off > 0)
			{
				if (output > off)
				{
					output = (byte)off;
				}
				val = output << 8 | (val & 0x00FF);
				propObjMasterConfigId.Value = val;
				if (isUpdate)
				{
					propObjMasterConfigId.State = DaliRealDeviceProperty.States.Modified;
				}
			}
		}
		/// <summary>
		/// Light sensor delta (bits 0..2 of the master configuration)
		/// </summary>
		/// <param name="output"></param>
		/// <param name="isUpdate"></param>
		private void UpdateLightSensorDelta(byte output, bool isUpdate)
		{
			// Delta values 3..24 map to 0..7, so 12 gives 3. Values below 3 are held at 0.
			int delta = ((output / 3) - 1);
			if (delta < 0)
			{
				delta = 0;
			}
			if (delta > 7)
			{
				delta = 7;
			}
			int val = propObjMasterConfigId.Value;
			// The lowest three feature bits cap the delta and 0 skips the setting; bits 3..15 of
			// the master configuration are kept.
			int off = (propObjConfigFeatures.Value & 0b111);
			if (off > 0)
			{
				if (delta > off)
				{
					delta = (byte)off;
				}
				val = (delta & 0b000111) | (val & 0xFFF8);
				propObjMasterConfigId.Value = val;
				if (isUpdate)
				{
					propObjMasterConfigId.State = DaliRealDeviceProperty.States.Modified;
				}
			}
		}
		/// <summary>
		/// Light sensor minimum send time (bits 3..8 of the master configuration)
		/// </summary>
		/// <param name="output"></param>
		/// <param name="isUpdate"></param>
		private void UpdateLightSensorSendTimeMin(double output, bool isUpdate)
		{
			// Counts 0.25 steps, so 2.5 gives 10, stored as 10 << 3 = 0x50; feature bits 3..8 cap
			// the count, 0 skips it, and master bits 0..2 and 9..15 are kept.
			var times = (int)(output / 0.25);
			if (times > 63)
			{
				times = 63;
			}
			int val = propObjMasterConfigId.Value;
			int off = ((propObjConfigFeatures.Value >> 3) & 0x3F);
			if (off > 0)
			{
				if (times > off)
				{
					times = (byte)off;
				}
				val = (times << 3) | (val & 0xFE07);
				propObjMasterConfigId.Value = val;
				if (isUpdate)
				{
					propObjMasterConfigId.State = DaliRealDeviceProperty.States.Modified;
				}
			}
		}
		/// <summary>
		/// Light sensor maximum send time (bits 9..13 of the master configuration)
		/// </summary>
		/// <param name="output"></param>
		/// <param name="isUpdate"></param>
		private void UpdateLightSensorSendTimeMax(byte output, bool isUpdate)
		{
			// Counts steps of 5 with integer division, so 100 gives 20, stored as 20 << 9 =
			// 0x2800; feature bits 9..13 cap the count, 0 skips it, and master bits 0..8 are kept.
			var times = output / 5;
			if (times > 31)
			{
				times = 31;
			}
			int val = propObjMasterConfigId.Value;
			int off = ((propObjConfigFeatures.Value >> 9) & 0x1F);
			if (off > 0)
			{
				if (times > off)
				{
					times = (byte)off;
				}
				val = (times << 9) | (val & 0x01FF);
				propObjMasterConfigId.Value = val;
				if (isUpdate)
				{
					propObjMasterConfigId.State = DaliRealDeviceProperty.States.Modified;
				}
			}
		}
		/// <summary>
		/// Set or clear a single bit of the master configuration
		/// </summary>
		/// <param name="output"></param>
		/// <param name="isOn"></param>
		/// <param name="isUpdate"></param>
		private void UpdateMasterConfigBit(int output, bool isOn, bool isUpdate)
		{
			// Unlike the field encoders this applies no configuration features cap: the bit at
			// index output is set to isOn whatever the features allow.
			var val = propObjMasterConfigId.Value;

			val = DaliCommand.SetSpecificBitValue(val, output, isOn);
			propObjMasterConfigId.Value = val;
			if (isUpdate)
			{
				propObjMasterConfigId.State = DaliRealDeviceProperty.States.Modified;
			}
		}
		#endregion Additional methods
	}
}
