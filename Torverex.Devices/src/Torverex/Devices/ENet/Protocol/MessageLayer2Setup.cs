/*
 * Lists the ushort codes of the layer-2 setup messages: list control 1 to 3, reply 10, definitions
 * 20 to 29, add-ons 60 (written 0x3C) to 63, values 81 to 89.
 */
namespace Torverex.Devices.ENet.Protocol
{
	internal enum MessageLayer2Setup : ushort
	{
		None = 0,
		ParamlistRequest = 1,
		ParamlistSetup = 2,
		ParamlistEnd = 3,
		ParamReply = 10,
		ParamDefGroup = 20,
		ParamDefInt = 21,
		ParamDefFloat = 22,
		ParamDefText = 23,
		ParamDefCombo = 24,
		ParamDefCheckbox = 25,
		ParamDefAddressIp = 26,
		ParamDefAddressMac = 27,
		ParamDefColor = 28,
		ParamDefDatetime = 29,
		ParamDefAddTextinfo = 0x3C,
		ParamDefAddTextvalue = 61,
		ParamDefAddTextregex = 62,
		ParamDefAddComboitem = 63,
		/// <summary>
		/// Each value code is its definition code plus 60, so ParamDefInt 21 pairs with
		/// ParamValueInt 81.
		/// </summary>
		ParamValueInt = 81,
		ParamValueFloat = 82,
		ParamValueText = 83,
		ParamValueCombo = 84,
		ParamValueCheckbox = 85,
		ParamValueAddressIp = 86,
		ParamValueAddressMac = 87,
		ParamValueColor = 88,
		ParamValueDatetime = 89
	}
}
