using System.ComponentModel;

namespace Torverex.Dali.Model
{

	/// <summary>
	/// Defines a DALI color type for color control.
	/// </summary>
	public enum DaliBallastColorType
	{
		/// <summary>
		/// Monochrome intensity level that is used when in channel mode (DT6).
		/// </summary>
		[Description("Intensity")]
		Intensity,

		/// <summary>
		/// Color temperature (in kelvin).
		/// (Tc, coolest Tc in range: 1000 kelvin, warmest Tc in range: 20.000 kelvin).
		/// </summary>

		[Description("Color Temperature (DT8)")]
		Dt8ColorTemperature,

		/// <summary>
		/// RGB Color Mode
		/// </summary>
		[Description("Color RGB (DT8)")]
		Dt8ColorRgb,

		/// <summary>
		/// RGBW Color Mode
		/// </summary>
		[Description("Color RGBW (DT8)")]
		Dt8ColorRgbw,

		/// <summary>
		/// The color temperature hot-channel.
		/// </summary>
		[Description("Channel Warm")]
		ChannelTemperatureWarm,
		/// <summary>
		/// The color temperature cold-channel.
		/// </summary>
		[Description("Channel Cold")]
		ChannelTemperatureCold,
		/// <summary>
		/// The RGB red-channel.
		/// </summary>
		[Description("Channel Red")]
		ChannelColorRed,
		/// <summary>
		/// The RGB green-channel.
		/// </summary>
		[Description("Channel Green")]
		ChannelColorGreen,
		/// <summary>
		/// The RGB blue-channel.
		/// </summary>
		[Description("Channel Blue")]
		ChannelColorBlue,
	}
}
