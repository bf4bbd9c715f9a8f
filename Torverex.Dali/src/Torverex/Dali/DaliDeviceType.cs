namespace Torverex.Dali
{
	/// <summary>
	/// Gibt den Typ eines Device an.
	/// </summary>
	public enum DaliDeviceType
	{
		/// <summary>
		/// None is 0, so a default-initialised value means no type. The others follow as 1 to 5, so
		/// insert new members only at the end.
		/// </summary>
		None = 0,
		StdBallast,
		OsmInput,
		OsmButtonSwitchInput,
		OsmMotionDetectorInput,
		OsmLightSensorInput,
	}
}
