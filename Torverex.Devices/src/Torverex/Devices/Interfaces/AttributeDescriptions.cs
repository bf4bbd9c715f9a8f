/*
 * Holds the help texts for device settings as public static string fields on one class. The fields
 * cover network and identity details, DMX output, the DALI bus, DALI outputs and inputs, line
 * timing, serial port parameters and a few device-wide options. The class has no methods and no
 * instance state, so callers read a field directly. Each field gets its initial value from the
 * static initializer, which runs the initializers in the order they appear. Most fields are static
 * readonly, but the DALI output and input texts from DaliMinLevel through DaliLsHighResolution are
 * plain static fields. Any code can overwrite those, and a new value is then seen everywhere in
 * the process.
 */
namespace Torverex.Devices.Interfaces
{
	/// <summary>
	/// Help texts shown for device settings; an empty string means no description.
	/// </summary>
	public class AttributeDescriptions
	{
		#region StaticFields and Constants
		/// <summary>
		/// Other empty entries below, such as DaliSceneDefinitions and DaliDimmingCurve, use their
		/// own empty literal rather than referring to this field, so they hold the same value
		/// without being linked to it.
		/// </summary>
		public static readonly string Empty = "";
		/// <summary>
		/// Unlike Ip further down, whose text names only an IP address, this text says the box also
		/// accepts a DNS name.
		/// </summary>
		public static readonly string IpAddress = "A text box accepting either the IP address or a DNS name of the device.";
		public static readonly string Name = "The name of the device.";
		/// <summary>
		/// The wording assumes the setting is shown as a checkbox, like DaliBusPowerOnStart.
		/// </summary>
		public static readonly string EnableDhcp = "If checked, the device gets its IP address from a DHCP server.";
		public static readonly string Ip = "The IP address of the device.";
		public static readonly string SubnetMask = "The subnet mask of the device.";
		public static readonly string Mac = "The physical network address of the device.";
		/// <summary>
		/// Despite the name, the text describes the UDP port that receives the device's answers,
		/// not a gateway address.
		/// </summary>
		public static readonly string GatewayPort = "The UDP port to which the device's answers are sent.";
		/// <summary>
		/// ConnectedToIp and ConnectedToMac mirror Ip and Mac, but they describe the master the
		/// device is connected to rather than the device itself.
		/// </summary>
		public static readonly string ConnectedToIp = "The IP address of the master the device is connected to.";
		public static readonly string ConnectedToMac = "The physical network address of the master the device is connected to.";
		public static readonly string SoftwareVersion = "The software version of the device.";
		public static readonly string HardwareVersion = "The hardware version of the device.";
		public static readonly string ProtocolVersion = "The ENet protocol version of the device.";
		public static readonly string DeviceGroup = "The device group the device belongs to.";
		public static readonly string Temperature = "The temperature the device reports.";
		/// <summary>
		/// The two DMX addressing texts go together: for example, a start address of 10 with 4
		/// channels covers DMX channels 10 through 13.
		/// </summary>
		public static readonly string DmxNumberOfChannels = "The number of DMX channels of the outputs.";
		public static readonly string DmxStartAddress = "The DMX start address of the outputs.";
		/// <summary>
		/// The fall-back, delay and fade texts describe one fault sequence: the outputs wait the
		/// delay time, then fade over the fade time to the fall-back value.
		/// </summary>
		public static readonly string DmxFallBackValue = "The value the outputs fade to on a fault.";
		public static readonly string DmxDelayTime = "The delay before the outputs react to a fault.";
		public static readonly string DmxFadeTime = "The fade time of the outputs on a fault.";
		/// <summary>
		/// The startup text covers power-on, and the offline text below covers the time the device
		/// is disconnected.
		/// </summary>
		public static readonly string DmxStartupBehaviour = "The mode of the outputs at power on.";
		public static readonly string DmxOfflineBehaviour = "The mode of the outputs while disconnected.";

