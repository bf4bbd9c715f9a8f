using System;

namespace Torverex.Content.Model {
	#region Using Directives ---------------------------------------------

	using Torverex.Base.Data.Serialization;

	#endregion

	//----------------------------------------------------------------------

	#region Type Definition DoublePropertyType

	/// <summary>
	/// This value type property represents an <see cref="Double"/>.
	/// </summary>
	/// <remarks>
	/// <para>Most of the <see cref="ValueTypePropertyType{TValue}"/> implementation is
	/// handled by the base class.</para>
	/// </remarks>
	internal sealed class DoublePropertyType : ValueTypePropertyType<double> {

		/// <summary>
		/// Initializes a new instance of the <see cref="DoublePropertyType"/> class.
		/// </summary>
		private DoublePropertyType()
			: base("Double", DoubleSerializer.Instance) {
			// DO NOTHING
		}

		/// <summary>
		/// The constructor is private, so this is the only instance of the "Double" property type,
		/// serialized with DoubleSerializer.
		/// </summary>
		public static readonly DoublePropertyType Instance = new DoublePropertyType();

		#region Protected Override Methods -----------------------------------

		/// <summary>
		/// This factory creates the design-time form. The runtime form comes from
		/// CreateRuntimeInstance, built from the same descriptor.
		/// </summary>
		protected override DesignTimeProperty<double> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<double, double> description) {
			return new DesignTimeDoubleProperty(owner, description);
		}

		/// <summary>
		/// The runtime form is the public DoubleRuntimeProperty class. The design-time form is
		/// internal.
		/// </summary>
		protected override RuntimeProperty<double> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<double, double> description) {
			return new DoubleRuntimeProperty(owner, description);
		}

		#endregion
	}
	#endregion
}
