using System.ComponentModel;

namespace Torverex.Dali.Model
{
	/// <summary>
	/// Defines a DALI color control mode.
	/// </summary>
	public enum DaliBallastColorControlMode
	{
		/// <summary>
		/// The color model (mode) is RGB.
		/// </summary>
		[Description("RGB")]
		ColorRgb = 0,
		/// <summary>
		/// The color model (mode) is RGBW.
		/// </summary>
		[Description("RGBW")]
		ColorRgbw
	}
}
