using System;
using System.Collections.Generic;

namespace Torverex.Content.Model {
	/// <summary>
	/// Base class for attributes describing properties in Content Classes.
	/// </summary>
	public abstract class ContentObjectPropertyAttribute {
		/// <summary>
		/// A process-wide registry. A type's ID is its position in this list, so IDs start at 0,
		/// follow registration order and index directly into a descriptor's attribute array.
		/// </summary>
		private static readonly List<string> registeredAttributeTypes = new List<string>();

		/// <summary>
		/// Gets the unique identifier of this Content Object Property Attribute. Used for
		/// comparing two objects of this class in fast and reflectionless way.
		/// </summary>
		public abstract Int32 ID { get; }

		/// <summary>
		/// Used in derivative classes constructors to validate subclass.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Thrown when this attribute's subclass wasn't
		/// registered in <see cref="ContentObjectPropertyAttribute.RegisterAttributeType"/>.</exception>
		protected ContentObjectPropertyAttribute() {
			// An instance of an unregistered subclass cannot be constructed. RegisterAttributeType
			// must therefore run for a subclass before its first instance is created.
			if (!ContentObjectPropertyAttribute.registeredAttributeTypes.Contains(GetType().FullName)) {
				throw new InvalidOperationException("You've forgot to register your ContentObjectPropertyAttribute subclass using ContentObjectPropertyAttribute.RegisterAttributeType");
			}
		}

		/// <summary>
		/// Gets the attribute's unique identifier.
		/// </summary>
		/// <param name="attributeType">Attribute's type to look up.</param>
		/// <returns>Unique identifier of given attribute.</returns>
		public static int GetAttributeId(Type attributeType) {
			// Returns -1 for a type that has not been registered.
			return ContentObjectPropertyAttribute.registeredAttributeTypes.IndexOf(attributeType.FullName);
		}

		/// <summary>
		/// Registers attribute's type with its unique identifier. <see cref="ContentObjectPropertyAttribute.ID"/>
		/// </summary>
		/// <param name="attributeType">Attribute's type.</param>
		/// <returns>Newly registered attribute's unique identifier.</returns>
		/// <exception cref="System.ArgumentException">Thrown when there is an attempt to register type,
		/// that doesn't derive from ContentObjectPropertyAttribute, or is already registered.</exception>
		protected static int RegisterAttributeType(Type attributeType) {
			if (!attributeType.IsSubclassOf(typeof (ContentObjectPropertyAttribute))) {
				throw new ArgumentException("Given attributeType is not a subtype of ContentObjectPropertyAttribute");
			}

			if (ContentObjectPropertyAttribute.registeredAttributeTypes.Contains(attributeType.FullName)) {
				throw new ArgumentException("ContentObjectPropertyAttribute subclass: " + attributeType.FullName + " was already registered");
			}

			ContentObjectPropertyAttribute.registeredAttributeTypes.Add(attributeType.FullName);
			// The new ID is the index of the entry just added. For example, the third registered
			// type gets ID 2.
			return ContentObjectPropertyAttribute.registeredAttributeTypes.Count - 1;
		}
	}
}
