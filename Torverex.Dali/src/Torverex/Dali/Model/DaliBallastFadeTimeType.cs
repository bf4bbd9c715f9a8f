using System.ComponentModel;

namespace Torverex.Dali.Model
{

	/// <summary>
	/// Fade time types.
	/// </summary>
	public enum DaliBallastFadeTimeType : byte
	{
		/// <summary>
		/// 0 s (no fading)
		/// </summary>
		[Description("0 s (No Fade)")]
		Fade0 = 0x00,
		/// <summary>
		/// 0.7 s
		/// </summary>
		[Description("0.7 s")]
		Fade0P7 = 0x01,
		/// <summary>
		/// 1 s
		/// </summary>
		[Description("1 s")]
		Fade1 = 0x02,
		/// <summary>
		/// 1.4 s
		/// </summary>
		[Description("1.4 s")]
		Fade1P4 = 0x03,
		/// <summary>
		/// 2 s
		/// </summary>
		[Description("2 s")]
		Fade2 = 0x04,
		/// <summary>
		/// 2.8 s
		/// </summary>
		[Description("2.8 s")]
		Fade2P8 = 0x05,
		/// <summary>
		/// 4 s
		/// </summary>
		[Description("4 s")]
		Fade4 = 0x06,
		/// <summary>
		/// 5.7s
		/// </summary>
		[Description("5.7s")]
		Fade5P7 = 0x07,
		/// <summary>
		/// 8 s
		/// </summary>
		[Description("8 s")]
		Fade8 = 0x08,
		/// <summary>
		/// 11.3 s
		/// </summary>
		[Description("11.3 s")]
		Fade11P3 = 0x09,
		/// <summary>
		/// 16 s
		/// </summary>
		[Description("16 s")]
		Fade16 = 0x0a,
		/// <summary>
		/// 22.6 s
		/// </summary>
		[Description("22.6 s")]
		Fade22P6 = 0x0b,
		/// <summary>
		/// 32 s
		/// </summary>
		[Description("32 s")]
		Fade32 = 0x0c,
		/// <summary>
		/// 45.3 s
		/// </summary>
		[Description("45.3 s")]
		Fade45P3 = 0x0d,
		/// <summary>
		/// 64 s
		/// </summary>
		[Description("64 s")]
		Fade64 = 0x0e,
		/// <summary>
		/// 90.5 s
		/// </summary>
		[Description("90.5 s")]
		Fade90P5 = 0x0f
	}
}