		/// <summary>
		/// By its text, this flag does not stay set: turning the bus off clears it, so the bus is
		/// no longer powered automatically at the next start.
		/// </summary>
		public static readonly string DaliBusPowerOnStart = "If checked, the bus will be turned on after the interface is started. If unchecked, the bus needs to be turned on manually. After the bus has been turned off this parameter will be set to false.";
		/// <summary>
		/// The timeout is in seconds, and traffic resumes either when it elapses or when the bus is
		/// manually reset, whichever comes first.
		/// </summary>
		public static readonly string DaliBusPowerOffTimeout = "If the bus gets turned off because of an excessive bus consumption the traffic is prohibited until the configured seconds are passed or the bus was manually reset back to normal operation state.";
		public static readonly string DaliDeviceAddress = "The address of this individual device.";

		/// <summary>
		/// Two input types are named: Line, for a direct connection to a DALI bus, and GTIN, for an
		/// isolated push-button input.
		/// </summary>
		public static readonly string DaliLineInputType = "Defines the type of the DALI input. Line means that the input is directly connected to a DALI bus. GTIN means an isolated input connected to an EnOcean push button.";

		/// <summary>
		/// From here on the fields are not readonly, so they can be reassigned at run time.
		/// </summary>
		public static string DaliMinLevel = "Defines the lowest dim level the light can be set to.";
		/// <summary>
		/// DaliMinLevel and DaliMaxLevel together bound the dim range that the light can be set to.
		/// </summary>
		public static string DaliMaxLevel = "Defines the highest dim level the light can be set to.";

		/// <summary>
		/// Fade rate is described as a speed, while DaliFadeTime below is a duration for reaching
		/// the same target level.
		/// </summary>
		public static string DaliFadeRate = "Fade rate defines the speed the device reaches its target dim level, e.g. when it is powered up or reset.";
		public static string DaliFadeTime = "Fade time defines the time a device will reach its target dim level after power is applied or the device is reset.";

		/// <summary>
		/// Power-on level applies at power-up, and failure level applies when the DALI bus is
		/// interrupted.
		/// </summary>
		public static string DaliPowerOnLevel = "Lights will be set to power on level, whenever it is powered up.";
		public static string DaliSystemFailureLevel = "Lights will be set to failure level, whenever the DALI bus is interrupted.";

		/// <summary>
		/// Example: a stored value of 25 means 2.5 Watts.
		/// </summary>
		public static string DaliElectricPowerLightOff = "Defines the electrical power consumption of a DALI ballast (light source) in stand by mode (scaled watts unit, i.e. the value is multiplied by 0.1 Watts).";
		/// <summary>
		/// Uses the same 0.1 W scaling as the stand-by text: a minimum of 20 and a maximum of 600
		/// describe a range from 2 W to 60 W.
		/// </summary>
		public static string DaliElectricPowerMin = "Defines the minimum power consumption of a DALI ballast (light source) in operation mode (scaled watts unit, i.e. the value is multiplied by 0.1 Watts).";
		public static string DaliElectricPowerMax = "Defines the maximum power consumption of a DALI ballast (light source) in operation mode (scaled watts unit, i.e. the value is multiplied by 0.1 Watts).";

		/// <summary>
		/// Initialized to an empty text, the same value Empty holds; DaliDimmingCurve below is the
		/// same.
		/// </summary>
		public static string DaliSceneDefinitions = "";

		public static string DaliDimmingCurve = "";

		/// <summary>
		/// The text names two modes, 'Color Temperature' and 'Color'; the two texts that follow
		/// apply only to 'Color' mode.
		/// </summary>
		public static string DaliColorType = "Defines the color model to be used for color control. In the 'Color Temperature' mode only color temperatures can be controlled, in the 'Color' mode all colors can be controlled and the color temperature definition with respect to x,y coordinates can be calibrated by setting 'Min Color Temperature' and 'Max Color Temperature'.";
		/// <summary>
		/// Both temperature texts give their unit as Kelvin and refer back to DaliColorType with
		/// "see above".
		/// </summary>
		public static string DaliColorTemperatureMin = "Defines the minimum color temperature (in Kelvin) that can be produced by the light (only applicable for 'Color' mode, see above).";
		public static string DaliColorTemperatureMax = "Defines the maximum color temperature (in Kelvin) that can be produced by the light (only applicable for 'Color' mode, see above).";

