using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Dali;
using System;

namespace Torverex.Devices.Implementation.Dali
{
	/// <summary>
	/// Implements a live DALI ballast.
	/// </summary>
	internal sealed class DaliBallastImplementation : DaliDeviceImplementation, ILiveDaliBallast
	{
		#region Fields

		/// <summary>
		/// Determines whether the ballast support Dt6 Dimming Curve
		/// </summary>
		private bool _isDt6DimmingCurveSupport;

		/// <summary>
		/// Determines whether the ballast support Dt8 Colour Temperature
		/// </summary>
		private bool _isDt8ColorTemperatureSupport;

		/// <summary>
		/// Determines whether the ballast support Dt8 Colour RGB
		/// </summary>
		private bool _isDt8ColorRgbSupport;

		/// <summary>
		/// Event that is going to be fired when device specific data have been changed.
		/// </summary>
		public event EventHandler Dt6DimmingCurveSupportChanged;

		/// <summary>
		/// Event that is going to be fired when device specific data have been changed.
		/// </summary>
		public event EventHandler Dt8ColorTemperatureSupportChanged;

		/// <summary>
		/// Event that is going to be fired when device specific data have been changed.
		/// </summary>
		public event EventHandler Dt8ColorRgbSupportChanged;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new instance of <see cref="DaliBallastImplementation"/>.
		/// </summary>
		/// <param name="devicesManager">Reference to the devices manager, which created this device.</param>
		/// <param name="realDevice">Reference to the live DALI device.</param>
		/// <param name="realDeviceAddress">Device address.</param>
		/// <param name="daliEngine">Reference to the DALI engine.</param>
		/// <param name="systemDeviceType">Reference to the <see cref="ISystemDeviceType"/> to which this <see cref="ILiveDaliDevice"/> will belong.</param>
		/// <param name="ballastDimmingCurve">Descriptor of the ballast dimming curve property.</param>
		/// <param name="isConfigured">Determines whether the device is configured.</param>
		public DaliBallastImplementation(
			IDevicesManager devicesManager,
			ILiveDaliDevice realDevice,
			DaliDeviceAddress realDeviceAddress,
			IDaliLineEngine daliEngine,
			ISystemDeviceType systemDeviceType,
			StringPropertyDescriptor ballastDimmingCurve,
			bool isConfigured) : base(devicesManager, realDevice, realDeviceAddress, daliEngine, systemDeviceType, isConfigured)
		{
			// create configuration
			DeviceConfiguration = new DaliBallastConfiguration(this, OnDt6DimmingCurveSupportChanged, ballastDimmingCurve);
		}

		#endregion

		#region ILiveDaliBallast Members

