/*
 * Runtime property holding a single double, created by DoublePropertyType's CreateRuntimeInstance.
 */
namespace Torverex.Content.Model {
	//----------------------------------------------------------------------

	#region Type Definition DoubleRuntimeProperty

	public sealed class DoubleRuntimeProperty : RuntimeProperty<double> {
		/// <summary>
		/// Starts at description.InitialValue, so description must be non-null.
		/// </summary>
		public DoubleRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<double, double> description)
			: base(owner, description, description.InitialValue) {
		}
	}
	#endregion
}
