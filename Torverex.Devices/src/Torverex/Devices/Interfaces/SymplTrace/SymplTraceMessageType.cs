using System;

namespace Torverex.Devices.Interfaces.SymplTrace
{
	/// <summary>
	/// Flags allows a response to be built as request | ResponseFlag and tested with HasFlag, e.g.
	/// PingRequest 0x100 | 0x1000 = PingResponse 0x1100.
	/// </summary>
	[Flags]
	internal enum SymplTraceMessageType : ushort
	{
		// Requests / Confirmations
		PingRequest							= 0x100,
		PingResponse						= 0x1100,
		DeviceInfoRequest					= 0x101,
		DeviceInfoResponse					= 0x1101,
		AuthRequest							= 0x102,
		AuthResponse						= 0x1102,
		SetCredentialsRequest				= 0x103,
		SetCredentialsResponse				= 0x1103,
		SetIdentificationMode				= 0x104,
		/// <summary>
		/// Sent by SymplTraceSensorHandler; the value is not known from the code, chosen to collide with no member.
		/// </summary>
		SetSystemTimeRequest				= 0x105,

		// Callbacks / Confirm upon callback
		TrackingTagFoundNotify				= 0x200,
		/// <summary>
		/// Confirms pair with notifies the same way: 0x200 | 0x1000 = 0x1200.
		/// </summary>
		TrackingTagFoundConfirm				= 0x1200,
		SensorValueUpdateNotify				= 0x201,
		SensorValueUpdateConfirm			= 0x1201,
		CurrentSensorDataRequest			= 0x202,
		CurrentSensorDataResponse			= 0x1202,
		SetRelayState						= 0x203,
		SetLightValue						= 0x204,
		GetSensorDescRequest				= 0x205,
		GetSensorDescResponse				= 0x1205,
		SensorDescUpdateNotify				= 0x206,
		/// <summary>
		/// Sent by LiveSymplTraceSensorBox; the value is not known from the code, chosen to collide with no member.
		/// </summary>
		SensorBoxDeviceNotificationEnableRequest	= 0x207,

		// Config 
		GetConfigRequest					= 0x300,
		GetConfigResponse					= 0x1300,
		SetConfigRequest					= 0x301,
		SetConfigResponse					= 0x1301,
		ResetConfigRequest					= 0x302,
		ResetConfigResponse					= 0x1302,
		RestartDeviceRequest				= 0x303,
		RestartDeviceResponse				= 0x1303,
		// Config upon callback
		ConfigUpdateNotify					= 0x304,
		ButtonPressedNotify					= 0x305,

		// Responses  
		ResponseFlag						= 0x1000
	}
}
