namespace Torverex.Content.Model {
	#region Using Directives ---------------------------------------------

	using System;

	using Torverex.Base.Data.Serialization;

	#endregion

	//----------------------------------------------------------------------

	#region Type Definition DoubleArrayProperty

	/// <summary>
	/// This value type property represents an array of <see cref="Double"/> values.
	/// </summary>
	/// <remarks>
	/// <para>Most of the <see cref="ValueTypePropertyType{TValue}"/> implementation is
	/// handled by the base class.</para>
	/// </remarks>
	internal sealed class DoubleArrayProperty : ValueTypePropertyType<double[]> {

		/// <summary>
		/// Initializes a new instance of the <see cref="DoubleArrayProperty"/> class.
		/// </summary>

		DoubleArrayProperty()
			: base("DoubleArray", DoubleArraySerializer.Instance) {
			// DO NOTHING
		}

		/// <summary>
		/// The constructor is private, so this is the only instance. Descriptors and the type
		/// holder all refer to this one object.
		/// </summary>
		public static readonly DoubleArrayProperty Type = new DoubleArrayProperty();

		#region Protected Override Methods -----------------------------------

		/// <summary>
		/// This factory is paired with CreateRuntimeInstance. The design-time and runtime forms of
		/// a property are built from the same descriptor, so both start from the same InitialValue.
		/// </summary>
		protected override DesignTimeProperty<double[]> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<double[], double[]> description) {
			return new DesignTimeDoubleArrayProperty(owner, description);
		}

		/// <summary>
		/// The runtime instance is created separately from the design-time one and starts from the
		/// descriptor's InitialValue, not from any value edited at design time.
		/// </summary>
		protected override RuntimeProperty<double[]> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<double[], double[]> description) {
			return new RuntimeDoubleArrayProperty(owner, description);
		}

		#endregion
	}
	#endregion
}