		/// <summary>
		/// Determines whether the ballast support Dt6 Dimming Curve
		/// </summary>
		public bool IsDt6DimmingCurveSupport
		{
			get
			{
				return _isDt6DimmingCurveSupport;
			}

			set
			{
				// Assigning the current value returns early, so no event is raised for a repeated
				// value.
				if (_isDt6DimmingCurveSupport == value)
				{
					return;
				}

				_isDt6DimmingCurveSupport = value;

				// fire event
				OnDt6DimmingCurveSupportChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Determines whether the ballast support Dt8 ColorTemperature
		/// </summary>
		public bool IsDt8ColorTemperatureSupport
		{
			get
			{
				return _isDt8ColorTemperatureSupport;
			}

			set
			{
				// Assigning the current value returns early, so no event is raised for a repeated
				// value.
				if (_isDt8ColorTemperatureSupport == value)
				{
					return;
				}

				_isDt8ColorTemperatureSupport = value;

				// fire event
				OnDt8ColorTemperatureSupportChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Determines whether the ballast support Dt8 ColorRGB
		/// </summary>
		public bool IsDt8ColorRgbSupport
		{
			get
			{
				return _isDt8ColorRgbSupport;
			}

			set
			{
				// Assigning the current value returns early, so no event is raised for a repeated
				// value.
				if (_isDt8ColorRgbSupport == value)
				{
					return;
				}

				_isDt8ColorRgbSupport = value;

				// fire event
				OnDt8ColorRgbSupportChanged(EventArgs.Empty);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Set Dt6 Dimming Curve Support property of device.
		/// </summary>
		/// <param name="value">True/False support dimming curve</param>
		public void SetDt6DimmingCurveSupport(bool value)
		{
			((DaliBallastConfiguration)DeviceConfiguration).IsDt6DimmingCurveSupport = value;
			// Going through the property means the changed event fires only when the value
			// actually changes; the configuration is updated either way.
			IsDt6DimmingCurveSupport = value;
		}

		/// <summary>
		/// Set Dt8 ColorTemperature Support property of device.
		/// </summary>
		/// <param name="value">True/False Dt8 ColorTemperature Support</param>
		public void SetDt8ColorTemperatureSupport(bool value)
		{
			// The cast throws InvalidCastException if DeviceConfiguration is not a
			// DaliBallastConfiguration; the constructor always assigns one.
			var ballastConfiguration = (DaliBallastConfiguration)DeviceConfiguration;
			ballastConfiguration.IsDt8ColorTemperatureSupport = value;
			// The configuration is written before the property, so handlers of the changed event
			// already see the new configuration value.
			IsDt8ColorTemperatureSupport = value;
		}

		/// <summary>
		/// Set Dt8 ColorRgb Support property of device.
		/// </summary>
		/// <param name="value">True/False Dt8 ColorRgb Support</param>
		public void SetDt8ColorRgbSupport(bool value)
		{
			// The cast relies on the constructor having set a DaliBallastConfiguration.
			var ballastConfiguration = (DaliBallastConfiguration)DeviceConfiguration;
			ballastConfiguration.IsDt8ColorRgbSupport = value;
			// The configuration is updated before the event fires, the same order as the other two
			// support setters.
			IsDt8ColorRgbSupport = value;
		}

		/// <summary>
		/// Set IsMemberOfGroups value of ballast device.
		/// </summary>
		/// <param name="value">New IsMemberOfGroups to set</param>
		public void SetIsMemberOfGroups(DaliBallastMemberOfGroups value)
		{
			((DaliBallastConfiguration)DeviceConfiguration).IsMemberOfGroups = value;
		}

		/// <summary>
		/// Set FadeTime value of ballast device.
		/// </summary>
		/// <param name="value">New FadeTime to set</param>
		public void SetBallastFadeTime(DaliBallastFadeTime value)
		{
			((DaliBallastConfiguration)DeviceConfiguration).BallastFadeTime = value;
		}

		/// <summary>
		/// Set FadeRate value of ballast device.
		/// </summary>
		/// <param name="value">New FadeRate to set</param>
		public void SetBallastFadeRate(DaliBallastFadeRate value)
		{
			((DaliBallastConfiguration)DeviceConfiguration).BallastFadeRate = value;
		}

		/// <summary>
		/// Set target level value of ballast device.
		/// </summary>
		/// <param name="value">New level value to set</param>
		public void SetBallastTargetLevel(double value)
		{
			((DaliBallastConfiguration)DeviceConfiguration).TargetLevel = value;
		}

		/// <summary>
		/// Set min level value of ballast device.
		/// </summary>
		/// <param name="value">New level value to set</param>
		public void SetBallastMinLevel(double value)
		{
			((DaliBallastConfiguration)DeviceConfiguration).MinLevel = value;
		}

		/// <summary>
		/// Set max level value of ballast device.
		/// </summary>
		/// <param name="value">New level value to set</param>
		public void SetBallastMaxLevel(double value)
		{
			((DaliBallastConfiguration)DeviceConfiguration).MaxLevel = value;
		}

		/// <summary>
		/// Set power on level value of ballast device.
		/// </summary>
		/// <param name="value">New level value to set</param>
		public void SetBallastPowerOnLevel(double value)
		{
			((DaliBallastConfiguration)DeviceConfiguration).PowerOnLevel = value;
		}

		/// <summary>
		/// Set system failure level value of ballast device.
		/// </summary>
		/// <param name="value">New level value to set</param>
		public void SetBallastSystemFailureLevel(double value)
		{
			((DaliBallastConfiguration)DeviceConfiguration).SystemFailureLevel = value;
		}

		/// <summary>
		/// Set BallastDimmingCurve value of ballast device.
		/// </summary>
		/// <param name="value">New BallastDimmingCurve value to set</param>
		public void SetBallastDimmingCurve(DaliBallastDimmingCurveType value)
		{
			// The configuration is written first because the level send methods read the curve
			// from it, not from DimmingCurve.
			var ballastConfiguration = (DaliBallastConfiguration)DeviceConfiguration;
			ballastConfiguration.BallastDimmingCurve = value;

			// DimmingCurve is kept in step with the configuration so both report the same curve.
			DimmingCurve = value;
		}

		/// <summary>
		/// Set TargetColorTemperatureKelvin value of ballast device.
		/// </summary>
		/// <param name="value">New TargetColorTemperatureKelvin value to set</param>
		public void SetBallastTargetColorTemperatureKelvin(int value)
		{
			((DaliBallastConfiguration)DeviceConfiguration).TargetColorTemperatureKelvin = value;
		}

		/// <summary>
		/// Set MinColorTemperatureKelvin value of ballast device.
		/// </summary>
		/// <param name="value">New MinColorTemperatureKelvin value to set</param>
		public void SetBallastMinColorTemperatureKelvin(int value)
		{
			((DaliBallastConfiguration)DeviceConfiguration).MinColorTemperatureKelvin = value;
		}

		/// <summary>
		/// Set MaxColorTemperatureKelvin value of ballast device.
		/// </summary>
		/// <param name="value">New MaxColorTemperatureKelvin value to set</param>
		public void SetBallastMaxColorTemperatureKelvin(int value)
		{
			((DaliBallastConfiguration)DeviceConfiguration).MaxColorTemperatureKelvin = value;
		}

		/// <summary>
		/// Set IsMemberOfGroups value of ballast device.
		/// </summary>
		/// <param name="memberOfGroups">New IsMemberOfGroups to set</param>
		public void SendDaliSetBallastIsMemberOfGroupCommand(DaliBallastMemberOfGroups memberOfGroups)
		{
			// The enum is cast straight to uint and sent as the command value, so its numeric
			// values must match what the engine expects for this command.
			DaliEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress,
																				DaliInstantDeviceCommand.InstantCommandType.DaliSetBallastGroup, (uint)memberOfGroups));
		}

		/// <summary>
		/// Set FadeTime value of ballast device.
		/// </summary>
		/// <param name="fadeTime">New FadeTime to set</param>
		public void SendDaliSetBallastFadeTimeCommand(DaliBallastFadeTime fadeTime)
		{
			// The fade time enum is sent by its numeric value; changing the enum's numbering
			// changes what the ballast receives.
			DaliEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress,
																			   DaliInstantDeviceCommand.InstantCommandType.DaliSetBallastFadeTime, (uint)fadeTime));
		}

		/// <summary>
		/// Set FadeRate value of ballast device.
		/// </summary>
		/// <param name="fadeRate">New FadeRate to set</param>
		public void SendDaliSetBallastFadeRateCommand(DaliBallastFadeRate fadeRate)
		{
			// The fade rate enum is sent by its numeric value; changing the enum's numbering
			// changes what the ballast receives.
			DaliEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress,
																				DaliInstantDeviceCommand.InstantCommandType.DaliSetBallastFadeRate, (uint)fadeRate));
		}

