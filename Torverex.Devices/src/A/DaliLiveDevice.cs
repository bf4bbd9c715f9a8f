/*
 * Represents one DALI control gear seen live on a bus line, addressed by its short address. It
 * tracks online, collision, line-ready and system-device-assignment state, turns them into a
 * status text and an editability flag, and raises change events. The Set* methods copy values read
 * from the gear into the DaliDeviceConfiguration without touching the bus. The SendDali* methods,
 * SetLevel and ToggleBallastOnOff send instant commands through the line engine. Assigning a
 * system device takes over its name and follows its renames; removing it restores the
 * address-based default name.
 */
using System;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.Devices.Property;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Dali;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology;
using Torverex.Devices.Interfaces.Dali.Topology;

namespace A
{
	internal sealed class DaliLiveDevice : BBM<DaliDeviceAddress>, ILiveDaliDevice, ILiveDevice<DaliDeviceAddress>, ILiveDevice
	{
		private readonly IDaliLineEngine lineEngine;

		/// <summary>
		/// Guards only deviceStatus, so reads and writes of the status text from different threads
		/// see a consistent value.
		/// </summary>
		private readonly object statusLock;

		private ISystemDevice assignedSystemDevice;

		private bool isDeviceNotificationEnabled;

		private string deviceStatus;

		private bool isOnline;

		private bool isLineReady;

		private bool hasSystemDevice;

		private bool isLivePropertyEditable;

		private bool isDt6DimmingCurveSupport;

		private bool isDt8ColorTemperatureSupport;

		private bool isDt8ColorRgbSupport;

		private readonly DaliDeviceAddress realDeviceAddress;

		private readonly ISystemDeviceType deviceType;

		private bool isCollision;

		/// <summary>
		/// Set to true in the constructor and never changed afterwards, so IsAvailable is always
		/// true for this class.
		/// </summary>
		private readonly bool isAvailable;

		private IDeviceConfiguration deviceConfiguration;

		private DaliBallastDimmingCurveType dimmingCurve;

		public DaliDeviceAddress RealDeviceAddress => realDeviceAddress;

		public ISystemDeviceType Type => deviceType;

		public bool IsCollision
		{
			get
			{
				return isCollision;
			}
			private set
			{
				isCollision = value;
			}
		}

		public override bool IsOnline => isOnline;

		public override bool IsAvailable => isAvailable;

		public string DeviceStatus
		{
			get
			{
				lock (statusLock)
				{
					return deviceStatus;
				}
			}
			set
			{
				lock (statusLock)
				{
					// Returning early for an equal value means the configuration is only told
					// about real changes.
					if (deviceStatus == value)
					{
						return;
					}
					deviceStatus = value;
				}
				// The push runs outside the lock and reads the value back through the getter. If
				// another thread changed the status in the meantime, the newer value is what gets
				// forwarded.
				if (DeviceConfiguration is DaliDeviceConfiguration daliDeviceConfiguration)
				{
					daliDeviceConfiguration.E(DeviceStatus);
				}
			}
		}

