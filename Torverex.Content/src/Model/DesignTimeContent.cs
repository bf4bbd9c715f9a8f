using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;

using Torverex.Base.Data;
using Torverex.Contracts.Internal.Common;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	/// <summary>
	///   Represents a content object.
	/// </summary>
	public sealed class DesignTimeContent : IEditableModel
	{
		#region Members

		private readonly List<DesignTimeContentObjectInitializer> _initializers = new List<DesignTimeContentObjectInitializer>();

		private String _name;

		private List<DesignTimeContentObject> _elements = new List<DesignTimeContentObject>();

		private ReadOnlyCollection<DesignTimeContentObject> _readonlyElements;
		private Boolean _dirty;
		/// <summary>
		/// A single flag, not a counter: one EndSilentUpdate ends every pending BeginSilentUpdate.
		/// Only ElementsChanged, PropertyChanging and PropertyChanged honor it.
		/// </summary>
		private volatile Boolean _silentUpdateActive;
		private Boolean _modifiedDuringLoad;
		private UniqueNameComponent _uniqueNameComponent;

		private Int64 _lastChange;

		#endregion

		#region Constructor

		/// <summary>
		///   Initializes a new <see cref="DesignTimeContent" />-instance with the specified name.
		/// </summary>
		/// <param name="name"> The name of the content. </param>
		public DesignTimeContent(String name)
		{
			Name = name;
			UniqueNameComponent = new UniqueNameComponent("-", default(Char?), false, true);
		}

		#endregion

		#region Properties

		/// <summary>
		///   The name of the content.
		/// </summary>
		public String Name
		{
			get => _name;
			set => _name = value;
		}

		/// <summary>
		///   Content objects that are referenced directly by the content itself.
		/// </summary>
		public ReadOnlyCollection<DesignTimeContentObject> Elements
		{
			// The wrapper is cached but reflects the live list. Anything that replaces _elements
			// must reset this cache.
			get => _readonlyElements ?? (_readonlyElements = _elements.AsReadOnly());
		}

		/// <summary>
		///   Gets or sets a flag that is true when the content is no longer synchronized with its last known state
		///   on the file system.
		/// </summary>
		public Boolean IsDirty
		{
			get => _dirty;
			set
			{
				if (value)
				{
					// Every assignment of true refreshes LastChange, even when the content is
					// already dirty. IsDirtyChanged is raised only when the flag actually flips.
					LastChange = Base.Utils.HighResolutionCounter.ClockMicroseconds;
				}

				Boolean oldValue = _dirty != value;
				_dirty = value;
				if (oldValue)
				{
					IsDirtyChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		///   Marker value for changes in the object. The value has no particular meaning, larger values
		///   simply signal a later creation time. Typically the current time is stored in the property.
		/// </summary>
		public Int64 LastChange
		{
			get => _lastChange;
			set
			{
				_lastChange = value;
				// The shared value only ever grows. Assigning a smaller value here lowers this
				// model's marker but never the shared one.
				EditableModelCommon.LastChange = Math.Max(EditableModelCommon.LastChange, value);
			}
		}

		/// <summary>
		///   A flag that is true when the model been modified during last load operation.
		/// </summary>
		public Boolean ModifiedDuringLoad
		{
			get => _modifiedDuringLoad;
			set => _modifiedDuringLoad = value;
		}

		#endregion

		#region Method Invokators

		/// <summary>
		///   This event is invoked when the <see cref="IsDirty" /> property is changed.
		/// </summary>
		public event EventHandler IsDirtyChanged;

		/// <summary>
		///   This event is invoked the value of any property of any object owned by the content is changed.
		/// </summary>
		public event EventHandler<DesignTimePropertyEventArgs> PropertyChanged;

		/// <summary>
		///   This event is invoked before the value of any property of any object owned by the content is changed.
		/// </summary>
		public event EventHandler<DesignTimePropertyEventArgs> PropertyChanging;

		/// <summary>
		///   This event is invoked when the IsHidden property is changed.
		/// </summary>
		public event EventHandler<DesignTimePropertyEventArgs> IsPropertyHiddenChanged;

		/// <summary>
		/// This event is invoked when the content elements collection is changed.
		/// </summary>
		public event NotifyCollectionChangedEventHandler ElementsChanged;

		/// <summary>
		///   This event is invoked when the content is cleaned from any objects no longer referenced by
		///   any object belonging to the content. The event arguments contain the GUIDs of the removed objects.
		/// </summary>
		public event EventHandler<ItemCollectionEventArgs<Guid>> CleanupFinished;

		/// <summary>
		/// This event is invoked when some content object owned by the content indicates that it may
		/// be released.
		///
		/// This event signifies that the instigator of the release has no direct control over the
		/// lifetime of the source object.
		///
		/// This event may be invoked frequently, and the handler must be smart about only acting when
		/// it has clear use for the object in question.
		/// </summary>
		public event EventHandler<ValueEventArgs<DesignTimeContentObject>> ReleaseSuggested;

		#endregion

		#region Methods

		/// <summary>
		/// Resets the content into a state consistent with a newly constructed object.
		/// Does not unregister initializers.
		/// </summary>
		public void Reset()
		{
			// Handlers are detached before Clear, so the Remove notification that Clear raises
			// reaches no subscriber.
			IsDirtyChanged = null;
			PropertyChanged = null;
			PropertyChanging = null;
			ElementsChanged = null;
			CleanupFinished = null;

			Clear();

			_initializers.Clear();

			_silentUpdateActive = false;
			// The field is written directly, so IsDirtyChanged is not raised and LastChange is not
			// touched.
			_dirty = false;

			UniqueNameComponent.Clear();
		}

		/// <summary>
		///   Clears the list.
		/// </summary>
		public void Clear()
		{
			DesignTimeContentObject[] removed = _elements.ToArray();
			_elements.Clear();
			// The notification goes out before disposal, so handlers see the removed objects still
			// intact.
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));
			foreach (DesignTimeContentObject content in removed)
			{
				content.Dispose();
			}
		}

		/// <summary>
		/// Registers an object initializer with the content. The initializer's <see cref="DesignTimeContentObjectInitializer.IsInitializerFor"/>
		/// -function will be queried upon any new object added to the content, and all initializers that return true for the
		/// object will be told to initialize it properly.
		/// </summary>
		/// <param name="initializer"> The initializer to add. </param>
		public void RegisterInitializer(DesignTimeContentObjectInitializer initializer)
		{
			_initializers.Add(initializer);
		}

		/// <summary>
		///   Creates a deep clone from the specified content object, including all its dependencies.
		/// </summary>
		/// <param name="spec"> The root of the object tree to clone. </param>
		/// <param name="mapping"> The mapping from cloned objects to their clones. </param>
		/// <param name="idLookup">An optional lookup, mapping source object GUIDs to target GUIDs.</param>
		/// <returns> The cloned root object. </returns>
		/// <exception cref="InvalidCastException"> The <paramref name="spec" /> instance is not of type DesignTimeContentObject.</exception>
		public DesignTimeContentObject CreateDeepClone(
			DesignTimeContentObject spec,
			out Dictionary<DesignTimeContentObject, DesignTimeContentObject> mapping,
			IDictionary<Guid, Guid> idLookup = null,
			IDictionary<Guid, string> targetIdentifiers = null)
		{
			mapping = new Dictionary<DesignTimeContentObject, DesignTimeContentObject>();
			// Objects created during cloning are appended, so the first one lands at the element
			// count taken before cloning.
			int firstInsertIndex = _elements.Count;
			DesignTimeContentObject root = CloneObject(spec, mapping, idLookup, targetIdentifiers);
			if (root != null)
			{
				root.AddReference();

				Dictionary<DesignTimeContentObject, DesignTimeContentObject>.ValueCollection addedValues = mapping.Values;
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(
					NotifyCollectionChangedAction.Add,
					new List<DesignTimeContentObject>(addedValues),
					firstInsertIndex));
			}

			return root;
		}

		/// <summary>
		///   Creates deep clones from the specified content objects, including all their dependencies.
		/// </summary>
		/// <param name="specs"> The roots of the object trees to clone. </param>
		/// <param name="mapping"> The mapping from cloned objects to their clones. </param>
		/// <param name="idLookup">An optional lookup, mapping source object GUIDs to target GUIDs.</param>
		/// <returns> The cloned root objects.</returns>
		/// <exception cref="InvalidCastException"> The <paramref name="specs" /> instance is not of type DesignTimeContentObject.</exception>
		public Collection<DesignTimeContentObject> CreateDeepClones(
			ICollection<DesignTimeContentObject> specs,
			out Dictionary<DesignTimeContentObject, DesignTimeContentObject> mapping,
			IDictionary<Guid, Guid> idLookup = null,
			IDictionary<Guid, string> targetIdentifiers = null)
		{
			Collection<DesignTimeContentObject> result = new Collection<DesignTimeContentObject>();
			mapping = new Dictionary<DesignTimeContentObject, DesignTimeContentObject>();
			int firstInsertIndex = _elements.Count;
			foreach (DesignTimeContentObject spec in specs)
			{
				DesignTimeContentObject root = CloneObject(spec, mapping, idLookup, targetIdentifiers);
				if (root != null)
				{
					// Only roots receive a reference here. Null results from null specs are left
					// out of the returned collection.
					root.AddReference();
					result.Add(root);
				}
			}

			Dictionary<DesignTimeContentObject, DesignTimeContentObject>.ValueCollection addedValues = mapping.Values;
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(
				NotifyCollectionChangedAction.Add,
				new List<DesignTimeContentObject>(addedValues),
				firstInsertIndex));

			return result;
		}

		/// <summary>
		///   Creates a content object with the specified type.
		/// </summary>
		/// <param name="type"> The type. </param>
		/// <returns> The created object. </returns>
		public DesignTimeContentObject CreateObject(ContentObjectType type)
		{
			return CreateObject(type, Guid.NewGuid());
		}

		/// <summary>
		///   Creates a content object with the specified type and identifier.
		/// </summary>
		/// <param name="type"> The type. </param>
		/// <param name="id"> The identifier. </param>
		/// <returns> The created object. </returns>
		public DesignTimeContentObject CreateObject(ContentObjectType type, Guid id)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			// An existing object with this ID is returned with one more reference. No initializers
			// run, no event is raised and the content is not marked dirty.
			DesignTimeContentObject obj = Find(id);
			if (obj != null)
			{
				obj.AddReference();
				return obj;
			}

			obj = CreateObjectInternal(type, id);
			// The reference is added before initializers run, so an initializer sees the object as
			// already referenced.
			obj.AddReference();
			for (int i = 0; i < _initializers.Count; ++i)
			{
				DesignTimeContentObjectInitializer initializer = _initializers[i];
				if (initializer.IsInitializerFor(obj))
				{
					initializer.InitializeInstance(obj);
				}
			}

			// Dirty is set before the event so handlers observe the content as modified. The index
			// is Count - 1 because CreateObjectInternal appends.
			IsDirty = true;
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(
				NotifyCollectionChangedAction.Add,
				obj,
				_elements.Count - 1));

			return obj;
		}

		/// <summary>
		///   Finds an object with the specified full GUID.
		/// </summary>
		/// <param name="id"> The identifier to match. </param>
		/// <returns> The identified object or null. </returns>
		public DesignTimeContentObject Find(Guid id)
		{
			// Linear search over all elements.
			for (int i = 0; i < _elements.Count; ++i)
			{
				DesignTimeContentObject element = _elements[i];
				if (element.ID == id)
				{
					return element;
				}
			}

			return null;
		}

		/// <summary>
		/// Indicates to the content that the given object should be checked for possible releases
		/// using an optimized algorithm. This method is only useful for optimization purposes,
		/// and objects generally do not need to invoke it.
		/// </summary>
		/// <param name="contentObject">The object that is potentially releasable.</param>
		public void SuggestReleaseObject(DesignTimeContentObject contentObject)
		{
			if (contentObject != null)
			{
				ReleaseSuggested?.Invoke(this, new ValueEventArgs<DesignTimeContentObject>(contentObject));
			}
		}

		/// <summary>
		///   Gets an object from the content by its identifier property.
		/// </summary>
		/// <param name="identifier"> The identifier. </param>
		/// <returns> The located element or null. </returns>
		public DesignTimeContentObject GetObjectByIdentifier(String identifier)
		{
			if (identifier != null)
			{
				for (int i = 0; i < _elements.Count; i++)
				{
					DesignTimeContentObject obj = _elements[i];
					// Ordinal comparison. Objects without an identifier never match, and a null
					// identifier always yields null.
					if (identifier.Equals(obj.GetPropertyValue<String, String>(BaseContentClass.PropertyIdentifier)))
					{
						return obj;
					}
				}
			}

			return null;
		}

		/// <summary>
		///   Gets an object from the content by its identifier GUID.
		/// </summary>
		/// <param name="id"> The identifier. </param>
		/// <returns> The located element or null. </returns>
		public DesignTimeContentObject GetObjectById(Guid id)
		{
			for (int i = 0; i < _elements.Count; i++)
			{
				DesignTimeContentObject obj = _elements[i];
				if (obj.ID == id)
				{
					return obj;
				}
			}

			return null;
		}

		/// <summary>
		///   Gets the elements of the specified class.
		/// </summary>
		/// <param name="contentClass"> The class. </param>
		/// <returns> The elements of the specified class. </returns>
		public ReadOnlyCollection<DesignTimeContentObject> GetElementsByClass(ContentClass contentClass)
		{
			List<DesignTimeContentObject> result = new List<DesignTimeContentObject>();
			for (int i = 0, iMax = _elements.Count; i < iMax; i++)
			{
				DesignTimeContentObject element =  _elements[i];
				if (element.Type.ContentClass.IsKindOf(contentClass))
				{
					result.Add(element);
				}
			}
			return new ReadOnlyCollection<DesignTimeContentObject>(result);
		}

		/// <summary>
		/// Gets a unique identifier for a content object, based on the object type (content class) and
		/// a base name. If no name collision occurs the base name will be returned.
		/// </summary>
		/// <param name="contentObjectType">The type of the content object to be created.</param>
		/// <param name="baseName">The base name to use when generating the identifier.</param>
		/// <returns>A unique identifier.</returns>
		public String GetUniqueIdentifier(ContentObjectType contentObjectType, String baseName)
		{
			// The search starts at the number of elements of this class, including subclasses
			// through IsKindOf. For example, with 3 such elements and base name "Light", "Light-3"
			// is tried first, then "Light-4" if that is taken, and so on.
			Int32 count = GetElementsByClass(contentObjectType.ContentClass).Count;
			while (GetObjectByIdentifier(baseName + "-" + count) != null)
			{
				++count;
			}

			return baseName + "-" + count;
		}

		/// <summary>
		/// Gets the first parent object that has the specified object as a child.
		/// </summary>
		/// <param name="child">The child to find parent an object for.</param>
		/// <returns>An object that has the specified object as a child or null if none is found.</returns>
		public DesignTimeContentObject GetFirstParentObject(DesignTimeContentObject child)
		{
			foreach (DesignTimeContentObject obj in _elements)
			{
				// Only direct references are checked. The first owner in element order wins.
				foreach (DesignTimeProperty p in obj.Properties)
				{
					if (p.Value is DesignTimeContentObject refObj && refObj == child)
					{
						return obj;
					}

					if (p.Value is CollectionPropertyValue<DesignTimeContentObject> collection)
					{
						foreach (var item in collection.Elements)
						{
							if (item == child)
							{
								return obj;
							}
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		///   Cleans up the content from any unused objects, and fires the CleanupFinished
		///   event of the content with the IDs of the removed objects.
		/// </summary>
		public void Cleanup()
		{
			// Visited persists between runs, so every flag must be reset before marking or objects
			// left over from the previous run would survive.
			for (int i = 0; i < _elements.Count; ++i)
			{
				_elements[i].Visited = false;
			}

			// Mark phase: any element with external references is a root, and everything reachable
			// from a root through object or collection reference properties is kept.
			for (int i = 0; i < _elements.Count; ++i)
			{
				DesignTimeContentObject element = _elements[i];
				if (!element.Visited && 0 < element.ExternalReferenceCount)
				{
					MarkVisited(element);
				}
			}

			List<DesignTimeContentObject> keepObjects = new List<DesignTimeContentObject>(_elements.Count);
			List<DesignTimeContentObject> removeObjects = new List<DesignTimeContentObject>(_elements.Count);
			for (int i = 0; i < _elements.Count; ++i)
			{
				DesignTimeContentObject element = _elements[i];
				if (element.Visited)
				{
					keepObjects.Add(element);
				}
				else
				{
					removeObjects.Add(element);
				}
			}

			if (_elements.Count - keepObjects.Count > 0)
			{
				// The kept list replaces the old list in one step instead of removing items one by
				// one. The cached read-only wrapper still points at the old list and must be
				// dropped so Elements rebuilds it.
				_elements = keepObjects;
				_readonlyElements = null;

				// Both events are raised before disposal, so handlers can still read the removed
				// objects. CleanupFinished is not subject to silent updates.
				OnCleanupFinished(removeObjects);
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(
					NotifyCollectionChangedAction.Remove,
					removeObjects));

				for (int i = 0; i < removeObjects.Count; ++i)
				{
					removeObjects[i].Dispose();
				}
			}
		}

		/// <summary>
		///   Removes the specified element from the content.
		/// </summary>
		/// <param name="element"> The element. </param>
		public void Remove(DesignTimeContentObject element)
		{
			// Elements owned by another content are ignored. For owned elements, the content is
			// marked dirty even when the element is no longer in the list.
			if (element != null && this == element.Owner)
			{
				element.MarkRemoved();

				int index = _elements.IndexOf(element);
				if (0 <= index)
				{
					_elements.RemoveAt(index);
					OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, element, index));
					element.Dispose();
				}

				IsDirty = true;
			}
		}

		/// <summary>
		///   Removes the specified element from the content.
		/// </summary>
		/// <param name="element"> The element. </param>
		/// <returns> True if the object was successfully removed.</returns>
		public Boolean TryRemove(DesignTimeContentObject element)
		{
			// Returns false for null, for elements owned elsewhere and for elements not in the
			// list.
			if (element != null && this == element.Owner)
			{
				element.MarkRemoved();

				int index = _elements.IndexOf(element);
				if (0 <= index)
				{
					_elements.RemoveAt(index);
					OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, element, index));
					element.Dispose();
					IsDirty = true;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Puts the content into a state where its events are temporarily not dispatched. This may be
		/// useful for performance optimization during batch operations when the program has precise knowledge
		/// of what the batch operations entail.
		/// </summary>
		public void BeginSilentUpdate()
		{
			_silentUpdateActive = true;
		}

		/// <summary>
		/// Restores the content into a state where its events are always dispatched. This does not
		/// explicitly emit events; any events that would have been fired during silent updates will
		/// remain lost.
		///
		/// This method assumes BeginSilentUpdate has been called.
		/// </summary>
		public void EndSilentUpdate()
		{
			_silentUpdateActive = false;
		}

		internal void AddTrackedProperty(DesignTimeProperty property)
		{
			if (property is ObjectRefDesignTimeProperty refProperty)
			{
				DesignTimeContentObject refs = refProperty.Value;
				// Self-references are never counted. RemoveTrackedProperty applies the same
				// conditions, which keeps reference additions and removals balanced.
				if (refs != null && refs != property.OwnerObject)
				{
					refs.AddReference(property, ignore: 1);
				}
			}
			else if (property is ObjectRefCollectionDesignTimeProperty collectionProperty)
			{
				DesignTimeContentObject owner = property.OwnerObject;
				CollectionPropertyValue<DesignTimeContentObject> values = collectionProperty.Value;
				if (values != null)
				{
					ReadOnlyCollection<DesignTimeContentObject> elements = values.Elements;
					foreach (DesignTimeContentObject refs in elements)
					{
						if (refs != null && refs != owner)
						{
							refs.AddReference(property, ignore: 1);
						}
					}
				}
			}

			if (!_silentUpdateActive)
			{
				// Reference counts are updated even during silent updates; only the event is
				// suppressed.
				PropertyChanged?.Invoke(this, new DesignTimePropertyEventArgs(property));
			}
		}

		internal void RemoveTrackedProperty(DesignTimeProperty property)
		{
			if (property is ObjectRefDesignTimeProperty refProperty)
			{
				DesignTimeContentObject refs = refProperty.Value;
				// Must mirror the conditions in AddTrackedProperty so counts stay balanced.
				if (refs != null && refs != property.OwnerObject)
				{
					refs.RemoveReference(property, ignore: 1);
				}
			}
			else if (property is ObjectRefCollectionDesignTimeProperty collectionProperty)
			{
				DesignTimeContentObject owner = property.OwnerObject;
				CollectionPropertyValue<DesignTimeContentObject> values = collectionProperty.Value;
				if (values != null)
				{
					ReadOnlyCollection<DesignTimeContentObject> elements = values.Elements;
					foreach (DesignTimeContentObject refs in elements)
					{
						if (refs != null && refs != owner)
						{
							refs.RemoveReference(property, ignore: 1);
						}
					}
				}
			}

			if (!_silentUpdateActive)
			{
				PropertyChanging?.Invoke(this, new DesignTimePropertyEventArgs(property));
			}
		}

		internal void RaisePropertyHiddenChanged(DesignTimeProperty property)
		{
			IsPropertyHiddenChanged?.Invoke(this, new DesignTimePropertyEventArgs(property));
		}

		/// <summary>
		/// Recursively clones a source object and every object it references, reusing entries
		/// already in the mapping. A null source yields null. Objects are only appended through
		/// CreateObjectInternal here, so initializers do not run and no per-object event or dirty
		/// flag is raised. Callers raise one batch event and add a reference to each root only.
		/// </summary>
		private DesignTimeContentObject CloneObject(
			DesignTimeContentObject spec,
			IDictionary<DesignTimeContentObject, DesignTimeContentObject> mapping,
			IDictionary<Guid, Guid> idLookup,
			IDictionary<Guid, string> targetIdentifiers)
		{
			DesignTimeContentObject result = null;
			// Find the object (or create it):
			if (spec != null && !mapping.TryGetValue(spec, out result))
			{
				if (idLookup == null || !idLookup.TryGetValue(spec.ID, out Guid id))
				{
					// If the ID lookup table did not match a target GUID, generate a random one.
					id = Guid.NewGuid();
				}

				result = Find(id);
				// An object whose target ID already exists is reused as is. Its properties are not
				// overwritten, and references to it from the cloned set point at the existing
				// object.
				if (result != null)
				{
					// An object with the same ID exists in the content, use that object and don't
					// create a clone.
					mapping[spec] = result;
				}
				else
				{
					// The object did not already exist, so a new object should be created.
					result = CreateObjectInternal(spec.Type, id);
					// The clone is entered in the mapping before its properties are copied. A
					// reference cycle back to this source object then resolves to the clone under
					// construction instead of recursing forever.
					mapping[spec] = result;

					// When cloning a set of objects, one or more might already exist in the target
					// content. In such a case the properties that reference other object in the
					// incoming set will reference the same objects that already exist in the target,
					// whereas in the source they reference objects that are being cloned. The mapping
					// contains the association from the original objects to the clones.
					foreach (DesignTimeProperty property in spec.Properties)
					{
						DesignTimeProperty targetProperty = result.GetProperty(property.Description);
						object value;
						// The identifier override applies only to objects listed in
						// targetIdentifiers. Other identifiers are copied unchanged.
						if (ReferenceEquals(property.Description, BaseContentClass.PropertyIdentifier)
							&& targetIdentifiers != null
							&& targetIdentifiers.TryGetValue(spec.ID, out string newIdentifier))
						{
							// If an identifier lookup is to be used and the object is
							// listed in the lookup, use the provided identifier.
							value = newIdentifier;
						}
						else if (property is ObjectRefDesignTimeProperty refProperty)
						{
							value = CloneObject(refProperty.Value, mapping, idLookup, targetIdentifiers);
						}
						else if (property is ObjectRefCollectionDesignTimeProperty collectionProperty)
						{
							CollectionPropertyValue<DesignTimeContentObject> valueCollection = collectionProperty.Value;
							value = null;
							// Each item is cloned in order, so the collection keeps its order. A
							// null item stays null.
							if (valueCollection != null)
							{
								List<DesignTimeContentObject> clones = new List<DesignTimeContentObject>();
								foreach (DesignTimeContentObject item in valueCollection)
								{
									clones.Add(CloneObject(item, mapping, idLookup, targetIdentifiers));
								}
								value = new CollectionPropertyValue<DesignTimeContentObject>(clones);
							}
						}
						else
						{
							value = property.GetValue();
						}
						targetProperty.SetValue(value);
					}
				}
			}

			return result;
		}

		private DesignTimeContentObject CreateObjectInternal(ContentObjectType type, Guid id)
		{
			DesignTimeContentObject obj = new DesignTimeContentObject(this, type, id);
			_elements.Add(obj);
			return obj;
		}

		private static void MarkVisited(DesignTimeContentObject obj)
		{
			// The flag is set before descending so cycles stop here. Recursion depth grows with
			// the longest reference chain.
			obj.Visited = true;

			ReadOnlyCollection<DesignTimeProperty> props = obj.Properties;
			for (int i = 0; i < props.Count; i++)
			{
				DesignTimeProperty prop = props[i];
				if (prop is ObjectRefDesignTimeProperty refProp)
				{
					DesignTimeContentObject objProp = refProp.Value;
					if (objProp != null && !objProp.Visited)
					{
						MarkVisited(objProp);
					}
				}
				else if (prop is ObjectRefCollectionDesignTimeProperty refCollProp)
				{
					CollectionPropertyValue<DesignTimeContentObject> collectionProp = refCollProp.Value;
					if (collectionProp != null)
					{
						ReadOnlyCollection<DesignTimeContentObject> elements = collectionProp.Elements;
						for (int j = 0; j < elements.Count; j++)
						{
							DesignTimeContentObject elem = elements[j];
							if (elem != null && !elem.Visited)
							{
								MarkVisited(elem);
							}
						}
					}
				}
			}
		}

		private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (!_silentUpdateActive)
			{
				ElementsChanged?.Invoke(this, e);
			}
		}

		private void OnCleanupFinished(List<DesignTimeContentObject> removed)
		{
			CleanupFinished?.Invoke(this, new ItemCollectionEventArgs<Guid>(removed.ConvertAll(r => r.ID).AsReadOnly()));
		}

		/// <summary>
		///   Gets a string that represents the current object.
		/// </summary>
		/// <returns> A string that represents the current object.</returns>
		public override String ToString()
		{
			return Name;
		}

		/// <summary>
		/// Gets the unique name component, of the unique identification system. Contains all
		/// attributed that are of the unique name type.
		/// </summary>
		public UniqueNameComponent UniqueNameComponent
		{
			get => _uniqueNameComponent;
			private set => _uniqueNameComponent = value;
		}

		#endregion
	}
}