		/// <summary>
		/// Set target level value of ballast device.
		/// </summary>
		/// <param name="levelInPercent">New level value to set</param>
		public void SendDaliSetBallastTargetLevelCommand(double levelInPercent)
		{
			// The level is converted with the curve currently stored in the configuration, so the
			// same percentage yields a different byte after the curve changes; send a new dimming
			// curve before relying on levels converted under it.
			DaliBallastDimmingCurveType curveType = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>(DaliBallastConfiguration.BallastDimmingCurve);
			DaliEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress,
																				DaliInstantDeviceCommand.InstantCommandType.DaliSetBallastTargetLevel, DaliGeneric.ConvertArcPercentToByte(curveType, levelInPercent)));
		}

		/// <summary>
		/// Set min level value of ballast device.
		/// </summary>
		/// <param name="levelInPercent">New level value to set</param>
		public void SendDaliSetBallastMinLevelCommand(double levelInPercent)
		{
			DaliBallastDimmingCurveType curveType = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>(DaliBallastConfiguration.BallastDimmingCurve);
			DaliEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress,
																				DaliInstantDeviceCommand.InstantCommandType.DaliSetBallastMinLevel, DaliGeneric.ConvertArcPercentToByte(curveType, levelInPercent)));
		}

		/// <summary>
		/// Set max level value of ballast device.
		/// </summary>
		/// <param name="levelInPercent">New level value to set</param>
		public void SendDaliSetBallastMaxLevelCommand(double levelInPercent)
		{
			DaliBallastDimmingCurveType curveType = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>(DaliBallastConfiguration.BallastDimmingCurve);
			DaliEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress,
																				DaliInstantDeviceCommand.InstantCommandType.DaliSetBallastMaxLevel, DaliGeneric.ConvertArcPercentToByte(curveType, levelInPercent)));
		}

		/// <summary>
		/// Set power on level value of ballast device.
		/// </summary>
		/// <param name="levelInPercent">New level value to set</param>
		public void SendDaliSetBallastPowerOnLevelCommand(double levelInPercent)
		{
			DaliBallastDimmingCurveType curveType = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>(DaliBallastConfiguration.BallastDimmingCurve);
			// The extra true argument is passed only for the power-on and system-failure levels;
			// the target, min and max levels use the two-argument conversion, so keep these groups
			// apart when editing.
			DaliEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress,
																				DaliInstantDeviceCommand.InstantCommandType.DaliSetBallastPowerOnLevel, DaliGeneric.ConvertArcPercentToByte(curveType, levelInPercent, true)));
		}

		/// <summary>
		/// Set system failure level value of ballast device.
		/// </summary>
		/// <param name="levelInPercent">New level value to set</param>
		public void SendDaliSetBallastSystemFailureLevelCommand(double levelInPercent)
		{
			DaliBallastDimmingCurveType curveType = DeviceConfiguration.GetPropertyValue<DaliBallastDimmingCurveType>(DaliBallastConfiguration.BallastDimmingCurve);
			// Like the power-on level, this passes true to the conversion, unlike the target, min
			// and max level commands.
			DaliEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress,
																				DaliInstantDeviceCommand.InstantCommandType.DaliSetBallastSystemFailureLevel, DaliGeneric.ConvertArcPercentToByte(curveType, levelInPercent, true)));
		}

		/// <summary>
		/// Set BallastDimmingCurve value of ballast device.
		/// </summary>
		/// <param name="dimmingCurveType">New BallastDimmingCurve value to set</param>
		public void SendDaliSetBallastDimmingCurveCommand(DaliBallastDimmingCurveType dimmingCurveType)
		{
			// This only sends the curve to the ballast and does not update the stored
			// configuration; SetBallastDimmingCurve does that, and level conversions read the
			// stored value.
			DaliEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress,
																				DaliInstantDeviceCommand.InstantCommandType.DaliSetBallastDimmingCurve, (uint)dimmingCurveType));
		}

		/// <summary>
		/// Set target colour temperature
		/// </summary>
		/// <param name="valueInKelvin">value in Kelvin</param>
		public void SendDaliSetBallastTargetColorTemperature(double valueInKelvin)
		{
			// The double is cast to uint before conversion, so any fractional part is dropped; a
			// negative or out-of-range value does not throw here in an unchecked context.
			DaliEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress,
				DaliInstantDeviceCommand.InstantCommandType.DaliSetBallastTargetColorTemperature, DaliGeneric.KelvinToMirek((uint)valueInKelvin)));
		}

		/// <summary>
		/// Set minimum colour temperature
		/// </summary>
		/// <param name="valueInKelvin">value in Kelvin</param>
		public void SendDaliSetBallastMinColorTemperature(double valueInKelvin)
		{
			// Same truncating cast as the target colour temperature; the value reaches the ballast
			// in mirek, not Kelvin.
			DaliEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress,
				DaliInstantDeviceCommand.InstantCommandType.DaliSetBallastMinColorTemperature, DaliGeneric.KelvinToMirek((uint)valueInKelvin)));
		}

		/// <summary>
		/// Set maximum colour temperature
		/// </summary>
		/// <param name="valueInKelvin">value in Kelvin</param>
		public void SendDaliSetBallastMaxColorTemperature(double valueInKelvin)
		{
			// Same truncating cast as the target colour temperature; the value reaches the ballast
			// in mirek, not Kelvin.
			DaliEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress,
				DaliInstantDeviceCommand.InstantCommandType.DaliSetBallastMaxColorTemperature, DaliGeneric.KelvinToMirek((uint)valueInKelvin)));
		}

		/// <summary>
		/// Set the arc level of the device to a specific value.
		/// </summary>
		/// <param name="level">Arc level to set.</param>
		public void SetLevel(byte level)
		{
			// The byte goes out unconverted, with no dimming-curve lookup, unlike
			// SendDaliSetBallastTargetLevelCommand, which converts a percentage first.
			DaliEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress,
																				DaliInstantDeviceCommand.InstantCommandType.DaliSetBallastTargetLevel, level));
		}

		/// <summary>
		/// Toggles the dimming overrule of the ballast; only done for DALI 1 devices.
		/// </summary>
		public void ToggleBallastOnOff()
		{
			// Every other protocol type returns without sending anything, so callers get no signal
			// that the toggle was skipped.
			if (RealDeviceAddress.ProtocolType != DaliProtocolType.Dali1)
			{
				return;
			}

			DaliEngine.ExecuteDeviceInstantCommand(new DaliInstantDeviceCommand(RealDeviceAddress.ProtocolType, DaliAddressType.Short, RealDeviceAddress.ShortAddress,
				DaliInstantDeviceCommand.InstantCommandType.DaliDalcomDaliToggleDimmingOverrule));
		}
		#endregion

		#region Event handlers

		/// <summary>
		/// Triggers the <see cref="Dt6DimmingCurveSupportChanged"/> event.
		/// </summary>
		/// <param name="e">Event args.</param>
		private void OnDt6DimmingCurveSupportChanged(EventArgs e)
		{
			// The delegate is copied to a local so an unsubscribe between the null check and the
			// call cannot cause a NullReferenceException.
			var handler = Dt6DimmingCurveSupportChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Triggers the <see cref="Dt8ColorTemperatureSupportChanged"/> event.
		/// </summary>
		/// <param name="e">Event args.</param>
		private void OnDt8ColorTemperatureSupportChanged(EventArgs e)
		{
			// The local copy with ?. guards against a handler being removed mid-call; it behaves
			// the same as the explicit null check above.
			var handler = Dt8ColorTemperatureSupportChanged;
			handler?.Invoke(this, e);
		}

		/// <summary>
		/// Triggers the <see cref="Dt8ColorRgbSupportChanged"/> event.
		/// </summary>
		/// <param name="e">Event args.</param>
		private void OnDt8ColorRgbSupportChanged(EventArgs e)
		{
			// The local copy with ?. guards against a handler being removed mid-call, as in the
			// other raise methods.
			var handler = Dt8ColorRgbSupportChanged;
			handler?.Invoke(this, e);
		}

		#endregion
	}
}
