/*
 * Design-time property holding a single double, created by DoublePropertyType's
 * CreateDesignTimeInstance.
 */
using System;

namespace Torverex.Content.Model {
	#region Using Directives ---------------------------------------------

	using Torverex.Base.Data.Serialization;

	#endregion

	//----------------------------------------------------------------------

	#region Type Definition DesignTimeDoubleProperty

	internal sealed class DesignTimeDoubleProperty : DesignTimeProperty<double> {
		/// <summary>
		/// Starts at description.InitialValue; a null description throws before the base
		/// constructor is entered.
		/// </summary>
		internal DesignTimeDoubleProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<double, double> description)
			: base(owner, description, description.InitialValue) {
		}
	}
	#endregion
}
