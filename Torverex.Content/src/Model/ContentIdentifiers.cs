/*
 * Holds one category string, ClassCategory, and a run of 178 numbered identifier strings as static
 * readonly fields of an internal sealed class. ClassCategory is read by PropertyValueSensorClass,
 * which passes it as the category when it builds its ContentClass. Because every field is static
 * readonly, it can be assigned only during this class's own type initialization, and no other code
 * can reassign it afterwards.
 */
namespace Torverex.Content.Model {
	//----------------------------------------------------------------------

	#region Type Definition ContentIdentifiers

	internal sealed class ContentIdentifiers {

		/// <summary>
		/// PropertyValueSensorClass passes this as the third ContentClass constructor argument,
		/// after its two "PropertyValueSensor" strings. Being static readonly rather than const,
		/// its value is read from this class at run time instead of being compiled into each
		/// caller, so a changed value reaches callers without rebuilding them.
		/// </summary>
		public static readonly string ClassCategory;

		#region Constants ----------------------------------------------------

		/// <summary>
		/// Identifier001 through Identifier178 form one block of 178 strings. The numeric suffix is
		/// only part of each name: nothing in this class maps a number to a field, so callers must
		/// reach each one by its exact name.
		/// </summary>
		public static readonly string Identifier001;
		public static readonly string Identifier002;
		public static readonly string Identifier003;
		public static readonly string Identifier004;
		public static readonly string Identifier005;
		public static readonly string Identifier006;
		public static readonly string Identifier007;
		public static readonly string Identifier008;
		public static readonly string Identifier009;
		public static readonly string Identifier010;
		public static readonly string Identifier011;
		public static readonly string Identifier012;
		public static readonly string Identifier013;
		public static readonly string Identifier014;
		public static readonly string Identifier015;
		public static readonly string Identifier016;
		public static readonly string Identifier017;
		public static readonly string Identifier018;
		public static readonly string Identifier019;
		public static readonly string Identifier020;
		public static readonly string Identifier021;
		public static readonly string Identifier022;
		public static readonly string Identifier023;
		public static readonly string Identifier024;
		public static readonly string Identifier025;
		public static readonly string Identifier026;
		public static readonly string Identifier027;
		public static readonly string Identifier028;
		public static readonly string Identifier029;
		public static readonly string Identifier030;
		public static readonly string Identifier031;
		public static readonly string Identifier032;
		public static readonly string Identifier033;
		public static readonly string Identifier034;
		public static readonly string Identifier035;
		public static readonly string Identifier036;
		public static readonly string Identifier037;
		public static readonly string Identifier038;
		public static readonly string Identifier039;
		public static readonly string Identifier040;
		public static readonly string Identifier041;
		public static readonly string Identifier042;
		public static readonly string Identifier043;
		public static readonly string Identifier044;
		public static readonly string Identifier045;
		public static readonly string Identifier046;
		public static readonly string Identifier047;
		public static readonly string Identifier048;
		public static readonly string Identifier049;
		public static readonly string Identifier050;
		public static readonly string Identifier051;
		public static readonly string Identifier052;
		public static readonly string Identifier053;
		public static readonly string Identifier054;
		public static readonly string Identifier055;
		public static readonly string Identifier056;
		public static readonly string Identifier057;
		public static readonly string Identifier058;
		public static readonly string Identifier059;
		public static readonly string Identifier060;
		public static readonly string Identifier061;
		public static readonly string Identifier062;
		public static readonly string Identifier063;
		public static readonly string Identifier064;
		public static readonly string Identifier065;
		public static readonly string Identifier066;
		public static readonly string Identifier067;
		public static readonly string Identifier068;
		public static readonly string Identifier069;
		public static readonly string Identifier070;
		public static readonly string Identifier071;
		public static readonly string Identifier072;
		public static readonly string Identifier073;
		public static readonly string Identifier074;
		public static readonly string Identifier075;
		public static readonly string Identifier076;
		public static readonly string Identifier077;
		public static readonly string Identifier078;
		public static readonly string Identifier079;
		public static readonly string Identifier080;
		public static readonly string Identifier081;
		public static readonly string Identifier082;
		public static readonly string Identifier083;
		public static readonly string Identifier084;
		public static readonly string Identifier085;
		public static readonly string Identifier086;
		public static readonly string Identifier087;
		public static readonly string Identifier088;
		public static readonly string Identifier089;
		public static readonly string Identifier090;
		public static readonly string Identifier091;
		public static readonly string Identifier092;
		public static readonly string Identifier093;
		public static readonly string Identifier094;
		public static readonly string Identifier095;
		public static readonly string Identifier096;
		public static readonly string Identifier097;
		public static readonly string Identifier098;
		public static readonly string Identifier099;
		public static readonly string Identifier100;
		public static readonly string Identifier101;
		public static readonly string Identifier102;
		public static readonly string Identifier103;
		public static readonly string Identifier104;
		public static readonly string Identifier105;
		public static readonly string Identifier106;
		public static readonly string Identifier107;
		public static readonly string Identifier108;
		public static readonly string Identifier109;
		public static readonly string Identifier110;
		public static readonly string Identifier111;
		public static readonly string Identifier112;
		public static readonly string Identifier113;
		public static readonly string Identifier114;
		public static readonly string Identifier115;
		public static readonly string Identifier116;
		public static readonly string Identifier117;
		public static readonly string Identifier118;
		public static readonly string Identifier119;
		public static readonly string Identifier120;
		public static readonly string Identifier121;
		public static readonly string Identifier122;
		public static readonly string Identifier123;
		public static readonly string Identifier124;
		public static readonly string Identifier125;
		public static readonly string Identifier126;
		public static readonly string Identifier127;
		public static readonly string Identifier128;
		public static readonly string Identifier129;
		public static readonly string Identifier130;
		public static readonly string Identifier131;
		public static readonly string Identifier132;
		public static readonly string Identifier133;
		public static readonly string Identifier134;
		public static readonly string Identifier135;
		public static readonly string Identifier136;
		public static readonly string Identifier137;
		public static readonly string Identifier138;
		public static readonly string Identifier139;
		public static readonly string Identifier140;
		public static readonly string Identifier141;
		public static readonly string Identifier142;
		public static readonly string Identifier143;
		public static readonly string Identifier144;
		public static readonly string Identifier145;
		public static readonly string Identifier146;
		public static readonly string Identifier147;
		public static readonly string Identifier148;
		public static readonly string Identifier149;
		public static readonly string Identifier150;
		public static readonly string Identifier151;
		public static readonly string Identifier152;
		public static readonly string Identifier153;
		public static readonly string Identifier154;
		public static readonly string Identifier155;
		public static readonly string Identifier156;
		public static readonly string Identifier157;
		public static readonly string Identifier158;
		public static readonly string Identifier159;
		public static readonly string Identifier160;
		public static readonly string Identifier161;
		public static readonly string Identifier162;
		public static readonly string Identifier163;
		public static readonly string Identifier164;
		public static readonly string Identifier165;
		public static readonly string Identifier166;
		public static readonly string Identifier167;
		public static readonly string Identifier168;
		public static readonly string Identifier169;
		public static readonly string Identifier170;
		public static readonly string Identifier171;
		public static readonly string Identifier172;
		public static readonly string Identifier173;
		public static readonly string Identifier174;
		public static readonly string Identifier175;
		public static readonly string Identifier176;
		public static readonly string Identifier177;
		/// <summary>
		/// Identifier178 ends the block. A field added after it should keep the three-digit suffix
		/// so that alphabetical order of the names matches declaration order.
		/// </summary>
		public static readonly string Identifier178;
		#endregion
	}
	#endregion
}
