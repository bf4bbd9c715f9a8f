using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
	/// <summary>
	/// Die RDM-Running Model beschreibt den topologischen Aufbau des RDM-Systems. ,,Topologie" beschreibt in diesem
	/// Zusammenhang den Aufbau des Netzwerkes, also welche Komponenten davon in welcher Weise verflochten sind.
	/// Gleichzeitig umfasst das RDM-Running Model auch die Menge aller in diesem Netzwerk definierten fixtures.
	/// </summary>
	public sealed partial class RdmRunTimeModel : IRdmRunTimeModel
	{
		private readonly Dictionary<RdmModelElementId, RdmTopologyElement> model_TopologyElements
			= new Dictionary<RdmModelElementId, RdmTopologyElement>();

		private readonly Dictionary<RdmIdentifier, HashSet<RdmModelElementId>> model_FixtureTopologyElementsByFixtureUid
			= new Dictionary<RdmIdentifier, HashSet<RdmModelElementId>>();

		private RdmModelManager model_ModelManager;

		private bool model_IsDisposed;

		/// <summary>
		/// Das RDM-Running Model des RdmModelManager, welchem das Model zugeordnet ist.
		/// </summary>
		/// <param name="modelManager">Verweis zum aktuellen RdmModelManager.</param>
		public RdmRunTimeModel(RdmModelManager modelManager)
		{
			model_ModelManager = modelManager;
		}

		/// <summary>
		/// Freigabe von Ressourcen, die das Running Model belegt.
		/// </summary>
		public void Dispose()
		{
			// Reset runs only once; later calls do nothing.
			if (!model_IsDisposed)
			{
				Reset();
				model_IsDisposed = true;
			}
		}

		/// <summary>
		/// Ermöglicht einen Lesezugriff auf alle Topologie-Elemente des RDM-Running Models.
		/// </summary>
		public ReadOnlyDictionary<RdmModelElementId, RdmTopologyElement> ReadOnlyTopologyElementDictionary
		{
			get
			{
				lock (model_TopologyElements)
				{
					// A copy is wrapped so callers can enumerate without holding the lock while
					// the model keeps changing.
					return new ReadOnlyDictionary<RdmModelElementId, RdmTopologyElement>(
						new Dictionary<RdmModelElementId, RdmTopologyElement>(model_TopologyElements));
				}
			}
		}


		/// <summary>
		/// Ermöglicht einen Lesezugriff auf den RdmModelManager dieses Running Models.
		/// </summary>
		public RdmModelManager ModelManager
		{
			get { return model_ModelManager; }
			internal set { model_ModelManager = value; }
		}

		#region event handling

		/// <summary>
		/// Eventhandler, welcher aufgerufen wird, wenn sich eine Eigenschaft eines Topology-Elementes geaendert hat
		/// </summary>
		public event EventHandler<RdmModelTopologyElementChangedEventArgs> TopologyElementChanged;


		/// <summary>
		/// Eventhandler, welcher aufgerufen wird, wenn sich ein RdmElement geaendert hat.
		/// </summary>
		public event EventHandler<RdmModelElementChangedEventArgs> RdmElementChanged;


		/// <summary>
		/// Eventhandler, welcher aufgerufen wird, wenn eine RdmAttribute geaendert hat.
		/// </summary>
		public event EventHandler<RdmModelAttributeChangedEventArgs> RdmAttributeChanged;



		/// <summary>
		/// Eventhandler, welcher aufgerufen wird, wenn sich die Prioritaet des SchedulerManager geaendert hat
		/// </summary>
		public event EventHandler<RdmSchedulerPriorityChangedEventArgs> PriorityChanged;
		#endregion

		#region public methods

		/// <summary>
		/// Ermöglicht das Auffinden eines Topology-Elements für eine bestimmte Element-Id.
		/// </summary>
		/// <param name="id">Id des Topology-Elements.</param>
		/// <returns>Das gesuchte Topology-Element bzw. <b>null</b> wenn keines gefunden wurde.</returns>
		public RdmTopologyElement GetTopologyElement(RdmModelElementId id)
		{
			if (model_TopologyElements != null)
			{
				RdmTopologyElement result;
				lock (model_TopologyElements)
				{
					model_TopologyElements.TryGetValue(id,
						out result);
				}
				return result;
			}
			return null;
		}


		/// <summary>
		/// Ermöglicht das Holen der Topology-Elemente für eine Liste von Element-Ids.
		/// </summary>
		/// <param name="ids">Die Element-Ids der gesuchten Topology-Elemente.</param>
		/// <returns>
		/// Die gefundenen Topology-Elemente - synchronisiert auf <b>model_TopologyElements</b> bzw.
		/// <b>null</b>  wenn model_TopologyElements == null.
		/// </returns>
		public ICollection<RdmTopologyElement> GetTopologyElements(IEnumerable<RdmModelElementId> ids)
		{
			if (model_TopologyElements != null)
			{
				List<RdmTopologyElement> result = new List<RdmTopologyElement>();
				// Ids with no element are skipped, so the result can be shorter than ids.
				foreach (RdmModelElementId id in ids)
				{
					RdmTopologyElement element = GetTopologyElement(id);
					if (element != null)
					{
						result.Add(element);
					}
				}
				return result;
			}
			return null;
		}


		/// <summary>
		/// Ermöglicht das Auffinden von Topology-Elementen für Geräte-Identifier (Fixtures).
		/// </summary>
		/// <param name="id">Die Identität des Fixtures für das die Topology-Elemente gesucht werden.</param>
		/// <returns>
		/// Die gefundenen Topology-Elemente.
		/// (Kann auch <b>leer</b> sein.)
		/// </returns>
		public ICollection<RdmTopologyElement> GetTopologyElements(RdmIdentifier id)
		{
			// FindElementIds copies the ids under the fixture lock; the element lookups take the
			// dictionary lock only after it is released, so this never holds the locks in the
			// order opposite to RemoveAncestorElements.
			return FindTopologyElements(id);
		}


		/// <summary>
		/// Ermittelt ob ein RDM Topology-Element für eine bestimmte Element-Id existiert.
		/// </summary>
		/// <param name="id">Element-Id des zu pruefenden Topology-Elements.</param>
		/// <returns><b>true</b> wenn ein RDM Topology-Element mit der entsprechenden Id existiert, <b>false</b> sonst.</returns>
		public bool ContainsTopologyElement(RdmModelElementId id)
		{
			lock (model_TopologyElements)
			{
				return model_TopologyElements != null && model_TopologyElements.ContainsKey(id);
			}
		}


		/// <summary>
		/// Ermittelt, ob ein Fixture mit der angegebenen Fixture-Id im Running Model enthalten ist.
		/// </summary>
		/// <param name="id">Die RDM-Id des Fixtures.</param>
		/// <returns>
		/// <b>true</b> wenn ein Fixture mit der entsprechenden Fixture-Id existiert, <b>false</b> sonst.
		/// </returns>
		public bool ContainsTopologyElement(RdmIdentifier id)
		{
			lock (model_FixtureTopologyElementsByFixtureUid)
			{
				return model_FixtureTopologyElementsByFixtureUid != null
					   && model_FixtureTopologyElementsByFixtureUid.ContainsKey(id);
			}
		}


		/// <summary>
		/// Ermöglicht das Hinzufügen eines RDM Topology-Elements.
		/// </summary>
		/// <param name="element">Das hinzuzufügende Topology-Element.</param>
		/// <returns>
		/// <b>true</b>  wenn das hinzuzufügende Topology-Element noch nicht im RDM-Model existiert und hinzugefügt wurde.
		/// <b>false</b> wenn ein Topology-Element mit der selben ElementId bereits im RDM-Modell existiert und
		/// demzufolge die Operation abgebrochen wurde, bzw. wenn <b>element</b> <i>null</i> ist oder die Element-Id nicht gesetzt ist.
		/// </returns>
		public bool AddTopologyElement(RdmTopologyElement element)
		{
			if (element != null)
			{
				RdmModelElementId id = element.Id;
				// The check and the Add take the lock separately, so two threads adding the same
				// id can both pass the check and the second Add throws ArgumentException.
				if (!ContainsTopologyElement(id))
				{
					lock (model_TopologyElements)
					{
						model_TopologyElements.Add(id, element);
					}
					// The fixture index is updated after the element is stored, so a reader can
					// briefly see the element before its fixture entry.
					AddOrUpdateFixtureElement(id);
					BuildTreeFromFixtureElement(element);
					FireElementAdded(element);
					return true;
				}
			}
			return false; //object already contained in Running Model
		}


		/// <summary>
		/// Entfernt ein Topology-Element aus dem Running Model.
		/// <b>Achtung:</b>
		/// Diese Operation entfernt das Topology-Element aus dem Running Model.
		/// Anschliessend werden auch alle rekusiv referenzierten Kind-Topologie-Elemente nicht mehr erreichbar sein.
		/// Die Elemente befinden sich zwar noch im Running Model, aber man hat prinzipiell nicht mehr die Möglichkeit
		/// diese im Topologiebaum zu erreichen.
		/// </summary>
		/// <param name="elementId">Element-Id des zu entfernenden Topology-Elements.</param>
		public void RemoveTopologyElement(RdmModelElementId elementId)
		{
			if (ContainsTopologyElement(elementId))
			{
				RdmTopologyElement element = GetTopologyElement(elementId);
				if (element != null)
				{
					// Ancestor entries are dropped from the dictionary before the parent lookup
					// below, so a parent that IsDescendantFrom matches is no longer found and
					// RemoveChild is then skipped.
					RemoveAncestorElements(elementId);
					RemoveFromParentElement(elementId);
					lock (model_TopologyElements)
					{
						model_TopologyElements.Remove(elementId);
					}
					FireElementRemoved(element);
					// Disposal comes after the Removed event, so handlers still get a live
					// element.
					element.Dispose();
				}
			}
			// Runs even when the element is absent, so a stale entry in the fixture index for this
			// id is still cleared.
			RemoveFixtureElement(elementId);
		}


		/// <summary>
		/// setzt das Model in den Urzustand zurueck
		/// </summary>
		public void Reset()
		{
			// Every element is disposed before the clear, and no Removed events are raised.
			lock (model_TopologyElements)
			{
				foreach (RdmTopologyElement element in model_TopologyElements.Values)
				{
					element.Dispose();
				}
				model_TopologyElements.Clear();
			}
			lock (model_FixtureTopologyElementsByFixtureUid)
			{
				model_FixtureTopologyElementsByFixtureUid.Clear();
			}
		}


		/// <summary>
		/// Entfernt rekursiv alle Elements welche mit objekt verknuepft sind ausser objekt selbst.
		/// </summary>
		/// <param name="topologyElement">The Object</param>
		public void ClearForTopologyElement(RdmTopologyElement topologyElement)
		{
			// Ids are gathered under the lock and removed afterwards, since RemoveTopologyElement
			// takes the locks itself and changes the dictionary.
			List<RdmModelElementId> idsToRemove = new List<RdmModelElementId>();
			lock (model_TopologyElements)
			{
				foreach (RdmTopologyElement element in model_TopologyElements.Values)
				{
					if (element.IsTreeElement(topologyElement.Id))
					{
						// The element passed in is kept; only elements that IsTreeElement matches
						// and that differ from it are removed.
						if (!element.Id.Equals(topologyElement.Id))
						{
							idsToRemove.Add(element.Id);
						}
					}
				}
			}
			foreach (RdmModelElementId elementId in idsToRemove)
			{
				RemoveTopologyElement(elementId);
			}
		}


		/// <summary>
		/// Find all Element-ids of RdmTopologyElements with the specified fixture-id.
		/// </summary>
		/// <param name="uid">The fixture-id</param>
		/// <returns>
		/// The element-ids, a copy taken under the lock.
		/// </returns>
		public ICollection<RdmModelElementId> FindElementIds(RdmIdentifier uid)
		{
			lock (model_FixtureTopologyElementsByFixtureUid)
			{
				HashSet<RdmModelElementId> set;
				if (model_FixtureTopologyElementsByFixtureUid.TryGetValue(uid, out set))
				{
					// Returns a copy, so later additions or removals for this fixture do not change
					// it while the caller enumerates it.
					return new HashSet<RdmModelElementId>(set);
				}
			}

			return null;
		}


		/// <summary>
		/// Find all RdmTopologyElements with the specified fixture-id.
		/// </summary>
		/// <param name="uid">The fixture-id</param>
		/// <returns>
		/// The RdmTopologyElements.
		/// <b>Attention:</b>
		/// Do not enumerate the collection while the underlying running model was changed.
		/// This would cause in an <see cref="InvalidOperationException" />.
		/// </returns>
		public ICollection<RdmTopologyElement> FindTopologyElements(RdmIdentifier uid)
		{
			List<RdmTopologyElement> result = new List<RdmTopologyElement>();
			// Null means the fixture is unknown, and the result is then an empty list.
			ICollection<RdmModelElementId> ids = FindElementIds(uid);
			if (ids != null)
			{
				result.AddRange(GetTopologyElements(ids));
			}

			return result;
		}

		#endregion

		#region internal methods

		/// <summary>
		/// Raised by model elements through this model with the event type given; Changed is the
		/// default.
		/// </summary>
		internal void FireElementChanged(RdmElement element, RdmModelEventType modelEventType = RdmModelEventType.Changed)
		{
			// Handlers run on the calling thread, and for removal and addition also outside the
			// locks.
			RdmElementChanged?.Invoke(this, new RdmModelElementChangedEventArgs(element, modelEventType));
		}


		internal void FireElementAdded(RdmElement element)
		{
			FireElementChanged(element, RdmModelEventType.Added);
		}


		internal void FireElementRemoved(RdmElement element)
		{
			FireElementChanged(element, RdmModelEventType.Removed);
		}


		/// <summary>
		/// The typed overload passes the old and new value in
		/// RdmModelAttributeChangedEventArgs&lt;T&gt;; isValueFromDeviceOperation marks values that
		/// came from the device and not from a local edit.
		/// </summary>
		internal void FireAttributeChanged<T>(
							   RdmAttribute<T> attribute,
							   T oldValue,
							   T newValue,
							   bool isValueFromDeviceOperation = false)
		{
			FireAttributeEvent(attribute,
							   RdmModelEventType.Changed,
							   oldValue,
							   newValue,
							   isValueFromDeviceOperation);
		}


		internal void FireAttributeChanged(RdmAttributeBase attribute, bool isValueFromDeviceOperation = false)
		{
			FireAttributeEvent(attribute, RdmModelEventType.Changed, isValueFromDeviceOperation);
		}


		internal void FireAttributeConfirmed(RdmAttributeBase attribute, bool isValueFromDeviceOperation = false)
		{
			FireAttributeEvent(attribute, RdmModelEventType.Confirmed, isValueFromDeviceOperation);
		}


		internal void FireAttributeAdded(RdmAttributeBase attribute)
		{
			FireAttributeEvent(attribute, RdmModelEventType.Added);
		}


		internal void FireAttributeRemoved(RdmAttributeBase attribute)
		{
			FireAttributeEvent(attribute, RdmModelEventType.Removed);
		}


		internal void FireSchedulerPriorityChanged(RdmSchedulerPriorityChangedEventArgs e)
		{
			PriorityChanged?.Invoke(this, e);
		}

		#endregion

		#region private methods

		private void FireTopologyElementRdmEvent(RdmTopologyElement element, RdmModelEventType type)
		{
			TopologyElementChanged?.Invoke(this, new RdmModelTopologyElementChangedEventArgs(element, type));
		}


		private void FireAttributeEvent(RdmAttributeBase attribute,
										RdmModelEventType type,
										bool isValueFromDeviceOperation = false)
		{
			RdmAttributeChanged?.Invoke(this, new RdmModelAttributeChangedEventArgs(attribute, type, isValueFromDeviceOperation));
		}


		private void FireAttributeEvent<T>(RdmAttribute<T> attribute,
											 RdmModelEventType type,
											 T oldValue,
											 T newValue,
											 bool isValueFromDeviceOperation = false)
		{
			RdmAttributeChanged?.Invoke(
				this,
				new RdmModelAttributeChangedEventArgs<T>(attribute, type, oldValue, newValue, isValueFromDeviceOperation));
		}


		private void FireElementAdded(RdmTopologyElement element)
		{
			FireTopologyElementRdmEvent(element, RdmModelEventType.Added);
		}


		private void FireElementRemoved(RdmTopologyElement element)
		{
			FireTopologyElementRdmEvent(element, RdmModelEventType.Removed);
		}


		private void RemoveFixtureElement(RdmModelElementId elementId)
		{
			lock (model_FixtureTopologyElementsByFixtureUid)
			{
				// Ids without a fixture identifier are never indexed, so nothing happens for them.
				RdmIdentifier? uid = elementId.ToFixtureIdentifier();
				HashSet<RdmModelElementId> fixtureSet;
				if ((uid != null)
					&& model_FixtureTopologyElementsByFixtureUid.TryGetValue(uid.Value, out fixtureSet))
				{
					fixtureSet.Remove(elementId);
					// Empty sets are dropped so that ContainsTopologyElement(RdmIdentifier)
					// reports true only while the fixture still has elements.
					if (fixtureSet.Count == 0)
					{
						model_FixtureTopologyElementsByFixtureUid.Remove(uid.Value);
					}
				}
			}
		}


		/// <summary>
		/// Creates the set on first use; HashSet ignores an id that is already present.
		/// </summary>
		private void AddOrUpdateFixtureElement(RdmModelElementId elementId)
		{
			lock (model_FixtureTopologyElementsByFixtureUid)
			{
				RdmIdentifier? uid = elementId.ToFixtureIdentifier();
				if (uid != null)
				{
					if (!model_FixtureTopologyElementsByFixtureUid.ContainsKey(uid.Value))
					{
						model_FixtureTopologyElementsByFixtureUid.Add(uid.Value, new HashSet<RdmModelElementId>());
					}
					model_FixtureTopologyElementsByFixtureUid[uid.Value].Add(elementId);
				}
			}
		}


		/// <summary>
		/// Removes every element that elementId descends from, under the dictionary lock; the
		/// fixture-index lock is taken inside, so the lock order here is elements first, then
		/// fixtures.
		/// </summary>
		private void RemoveAncestorElements(RdmModelElementId elementId)
		{
			lock (model_TopologyElements)
			{
				List<RdmModelElementId> idsToRemove = new List<RdmModelElementId>();
				foreach (RdmTopologyElement element in model_TopologyElements.Values)
				{
					if (elementId.IsDescendantFrom(element.Id))
					{
						idsToRemove.Add(element.Id);
					}
				}
				// Ids are gathered first and removed afterwards because a Dictionary cannot change
				// while its Values are being enumerated.
				foreach (RdmModelElementId id in idsToRemove)
				{
					model_TopologyElements.Remove(id);
					RemoveFixtureElement(id);
				}
			}
		}


		/// <summary>
		/// Builds the parent id by clearing the fields of the child's own level, e.g. a SubDevice
		/// id loses SubDeviceIndex and becomes a RootDevice id, and a RootDevice id loses DeviceId
		/// and ManufacturerId and becomes a Port id.
		/// </summary>
		private void RemoveFromParentElement(RdmModelElementId elementId)
		{
			if (model_TopologyElements != null)
			{
				lock (model_TopologyElements)
				{
					// Assigning to id and then changing its fields leaves elementId untouched, as
					// the later GetTopologyElement(elementId) relies on; this holds while
					// RdmModelElementId is a value type, which the use of ToFixtureIdentifier with
					// Nullable also suggests.
					RdmModelElementId id = elementId;
					switch (elementId.TargetModelElement)
					{
						case RdmModelElementTarget.Controller:
							return; //no parent elements
						case RdmModelElementTarget.Port:
							id.PortId = null;
							id.TargetModelElement = RdmModelElementTarget.Controller;
							break;
						case RdmModelElementTarget.RootDevice:
							id.DeviceId = null;
							id.ManufacturerId = null;
							id.TargetModelElement = RdmModelElementTarget.Port;
							break;
						case RdmModelElementTarget.SubDevice:
							id.SubDeviceIndex = null;
							id.TargetModelElement = RdmModelElementTarget.RootDevice;
							break;
					}

					// GetTopologyElement takes the same lock again, which Monitor allows on the
					// same thread.
					RdmTopologyElement parent = GetTopologyElement(id);
					RdmTopologyElement child = GetTopologyElement(elementId);
					if (parent != null && child != null)
					{
						parent.RemoveChild(child);
					}
				}
			}
		}

		/// <summary>
		/// Links a new element to its parent, if one exists, using the same id reduction as
		/// RemoveFromParentElement; a parent added later does not pick up children that are already
		/// present.
		/// </summary>
		private void BuildTreeFromFixtureElement(RdmTopologyElement element)
		{
			if ((model_TopologyElements != null) && (element != null))
			{
				RdmModelElementId id = element.Id;
				switch (element.Id.TargetModelElement)
				{
					case RdmModelElementTarget.Controller:
						return; //no parent elements
					case RdmModelElementTarget.Port:
						id.PortId = null;
						id.TargetModelElement = RdmModelElementTarget.Controller;
						break;
					case RdmModelElementTarget.RootDevice:
						id.DeviceId = null;
						id.ManufacturerId = null;
						id.TargetModelElement = RdmModelElementTarget.Port;
						break;
					case RdmModelElementTarget.SubDevice:
						id.SubDeviceIndex = null;
						id.TargetModelElement = RdmModelElementTarget.RootDevice;
						break;
				}

				RdmTopologyElement parent = GetTopologyElement(id);
				// With no parent present the element stays in the dictionary unlinked.
				parent?.AddChild(element);
			}
		}

		#endregion

	}
}
