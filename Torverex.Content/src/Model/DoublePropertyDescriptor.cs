/*
 * Describes a property holding one double, bound to DoubleProperty.Type.
 */
namespace Torverex.Content.Model {
	#region Using Directives ---------------------------------------------

	using System;

	#endregion

	//----------------------------------------------------------------------

	#region Type Definition DoublePropertyDescriptor

	public sealed class DoublePropertyDescriptor : ValueTypePropertyDescriptor<double> {
		/// <summary>
		/// Identifier-and-display-name form; initialValue defaults to default(double), which is
		/// 0.0.
		/// </summary>
		public DoublePropertyDescriptor(
			string identifier,
			string displayName,
			ContentObjectPropertyAccess access,
			double initialValue = default(double),
			string description = null,
			string category = null)
			: base(identifier, displayName, DoubleProperty.Type, initialValue, access, description, category) {
		}

		/// <summary>
		/// Single-name form; as in the other constructor, the base receives initialValue before
		/// access, the reverse of this parameter order.
		/// </summary>
		public DoublePropertyDescriptor(
			string name,
			ContentObjectPropertyAccess access,
			double initialValue = default(double),
			string description = null,
			string category = null)
			: base(name, DoubleProperty.Type, initialValue, access, description, category) {
		}
	}
	#endregion
}
