using System.Text.Json.Serialization;

namespace Torverex.Sympholight.PublicApi.Logging
{
	/// <summary>
	/// String-serialized logging level.
	/// </summary>
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public enum StringSerializedLogLevel
	{
		/// <summary>
		/// Debug.
		/// </summary>
		Debug = 1,
		/// <summary>
		/// Information.
		/// </summary>
		Information = 2,
		/// <summary>
		/// Warning.
		/// </summary>
		Warning = 3,
		/// <summary>
		/// Error.
		/// </summary>
		Error = 4,
		/// <summary>
		/// Critical.
		/// </summary>
		Critical = 5
	}
}
