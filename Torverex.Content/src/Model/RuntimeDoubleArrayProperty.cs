/*
 * Runtime property holding an array of doubles, created by DoubleArrayProperty's
 * CreateRuntimeInstance.
 */
using System;

namespace Torverex.Content.Model {
	#region Using Directives ---------------------------------------------

	using Torverex.Base.Data.Serialization;

	#endregion

	//----------------------------------------------------------------------

	#region Type Definition RuntimeDoubleArrayProperty

	internal sealed class RuntimeDoubleArrayProperty : RuntimeProperty<double[]> {
		/// <summary>
		/// Starts at description.InitialValue, which may be a null array; description itself must
		/// be non-null.
		/// </summary>
		public RuntimeDoubleArrayProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<double[], double[]> description)
			: base(owner, description, description.InitialValue) {
		}
	}
	#endregion
}
