using System.ComponentModel;

namespace Torverex.Dali.Model
{
	/// <summary>
	/// Fade rate types.
	/// </summary>
	public enum DaliBallastFadeRateType : byte
	{
		/// <summary>
		/// 358 steps/s
		/// </summary>
		[Description("358 Steps/s")]
		Steps358 = 0x01,
		/// <summary>
		/// 253 steps/s
		/// </summary>
		[Description("253 Steps/s")]
		Steps253 = 0x02,
		/// <summary>
		/// 179 steps/s
		/// </summary>
		[Description("179 Steps/s")]
		Steps179 = 0x03,
		/// <summary>
		/// 126 steps/s
		/// </summary>
		[Description("126 Steps/s")]
		Steps126 = 0x04,
		/// <summary>
		/// 89 steps/s
		/// </summary>
		[Description("89 Steps/s")]
		Steps89 = 0x05,
		/// <summary>
		/// 63 steps/s
		/// </summary>
		[Description("63 Steps/s")]
		Steps63 = 0x06,
		/// <summary>
		/// 45 steps/s
		/// </summary>
		[Description("45 Steps/s")]
		Steps45 = 0x07,
		/// <summary>
		/// 32 steps/s
		/// </summary>
		[Description("32 Steps/s")]
		Steps32 = 0x08,
		/// <summary>
		/// 22 steps/s
		/// </summary>
		[Description("22 Steps/s")]
		Steps22 = 0x09,
		/// <summary>
		/// 16 steps/s
		/// </summary>
		[Description("16 Steps/s")]
		Steps16 = 0x0a,
		/// <summary>
		/// 11 steps/s
		/// </summary>
		[Description("11 Steps/s")]
		Steps11 = 0x0b,
		/// <summary>
		/// 8 steps/s
		/// </summary>
		[Description("8 Steps/s")]
		Steps8 = 0x0c,
		/// <summary>
		/// 6 steps/s
		/// </summary>
		[Description("6 Steps/s")]
		Steps6 = 0x0d,
		/// <summary>
		/// 4 steps/s
		/// </summary>
		[Description("4 Steps/s")]
		Steps4 = 0x0e,
		/// <summary>
		/// 2.8 steps/s
		/// </summary>
		[Description("2.8 Steps/s")]
		Steps2P8 = 0x0f
	}
}
