namespace Torverex.Content.Model
{
	using Torverex.Base.Data.Serialization;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// The type class of a <see cref="Vector2D"/> property.
	/// </summary>
	internal sealed class Vector2DPropertyType : ValueTypePropertyType<Vector2D>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Vector2DPropertyType"/> class.
		/// </summary>
		Vector2DPropertyType() : base(Resources.Vector2DPropertyTypeIdentifier, Vector2DSerializer.Instance) { }

		/// <summary>
		/// A reference onto the one existing instance of this class.
		/// </summary>
		public static readonly Vector2DPropertyType Instance = new Vector2DPropertyType();

		/// <summary>
		/// Creates an intance of a value type property that is used
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override DesignTimeProperty<Vector2D> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Vector2D, Vector2D> description)
		{
			// The design time Vector2D property starts at the descriptor's initial value,
			// default(Vector2D) when none is given.
			return new Vector2DPropertyDesignTime(owner, description);
		}

		/// <summary>
		/// Creates an intance of a value type property that is used
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override RuntimeProperty<Vector2D> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Vector2D, Vector2D> description)
		{
			// The runtime Vector2D property is stored through Vector2DSerializer, unlike the list
			// form, which writes its own "X;Y" text.
			return new Vector2DPropertyRuntime(owner, description);
		}
	}

	/// <summary>
	/// A design time <see cref="Vector2D"/> property.
	/// </summary>
	internal sealed class Vector2DPropertyDesignTime : DesignTimeProperty<Vector2D>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Vector2DPropertyDesignTime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this design time property.</param>
		internal Vector2DPropertyDesignTime(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Vector2D, Vector2D> description)
			: base(owner, description, description.InitialValue)
		{ }
	}

	/// <summary>
	/// A runtime <see cref="Vector2D"/> property.
	/// </summary>
	internal sealed class Vector2DPropertyRuntime : RuntimeProperty<Vector2D>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Vector2DPropertyRuntime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this runtime property.</param>
		internal Vector2DPropertyRuntime(RuntimeContentObject owner, ContentObjectPropertyDescriptor<Vector2D, Vector2D> description)
			: base(owner, description, description.InitialValue)
		{ }
	}
}
