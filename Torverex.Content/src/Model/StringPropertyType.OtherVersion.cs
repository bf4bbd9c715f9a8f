namespace Torverex.Content.Model
{
	using Torverex.Base.Data.Serialization;

	/// <summary>
	/// The type class of a string property.
	/// </summary>
	internal sealed class StringPropertyType : ValueTypePropertyType<string>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StringPropertyType"/> class.
		/// </summary>
		StringPropertyType() : base(Resources.StringPropertyTypeIdentifier, StringSerializer.Instance) { }

		/// <summary>
		/// A reference onto the one existing instance of this class.
		/// </summary>
		public static readonly StringPropertyType Instance = new StringPropertyType();

		/// <summary>
		/// Creates an intance of a value type property that is used 
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override DesignTimeProperty<string> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<string, string> description)
		{
			// The design time property takes its starting value from the descriptor's initial
			// value, which may be null for a string property.
			return new StringPropertyDesignTime(owner, description);
		}

		/// <summary>
		/// Creates an intance of a value type property that is used 
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override RuntimeProperty<string> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<string, string> description)
		{
			// Each runtime object gets its own property instance built from the same shared
			// descriptor, so no state is shared between owners here.
			return new StringPropertyRuntime(owner, description);
		}
	}
}
