/*
 * Models the input instances of one DALI device and routes bus traffic and property changes to
 * them. DaliInpInstances keys each DaliInpInstance by its instance number and builds the subclass
 * that matches the reported type in AddInstance. It then passes forward frames, property changes,
 * resets and reports on to the instances. Each instance creates its property objects on the
 * device's shared Particles store and turns a 10-bit frame payload into a value scaled to its
 * resolution. When that value fits its Mask, the instance notifies the parent's device events. The
 * timing of that check sets a latch window, which VisualizeScriptColor uses to blink the
 * visualization colour.
 */
using System;
using System.Collections.Generic;
using Torverex.Base.Utils;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Dali.Annotations;

namespace Torverex.Dali.Device
{
	#region DaliInstancesInp
	
	/// <summary>
	/// Base class for input instances
	/// </summary>
	internal class DaliInpInstance 
	{
		#region Constructor
		
		/// <summary>
		/// Throws ArgumentNullException when the device or its Properties is null, so every
		/// instance has a property store. All fields are set before any property object is created.
		/// The ids are built from propIdPrefix, which is empty here, so each id is the bare
		/// constant.
		/// </summary>
		public DaliInpInstance(byte instance, byte inputInstanceType, [NotNull] DaliDevice device, DaliDeviceType instanceType)
		{
			Instance = instance;
			InputInstanceType = inputInstanceType;
			Device = device ?? throw new ArgumentNullException( nameof( device ) );
			InstanceType = instanceType;
			
			Properties = Device.Properties ?? throw new ArgumentNullException( nameof( Device.Properties ) );
			
			shortInput = 0;
			Reported = default( DaliDevicesEventArgs.DevicesEventType );

			propIdPrefix = string.Empty;

			delayLatch = 0;
			// Length of the latch window armed after a successful check, added to the microsecond
			// counter in SetDelayLatchTime; a failed check arms only 100.
			delayLatchTime = 5000;

			evenBlink = false;

			// Create device properties

			Mask = 1023;

			// Mask has just been set to 1023, the full 10-bit range a frame carries, and keeps
			// that value until OnPropValueChanged recomputes it from the resolution.
			PropObjInstanceId = new PropertyObjectGuid(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceId,
				Prop.PropType.Properties,
				DaliPropUsage.PropUsage.None,
				DaliPropUsage.PropUsage.None,
				Guid.Empty,
				Prop.PropPriority.Mandatory,
				0,
				false, 
				Instance );
			
			// The poll-rate property must be created before the value latch, because the latch
			// takes the poll rate's current value as its poll interval.
			PropObjValuePollRateInMs = new PropertyObjectUInt(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceValuePollRateInMs,
				Prop.PropType.Properties,
				DaliPropUsage.PropUsage.None,
				DaliPropUsage.PropUsage.None,
				0,
				0, uint.MaxValue,
				Prop.PropPriority.Mandatory,
				0,
				true,
				Instance );
			
			// Received values of this latch reach OnPropValueChanged and are compared with Mask in
			// NotifyPropValueIfAvailable, not with the limits given here.
			PropObjValueLatch = new PropertyObjectULong(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceValueData,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.None,
				DaliPropUsage.PropUsage.InpGetInstanceValueLatch,
				0, 0, ulong.MaxValue, // These limits are checked separately
				Prop.PropPriority.Mandatory,
				PropObjValuePollRateInMs.Value,
				true,
				Instance );
			
			// Changes to its value set resolution and Mask through OnPropValueChanged, and its
			// availability gates every input notification.
			PropObjResolution = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceResolution,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.None,
				DaliPropUsage.PropUsage.InpGetInstanceResolution,
				0,
				0, 255,
				Prop.PropPriority.Standard,
				0,
				true,
				Instance );
			
			PropObjEventScheme = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceEventScheme,
				Prop.PropType.Methods,
				DaliPropUsage.PropUsage.InpSetInstanceEventScheme,
				DaliPropUsage.PropUsage.InpGetInstanceEventScheme,
				2, 0, 255,
				Prop.PropPriority.Optional,
				0,
				true,
				Instance );
			
