/*
 * Design-time property holding an array of doubles, created by DoubleArrayProperty's
 * CreateDesignTimeInstance.
 */
using System;

namespace Torverex.Content.Model {
	#region Using Directives ---------------------------------------------

	using Torverex.Base.Data.Serialization;

	#endregion

	//----------------------------------------------------------------------

	#region Type Definition DesignTimeDoubleArrayProperty

	internal sealed class DesignTimeDoubleArrayProperty : DesignTimeProperty<double[]> {
		/// <summary>
		/// Takes its starting value from description.InitialValue, which is read before the base
		/// constructor runs, so description must be non-null.
		/// </summary>
		internal DesignTimeDoubleArrayProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<double[], double[]> description)
			: base(owner, description, description.InitialValue) {
		}
	}
	#endregion
}
