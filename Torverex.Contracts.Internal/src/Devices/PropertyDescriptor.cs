using System;

namespace Torverex.Contracts.Internal.Devices
{
	/// <summary>
	/// This implementation of the abstract <see cref="PropertyDescriptorBase"/> class contains a native
	/// value property for direct access to the property value and serves as factory for
	/// correctly configured <see cref="GenericPropertyAccessor{TValueType}"/> instances.
	/// </summary>
	/// <typeparam name="TValueType">The value type of the related rendering parameter.</typeparam>
	/// <remarks>
	/// <para>
	/// By default, the RenderingEngine provides simple types and has mechanisms to create 
	/// derived classes to allow generic processing for rendering algorithms.
	/// </para>
	/// </remarks>
	public class PropertyDescriptor<TValueType> : PropertyDescriptorBase
	{
		#region Fields

		/// <summary>
		/// Only a default; an accessor copies it on creation and changing the accessor never
		/// changes it.
		/// </summary>
		private readonly TValueType _initialValue;

		#endregion

		#region CTOR

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyDescriptor{TValueType}"/> class.
		/// </summary>
		/// <param name="displayName">Display name of the property.</param>
		/// <param name="propertyAccess">The <see cref="PropertyAccess"/> of this property.</param>
		/// <param name="isPersistent">A value indicating whether this property gets stored persistent.</param>
		/// <param name="description">A short description of what the property does.</param>
		/// <param name="initialValue">The initial value of the property.</param>
		public PropertyDescriptor(string displayName, PropertyAccess propertyAccess, bool isPersistent, string description = null, 
            TValueType initialValue = default(TValueType)) : base( displayName, typeof(TValueType), 
                propertyAccess, isPersistent, description )
		{
			_initialValue = initialValue;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the inital value of the corresponding <see cref="Resources.RenderingParameter"/>.
		/// </summary>
		/// <remarks>
		/// This value is set when the first <see cref="Resources.RenderingController"/> is instantiated and does 
		///	not change anymore.
		/// </remarks>
		public TValueType InitialValue
		{
			get 
			{
				return _initialValue;
			}
		}

		#endregion

		#region Overrides of PropertyDescriptorBase

		/// <summary>
		/// Serves as the default hash function. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="PropertyDescriptorBase"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// Hashes only the identifier, so descriptors that are equal always hash alike.
			// Descriptors sharing a name but differing in type, access or initial value collide.
			return Identifier.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="Object"/>.
		/// </summary>
		/// <returns>
		/// true if the specified <see cref="Object"/> is equal to the current
		/// <see cref="Object"/>; otherwise, false.
		/// </returns>
		/// <param name="obj">
		/// The <see cref="Object"/> to compare with the current <see cref="Object"/>. 
		/// </param>
		public override bool Equals( Object obj )
		{
			// A descriptor with a different generic argument never compares equal, even with the
			// same identifier.
			var other = obj as PropertyDescriptor<TValueType>;

			if (other == null)
			{
				return false;
			}

			// Unlike the base class, this also compares initial values. The static Equals handles
			// null initial values on either side.
			return Identifier.Equals( other.Identifier ) 
				   && ValueType == other.ValueType 
				   && PropertyAccess == other.PropertyAccess 
				   && Equals(InitialValue, other.InitialValue);
		}

		/// <summary>
		/// Returns an instance of a descendant of <see cref="PropertyAccessorBase"/> specialized in operating
		/// with the property type of descriptor instance.
		/// </summary>
		/// <returns>
		/// The correct <see cref="PropertyAccessorBase"/> class for use with the description <see cref="Type"/>.
		/// </returns>
		public override PropertyAccessorBase GetAccessor()
		{
			// Each call returns a new, independent accessor; accessors never share a value.
			return new GenericPropertyAccessor<TValueType>(this);
		}

		#endregion
	}
}
