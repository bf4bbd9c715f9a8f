namespace Torverex.Content.Model
{
	using System;

	/// <summary>
	/// A design time <see cref="UInt32"/> property.
	/// </summary>
	internal sealed class UIntPropertyDesignTime : DesignTimeProperty<UInt32>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UIntPropertyDesignTime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this design time property.</param>
		internal UIntPropertyDesignTime(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<UInt32, UInt32> description)
			: base(owner, description, description.InitialValue)
		{ }
	}

	/// <summary>
	/// A design time <see cref="UInt64"/> property.
	/// </summary>
	internal sealed class ULongPropertyDesignTime : DesignTimeProperty<UInt64>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ULongPropertyDesignTime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this design time property.</param>
		internal ULongPropertyDesignTime(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<UInt64, UInt64> description)
			: base(owner, description, description.InitialValue)
		{ }
	}

	/// <summary>
	/// A design time <see cref="UInt16"/> property.
	/// </summary>
	internal sealed class UShortPropertyDesignTime : DesignTimeProperty<UInt16>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UShortPropertyDesignTime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this design time property.</param>
		internal UShortPropertyDesignTime(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<UInt16, UInt16> description)
			: base(owner, description, description.InitialValue)
		{ }
	}
}
