namespace Torverex.Content.Model
{
	using Torverex.Base.Data.Serialization;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// The type class of a <see cref="Thickness2D"/> property.
	/// </summary>
	internal sealed class Thickness2DPropertyType : ValueTypePropertyType<Thickness2D>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Thickness2DPropertyType"/> class.
		/// </summary>
		Thickness2DPropertyType() : base(Resources.Thickness2DPropertyTypeIdentifier, Thickness2DSerializer.Instance) { }

		/// <summary>
		/// A reference onto the one existing instance of this class.
		/// </summary>
		public static readonly Thickness2DPropertyType Instance = new Thickness2DPropertyType();

		/// <summary>
		/// Creates an intance of a value type property that is used 
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override DesignTimeProperty<Thickness2D> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Thickness2D, Thickness2D> description)
		{
			// Thickness2D is a value type, so an unset initial value starts the design time
			// property at default(Thickness2D) rather than null.
			return new Thickness2DPropertyDesignTime(owner, description);
		}

		/// <summary>
		/// Creates an intance of a value type property that is used 
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override RuntimeProperty<Thickness2D> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Thickness2D, Thickness2D> description)
		{
			// The runtime property is seeded with the same initial value as the design time one;
			// both come from the descriptor.
			return new Thickness2DPropertyRuntime(owner, description);
		}
	}
}
