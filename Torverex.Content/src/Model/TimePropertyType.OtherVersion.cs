namespace Torverex.Content.Model
{
	using Torverex.Base.Data.Serialization;

	/// <summary>
	/// The type class of an <see cref="System.Int64"/> property.
	/// </summary>
	internal sealed class TimePropertyType : ValueTypePropertyType<long>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TimePropertyType"/> class.
		/// </summary>
		TimePropertyType() : base(Resources.TimePropertyTypeIdentifier, LongSerializer.Instance) { }

		/// <summary>
		/// A reference onto the one existing instance of this class.
		/// </summary>
		public static readonly TimePropertyType Instance = new TimePropertyType();

		/// <summary>
		/// Creates an intance of a value type property that is used 
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override DesignTimeProperty<long> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<long, long> description)
		{
			// The time value is held as a plain Int64 and stored through the long serializer, so
			// no unit conversion happens here.
			return new TimePropertyDesignTime(owner, description);
		}

		/// <summary>
		/// Creates an intance of a value type property that is used 
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override RuntimeProperty<long> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<long, long> description)
		{
			// Runtime and design time time properties start from the same Int64 initial value,
			// zero when the descriptor gives none.
			return new TimePropertyRuntime(owner, description);
		}
	}
}
