namespace Torverex.Content.Model
{
	using System;

	/// <summary>
	/// A runtime <see cref="UInt32"/> property.
	/// </summary>
	internal sealed class UIntPropertyRuntime : RuntimeProperty<UInt32>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UIntPropertyRuntime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this runtime property.</param>
		internal UIntPropertyRuntime(RuntimeContentObject owner, ContentObjectPropertyDescriptor<UInt32, UInt32> description)
			: base(owner, description, description.InitialValue)
		{ }
	}

	/// <summary>
	/// A runtime <see cref="UInt64"/> property.
	/// </summary>
	internal sealed class ULongPropertyRuntime : RuntimeProperty<UInt64>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ULongPropertyRuntime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this runtime property.</param>
		internal ULongPropertyRuntime(RuntimeContentObject owner, ContentObjectPropertyDescriptor<UInt64, UInt64> description)
			: base(owner, description, description.InitialValue)
		{ }
	}

	/// <summary>
	/// A runtime <see cref="UInt16"/> property.
	/// </summary>
	internal sealed class UShortPropertyRuntime : RuntimeProperty<UInt16>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UShortPropertyRuntime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this runtime property.</param>
		internal UShortPropertyRuntime(RuntimeContentObject owner, ContentObjectPropertyDescriptor<UInt16, UInt16> description)
			: base(owner, description, description.InitialValue)
		{ }
	}
}
