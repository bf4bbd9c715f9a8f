using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Torverex.Content.Model {
	/// <summary>
	/// Specifies type of one Content Object.
	/// </summary>
	public sealed class ContentClass {
		/// <summary>
		/// These hold only this class's own methods and properties. properties1 and methods1 hold
		/// the flattened own-plus-inherited lists, built once in the constructor.
		/// </summary>
		private readonly List<ContentObjectMethodDescriptor> methods = new List<ContentObjectMethodDescriptor>();
		private readonly List<ContentObjectPropertyDescriptor> properties = new List<ContentObjectPropertyDescriptor>();
		private ReadOnlyCollection<ContentObjectMethodDescriptor> readOnlyMethods;
		private ReadOnlyCollection<ContentObjectPropertyDescriptor> readOnlyOwnProperties;
		private readonly String displayName;
		private readonly String identifier;
		private readonly ReadOnlyCollection<ContentClass> parents;
		private readonly ReadOnlyCollection<ContentObjectPropertyDescriptor> properties1;
		private readonly ReadOnlyCollection<ContentObjectMethodDescriptor> methods1;
		private readonly String description;

		/// <summary>
		/// Creates new Content Class type.
		/// </summary>
		/// <param name="displayName">Display name of new Content Object class type.</param>
		/// <param name="identifier">Unique identifier of new Content Object class type.</param>
		/// <param name="description">Description of new Content Object class type.</param>
		public ContentClass(string displayName, string identifier, string description, IEnumerable<ContentObjectPropertyDescriptor> properties = null, IEnumerable<ContentObjectMethodDescriptor> methods = null)
			: this(displayName, identifier, description, BaseContentClass.Instance, properties, methods) { }

		/// <summary>
		/// Creates new Content Class type.
		/// </summary>
		/// <param name="displayName">Display name of new Content Object class type.</param>
		/// <param name="identifier">Unique identifier of new Content Object class type.</param>
		/// <param name="description">Description of new Content Object class type.</param>
		/// <param name="parent">Content Object class type, containing described base class properties.</param>
		public ContentClass(string displayName, string identifier, string description, ContentClass parent, IEnumerable<ContentObjectPropertyDescriptor> properties = null, IEnumerable<ContentObjectMethodDescriptor> methods = null)
			: this(displayName, identifier, description, new List<ContentClass>(new ContentClass[] { parent }).AsReadOnly(), properties, methods) {
			if (parent == null) {
				throw new ArgumentNullException("parent");
			}
		}

		/// <summary>
		/// Creates new Content Class type.
		/// </summary>
		/// <param name="displayName">Display name of new Content Object class type.</param>
		/// <param name="identifier">Unique identifier of new Content Object class type.</param>
		/// <param name="description">Description of new Content Object class type.</param>
		/// <param name="parentA">First Content Object class, which properties list contains described base class property.</param>
		/// <param name="parentB">Second Content Object class, which properties list contains described base class property.</param>
		public ContentClass(string displayName, string identifier, string description, ContentClass parentA, ContentClass parentB, IEnumerable<ContentObjectPropertyDescriptor> properties = null, IEnumerable<ContentObjectMethodDescriptor> methods = null)
			: this(displayName, identifier, description, new List<ContentClass>(new ContentClass[] { parentA, parentB }).AsReadOnly(), properties, methods) {
			if (parentA == null) {
				throw new ArgumentNullException("parentA");
			}
			if (parentB == null) {
				throw new ArgumentNullException("parentB");
			}
		}

		/// <summary>
		/// Creates new Content Class type.
		/// </summary>
		/// <param name="displayName">Display name of new Content Object class type.</param>
		/// <param name="identifier">Unique identifier of new Content Object class type.</param>
		/// <param name="description">Description of new Content Object class type.</param>
		/// <param name="parents">Collection of Content Object class types, which properties list contains described base class properties.</param>
		public ContentClass(string displayName, string identifier, string description, IEnumerable<ContentClass> parents, IEnumerable<ContentObjectPropertyDescriptor> properties = null, IEnumerable<ContentObjectMethodDescriptor> methods = null)
			: this(displayName, identifier, description, new List<ContentClass>(parents).AsReadOnly(), properties, methods) { }

		/// <summary>
		/// Creates new content class type.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">Thrown when <paramref name="displayName"/> is <c>null</c>.</exception>
		private ContentClass(String displayName, String identifier, String description, ReadOnlyCollection<ContentClass> parents, IEnumerable<ContentObjectPropertyDescriptor> properties = null, IEnumerable<ContentObjectMethodDescriptor> methods = null) {
			// Only displayName is checked. identifier and description may be null.
			if (displayName == null) {
				throw new ArgumentNullException("displayName");
			}

			this.displayName = displayName;
			this.identifier = identifier;
			// Null only when the instance comes from Create. HasParents treats null and empty the
			// same way.
			this.parents = parents;
			this.description = description;

			if (properties != null) {
				this.properties.AddRange(properties);
			}
			if (methods != null) {
				this.methods.AddRange(methods);
			}

			// Add all inherited properties to list, make sure there are no duplicates
			HashSet<ContentClass> toExploreProps = new HashSet<ContentClass>();
			HashSet<String> personalizedClasses = new HashSet<String>();
			List<ContentObjectPropertyDescriptor> ownAndInheritedProperties = new List<ContentObjectPropertyDescriptor>();
			// The walk starts at this class, so own properties come first, followed by each
			// parent's properties depth-first in parent order. It throws ArgumentException if an
			// identifier appears twice.
			AddInheritedProperties(ownAndInheritedProperties, this, toExploreProps, personalizedClasses);
			properties1 = new ReadOnlyCollection<ContentObjectPropertyDescriptor>(ownAndInheritedProperties);

			// Add all inherited methods to list, make sure there are no duplicates
			toExploreProps = new HashSet<ContentClass>();
			HashSet<string> personalizedMethodsClasses = new HashSet<String>();
			List<ContentObjectMethodDescriptor> ownAndInheritedMethods = new List<ContentObjectMethodDescriptor>();
			AddInheritedMethods(ownAndInheritedMethods, this, toExploreProps, personalizedMethodsClasses);
			methods1 = new ReadOnlyCollection<ContentObjectMethodDescriptor>(ownAndInheritedMethods);

			// Runs after flattening. It rejects a property identifier or method name declared by
			// two differently identified classes anywhere in the hierarchy.
			ValidatePropertiesDefinitions(new Dictionary<string, string>(), this);
			ValidateMethodsDefinitions(new Dictionary<string, string>(), this);
		}

		/// <summary>
		/// The only way to get a class whose Parents is null. The public constructors without a
		/// parent argument use BaseContentClass.Instance as the parent instead.
		/// </summary>
		internal static ContentClass Create(String displayName, String identifier, String description, IEnumerable<ContentObjectPropertyDescriptor> properties = null, IEnumerable<ContentObjectMethodDescriptor> methods = null) {
			return new ContentClass(displayName, identifier, description, (ReadOnlyCollection<ContentClass>) null, properties, methods);
		}

		/// <summary>
		/// Display name of this Content Object class type.
		/// </summary>
		public string DisplayName {
			get {
				return displayName;
			}
		}

		/// <summary>
		/// Unique identifier of this Content Object class type.
		/// </summary>
		/// <summary>
		/// Name of this Content Object class type; the same as its display name.
		/// </summary>
		public string Name {
			get {
				return DisplayName;
			}
		}

		public string Identifier {
			get {
				return identifier;
			}
		}

		public ReadOnlyCollection<ContentClass> Parents {
			get {
				return parents;
			}
		}

		/// <summary>
		/// Own properties only. Use InheritedProperties for the full list.
		/// </summary>
		public ReadOnlyCollection<ContentObjectPropertyDescriptor> Properties {
			get {
				return
					readOnlyOwnProperties ?? (
						readOnlyOwnProperties = new ReadOnlyCollection<ContentObjectPropertyDescriptor>(properties)
						);
			}
		}

		/// <summary>
		/// Gets all properties, owned and inherited from parent classes.
		/// </summary>
		/// <returns>
		/// List of all Content Object's property descriptions of this Content Class object,
		/// including inherited properties.
		/// </returns>
		public ReadOnlyCollection<ContentObjectPropertyDescriptor> InheritedProperties {
			get {
				return properties1;
			}
		}

		public ReadOnlyCollection<ContentObjectMethodDescriptor> Methods {
			get {
				return
					readOnlyMethods ?? (
						readOnlyMethods = new ReadOnlyCollection<ContentObjectMethodDescriptor>(methods)
						);
			}
		}

		/// <summary>
		/// Gets all methods, owned and inherited from parent classes.
		/// </summary>
		/// <returns>
		/// List of all Content Object's method descriptions of this Content Class object,
		/// including inherited methods.
		/// </returns>
		public ReadOnlyCollection<ContentObjectMethodDescriptor> InheritedMethods {
			get {
				return methods1;
			}
		}

		/// <summary>
		/// Description of this Content Object class type.
		/// </summary>
		public string Description {
			get {
				return description;
			}
		}

		/// <summary>
		/// Returns of Content Class is derived from another Content Class.
		/// </summary>
		/// <param name="contentClass">Content class, which should be found in
		/// this Content Class object's derivary hierarchy list)</param>
		/// <returns>True, if contentClass is amongst parent classes, false otherwise.</returns>
		public bool IsKindOf(ContentClass contentClass) {
			// Compares by reference and recurses through every ancestor. Cycles cannot occur,
			// because parents must already exist when a class is constructed and cannot be changed
			// afterwards.
			if (contentClass == this) {
				return true;
			}
			if (Parents != null) {
				for (int i = 0; i < Parents.Count; i++) {
					if (Parents[i].IsKindOf(contentClass)) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Property description with given display name.
		/// </summary>
		/// <param name="displayName">Display name.</param>
		/// <returns>Property description, if found; <c>null</c> otherwise.</returns>
		public ContentObjectPropertyDescriptor GetPropertyDescriptionByDisplayName(string displayName) {
			// Searches own properties first, then each parent's hierarchy in order. The first
			// match wins.
			foreach (ContentObjectPropertyDescriptor descriptor in this.Properties) {
				if (descriptor.DisplayName == displayName) {
					return descriptor;
				}
			}
			if (this.HasParents()) {
				foreach (ContentClass parent in this.Parents) {
					ContentObjectPropertyDescriptor descriptor = parent.GetPropertyDescriptionByDisplayName(displayName);
					if (descriptor != null) {
						return descriptor;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Gets property description with given identifier.
		/// </summary>
		/// <param name="identifier">Property description identifier.</param>
		/// <returns>Property description, if found; <c>null</c> otherwise.</returns>
		public ContentObjectPropertyDescriptor GetPropertyDescriptionByIdentifier(string identifier) {
			foreach (ContentObjectPropertyDescriptor descriptor in this.Properties) {
				if (descriptor.Identifier == identifier) {
					return descriptor;
				}
			}
			if (this.HasParents()) {
				foreach (ContentClass parent in this.Parents) {
					ContentObjectPropertyDescriptor descriptor = parent.GetPropertyDescriptionByIdentifier(identifier);
					if (descriptor != null) {
						return descriptor;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Method description with given name.
		/// </summary>
		/// <param name="displayName">Method name.</param>
		/// <returns>Method descrition, if found; <c>null</c> otherwise.</returns>
		public ContentObjectMethodDescriptor GetMethodDescriptionByName(string displayName) {
			// Same lookup order as the property lookups: own methods first, then parents in order.
			for (int i = 0; i < Methods.Count; i++) {
				ContentObjectMethodDescriptor method = Methods[i];
				if (method.Name == displayName) {
					return method;
				}
			}
			if (this.HasParents()) {
				for (int i = 0; i < Parents.Count; i++) {
					ContentObjectMethodDescriptor method = Parents[i].GetMethodDescriptionByName(displayName);
					if (method != null) {
						return method;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Checks if Content Class object has parents.
		/// </summary>
		/// <returns><c>True</c>, if Content Class object has parents; <c>False</c> otherwise.</returns>
		public bool HasParents() {
			return this.Parents != null && this.Parents.Count > 0;
		}

		/// <summary>
		/// Collects properties across the hierarchy. The base identifier property is always moved
		/// to index 0 and the base display name property to index 1, whichever class declares them.
		/// A class reached through two parents is examined only once, so a shared ancestor is not
		/// treated as an override.
		/// </summary>
		private static void AddInheritedProperties(List<ContentObjectPropertyDescriptor> list, ContentClass current, ISet<ContentClass> toExplore, ISet<String> personalizedProperties) {
			// Leave if already explored.
			if (!toExplore.Contains(current)) {
				// Mark as being explored.
				toExplore.Add(current);

				// Examine all properties directly owned by current Content Class.
				foreach (ContentObjectPropertyDescriptor property in current.Properties) {
					if (!personalizedProperties.Contains(property.Identifier)) {
						if (property == BaseContentClass.PropertyIdentifier) {
							list.Insert(0, property);
						} else if (property == BaseContentClass.PropertyDisplayName) {
							// On an empty list, Insert(1) would throw, so the display name
							// property is appended instead. It still ends up at index 1 if the
							// identifier property is inserted at 0 later.
							if (list.Count > 0) {
								list.Insert(1, property);
							} else {
								list.Add(property);
							}
						} else {
							list.Add(property);
						}
						personalizedProperties.Add(property.Identifier);
					} else {
						// Thrown for any repeated property identifier, including a subclass
						// redeclaring a property it inherits.
						throw new ArgumentException("Content Class definition cannot override inherited properties", "current");
					}
				}
			}

			// Process parents.
			if (current.HasParents()) {
				foreach (ContentClass parent in current.Parents) {
					AddInheritedProperties(list, parent, toExplore, personalizedProperties);
				}
			}
		}

		/// <summary>
		/// Same walk as AddInheritedProperties, with methods keyed by Name and no reordering.
		/// </summary>
		private static void AddInheritedMethods(List<ContentObjectMethodDescriptor> list, ContentClass current, ISet<ContentClass> toExplore, ISet<String> personalizedMethods) {
			// Leave if already explored.
			if (!toExplore.Contains(current)) {
				// Mark as being explored.
				toExplore.Add(current);

				// Examine all methods directly owned by current Content Class.
				foreach (ContentObjectMethodDescriptor method in current.Methods) {
					if (!personalizedMethods.Contains(method.Name)) {
						list.Add(method);
						personalizedMethods.Add(method.Name);
					} else {
						throw new ArgumentException("Content Class definition cannot override inherited methods", "current");
					}
				}
			}
			// Process parents.
			if (current.HasParents()) {
				foreach (ContentClass parent in current.Parents) {
					AddInheritedMethods(list, parent, toExplore, personalizedMethods);
				}
			}
		}

		/// <summary>
		/// Maps each property identifier to the "ClassId.PropertyId" path of the first class seen
		/// declaring it. For example, "Color" on class "Lamp" is recorded as "Lamp.Color". Meeting
		/// it again as "Lamp.Color" through another branch is accepted, but "Spot.Color" throws.
		/// </summary>
		private static bool ValidatePropertiesDefinitions(IDictionary<string, string> identifiers, ContentClass parent) {
			// Leave, if any parameter is null.
			if (identifiers == null || parent == null) {
				return true;
			}

			for (int i = 0; i < parent.Properties.Count; i++) {
				ContentObjectPropertyDescriptor desc = parent.Properties[i];
				// The base identifier and display name properties are exempt from the duplicate
				// check.
				if (desc != BaseContentClass.PropertyDisplayName && desc != BaseContentClass.PropertyIdentifier) {
					if (!identifiers.ContainsKey(desc.Identifier)) {
						identifiers.Add(desc.Identifier, parent.Identifier + '.' + desc.Identifier);
					} else {
						string path = parent.Identifier + '.' + desc.Identifier;
						if (identifiers[desc.Identifier] != path) {
							throw new InvalidOperationException("Property identifier \"" + desc.Identifier + "\" already defined.");
						}
					}
				}
			}

			if (!parent.HasParents()) {
				return true;
			}

			for (int i = 0; i < parent.Parents.Count; i++) {
				ContentClass p = parent.Parents[i];
				if (!ValidatePropertiesDefinitions(identifiers, p)) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Same rule as ValidatePropertiesDefinitions, applied to method names with paths such as
		/// "ClassId.MethodName".
		/// </summary>
		private static bool ValidateMethodsDefinitions(IDictionary<string, string> names, ContentClass parent) {
			// Leave, if any parameter is null.
			if (names == null || parent == null) {
				return true;
			}

			for (int i = 0; i < parent.Methods.Count; i++) {
				ContentObjectMethodDescriptor desc = parent.Methods[i];
				if (!names.ContainsKey(desc.Name)) {
					names.Add(desc.Name, parent.Identifier + '.' + desc.Name);
				} else {
					string path = parent.Identifier + '.' + desc.Name;
					if (names[desc.Name] != path) {
						throw new InvalidOperationException("Method name \"" + desc.Name + "\" already defined.");
					}
				}
			}

			if (!parent.HasParents()) {
				return true;
			}

			for (int i = 0; i < parent.Parents.Count; i++) {
				ContentClass p = parent.Parents[i];
				if (!ValidateMethodsDefinitions(names, p)) {
					return false;
				}
			}
			return true;
		}
	}
}