		//DALI input
		public static string DaliInpIsPlugAndPlay = "Devices using DALI addressing can be set to Plug & Play mode. In this mode the Torverex controller searches for devices without an address set and assigns one automatically. Disabling 'Plug & Play' is recommended once all devices are installed and addressed.";
		/// <summary>
		/// The four button texts share the same warning sentences and differ only in their first
		/// word, so any change to the warning has to be made in all four.
		/// </summary>
		public static string DaliBtnShortPressEnabled = "Short-press messages should only be send by designated push buttons and not if broadcasted by passive DALI input devices. Therefor be sure not to activate this setting when using motion detection devices - this option is mostly useful when using a push button and several light sensors connected to the same Dali IO unit.";
		public static string DaliBtnLongPressEnabled = "Long-press messages should only be send by designated push buttons and not if broadcasted by passive DALI input devices. Therefor be sure not to activate this setting when using motion detection devices - this option is mostly useful when using a push button and several light sensors connected to the same Dali IO unit.";
		public static string DaliBtnDoublePressEnabled = "Double-press messages should only be send by designated push buttons and not if broadcasted by passive DALI input devices. Therefor be sure not to activate this setting when using motion detection devices - this option is mostly useful when using a push button and several light sensors connected to the same Dali IO unit.";
		public static string DaliBtnSwitchEnabled = "Switching messages should only be send by designated push buttons and not if broadcasted by passive DALI input devices. Therefor be sure not to activate this setting when using motion detection devices - this option is mostly useful when using a push button and several light sensors connected to the same Dali IO unit.";

		/// <summary>
		/// Read together with DaliPirBlockTimeMin: motion keeps being sent while further motion
		/// arrives within the minimum time, but sending stops once the maximum motion time runs
		/// out.
		/// </summary>
		public static string DaliPirBlockTimeMax = "Movements detected by the DALI input module PIR will be send on the holding cycle until maximum motion time expires.";
		public static string DaliPirBlockTimeMin = "Minimum motion time defines the minimum amount of time that motion will be sent if detected. Holding time will be extended on subsequent events of motion when within this time range.";
		/// <summary>
		/// DaliLsLuxMin and DaliLsLuxMax bound the measured light level, and DaliLsDelta describes
		/// the change in lux between readings.
		/// </summary>
		public static string DaliLsLuxMin = "Defines the minimum lux level measured by the DALI input module lightsensor.";
		public static string DaliLsLuxMax = "Defines the maximum lux level measured by the DALI input module lightsensor.";
		public static string DaliLsDelta = "Defines the difference in lux level measured by the DALI input module lightsensor.";
		public static string DaliLsSendTimeMin = "Defines the minimum systematic sending time to send the light level off the DALI input module lightsensor.";
		/// <summary>
		/// Among the light-sensor texts, only this one states a unit, milliseconds.
		/// </summary>
		public static string DaliLsSendTimeMax = "Defines the interval in milliseconds when the maximum systematic sending time occurs.";
		public static string DaliLsHighResolution = "Defines whether high resolution is active or not.";


		//Common
		public static readonly string Direction = "Defines the data flow direction for the interface. Recommended settings for Torverex LW4: 'Send/Receive' or 'Receive Only'.";
		/// <summary>
		/// By its text, this option applies when DMX E1.11 is used.
		/// </summary>
		public static readonly string DmxIsEpix = "If DMX E1.11 is used, it is possible to switch to the EPix protocol by using this option.";
		public static readonly string DmxIsRdmEnabled = "Enable or disable RDM functionality.";
		/// <summary>
		/// Unlike DmxNumberOfChannels, which describes the outputs, this text describes how many
		/// channels are received.
		/// </summary>
		public static readonly string DmxReceiveLength = "The amount of channels to receive.";
		/// <summary>
		/// A value of 0 leaves the device default in place; the same holds for the break, MAB and
		/// switch delay texts below.
		/// </summary>
		public static readonly string DmxBreakLength = "Defines the amount of microseconds to send a DMX break condition. 0 means setting defaults.";
		public static readonly string RdmBreakLength = "Defines the amount of microseconds to send an RDM break condition. 0 means setting defaults.";
		public static readonly string EpixBreakLength = "Defines the amount of microseconds to send an EPix break condition. 0 means setting defaults.";
		public static readonly string DmxMabLength = "Defines the amount of microseconds to wait before sending the next DMX slot. 0 means setting defaults.";
		public static readonly string EpixMabLength = "Defines the amount of microseconds to wait before sending the next EPix slot. 0 means setting defaults.";
		public static readonly string RdmSwitchDelay = "Defines the delay when the line should switch between receiving and sending during RDM commandclasses. 0 means setting defaults.";

