namespace Torverex.Content.Model {
	//----------------------------------------------------------------------

	#region Type Definition DoubleArrayPropertyTypeHolder

	/// <summary>
	/// Exposes the <see cref="DoubleArrayProperty"/> type as its value type property type.
	/// </summary>
	internal static class DoubleArrayPropertyTypeHolder {
		/// <summary>
		/// Exposes the same singleton as DoubleArrayProperty.Type. Descriptors take their type from
		/// here rather than from DoubleArrayProperty directly.
		/// </summary>
		public static readonly ValueTypePropertyType<double[]> Type = DoubleArrayProperty.Type;
	}
	#endregion
}