		public override bool IsDeviceNotificationEnabled
		{
			get
			{
				return isDeviceNotificationEnabled;
			}
			set
			{
				// The flag is stored whenever it changes, but a command is sent only for valid
				// DALI short addresses (0 to 63). An address of 64 or more updates the flag
				// silently.
				if (value != isDeviceNotificationEnabled)
				{
					isDeviceNotificationEnabled = value;
					if (RealDeviceAddress.ShortAddress < 64)
					{
						// The payload is 1 to enable and 0 to disable.
						lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.EnableDeviceType, value ? 1u : 0u));
					}
				}
			}
		}

		public override IDeviceConfiguration DeviceConfiguration
		{
			get
			{
				return deviceConfiguration;
			}
			protected set
			{
				deviceConfiguration = value;
			}
		}

		public bool HasSystemDevice
		{
			get
			{
				return hasSystemDevice;
			}
			set
			{
				if (hasSystemDevice != value)
				{
					// Status and editability are recomputed before HasSystemDeviceChanged fires,
					// so handlers already see the new derived state.
					hasSystemDevice = value;
					UpdateDeviceStatus();
					UpdateIsLivePropertyEditable();
					HasSystemDeviceChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public bool IsLivePropertyEditable
		{
			get
			{
				return isLivePropertyEditable;
			}
			set
			{
				if (isLivePropertyEditable != value)
				{
					isLivePropertyEditable = value;
					OnIsLivePropertyEditableChanged(EventArgs.Empty);
				}
			}
		}

		public bool IsLineReady
		{
			get
			{
				return isLineReady;
			}
			set
			{
				if (isLineReady != value)
				{
					isLineReady = value;
					// Line readiness is one of the three inputs to IsLivePropertyEditable, so that
					// flag is re-derived on every change.
					UpdateIsLivePropertyEditable();
				}
			}
		}

		/// <summary>
		/// Plain storage with no change event. SetBallastDimmingCurve keeps it in step with the
		/// configuration, but the SendDali level commands read the curve from the configuration,
		/// not from here.
		/// </summary>
		public DaliBallastDimmingCurveType DimmingCurve
		{
			get
			{
				return dimmingCurve;
			}
			set
			{
				dimmingCurve = value;
			}
		}

		public bool IsDt6DimmingCurveSupport
		{
			get
			{
				return isDt6DimmingCurveSupport;
			}
			set
			{
				if (isDt6DimmingCurveSupport != value)
				{
					isDt6DimmingCurveSupport = value;
					OnIsDt6DimmingCurveSupportChanged(EventArgs.Empty);
				}
			}
		}

		public bool IsDt8ColorTemperatureSupport
		{
			get
			{
				return isDt8ColorTemperatureSupport;
			}
			set
			{
				if (isDt8ColorTemperatureSupport != value)
				{
					isDt8ColorTemperatureSupport = value;
					OnIsDt8ColorTemperatureSupportChanged(EventArgs.Empty);
				}
			}
		}

		public bool IsDt8ColorRgbSupport
		{
			get
			{
				return isDt8ColorRgbSupport;
			}
			set
			{
				if (isDt8ColorRgbSupport != value)
				{
					isDt8ColorRgbSupport = value;
					OnIsDt8ColorRgbSupportChanged(EventArgs.Empty);
				}
			}
		}

		public event EventHandler IsLivePropertyEditableChanged;

		public event EventHandler IsDt6DimmingCurveSupportChanged;

		public event EventHandler IsDt8ColorTemperatureSupportChanged;

		public event EventHandler IsDt8ColorRgbSupportChanged;

		public event EventHandler IsCollisionChanged;

		public event EventHandler HasSystemDeviceChanged;

		public DaliLiveDevice(IDevicesManager manager, DaliDeviceAddress address, IDaliLineEngine engine, ISystemDeviceType type, StringPropertyDescriptor descriptor, bool isCollision)
			: base(manager, LiveDeviceType.Input)
		{
			statusLock = new object();
			isAvailable = true;
			realDeviceAddress = address;
			lineEngine = engine;
			isOnline = false;
			isLivePropertyEditable = false;
			// Logarithmic is the starting curve until SetBallastDimmingCurve reports the gear's
			// real one.
			DimmingCurve = DaliBallastDimmingCurveType.Logarithmic;
			isDt6DimmingCurveSupport = false;
			// Goes through the private setter, which raises no event, so nothing fires during
			// construction.
			IsCollision = isCollision;
			DoUpdateSystemDeviceNameOnLiveDeviceNameChanged = false;
			deviceType = type;
			// Must come after realDeviceAddress and deviceType are assigned. GetDefaultName reads
			// the address and, for protocols other than Dali1 and Dali2, the type's name.
			DeviceConfiguration = new DaliDeviceConfiguration(this, RealDeviceAddress.ProtocolType, GetDefaultName(), descriptor);
			Identifier = RealDeviceAddress;
			// isLineReady starts false, so the device is not live-editable until the engine
			// reports a ShortCircuitEnded event.
			lineEngine.LineEngineChanged += OnLineEngineChanged;
			MM(new ILiveBusInterface[1]
			{
				new TBM(this, DaliLineInputBusInterface.Type)
			});
		}

		public override void AssignSystemDevice(ISystemDevice systemDevice)
		{
			// A device of a different type is ignored without error. The cast below throws
			// InvalidCastException if a matching-type object is not a SystemDevice.
			if ((systemDevice?.Type) == Type)
			{
				SetSystemDevice((SystemDevice)systemDevice);
				// Name takeover and the rename subscription happen only when the system device has
				// a non-empty name. A nameless device is still assigned but its later renames are
				// not followed.
				if (!string.IsNullOrEmpty(((IAttributedElement)assignedSystemDevice)?.Name))
				{
					UpdateName(((IAttributedElement)assignedSystemDevice).Name);
					((IAttributedElement)assignedSystemDevice).Model.AttributeChanged += OnSystemDeviceAttributeChanged;
				}
			}
		}

		public override void RemoveSystemDevice()
		{
			// The previous device is captured before clearing so its AttributeChanged handler can
			// be detached afterwards.
			ISystemDevice systemDevice = assignedSystemDevice;
			SetSystemDevice(null);
			if (systemDevice != null)
			{
				((IAttributedElement)systemDevice).Model.AttributeChanged -= OnSystemDeviceAttributeChanged;
				// The default name is restored only when a device was actually assigned. Calling
				// this with nothing assigned leaves the name alone.
				UpdateName(GetDefaultName());
			}
		}

		public ISystemDevice GetSystemDevice()
		{
			return assignedSystemDevice;
		}

		/// <summary>
		/// This sets the flag and raises events every time, even if the value is unchanged.
		/// </summary>
		public void SetIsOnline(bool value)
		{
			// Status is derived from isOnline, and editability from both, so the field must be
			// written before the two updates and before XM is called.
			isOnline = value;
			UpdateDeviceStatus();
			UpdateIsLivePropertyEditable();
			base.XM(EventArgs.Empty);
		}

		public void SetIsCollision(bool value)
		{
			// The private setter raises nothing, so IsCollisionChanged is raised explicitly below,
			// after the status text includes the collision suffix. It fires even when the value
			// did not change.
			IsCollision = value;
			UpdateDeviceStatus();
			OnIsCollisionChanged(EventArgs.Empty);
		}

		public void SetDt6DimmingCurveSupport(bool value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.J(value);
			IsDt6DimmingCurveSupport = value;
		}

		public void SetDt8ColorTemperatureSupport(bool value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.U(value);
			IsDt8ColorTemperatureSupport = value;
		}

		public void SetDt8ColorRgbSupport(bool value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.P(value);
			IsDt8ColorRgbSupport = value;
		}

		/// <summary>
		/// This group of Set* methods only passes the value to the configuration and sends nothing
		/// on the bus. A null configuration makes each call a no-op.
		/// </summary>
		public void SetIsMemberOfGroups(DaliBallastMemberOfGroups value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.J(value);
		}

		public void SetBallastFadeTime(DaliBallastFadeTime value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.J(value);
		}

		public void SetBallastFadeRate(DaliBallastFadeRate value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.J(value);
		}

		public void SetBallastTargetLevel(double value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.J(value);
		}

		public void SetBallastMinLevel(double value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.U(value);
		}

		public void SetBallastMaxLevel(double value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.P(value);
		}

		public void SetBallastPowerOnLevel(double value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.D(value);
		}

		public void SetBallastSystemFailureLevel(double value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.F(value);
		}

		public void SetBallastDimmingCurve(DaliBallastDimmingCurveType value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.J(value);
			// Kept alongside the configuration so the DimmingCurve property reflects the last
			// reported curve.
			DimmingCurve = value;
		}

		public void SetBallastTargetColorTemperatureKelvin(int value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.J(value);
		}

		public void SetBallastMinColorTemperatureKelvin(int value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.U(value);
		}

		public void SetBallastMaxColorTemperatureKelvin(int value)
		{
			((DaliDeviceConfiguration)DeviceConfiguration)?.P(value);
		}

		public void SendDaliSetBallastIsMemberOfGroupCommand(DaliBallastMemberOfGroups memberOfGroups)
		{
			// The enum's numeric value is sent directly as the command payload, addressed by short
			// address.
			lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.DtrMemberOfGroups, (uint)memberOfGroups));
		}

		public void SendDaliSetBallastFadeTimeCommand(DaliBallastFadeTime fadeTime)
		{
			lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.SetFadeTime, (uint)fadeTime));
		}

		public void SendDaliSetBallastFadeRateCommand(DaliBallastFadeRate fadeRate)
		{
			lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.SetFadeRate, (uint)fadeRate));
		}

		public void SendDaliSetBallastTargetLevelCommand(double levelInPercent)
		{
			// Without a configuration there is no dimming curve to convert with, so no command is
			// sent.
			if (DeviceConfiguration != null)
			{
				DaliBallastDimmingCurveType propertyValue = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>(DaliDeviceConfiguration.BallastDimmingCurve);
				// The percentage becomes an arc byte according to the configuration's curve, so
				// the same percent can give different bytes for different curves. The last
				// argument is false here and for the min and max levels, but true for the power-on
				// and system-failure levels.
				lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.DirectArcPower, DaliGeneric.ConvertArcPercentToByte(propertyValue, levelInPercent, false)));
			}
		}

		public void SendDaliSetBallastMinLevelCommand(double levelInPercent)
		{
			if (DeviceConfiguration != null)
			{
				DaliBallastDimmingCurveType propertyValue = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>(DaliDeviceConfiguration.BallastDimmingCurve);
				lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.DtrPowerControlMinLevel, DaliGeneric.ConvertArcPercentToByte(propertyValue, levelInPercent, false)));
			}
		}

		public void SendDaliSetBallastMaxLevelCommand(double levelInPercent)
		{
			if (DeviceConfiguration != null)
			{
				DaliBallastDimmingCurveType propertyValue = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>(DaliDeviceConfiguration.BallastDimmingCurve);
				lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.DtrPowerControlMaxLevel, DaliGeneric.ConvertArcPercentToByte(propertyValue, levelInPercent, false)));
			}
		}

		public void SendDaliSetBallastPowerOnLevelCommand(double levelInPercent)
		{
			if (DeviceConfiguration != null)
			{
				DaliBallastDimmingCurveType propertyValue = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>(DaliDeviceConfiguration.BallastDimmingCurve);
				lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.DtrPowerControlOnLevel, DaliGeneric.ConvertArcPercentToByte(propertyValue, levelInPercent, true)));
			}
		}

		public void SendDaliSetBallastSystemFailureLevelCommand(double levelInPercent)
		{
			if (DeviceConfiguration != null)
			{
				DaliBallastDimmingCurveType propertyValue = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>(DaliDeviceConfiguration.BallastDimmingCurve);
				lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.DtrPowerControlSystemFailureLevel, DaliGeneric.ConvertArcPercentToByte(propertyValue, levelInPercent, true)));
			}
		}

		public void SendDaliSetBallastDimmingCurveCommand(DaliBallastDimmingCurveType dimmingCurveType)
		{
			lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.DtrDimmingCurve, (uint)dimmingCurveType));
		}

		public void SendDaliSetBallastTargetColorTemperature(double valueInKelvin)
		{
			// The cast to uint drops any fraction (2700.9 becomes 2700) before conversion to
			// mirek, the reciprocal unit DALI colour temperature commands use.
			lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.ColorTemperatureTc, DaliGeneric.KelvinToMirek((uint)valueInKelvin)));
		}

		public void SendDaliSetBallastMinColorTemperature(double valueInKelvin)
		{
			lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.ColorTemperatureTcMin, DaliGeneric.KelvinToMirek((uint)valueInKelvin)));
		}

		public void SendDaliSetBallastMaxColorTemperature(double valueInKelvin)
		{
			lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.ColorTemperatureTcMax, DaliGeneric.KelvinToMirek((uint)valueInKelvin)));
		}

		public void SetLevel(byte level)
		{
			// Unlike SendDaliSetBallastTargetLevelCommand, the byte is sent as-is with no curve
			// conversion.
			lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.DirectArcPower, level));
		}

		public void ToggleBallastOnOff()
		{
			// Only DALI-1 gear gets the toggle command; for any other protocol the call does
			// nothing.
			if (RealDeviceAddress.ProtocolType == DaliProtocolType.Dali1)
			{
				lineEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress, DaliInstantDeviceCommand.InstantCommandType.Toggle, 0u));
			}
		}

		private void OnLineEngineChanged(object sender, DaliLineEngineEventArgs e)
		{
			// Any event type other than ShortCircuitEnded, including unrelated ones, marks the
			// line as not ready.
			IsLineReady = e.EventType == DaliLineEngineEventArgs.DaliLineEngineEventType.ShortCircuitEnded;
		}

		private string GetDefaultName()
		{
			// DALI-1 and DALI-2 names are built from the short address; any other protocol falls
			// back to the device type's name.
			switch (RealDeviceAddress.ProtocolType)
			{
				case DaliProtocolType.Dali1:
					return CXX.E(60763) + RealDeviceAddress.ShortAddress + CXX.E(60782);
				case DaliProtocolType.Dali2:
					return CXX.E(60785) + RealDeviceAddress.ShortAddress + CXX.E(60782);
				default:
					return CXX.E(60800) + ((IAttributedElementType)Type).Name + CXX.E(60782);
			}
		}

		private void UpdateName(string name)
		{
			// The name property is written to the configuration first, then MM receives the
			// current Name together with the new name.
			DeviceConfiguration?.SetPropertyValue((PropertyDescriptor<string>)DeviceConfiguration.NameProperty, name);
			MM(new ValueChangedEventArgs<string>(Name, name));
		}

		private void SetSystemDevice(SystemDevice systemDevice)
		{
			assignedSystemDevice = systemDevice;
			// Setting HasSystemDevice fires HasSystemDeviceChanged before the configuration's
			// Device is updated below, so handlers still see the old device there.
			HasSystemDevice = assignedSystemDevice != null;
			if (DeviceConfiguration != null)
			{
				((DaliDeviceConfiguration)DeviceConfiguration).Device = systemDevice;
			}
		}

		private void OnSystemDeviceAttributeChanged(object sender, AttributeEventArgs e)
		{
			// Only renames of the currently assigned device matter. Events from other owners or
			// other attributes are ignored.
			if (e.Attribute.Owner == assignedSystemDevice && e.Attribute.Descriptor == e.Attribute.Owner.NameAttributeDescriptor)
			{
				UpdateName(((IAttributedElement)assignedSystemDevice).Name);
			}
		}

		private void UpdateDeviceStatus()
		{
			if (isOnline)
			{
				// When online, the base text depends on whether a system device is assigned, and a
				// collision adds a suffix. When offline, a single text is used and collision is
				// not shown.
				string status = hasSystemDevice ? CXX.E(60803) : DaliDeviceConfiguration.DefaultDeviceStatusText;
				if (IsCollision)
				{
					status = status + CXX.E(60824);
				}
				DeviceStatus = status;
			}
			else
			{
				DeviceStatus = CXX.E(60845);
			}
		}

		private void UpdateIsLivePropertyEditable()
		{
			// True only when nothing is assigned, the device is online and the line is ready. For
			// example, online and line-ready but with a system device assigned gives false.
			IsLivePropertyEditable = !hasSystemDevice && isOnline && isLineReady;
		}

		private void OnIsCollisionChanged(EventArgs e)
		{
			// The null-conditional invoke skips raising when no handler is attached. The same
			// pattern is used by the helpers below.
			IsCollisionChanged?.Invoke(this, e);
		}

		private void OnIsLivePropertyEditableChanged(EventArgs e)
		{
			IsLivePropertyEditableChanged?.Invoke(this, e);
		}

		private void OnIsDt6DimmingCurveSupportChanged(EventArgs e)
		{
			IsDt6DimmingCurveSupportChanged?.Invoke(this, e);
		}

		private void OnIsDt8ColorTemperatureSupportChanged(EventArgs e)
		{
			IsDt8ColorTemperatureSupportChanged?.Invoke(this, e);
		}

		private void OnIsDt8ColorRgbSupportChanged(EventArgs e)
		{
			IsDt8ColorRgbSupportChanged?.Invoke(this, e);
		}
	}
}
