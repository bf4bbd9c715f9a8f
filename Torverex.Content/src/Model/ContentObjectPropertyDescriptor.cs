using System;

namespace Torverex.Content.Model {
	/// <summary>
	/// Represents the value containing a DesignTimeContentObjectPropertyDescriptor
	/// </summary>
	public sealed class ContentObjectPropertyDescPropertyType : AbstractPropertyType<ContentObjectPropertyDescriptor> {
		private readonly DesignTimeContentObject designTimeContentObject;

		/// <summary>
		/// Creates a new ContentObjectPropertyDescPropertyType object.
		/// </summary>
		/// <param name="spec">An object of type <see cref="Torverex.Content.Model.DesignTimeContentObject"/>
		/// that contains all information needed to create ContentObjectPropertyDescPropertyType.</param>
		public ContentObjectPropertyDescPropertyType(DesignTimeContentObject spec) {
			designTimeContentObject = spec;
		}

		/// <summary>
		/// Gets an object containing a <see cref="Torverex.Content.Model.DesignTimeContentObjectPropertyDescriptor"/>.
		/// </summary>
		public DesignTimeContentObject DesignTimeContentObject {
			get {
				return designTimeContentObject;
			}
		}
	}

	/// <summary>
	/// Describes access to Content Object property.
	/// </summary>
	public abstract class ContentObjectPropertyDescriptor {
		/// <summary>
		/// A sparse array indexed by attribute ID, where a null slot means the attribute is absent.
		/// It starts empty and only ever grows.
		/// </summary>
		private ContentObjectPropertyAttribute[] attributes;
		private readonly ContentObjectPropertyType type;
		private readonly string identifier;
		private readonly string displayName;
		private readonly ContentObjectPropertyAccess access;
		private readonly string description;
		private readonly string category;

		/// <summary>
		/// Creates new ContentObjectPropertyDescriptor.
		/// </summary>
		/// <param name="type">ContentObjectProprety type.</param>
		/// <param name="identifier">Property identifier.</param>
		/// <param name="displayName">Property display name.</param>
		/// <param name="access">Property access.</param>
		/// <param name="description">Property description.</param>
		/// <param name="category">Category to which the Content Object Property belongs</param>
		protected ContentObjectPropertyDescriptor(String identifier, string displayName, ContentObjectPropertyType type, ContentObjectPropertyAccess access, string description, String category) {
			this.identifier = identifier;
			this.displayName = displayName;
			this.type = type;
			this.access = access;
			this.description = description;
			this.category = category;
			attributes = new ContentObjectPropertyAttribute[0];
		}

		/// <summary>
		/// Gets the type of this propery.
		/// </summary>
		public ContentObjectPropertyType Type {
			get {
				return type;
			}
		}

		/// <summary>
		/// Gets the unique identifier of this Contec Object Property.
		/// </summary>
		public string Identifier {
			get {
				return identifier;
			}
		}

		/// <summary>
		/// Gets the display name of this Content Object Property.
		/// </summary>
		public string DisplayName {
			get {
				return displayName;
			}
		}

		/// <summary>
		/// Gets accesability parameters of this Content Object Property.
		/// </summary>
		public ContentObjectPropertyAccess Access {
			get {
				return access;
			}
		}

		/// <summary>
		/// Gets the description of this Content Object Property.
		/// </summary>
		public string Description {
			get {
				return description;
			}
		}

		/// <summary>
		/// Gets the Category to which the Content Object Property belongs.
		/// </summary>
		public String Category {
			get {
				return category;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this Content Object Property serves only
		/// pipeline-time purposes.
		/// </summary>
		public Boolean IsDesignTimeProperty {
			get {
				// Access is tested as bit flags, so each of these properties checks only its own
				// bit.
				return (access & ContentObjectPropertyAccess.DesignTimeOnly) != 0;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this Content Object Property serves only
		/// runtime purposes.
		/// </summary>
		public Boolean IsRuntimeProperty {
			get {
				return (access & ContentObjectPropertyAccess.RuntimeOnly) != 0;
			}
		}

		/// <summary>
		/// Gets a value indicating if this ContentObjectPropertyDescriptor has an attribute.
		/// </summary>
		/// <param name="id">Attribute's unique identifier.</param>
		/// <returns><c>True</c>, if this ContentObjectPropertyDescriptor has an attribute of given type; <c>False</c> otherwise.</returns>
		public bool HasAttribute(Int32 id) {
			// IDs at or beyond the array length mean the attribute is absent. id must be
			// non-negative.
			return id < attributes.Length && attributes[id] != null;
		}

		/// <summary>
		/// Searches for an attribute of given type.
		/// </summary>
		/// <param name="id">Attribute's unique identifier</param>
		/// <returns>Attribute instance, if found; <c>null</c> otherwise.</returns>
		public ContentObjectPropertyAttribute GetAttribute(Int32 id) {
			if (id < attributes.Length) {
				return attributes[id];
			}
			return null;
		}

		/// <summary>
		/// Adds attributes to pool of attributes owned by this ContentObjectPropertyDescriptor.
		/// </summary>
		/// <param name="attributes">Array of attributes to store).</param>
		public ContentObjectPropertyDescriptor AddAttributes(params ContentObjectPropertyAttribute[] attributes) {
			// The first pass finds the required length, which is the highest ID plus one. For
			// example, IDs 2 and 5 need length 6.
			int maxID = 0;
			for (int i = 0; i < attributes.Length; i++) {
				ContentObjectPropertyAttribute attribute = attributes[i];
				if (attribute.ID >= maxID) {
					maxID = attribute.ID + 1;
				}
			}

			// Only grows the array, so attributes stored earlier keep their slots.
			if (this.attributes.Length < maxID) {
				Array.Resize(ref this.attributes, maxID);
			}

			for (int i = 0; i < attributes.Length; i++) {
				ContentObjectPropertyAttribute attribute = attributes[i];
				// An attribute with an ID already present replaces the stored one. Within one
				// call, the later array entry wins.
				this.attributes[attribute.ID] = attribute;
			}
			// Returns the same descriptor so calls can be chained. This changes the descriptor
			// even though its other fields are read-only.
			return this;
		}

		public override string ToString() {
			// Type must be non-null here.
			return "[" + Type.Name + ':' + Identifier + "]";
		}
	}
}
