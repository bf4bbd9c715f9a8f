using System;

namespace Torverex.Content.Model {
	#region Using Directives ---------------------------------------------

	using Torverex.Base.Data.Serialization;

	#endregion

	//----------------------------------------------------------------------

	#region Type Definition PropertyValueSensorClass

	/// <summary>
	/// Holds the <see cref="ContentClass"/> of the property value sensor.
	/// </summary>
	internal static class PropertyValueSensorClass {
		/// <summary>
		/// Initializes the <see cref="PropertyValueSensorClass"/> class.
		/// </summary>
		static PropertyValueSensorClass() {
			// The instance is built in the static constructor, so it reads
			// ContentIdentifiers.ClassCategory when this class is first used. Both the identifier
			// and the display name are "PropertyValueSensor".
			Instance = new ContentClass("PropertyValueSensor", "PropertyValueSensor", ContentIdentifiers.ClassCategory);
		}

		/// <summary>
		/// One shared ContentClass for all property value sensors.
		/// </summary>
		public static readonly ContentClass Instance;
	}
	#endregion
}
