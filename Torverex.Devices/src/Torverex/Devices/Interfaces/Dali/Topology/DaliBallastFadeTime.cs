/*
 * Lists sixteen fade times as byte values 0 to 15 in declaration order, each with a Description
 * attribute holding its display text; after 0 s, each step grows by about a factor of √2.
 */
using System.ComponentModel;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Topology;

namespace Torverex.Devices.Interfaces.Dali.Topology
{
	/// <summary>
	/// Fade times of DALI control gear.
	/// </summary>
	public enum DaliBallastFadeTime : byte
	{
		[Description("0 s")]
		FadeTime0,
		[Description("0.7 s")]
		FadeTime0P7,
		[Description("1 s")]
		FadeTime1,
		[Description("1.4 s")]
		FadeTime1P4,
		[Description("2 s")]
		FadeTime2,
		[Description("2.8 s")]
		FadeTime2P8,
		/// <summary>
		/// Value 6, counting from FadeTime0 at 0; inserting a member would shift every later value.
		/// </summary>
		[Description("4 s")]
		FadeTime4,
		[Description("5.7 s")]
		FadeTime5P7,
		[Description("8 s")]
		FadeTime8,
		[Description("11.3 s")]
		FadeTime11P3,
		[Description("16 s")]
		FadeTime16,
		[Description("22.6 s")]
		FadeTime22P6,
		[Description("32 s")]
		FadeTime32,
		[Description("45.3 s")]
		FadeTime45P3,
		[Description("64 s")]
		FadeTime64,
		[Description("90 s")]
		FadeTime90P5
	}
}