		/// <summary>
		/// The text ties locking to configuration work: while locked, a device sends no events, so
		/// its rules are not triggered.
		/// </summary>
		public static readonly string IsLocked = "Locked devices won't send events to avoid triggering cause-and-effect rules during configuration. Use the utility tool to command devices and observe the effects.";

		/// <summary>
		/// The text pairs the static startup behaviour with cyclic systematic sending.
		/// </summary>
		public static readonly string StartUpBehavior = "Defines the behavior value in device sensors on systematic send trigger. Use startup static behavior in combination with cyclic systematic sending to simulate the standard Torverex push button behavior.";

		public static readonly string OfflineBehavior = "Defines the behavior of the debounce value in device sensors on system failure.";

		/// <summary>
		/// Pieces are joined with no separator where a sentence lacks a trailing space, so those
		/// sentences run together in the shown text.
		/// </summary>
		public static readonly string StartUpBehaviorPro = "Defines the startup behavior of buttons. If set to static, the buttons will send systematically the same values when started up. " +
														   "Use combination of static send mode, cyclic systematic sending and systematic scene repetitions to simulate the standard push button behavior. " +
														   "If set to feedback follow, this button mirrors the values of another button. " +
														   "If set to sensor sync, the button copies the debounce values of another button and the repetition count of the first button determines how the feedback values are send by this button. " +
														   "For bit-wise buttons this copying mechanismn is defined in a one-to-one mode, i.e. the nth bit counts as one button." +
														   "The buttons will use configured sensors for feedback once the buttons are started regularly." +
														   "This simulates the Torverex push button customization functionality using external buttons like mobile apps or DALI push buttons." +
														   "Using other buttons as static trigger is supported, but require scene synchronization. Scene synchronization is not automatically triggered!";

		/// <summary>
		/// Built the same way as StartUpBehaviorPro: the pieces ending in "another button." and
		/// "one button." have no trailing space, so the next sentence follows them directly.
		/// </summary>
		public static readonly string OfflineBehaviorPro = "Defines the offline behavior of buttons. If set to static, the buttons will stop sending update scene commands. " +
														   "Use combination of static send mode, cyclic systematic sending and systematic scene repetitions to simulate the standard push button customization experience. " +
														   "If set to feedback follow, this button mirrors the values of another button." +
														   "If set to sensor sync, the button copies the debounce values of another button and the repetition count of the first button determines how the feedback values are send by this button. " +
														   "For bit-wise buttons this copying mechanismn is defined in a one-to-one mode, i.e. the nth bit counts as one button." +
														   "The buttons will use configured sensors for feedback once the buttons go offline.";

		/// <summary>
		/// The text states a default of 100 ms between DALI signals.
		/// </summary>
		public static readonly string MinFrameDist = "Defines the minimum distance between two DALI signals in ms. Decrease the value only if all devices on the bus are only from Torverex Technnologies, as some devices may deliver higher values than the default 100 ms.";

		public static readonly string DmxBaudrate = "This parameter defines the DMX speed. EnOcean recommendation: 'High Speed'.";

		/// <summary>
		/// Example: with 4500 mV low and 5000 mV high, an input at 4800 mV is in neither state.
		/// </summary>
		public static readonly string DigitalThresholdLow = "This parameter defines the lower threshold of the input to indicate 'Low' - if ranged between low and high threshold the state of the input will be unknown. EnOcean recommendation: 4500 mV.";

