/*
 * Describes a property whose value is a double array and binds it to
 * DoubleArrayPropertyTypeHolder.Type, which is the DoubleArrayProperty singleton.
 */
namespace Torverex.Content.Model {
	#region Using Directives ---------------------------------------------

	using System;

	#endregion

	//----------------------------------------------------------------------

	#region Type Definition DoubleArrayPropertyDescriptor

	internal sealed class DoubleArrayPropertyDescriptor : ValueTypePropertyDescriptor<double[]> {
		/// <summary>
		/// Takes separate identifier and display name arguments. initialValue defaults to null, so
		/// a property built without one starts with no array.
		/// </summary>
		public DoubleArrayPropertyDescriptor(
			string identifier,
			string displayName,
			ContentObjectPropertyAccess access,
			double[] initialValue = null,
			string description = null,
			string category = null)
			: base(identifier, displayName, DoubleArrayPropertyTypeHolder.Type, initialValue, access, description, category) {
		}

		/// <summary>
		/// Single-name form; note that the base receives type and initialValue before access,
		/// unlike this parameter order.
		/// </summary>
		public DoubleArrayPropertyDescriptor(
			string name,
			ContentObjectPropertyAccess access,
			double[] initialValue = null, 
			string description = null,
			string category = null)
			: base(name, DoubleArrayPropertyTypeHolder.Type, initialValue, access, description, category) {
		}
	}
	#endregion
}
