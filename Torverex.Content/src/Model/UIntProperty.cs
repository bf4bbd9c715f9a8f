namespace Torverex.Content.Model
{
	using Torverex.Base.Data.Serialization;

	/// <summary>
	/// Provides the type of an <see cref="System.UInt32"/> property.
	/// </summary>
	internal static class UIntProperty
	{
		/// <summary>
		/// The type of an <see cref="System.UInt32"/> property.
		/// </summary>
		public static readonly ValueTypePropertyType<uint> Type = UIntPropertyType.Instance;
	}

	/// <summary>
	/// Provides the type of an <see cref="System.UInt64"/> property.
	/// </summary>
	internal static class ULongProperty
	{
		/// <summary>
		/// The type of an <see cref="System.UInt64"/> property.
		/// </summary>
		public static readonly ValueTypePropertyType<ulong> Type = ULongPropertyType.Instance;
	}

	/// <summary>
	/// Provides the type of an <see cref="System.UInt16"/> property.
	/// </summary>
	internal static class UShortProperty
	{
		/// <summary>
		/// The type of an <see cref="System.UInt16"/> property.
		/// </summary>
		public static readonly ValueTypePropertyType<ushort> Type = UShortPropertyType.Instance;
	}

	/// <summary>
	/// The type class of an <see cref="System.UInt32"/> property.
	/// </summary>
	internal sealed class UIntPropertyType : ValueTypePropertyType<uint>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UIntPropertyType"/> class.
		/// </summary>
		UIntPropertyType() : base(Resources.UIntPropertyTypeIdentifier, UIntSerializer.Instance) { }

		/// <summary>
		/// A reference onto the one existing instance of this class.
		/// </summary>
		public static readonly UIntPropertyType Instance = new UIntPropertyType();

		/// <summary>
		/// Creates an intance of a value type property that is used 
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override DesignTimeProperty<uint> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<uint, uint> description)
		{
			// This type is the single shared instance behind UIntProperty.Type, so every UInt32
			// property creates its design time instance here.
			return new UIntPropertyDesignTime(owner, description);
		}

		/// <summary>
		/// Creates an intance of a value type property that is used 
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override RuntimeProperty<uint> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<uint, uint> description)
		{
			// Runtime UInt32 properties start from the descriptor's initial value, zero by
			// default, and keep the unsigned range 0 to 4294967295.
			return new UIntPropertyRuntime(owner, description);
		}
	}

	/// <summary>
	/// The type class of an <see cref="System.UInt64"/> property.
	/// </summary>
	internal sealed class ULongPropertyType : ValueTypePropertyType<ulong>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ULongPropertyType"/> class.
		/// </summary>
		ULongPropertyType() : base(Resources.ULongPropertyTypeIdentifier, ULongSerializer.Instance) { }

		/// <summary>
		/// A reference onto the one existing instance of this class.
		/// </summary>
		public static readonly ULongPropertyType Instance = new ULongPropertyType();

		/// <summary>
		/// Creates an intance of a value type property that is used 
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override DesignTimeProperty<ulong> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<ulong, ulong> description)
		{
			// ULongPropertyDescriptor passes ULongProperty.Type, which resolves to this instance,
			// so UInt64 properties are created here.
			return new ULongPropertyDesignTime(owner, description);
		}

		/// <summary>
		/// Creates an intance of a value type property that is used 
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override RuntimeProperty<ulong> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<ulong, ulong> description)
		{
			// Runtime UInt64 properties keep the full unsigned range; the value is stored through
			// ULongSerializer, not a signed long.
			return new ULongPropertyRuntime(owner, description);
		}
	}

	/// <summary>
	/// The type class of an <see cref="System.UInt16"/> property.
	/// </summary>
	internal sealed class UShortPropertyType : ValueTypePropertyType<ushort>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UShortPropertyType"/> class.
		/// </summary>
		UShortPropertyType() : base(Resources.UShortPropertyTypeIdentifier, UShortSerializer.Instance) { }

		/// <summary>
		/// A reference onto the one existing instance of this class.
		/// </summary>
		public static readonly UShortPropertyType Instance = new UShortPropertyType();

		/// <summary>
		/// Creates an intance of a value type property that is used 
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override DesignTimeProperty<ushort> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<ushort, ushort> description)
		{
			// UShortPropertyDescriptor routes through UShortProperty.Type to this instance; values
			// stay within 0 to 65535.
			return new UShortPropertyDesignTime(owner, description);
		}

		/// <summary>
		/// Creates an intance of a value type property that is used 
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override RuntimeProperty<ushort> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<ushort, ushort> description)
		{
			// Runtime UInt16 properties are seeded with the descriptor's initial value, which
			// defaults to zero.
			return new UShortPropertyRuntime(owner, description);
		}
	}
}