			PropObjEventPriority = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceEventPriority,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.InpSetInstanceEventPriority,
				DaliPropUsage.PropUsage.InpGetInstanceEventPriority,
				4, 2, 5,
				Prop.PropPriority.Standard,
				0,
				true,
				Instance );
			
			PropObjEventFilter = new PropertyObjectUInt(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceEventFilter,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.InpSetInstanceEventFilter,
				DaliPropUsage.PropUsage.InpGetInstanceEventFilter,
				0, 0, 0x00FFFFFF, // This is the biggest possible value given in the DALI specification incl. extension code
				Prop.PropPriority.Standard,
				0,
				true,
				Instance );
			
			PropObjPrimaryGroup = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceEventPrimaryGroup,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.InpSetInstancePrimaryGroup,
				DaliPropUsage.PropUsage.InpGetInstancePrimaryGroup,
				0, 
				0, 255,
				Prop.PropPriority.Standard,
				0,
				false,
				Instance );
			
			PropObjGroup1 = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceEventGroup1,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.InpSetInstanceGroup1,
				DaliPropUsage.PropUsage.InpGetInstanceGroup1,
				0, 
				0, 255, // Incl. "no_group" code
				Prop.PropPriority.Standard,
				0,
				false,
				Instance );
			
			PropObjGroup2 = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceEventGroup2,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.InpSetInstanceGroup2,
				DaliPropUsage.PropUsage.InpGetInstanceGroup2,
				0, 
				0, 255, // Incl. "no_group" code
				Prop.PropPriority.Standard,
				0,
				false,
				Instance );
			
			PropObjFeaturesSupported = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceFeaturesSupported,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.None,
				DaliPropUsage.PropUsage.InpGetInstanceFeaturesSupported,
				0, 
				0, 255, 
				Prop.PropPriority.Standard,
				0,
				false,
				Instance );
			
			PropObjStatus = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceStatus,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.None,
				DaliPropUsage.PropUsage.InpGetInstanceStatus,
				0, 
				0, 255,
				Prop.PropPriority.Standard,
				0,
				false,
				Instance );
			
			// Holds the packed colour that VisualizeScriptColor writes.
			PropObjArgbVisualization = new PropertyObjectUInt(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdArgbVisualization,
				Prop.PropType.Properties,
				DaliPropUsage.PropUsage.None,
				DaliPropUsage.PropUsage.None,
				0xFF000000, 
				0, 0xFFFFFFFF,
				Prop.PropPriority.Mandatory,
				0,
				true,
				Instance );
		}
		
		#endregion
		
		#region Public Variables
		
		/// <summary>
		/// Shared property store of the owning device; it is passed to every property object this
		/// instance creates.
		/// </summary>
		public Particles Properties { get; }

		public PropertyObjectGuid PropObjInstanceId
		{
			get => propObjInstanceId;
			protected set => propObjInstanceId = value;
		}

		public PropertyObjectByte PropObjResolution
		{
			get => propObjResolution;
			protected set => propObjResolution = value;
		}

		public PropertyObjectUInt PropObjValuePollRateInMs
		{
			get => propObjValuePollRateInMs;
			protected set => propObjValuePollRateInMs = value;
		}

		public PropertyObjectULong PropObjValueLatch
		{
			get => propObjValueLatch;
			protected set => propObjValueLatch = value;
		}

		public PropertyObjectByte PropObjEventPriority
		{
			get => propObjEventPriority;
			protected set => propObjEventPriority = value;
		}

		public PropertyObjectByte PropObjEventScheme
		{
			get => propObjEventScheme;
			protected set => propObjEventScheme = value;
		}

		public PropertyObjectUInt PropObjEventFilter
		{
			get => propObjEventFilter;
			protected set => propObjEventFilter = value;
		}

		public PropertyObjectByte PropObjPrimaryGroup
		{
			get => propObjPrimaryGroup;
			protected set => propObjPrimaryGroup = value;
		}

		public PropertyObjectByte PropObjGroup1
		{
			get => propObjGroup1;
			protected set => propObjGroup1 = value;
		}

		public PropertyObjectByte PropObjGroup2
		{
			get => propObjGroup2;
			protected set => propObjGroup2 = value;
		}

		public PropertyObjectByte PropObjFeaturesSupported
		{
			get => propObjFeaturesSupported;
			protected set => propObjFeaturesSupported = value;
		}

		public PropertyObjectByte PropObjStatus
		{
			get => propObjStatus;
			protected set => propObjStatus = value;
		}

		public PropertyObjectUInt PropObjArgbVisualization
		{
			get => propObjArgbVisualization;
			protected set => propObjArgbVisualization = value;
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Builds a 10-bit raw value from the low two bits of Data[1] and all of Data[0], then
		/// scales it to the cached resolution. Above 10 bits the value is shifted left. At 1 to 10
		/// bits it is masked to that many bits. At any other resolution, including the initial 0,
		/// the mask stays 0, so the value becomes 0. Example: Data[1]=0x02 and Data[0]=0x10 give
		/// 0x210 = 528; at resolution 12 that becomes 528 &lt;&lt; 2 = 2112, and at resolution 8 it
		/// becomes 528 &amp; 0xFF = 16.
		/// </summary>
		public virtual void HandleForwardFrame(DaliForwardFrame frame, DaliBusType type)
		{
			shortInput = (ushort)( ( ( frame.Data[1] & 0x03 ) << 8 ) + frame.Data[0] );

			if ( resolution > 10 )
			{
				shortInput2 = ( (ulong)shortInput ) << ( resolution - 10 );
			}
			else
			{
				int mask = 0;
				switch ( resolution )
				{
					case 1:
						mask = 0x01;
						break;
					case 2:
						mask = 0x03;
						break;
					case 3:
						mask = 0x07;
						break;
					case 4:
						mask = 0x0F;
						break;
					case 5:
						mask = 0x1F;
						break;
					case 6:
						mask = 0x3F;
						break;
					case 7:
						mask = 0x7F;
						break;
					case 8:
						mask = 0xFF;
						break;
					case 9:
						mask = 0x1FF;
						break;
					case 10:
						mask = 0x3FF;
						break;
				}
				shortInput2 = (ulong)( shortInput & mask );
			}

			// Runs for every frame: it decides whether to notify and always rearms the latch
			// window.
			NotifyPropValueIfAvailable();

		}

		/// <summary>
		/// Hook for subclasses to supply the colour shown when the blink brightness is 0. The base
		/// leaves all components as passed in: red, green and blue at 0 and alpha at 254.
		/// </summary>
		public virtual void GenerateScriptColorArgbYBitArray(ref byte a, ref byte r, ref byte g, ref byte b)
		{
		}

		/// <summary>
		/// Set script color visualization.
		/// </summary>
		public virtual void VisualizeScriptColor()
		{
			// Flips on every call, so the highlighted phase can only occur on alternate calls.
			evenBlink = !evenBlink;

			// Color visualization for this instance
			byte brightness;
			{
				// Full brightness needs both the even phase and a latch deadline still ahead of
				// the microsecond counter. Once the window set by SetDelayLatchTime has passed,
				// every call takes the dark branch.
				if ( evenBlink && delayLatch > HighResolutionCounter.Microseconds )
				{
					brightness = GetVisibilityForDelayLatch( true );
				}
				else
				{
					brightness = GetVisibilityForDelayLatch( false );
				}
			}

			// Alpha is 255 only when brightness is full, otherwise 254; a subclass may still
			// change it through the ref parameter.
			byte alpha		= ( brightness == 255 ) ? (byte)255 : (byte)254;
			byte red		= 0;
			byte green		= 0;
			byte blue		= 0;

			GenerateScriptColorArgbYBitArray( ref alpha, ref red, ref green, ref blue );

			// Any nonzero brightness shows red at that brightness and discards the subclass
			// colours; only a brightness of 0 uses them.
			uint newArgb = ( brightness > 0 ) ? 
				DaliGeneric.ArgbToUInt( alpha, brightness, 0, 0 ):
				DaliGeneric.ArgbToUInt( alpha, red, green, blue );

			if ( PropObjArgbVisualization.Value != newArgb )
			{
				PropObjArgbVisualization.Set( newArgb, Prop.PropType.Received, false, PropObjInstanceId.Value );
			}
		}

		/// <summary>
		/// Recomputes resolution and Mask when the resolution property changes. For input type 4,
		/// resolutions up to 10 give 2^n - 1, and larger ones give 1023 shifted left by n - 10 (the
		/// subtraction binds before the shift), matching the shifted values HandleForwardFrame
		/// produces. Every other type uses 2^n - 1. Example: resolution 12 gives 4092 for type 4
		/// and 4095 otherwise, while resolution 8 gives 255 for both. A received value-latch update
		/// replaces the scaled value directly and notifies, leaving shortInput at its last frame
		/// value.
		/// </summary>
		public virtual void OnPropValueChanged(Prop prop)
		{
			if ( prop.Id == PropObjResolution.Id )
			{
				resolution = PropObjResolution.Value;

				if ( InputInstanceType == 4 )
				{
					if ( PropObjResolution.Value <= 10 )
					{
						Mask = (ulong)( ( 1 << PropObjResolution.Value ) - 1 );
					}
					else
					{
						Mask = (ulong)( 1023 << PropObjResolution.Value - 10 );
					}
				}
				else // standard;
				{
					Mask = (ulong)( ( 1 << PropObjResolution.Value ) - 1 );
				}
			}
			else if ( prop.Id == PropObjValueLatch.Id && prop.Type == Prop.PropType.Received )
			{
				if ( prop is PropertyObjectULong latch )
				{
					shortInput2 = latch.Value;
					NotifyPropValueIfAvailable();
				}
			}
		}
		
		/// <summary>
		/// Reacts only to the poll-rate property. The latch's poll interval is copied from the poll
		/// rate's current value. When the poll rate is in the Methods state, the requested rate is
		/// stored as Received, and the latch priority becomes Mandatory for a rate of 0 and Polled
		/// for any other rate.
		/// </summary>
		public virtual void OnDevicePropertyValueChanged(DaliDevicePropertyEventArgs args)
		{
			if ( args.PropertyId == PropObjValuePollRateInMs.Id )
			{
				PropObjValueLatch.PollIntervalInMs = PropObjValuePollRateInMs.Value;

				if ( PropObjValuePollRateInMs.Type == Prop.PropType.Methods )
				{
					PropObjValueLatch.Priority = ( (uint)args.Value == 0U ) ? Prop.PropPriority.Mandatory : Prop.PropPriority.Polled;
					
					PropObjValuePollRateInMs.Set( (uint)args.Value, Prop.PropType.Received, true );
				}
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Restores the event scheme to 2 and switches polling off; the latch interval is copied
		/// after the poll rate is reset, not before.
		/// </summary>
		public void ResetValues()
		{
			PropObjEventScheme.Set( (byte)2, Prop.PropType.Methods );
			PropObjValuePollRateInMs.Set( 0, Prop.PropType.Received ); // Polling is off
			PropObjValueLatch.PollIntervalInMs = PropObjValuePollRateInMs.Value;
		}

		#endregion

		#region Protection/Privacy Members

		/// <summary>
		/// Notifies only when the scaled value is within Mask and the resolution property is
		/// available. The check, not the delivery, decides the window: a passing check arms
		/// delayLatchTime even when the device has no parent. Example: with Mask 255, a value of 16
		/// notifies, while a received latch value of 300 does not and arms only 100.
		/// </summary>
		protected void NotifyPropValueIfAvailable()
		{
			bool shortPoll = true;

			if ( shortInput2 <= Mask && PropObjResolution.PropAvailability > 0 )
			{
				shortPoll = false;
				Device?.Parent?.DeviceEvents.Notify(
					new DaliStdInputSignalEventArgs(
						Device.Parent.DeviceEvents.Id,
						PropObjInstanceId.Value,
						Device.ShortAddress,
						Instance,
						InputInstanceType,
						shortInput,
						shortInput2,
						0,
						Mask,
						PropObjResolution.Value));
			}

			SetDelayLatchTime( shortPoll );
		}

		/// <summary>
		/// Stores the deadline that VisualizeScriptColor compares against: the counter now plus 100
		/// for a short poll, or plus delayLatchTime otherwise.
		/// </summary>
		protected void SetDelayLatchTime(bool shortPoll)
		{
			delayLatch = PmOps.Add( HighResolutionCounter.Microseconds, shortPoll ? 100 : delayLatchTime );
		}

		#endregion
		
		#region Private Methods

		/// <summary>
		/// Base mapping of the latch phase to brightness, either full or off; any nonzero value an
		/// override returns is shown as red.
		/// </summary>
		protected virtual byte GetVisibilityForDelayLatch( bool brighten )
		{
			return brighten ? (byte)255 : (byte)0;
		}

		#endregion

		
		#region Protection/Privacy Properties

		public readonly string propIdPrefix;
		
		public readonly byte Instance;
		public readonly byte InputInstanceType;
		
		protected ushort shortInput;

		#endregion

		#region Internal

		protected readonly DaliDevice Device;

		public readonly DaliDeviceType InstanceType;

		private PropertyObjectGuid propObjInstanceId;
		
		private PropertyObjectByte propObjResolution;
		private PropertyObjectUInt propObjValuePollRateInMs;
		private PropertyObjectULong propObjValueLatch;
		
		private PropertyObjectByte propObjEventPriority;
		private PropertyObjectByte propObjEventScheme;
		private PropertyObjectUInt propObjEventFilter;
		private PropertyObjectByte propObjPrimaryGroup;
		private PropertyObjectByte propObjGroup1;
		private PropertyObjectByte propObjGroup2;

		private PropertyObjectByte propObjFeaturesSupported;
		private PropertyObjectByte propObjStatus;

		private PropertyObjectUInt propObjArgbVisualization;

		/// <summary>
		/// Value scaled to the resolution, set from a frame or a received latch; it is compared
		/// with Mask and used by subclasses for visualization.
		/// </summary>
		protected ulong shortInput2 = 0;
		
		private readonly long delayLatchTime;
		/// <summary>
		/// Deadline on the microsecond counter up to which the highlight may show; it stays 0 until
		/// the first check runs.
		/// </summary>
		private long delayLatch;

		/// <summary>
		/// Cached resolution, 0 until the resolution property changes; at 0, HandleForwardFrame
		/// yields 0 for every frame.
		/// </summary>
		private byte resolution = 0;

		protected ulong Mask;

		private bool evenBlink;
		
		// Last event
		public DaliDevicesEventArgs.DevicesEventType Reported;
		
		#endregion
	}

	/// <summary>
	/// Collection of the input instances of a device
	/// </summary>
	internal sealed class DaliInpInstances : IDisposable
	{
		#region Constructor

		public DaliInpInstances(DaliDevice device)
		{
			Device = device ?? throw new ArgumentNullException( nameof( device ) );
			instances = new Dictionary<byte, DaliInpInstance>();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Disposes the device passed to the constructor; the instances themselves are not touched.
		/// </summary>
		public void Dispose()
		{
			Device?.Dispose();
		}

		/// <summary>
		/// Accepts instance numbers and types from 0 to 31 and rejects a number already present.
		/// Types defined in DaliInputInstanceType map to their subclass. Any other value, including
		/// defined names without a case, becomes DaliInpInstanceUnknown reported as InputGeneric.
		/// Any exception returns false; if it comes from raising the Added event, the instance has
		/// already been stored.
		/// </summary>
		public bool AddInstance(byte instance, byte instanceType)
		{
			if ( instance > 31 || instanceType > 31 )
			{
				return false;
			}

			if ( instances.ContainsKey( instance ) )
			{
				return false;
			}

			try
			{
				DaliInpInstance inpInstance;

				if ( Enum.IsDefined( typeof( DaliInputInstanceType ), instanceType ) )
				{
					switch ( (DaliInputInstanceType)instanceType )
					{
						case DaliInputInstanceType.Generic:
							inpInstance = new DaliInpInstanceGeneric( instance, Device, DaliDeviceType.InputGeneric );
							break;
						case DaliInputInstanceType.PushButton:
							inpInstance = new DaliInpInstancePushButton( instance, Device, DaliDeviceType.InputPushButton );
							break;
						case DaliInputInstanceType.AbsoluteInput:
							inpInstance = new DaliInpInstanceAbsoluteInput( instance, Device, DaliDeviceType.InputAbsoluteInput );
							break;
						case DaliInputInstanceType.OccupancySensor:
							inpInstance = new DaliInpInstanceLs( instance, Device, DaliDeviceType.InputOccupancySensor );
							break;
						case DaliInputInstanceType.LightSensor:
							inpInstance = new DaliInpInstanceLi( instance, Device, DaliDeviceType.InputLightSensor );
							break;
						default:
							inpInstance = new DaliInpInstanceUnknown( instance, instanceType, Device, DaliDeviceType.InputGeneric );
							break;
					}
				}
				else
				{
					inpInstance = new DaliInpInstanceUnknown( instance, instanceType, Device, DaliDeviceType.InputGeneric );
				}

				instances.Add( instance, inpInstance );

				// The Added event is raised only when the device has a parent with device events;
				// otherwise the instance is stored without an event.
				var deviceEvents = Device?.Parent?.DeviceEvents;
				if ( deviceEvents != null )
				{
					deviceEvents.Raise(
						new DaliDevicesEventArgs(
							DaliDevicesEventArgs.DevicesEventType.Added,
							deviceEvents.Id,
							inpInstance.PropObjInstanceId.Value,
							deviceEvents.LineNo,
							DaliProtocolType.DaliInput,
							Device.ShortAddress,
							inpInstance.InstanceType,
							false,
							instance ) );
				}
			}
			catch ( Exception )
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Records the event type on every instance even when there are no parent events, then
		/// raises one event per instance carrying its own id and type.
		/// </summary>
		public void ReportAll(DaliDevicesEventArgs.DevicesEventType eventType)
		{
			var deviceEvents = Device?.Parent?.DeviceEvents;

			foreach ( KeyValuePair<byte, DaliInpInstance> entry in instances )
			{
				entry.Value.Reported = eventType;

				if ( deviceEvents != null )
				{
					deviceEvents.Raise(
						new DaliDevicesEventArgs(
							eventType,
							deviceEvents.Id,
							entry.Value.PropObjInstanceId.Value,
							deviceEvents.LineNo,
							DaliProtocolType.DaliInput,
							Device.ShortAddress,
							entry.Value.InstanceType,
							false,
							entry.Value.Instance ) );
				}
			}
		}

		/// <summary>
		/// Routes only frames addressed to an instance sub-address; frames for an unknown instance
		/// number are dropped.
		/// </summary>
		public void HandleForwardFrame(DaliForwardFrame frame, DaliBusType type)
		{
			if ( frame.SubAddressType != DaliSubAddressType.Instance )
			{
				return;
			}

			if ( instances.TryGetValue( frame.SubAddress, out DaliInpInstance inpInstance ) )
			{
				inpInstance?.HandleForwardFrame( frame, type );
			}
		}

		public void VisualizeScriptColor()
		{
			foreach ( KeyValuePair<byte, DaliInpInstance> entry in instances )
			{
				entry.Value?.VisualizeScriptColor();
			}
		}

		public void OnPropValueChanged(Prop prop)
		{
			foreach ( KeyValuePair<byte, DaliInpInstance> entry in instances )
			{
				entry.Value.OnPropValueChanged( prop );
			}
		}

		/// <summary>
		/// Bit n of the clear mask resets the id GUID of instance n to Guid.Empty; for example, 0x5
		/// clears instances 0 and 2. Set bits without a matching instance are ignored. The
		/// arguments are then passed to every instance, whatever the property.
		/// </summary>
		public void OnDevicePropertyValueChanged(DaliDevicePropertyEventArgs args)
		{
			if ( args.BasePropertyId == DaliDevicePropertyIds.PropIdInpClearInstanceIds )
			{
				uint clearMask = (uint)args.Value;

				for ( int index = 0; index < 32; index++ )
				{
					uint bit = 1U << index;

					if ( ( clearMask & bit ) == bit && instances.TryGetValue( (byte)index, out DaliInpInstance inpInstance ) )
					{
						inpInstance.PropObjInstanceId.Value = Guid.Empty;
					}
				}
			}

			foreach ( KeyValuePair<byte, DaliInpInstance> entry in instances )
			{
				entry.Value.OnDevicePropertyValueChanged( args );
			}
		}

		/// <summary>
		/// Raises one Identify event per instance with the given state. Each event carries the
		/// device's own id, address and type, and the instance number is its only per-instance
		/// field.
		/// </summary>
		public void ReportInstanceState(bool state)
		{
			foreach ( KeyValuePair<byte, DaliInpInstance> entry in instances )
			{
				Device?.Parent?.DeviceEvents.Raise(
					new DaliDevicesEventArgs(
						DaliDevicesEventArgs.DevicesEventType.Identify,
						Device.Parent.DeviceEvents.Id,
						Device.DeviceId,
						Device.Parent.DeviceEvents.LineNo,
						Device.DaliDeviceAddress.ProtocolType,
						Device.DaliDeviceAddress.ShortAddress,
						Device.DeviceType,
						state,
						entry.Key ) );
			}
		}

		public void ResetValues()
		{
			foreach ( KeyValuePair<byte, DaliInpInstance> entry in instances )
			{
				entry.Value.ResetValues();
			}
		}

		#endregion

		#region Internal

		public readonly DaliDevice Device;

		private readonly Dictionary<byte, DaliInpInstance> instances;

		#endregion
	}
	
	#endregion
}
