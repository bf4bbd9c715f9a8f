namespace Torverex.Devices.DataCollection
{
	/// <summary>
	/// Property names of the JSON form of collected data; writers and readers share these, so each
	/// value only has to be unique.
	/// </summary>
	internal static class JsonKeyNames
	{
		public const string CollectedDataTypeJsonKey = "collectedDataType";
		public const string CollectedDataType_LayoutData = "layoutData";
		public const string CollectedDataType_SensorFeedData = "sensorFeedData";
		public const string CollectedDataType_TrackingTagDetectionData = "trackingTagDetectionData";
		public const string LayoutDataLayoutAllOthersGroupItemsJsonKey = "layoutDataLayoutAllOthersGroupItems";
		public const string LayoutDataLayoutGroupIDJsonKey = "layoutDataLayoutGroupID";
		public const string LayoutDataLayoutGroupItemRefsJsonKey = "layoutDataLayoutGroupItemRefs";
		public const string LayoutDataLayoutGroupNameJsonKey = "layoutDataLayoutGroupName";
		public const string LayoutDataLayoutGroupsJsonKey = "layoutDataLayoutGroups";
		public const string LayoutDataLayoutIDJsonKey = "layoutDataLayoutID";
		public const string LayoutDataLayoutImageDescriptionJsonKey = "layoutDataLayoutImageDescription";
		public const string LayoutDataLayoutImageJsonKey = "layoutDataLayoutImage";
		public const string LayoutDataLayoutNameJsonKey = "layoutDataLayoutName";
		public const string LayoutDataLayoutPosXJsonKey = "layoutDataLayoutPosX";
		public const string LayoutDataLayoutPosYJsonKey = "layoutDataLayoutPosY";
		public const string LayoutDataLayoutPosZJsonKey = "layoutDataLayoutPosZ";
		public const string LayoutDataLayoutRotationXJsonKey = "layoutDataLayoutRotationX";
		public const string LayoutDataLayoutRotationYJsonKey = "layoutDataLayoutRotationY";
		public const string LayoutDataLayoutRotationZJsonKey = "layoutDataLayoutRotationZ";
		public const string LayoutDataLayoutScaleXJsonKey = "layoutDataLayoutScaleX";
		public const string LayoutDataLayoutScaleYJsonKey = "layoutDataLayoutScaleY";
		public const string LayoutDataLayoutsJsonKey = "layoutDataLayouts";
		public const string LayoutElementDataIDJsonKey = "layoutElementDataID";
		public const string LayoutElementDataLayoutElementsJsonKey = "layoutElementDataLayoutElements";
		public const string LayoutElementDataNameJsonKey = "layoutElementDataName";
		public const string LayoutElementPosXJsonKey = "layoutElementPosX";
		public const string LayoutElementPosYJsonKey = "layoutElementPosY";
		public const string LayoutElementPosZJsonKey = "layoutElementPosZ";
		public const string LayoutElementRotationXJsonKey = "layoutElementRotationX";
		public const string LayoutElementRotationYJsonKey = "layoutElementRotationY";
		public const string LayoutElementRotationZJsonKey = "layoutElementRotationZ";
		public const string LayoutElementScaleXJsonKey = "layoutElementScaleX";
		public const string LayoutElementScaleYJsonKey = "layoutElementScaleY";
		public const string LayoutElementScaleZJsonKey = "layoutElementScaleZ";
		public const string SensorDataSampleEventSourceDeviceJsonKey = "sensorDataSampleEventSourceDevice";
		public const string SensorDataSampleSensorIndexJsonKey = "sensorDataSampleSensorIndex";
		public const string SensorDataSampleSensorTypeJsonKey = "sensorDataSampleSensorType";
		public const string SensorDataSampleTimestampJsonKey = "sensorDataSampleTimestamp";
		public const string SensorDataSampleValueJsonKey = "sensorDataSampleValue";
		public const string TrackingTagDetectedByJsonKey = "trackingTagDetectedBy";
		public const string TrackingTagDetectedDistanceJsonKey = "trackingTagDetectedDistance";
		public const string TrackingTagDetectedTagAddressJsonKey = "trackingTagDetectedTagAddress";
		public const string TrackingTagDetectedTagTypeJsonKey = "trackingTagDetectedTagType";
		public const string TrackingTagDetectedTimestampJsonKey = "trackingTagDetectedTimestamp";
	}
}