		/// <summary>
		/// Together with DigitalThresholdLow, this text describes three input states: below the low
		/// threshold, above the high threshold, and unknown in between.
		/// </summary>
		public static readonly string DigitalThresholdHigh = "This parameter defines the upper threshold of the input to indicate 'High' - if ranged between low and high threshold the state of the input will be unknown. Recommendation: 5000 mV.";

		/// <summary>
		/// Unlike StartUpBehaviorPro, every piece here except the last ends with a space, so the
		/// joined sentences stay separated.
		/// </summary>
		public static readonly string EventDelta =
			"The universal input needs some time to settle the state if a push onto a button has been detected. " +
			"Without a timeout the latest state of the poll round will be assumed. Thus the state of this input is only determined by one of one-million measurements. " +
			"Therefor a settle time has been introduced for the universal input which averages values and gets the state by a threshold calucation.";

		/// <summary>
		/// Texts marked [obsolete] stay so the settings that use them still find an entry.
		/// </summary>
		public static readonly string MbIsActive =
			"[obsolete]";
		
		/// <summary>
		/// Like MbIsActive, this and the other Mb and Modbus entries hold only the obsolete marker.
		/// </summary>
		public static readonly string MbHost =
			"[obsolete]";

		public static readonly string MbPort =
			"[obsolete]";

		public static readonly string MbBusId =
			"[obsolete]";

		public static readonly string MBValuesSetup =
			"[obsolete]";
		
		/// <summary>
		/// The serial texts describe the usual serial line settings (baud rate, data bits, parity,
		/// stop bits, port, timeouts and flow control) used when connecting over a serial port.
		/// </summary>
		public static readonly string SerialBaudrate =
			"The baudrate to use when trying to connect by serial port.";

		public static readonly string SerialDataBits =
			"The data bits to use when trying to connect by serial port.";

		public static readonly string SerialParity =
			"The parity to use when trying to connect by serial port.";

		public static readonly string SerialStopBits =
			"The stop bits to use when trying to connect by serial port.";

		/// <summary>
		/// This is the on/off switch for the serial settings described around it.
		/// </summary>
		public static readonly string SerialIsActive =
			"Activate or deactivate serial communication.";

		public static readonly string SerialPort =
			"The serial port to use";

		/// <summary>
		/// The leading tab is part of the shown text.
		/// </summary>
		public static readonly string SerialReadTimeout =
			"\tTimeout if Serial port don't answers";

		/// <summary>
		/// This text also starts with a tab, as do SerialDtrEnabled and SerialXonXoff; the other
		/// serial texts do not.
		/// </summary>
		public static readonly string SerialWriteTimeout =
			"\tTimeout for write tasks.";

		public static readonly string SerialDtrEnabled =
			"\tDetermines whether a detected state is transmitted until the interface is ready to receive.";

		/// <summary>
		/// This text describes RTS-based flow control, while SerialXonXoff below describes software
		/// flow control.
		/// </summary>
		public static readonly string SerialRtsMode =
			"Control flow operation for ready to transmit signal.";

		public static readonly string SerialXonXoff =
			"\tDetermines whether flow is controlled in software using an XON/XOFF protocol.";

		/// <summary>
		/// Example of the stated form: ten digits written without spaces.
		/// </summary>
		public static readonly string UniqueId =
			"Employable device identifier: 10 digits without spaces.";

		public static readonly string ModbusSerialBusId =
			"[obsolete]";
		
		public static readonly string ModbusDeviceId =
			"[obsolete]";

		/// <summary>
		/// By its text, this setting applies when the program is loaded, and other information such
		/// as a password is not used.
		/// </summary>
		public static readonly string RelayOnLoad = "Defines the state of the internal Relay when the program is loaded - depending of programm/script no, other infomations like password are not used.";

		/// <summary>
		/// This is the RDM discovery timeout; unlike the zero-for-default timing texts above, it is
		/// given in milliseconds.
		/// </summary>
		public static readonly string RdmDiscTimeout = "Defines the timeout to wait for answers in milliseconds.";

		#endregion
	}
}
