/*
 * Holds an editable topology of devices and busses, together with registries of the device and bus
 * types they are created from. Device types are registered as controller, fixture or endpoint
 * types and looked up by manufacturer plus name. Bus types are registered separately. Each type
 * can have a unique-name component that issues and releases instance names. Create and Delete keep
 * the ordered lists, the ID dictionaries, the per-bus-type lists and the custom fixture count in
 * step. Every change goes through a Fire method: it raises an event and sets IsDirty, unless a
 * BeginUpdate/EndUpdate bracket is open, in which case the change is only noted and the outermost
 * EndUpdate raises Loaded once.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
namespace Torverex.Devices.Configuration
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using Contracts.Internal.Configuration;
	using Contracts.Internal.Configuration.Descriptors;
	using Contracts.Internal.Configuration.Enums;
	using Contracts.Internal.Configuration.Accessors;
	using Contracts.Internal.Configuration.Types;
	using Contracts.Internal.Configuration.Attributes;
	using Torverex.Contracts.Internal;
	using Interfaces.Modbus;
	using Base.Data;
	using Base.Utils;
	using Scripting.Compatibility;
	using EventArgs = Contracts.Internal.Configuration.EventArgs;
	using Internal;
	using IUniqueNameComponent = Torverex.Contracts.Internal.IUniqueNameComponent;

	using static Torverex.Devices.Internal.InternalTexts;

	public sealed class SystemModel : IEditableModel, ISystemModel
	{
		#region Constants

		public static string ModelDescription;

		#endregion // Constants
		#region Fields
		/// <summary>
		/// Set by any Fire method that runs while an update bracket is open. The outermost
		/// BeginUpdate clears it, and EndUpdate reads it to decide whether to mark the model dirty
		/// and raise Loaded.
		/// </summary>
		bool _loaded;
		bool _isDirty;
		/// <summary>
		/// Timestamp in microseconds from HighResolutionCounter, taken whenever IsDirty is set to
		/// true.
		/// </summary>
		long _lastChange;
		/// <summary>
		/// Nesting depth of BeginUpdate/EndUpdate. Any non-zero value makes the Fire methods note
		/// changes instead of raising events.
		/// </summary>
		private int _loadCount;

		bool _isUpdated;

		/// <summary>
		/// Bus order is insertion order, an explicit index from Create(type, id, index, name), or
		/// the order left by SortBusses. GetUniqueOrFreeBusName and GetLastAvailableBus depend on
		/// this order.
		/// </summary>
		readonly List<IBus> _busses = new List<IBus>();
		readonly Dictionary<Guid, IBus> _bussesById = new Dictionary<Guid, IBus>();

		readonly List<ISystemDevice> _devices = new List<ISystemDevice>();
		readonly Dictionary<Guid, ISystemDevice> _devicesById = new Dictionary<Guid, ISystemDevice>();
		/// <summary>
		/// One list per bus type. RemoveBusFromBussesByBusTypeDictionary drops a list once it is
		/// empty, so a missing key means there are no busses of that type.
		/// </summary>
		readonly Dictionary<IBusType, List<IBus>> _bussesByBusType = new Dictionary<IBusType, List<IBus>>();

		readonly List<ISystemDeviceType> _controllerDevicesTypes = new List<ISystemDeviceType>();
		/// <summary>
		/// Name dictionaries are keyed by Manufacturer and Name joined with no separator. For
		/// example, "Acme" + "Dimmer" gives "AcmeDimmer". A later registration that produces the
		/// same key replaces the entry.
		/// </summary>
		readonly Dictionary<string, ISystemDeviceType> _controllerDeviceTypeByName = new Dictionary<string, ISystemDeviceType>();
		readonly List<ISystemDeviceType> _fixtureDevicesTypes = new List<ISystemDeviceType>();
		readonly Dictionary<string, ISystemDeviceType> _fixtureDeviceTypeByName = new Dictionary<string, ISystemDeviceType>();
		readonly List<ISystemDeviceType> _endpointDevicesTypes = new List<ISystemDeviceType>();
		readonly Dictionary<string, ISystemDeviceType> _endpointDeviceTypeByName = new Dictionary<string, ISystemDeviceType>();

		readonly List<ISystemDeviceType> _deviceTypes = new List<ISystemDeviceType>();
		readonly Dictionary<string, ISystemDeviceType> _deviceTypeByName = new Dictionary<string, ISystemDeviceType>();
		/// <summary>
		/// Last numeric suffix used for generated device names, per type. SetDeviceNames advances
		/// it, Clear empties it, and UpdateTypeCounterDictionary rebuilds it from existing names.
		/// </summary>
		readonly Dictionary<ISystemDeviceType, long> _deviceTypeCounter = new Dictionary<ISystemDeviceType, long>();
		/// <summary>
		/// All fixture types share this one component, and all controller types (plus the Modbus
		/// serial endpoint type) share the next one. A name taken under one type is therefore
		/// reserved across the whole group.
		/// </summary>
		readonly IUniqueNameComponent _fixtureDeviceTypeNameComponent = new UniqueNameComponent(InternalTexts.Underscore, '#', true, true);
		readonly IUniqueNameComponent _controllerDeviceTypeNameComponent = new UniqueNameComponent(InternalTexts.Slash, '#', true, true);
		/// <summary>
		/// A type without an entry here has no name component, and FindUniqueNameComponent returns
		/// null for it.
		/// </summary>
		readonly Dictionary<ISystemDeviceType, IUniqueNameComponent> _uniqueNameComponentByType = new Dictionary<ISystemDeviceType, IUniqueNameComponent>();

		readonly List<IBusType> _customBusTypes = new List<IBusType>();
		readonly Dictionary<IBusType, IUniqueNameComponent> _uniqueNameComponentByBusType = new Dictionary<IBusType, IUniqueNameComponent>();
		// Number Fixture custom devices
		long _customFixturesCount;

		#endregion // Fields
		#region Construction

		/// <summary>
		/// The read-only wrappers are built once over the live lists. The public properties
		/// therefore show later changes without copying, while callers cannot add or remove items.
		/// </summary>
		public SystemModel()
		{
			_devicesViewable = _devices.AsReadOnly();
			_bussesViewable = _busses.AsReadOnly();
			_deviceTypesViewable = _deviceTypes.AsReadOnly();
			_controllerDeviceTypesViewable = _controllerDevicesTypes.AsReadOnly();
			_fixtureDeviceTypesViewable = _fixtureDevicesTypes.AsReadOnly();
			_endpointDeviceTypesViewable = _endpointDevicesTypes.AsReadOnly();
			_busTypesViewable = _customBusTypes.AsReadOnly();
		}
		#endregion // Construction
		#region Properties

		public ReadOnlyCollection<ISystemDevice> Devices => _devicesViewable;
		readonly ReadOnlyCollection<ISystemDevice> _devicesViewable;


		public ReadOnlyCollection<IBus> Busses => _bussesViewable;
		readonly ReadOnlyCollection<IBus> _bussesViewable;


		public ReadOnlyCollection<ISystemDeviceType> DeviceTypes => _deviceTypesViewable;
		readonly ReadOnlyCollection<ISystemDeviceType> _deviceTypesViewable;


		public ReadOnlyCollection<ISystemDeviceType> ControllerDeviceTypes => _controllerDeviceTypesViewable;
		readonly ReadOnlyCollection<ISystemDeviceType> _controllerDeviceTypesViewable;


		public ReadOnlyCollection<ISystemDeviceType> FixtureDeviceTypes => _fixtureDeviceTypesViewable;
		readonly ReadOnlyCollection<ISystemDeviceType> _fixtureDeviceTypesViewable;


		public ReadOnlyCollection<ISystemDeviceType> EndpointDeviceTypes => _endpointDeviceTypesViewable;
		readonly ReadOnlyCollection<ISystemDeviceType> _endpointDeviceTypesViewable;


		public ReadOnlyCollection<IBusType> BusTypes => _busTypesViewable;
		readonly ReadOnlyCollection<IBusType> _busTypesViewable;


		public bool IsDirty
		{
			get => _isDirty;
			// Setting true stamps LastChange even when the flag is already set. IsDirtyChanged is
			// raised only on a real transition.
			set
			{
				if (value)
					LastChange = HighResolutionCounter.ClockMicroseconds;

				// Despite its name, this holds whether the value changes.
				bool old = _isDirty != value;
				_isDirty = value;

				if (old)
					IsDirtyChanged?.Invoke(this, System.EventArgs.Empty);
			}
		}


		public long LastChange
		{
			get => _lastChange;
			// Also raises the shared EditableModelCommon.LastChange to the larger of the two
			// values, so that value never moves backwards.
			set
			{
				_lastChange = value;
				EditableModelCommon.LastChange = Math.Max(EditableModelCommon.LastChange, value);
			}
		}

		public bool ModifiedDuringLoad { get; set; }

		/// <summary>
		/// Becomes true when devices are created or deleted inside an update bracket. Only the
		/// outermost BeginUpdate resets it.
		/// </summary>
		public bool DeviceListChangedDuringSilentUpdate
		{
			get => _isUpdated;
			private set => _isUpdated = value;
		}

		public bool BussesLocked { get; set; }

		public bool ContainsCustomFixtures => _customFixturesCount > 0;

		#endregion // Properties
		#region Events

		public event EventHandler IsDirtyChanged;

		/// <summary>
		/// The events use explicit add/remove over private delegate fields so that Reset can null
		/// every delegate and drop all subscribers at once.
		/// </summary>
		event EventHandler<EventArgs.AttributeEventArgs> _attributeChanging;

		public event EventHandler<EventArgs.AttributeEventArgs> AttributeChanging
		{
			add => _attributeChanging += value;
			remove => _attributeChanging -= value;
		}

		event EventHandler<EventArgs.AttributeEventArgs> _attributeChanged;

		public event EventHandler<EventArgs.AttributeEventArgs> AttributeChanged
		{
			add => _attributeChanged += value;
			remove => _attributeChanged -= value;
		}

		event EventHandler<EventArgs.BusEventArgs> _busCreated;

		public event EventHandler<EventArgs.BusEventArgs> BusCreated
		{
			add => _busCreated += value;
			remove => _busCreated -= value;
		}

		event EventHandler<EventArgs.BusEventArgs> _busDeleted;

		public event EventHandler<EventArgs.BusEventArgs> BusDeleted
		{
			add => _busDeleted += value;
			remove => _busDeleted -= value;
		}

		event EventHandler _cleared;

		public event EventHandler Cleared
		{
			add => _cleared += value;
			remove => _cleared -= value;
		}

		event EventHandler<EventArgs.LoadedTopologyObserverEventArgs> _loadedTopology;

		public event EventHandler<EventArgs.LoadedTopologyObserverEventArgs> Loaded
		{
			add => _loadedTopology += value;
			remove => _loadedTopology -= value;
		}

		event EventHandler<EventArgs.SystemDeviceEventArgs> _devicesCreated;

		public event EventHandler<EventArgs.SystemDeviceEventArgs> DevicesCreated
		{
			add => _devicesCreated += value;
			remove => _devicesCreated -= value;
		}

		event EventHandler<EventArgs.SystemDeviceEventArgs> _deviceDeleted;

		public event EventHandler<EventArgs.SystemDeviceEventArgs> DeviceDeleted
		{
			add => _deviceDeleted += value;
			remove => _deviceDeleted -= value;
		}

		event EventHandler<EventArgs.BusRoleEventArgs> _deviceConnected;

		public event EventHandler<EventArgs.BusRoleEventArgs> DeviceConnected
		{
			add => _deviceConnected += value;
			remove => _deviceConnected -= value;
		}

		event EventHandler<EventArgs.BusRoleEventArgs> _deviceDisconnected;

		public event EventHandler<EventArgs.BusRoleEventArgs> DeviceDisconnected
		{
			add => _deviceDisconnected += value;
			remove => _deviceDisconnected -= value;
		}

		#endregion // Events
		#region Call Backs

		/// <summary>
		/// Subscribers are detached before Clear runs, so Reset itself raises no Cleared event. It
		/// then empties the type lists and the load state.
		/// </summary>
		public void Reset()
		{
			_attributeChanging = null;
			_attributeChanged = null;
			_busCreated = null;
			_busDeleted = null;
			_cleared = null;
			_loadedTopology = null;
			_devicesCreated = null;
			_deviceDeleted = null;
			_deviceConnected = null;
			_deviceDisconnected = null;
			Clear();
			_customBusTypes.Clear();
			_deviceTypes.Clear();
			_controllerDevicesTypes.Clear();
			_fixtureDevicesTypes.Clear();
			_endpointDevicesTypes.Clear();
			_isDirty = false;
			_loaded = false;
			_loadCount = 0;
			_customFixturesCount = 0;
		}

		public void Clear()
		{
			// Bus interfaces are disconnected while the devices are still listed, before the
			// collections are emptied.
			foreach (ISystemDevice device in _devices)
				foreach (IBusInterface bio in device.BusInterfaces)
					bio.BusConnection = null;

			_fixtureDeviceTypeNameComponent.Clear();
			_controllerDeviceTypeNameComponent.Clear();
			foreach (IUniqueNameComponent nameComponent in _uniqueNameComponentByBusType.Values)
				nameComponent.Clear();

			_devices.Clear();
			_devicesById.Clear();
			_busses.Clear();
			_bussesById.Clear();
			_bussesByBusType.Clear();
			_deviceTypeCounter.Clear();
			// Cleared is raised with null arguments after the lists are empty but before the
			// custom fixture count is zeroed.
			_cleared?.Invoke(this, null);
			_customFixturesCount = 0;
		}
		#endregion // Call Backs
		#region System Context Support

		/// <summary>
		/// Duplicate detection uses the combined type list, so a type already registered in any
		/// category is rejected with ArgumentException. A null type throws ArgumentNullException.
		/// </summary>
		public void RegisterControllerDeviceType(ISystemDeviceType type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			if (_deviceTypes.Contains(type))
				throw new ArgumentException(DeviceTypeHasAlreadyBeenRegistered(type.Name));

			_deviceTypes.Add(type);
			_controllerDevicesTypes.Add(type);
			_deviceTypeByName[type.Manufacturer + type.Name] = type;
			_controllerDeviceTypeByName[type.Manufacturer + type.Name] = type;
			_uniqueNameComponentByType[type] = _controllerDeviceTypeNameComponent;
		}

		public void RegisterFixtureDeviceType(ISystemDeviceType type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			if (_deviceTypes.Contains(type))
				throw new ArgumentException(DeviceTypeHasAlreadyBeenRegistered(type.Name));

			_deviceTypes.Add(type);
			_fixtureDevicesTypes.Add(type);
			_deviceTypeByName[type.Manufacturer + type.Name] = type;
			_fixtureDeviceTypeByName[type.Manufacturer + type.Name] = type;
			_uniqueNameComponentByType[type] = _fixtureDeviceTypeNameComponent;
		}

		/// <summary>
		/// Removes every fixture type from the general list, the general name dictionary and the
		/// name-component map. The shared fixture name component is not cleared, so names it has
		/// already issued stay taken until Clear.
		/// </summary>
		public void UnregisterAllFixtureDeviceTypes()
		{
			foreach (ISystemDeviceType fixtureDeviceType in _fixtureDevicesTypes)
			{
				_deviceTypes.Remove(fixtureDeviceType);
				_deviceTypeByName.Remove(fixtureDeviceType.Manufacturer + fixtureDeviceType.Name);
				_uniqueNameComponentByType.Remove(fixtureDeviceType);
			}
			_fixtureDevicesTypes.Clear();
			_fixtureDeviceTypeByName.Clear();
		}

		public void RegisterEndpointDeviceType(ISystemDeviceType type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			if (_deviceTypes.Contains(type))
				throw new ArgumentException(DeviceTypeHasAlreadyBeenRegistered(type.Name));

			_deviceTypes.Add(type);
			_endpointDevicesTypes.Add(type);
			_deviceTypeByName[type.Manufacturer + type.Name] = type;
			_endpointDeviceTypeByName[type.Manufacturer + type.Name] = type;
			// Only the Modbus serial endpoint type gets a name component, namely the controller
			// one. Other endpoint types get none.
			if (type == ModbusInterfaceTypes.ModbusSerialType)
				_uniqueNameComponentByType[type] = _controllerDeviceTypeNameComponent;
		}

		public void RegisterBusType(IBusType type, char? separator = null)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			if (_customBusTypes.Contains(type))
				throw new ArgumentException(BusTypeHasAlreadyBeenRegistered(type.Name));

			_customBusTypes.Add(type);
			// Each bus type gets its own component, built with the optional separator passed in.
			_uniqueNameComponentByBusType[type] = new UniqueNameComponent(null, separator, false, true);
		}

		public ISystemDeviceType FindDeviceType(string manufacturer, string name)
		{
			return GetDeviceType(manufacturer, name, _deviceTypeByName);
		}

		public ISystemDeviceType FindControllerDeviceType(string manufacturer, string name)
		{
			return GetDeviceType(manufacturer, name, _controllerDeviceTypeByName);
		}

		public ISystemDeviceType FindFixtureDeviceType(string manufacturer, string name)
		{
			return GetDeviceType(manufacturer, name, _fixtureDeviceTypeByName);
		}

		public ISystemDeviceType FindEndpointDeviceType(string manufacturer, string name)
		{
			return GetDeviceType(manufacturer, name, _endpointDeviceTypeByName);
		}

		/// <summary>
		/// The key is built with string concatenation, which treats null as empty.
		/// FindDeviceType(null, "X") therefore looks up the key "X", and an unknown key returns
		/// null.
		/// </summary>
		static ISystemDeviceType GetDeviceType(string manufacturer, string name, Dictionary<string, ISystemDeviceType> deviceTypeDictionaries)
		{
			if (!deviceTypeDictionaries.TryGetValue(manufacturer + name, out ISystemDeviceType type))
				return null;
			return type;
		}

		/// <summary>
		/// The lookup uses Dictionary.TryGetValue, which throws ArgumentNullException for a null
		/// type.
		/// </summary>
		public IUniqueNameComponent FindUniqueNameComponent(ISystemDeviceType type)
		{
			if (_uniqueNameComponentByType.TryGetValue(type, out IUniqueNameComponent component))
				return component;
			return null;
		}

		public IUniqueNameComponent FindUniqueNameComponent(IBusType type)
		{
			if (_uniqueNameComponentByBusType.TryGetValue(type, out IUniqueNameComponent component))
				return component;
			return null;
		}

		/// <summary>
		/// Scans from the end and returns the index of the last character that is not a digit.
		/// "Universe12" gives 7. "U" and "123" both give 0.
		/// </summary>
		static int GetNonIntegerStartIndexFromString(string name)
		{
			for (var i = name.Length - 1; i >= 0; i--)
			{
				if (!char.IsNumber(name[i]))
					return i;
			}
			return 0;
		}

		public IEnumerable<IBus> GetBussesByBusType(IBusType type)
		{
			if (type == null)
				return new IBus[0];
			// Returns a copy, so callers can enumerate it while busses are added or removed. A
			// null or unknown type gives an empty array.
			return _bussesByBusType.TryGetValue(type, out List<IBus> busses) ? busses.ToArray() : new IBus[0];
		}

		// Model manipulation
		public ISystemDevice Create(ISystemDeviceType type, Guid id)
		{
			// The device is added to the list and the ID map before the event, so handlers can
			// already look it up.
			SystemDevice device = new SystemDevice(this, type, id);
			_devices.Add(device);
			_devicesById[device.ID] = device;
			if (type.LayoutDescriptor != null &&
				type.LayoutDescriptor.IsCustomFixture)
			{
				_customFixturesCount++;
			}

			FireDevicesCreated(device);

			return device;
		}

		public ISystemDevice[] Create(ISystemDeviceType type, IList<Guid> ids)
		{
			ISystemDevice[] devices = new ISystemDevice[ids.Count];
			// Every ID is registered before the list is extended. A repeated ID overwrites the
			// earlier map entry, and a single event reports the whole batch.
			for (int i = 0; i < ids.Count; i++)
			{
				devices[i] = new SystemDevice(this, type, ids[i]);
				_devicesById[ids[i]] = devices[i];
			}

			if (type.LayoutDescriptor != null &&
				type.LayoutDescriptor.IsCustomFixture)
			{
				_customFixturesCount += ids.Count;
			}

			_devices.AddRange(devices);

			FireDevicesCreated(devices);

			return devices;
		}

		public ISystemDevice[] Create(ISystemDeviceType type, IList<Guid> ids, string[] names, List<List<Tuple<IAttributeDescriptorBase, object>>> deviceAttributeValues = null)
		{
			// Missing names are generated as SuggestedName + "*" + counter and then passed through
			// the type's name component. For example, with SuggestedName "Dimmer", a stored
			// counter of 4, one name and three ids, the generated names start from "Dimmer*5" and
			// "Dimmer*6". If the type has no name component, the ?. makes the generated name null.
			// Names beyond ids.Count are ignored.
			if (names == null)
				names = new string[0]; //Don't want to crash below

			// Fix situations where names is empty if the names are not supplied
			if (names.Length < ids.Count)
			{
				int idCount = ids.Count;
				int nameCount = names.Length;
				var nameExtension = type.SuggestedName + "*";
				var temporaryNames = new List<string>(names);
				_deviceTypeCounter.TryGetValue(type, out long typeCounter);
				for (int i = nameCount; i < idCount; i++)
				{
					var compositeName = nameExtension + unchecked(++typeCounter);
					compositeName = FindUniqueNameComponent(type)?.SuggestName(compositeName);
					temporaryNames.Add(compositeName);
				}

				names = temporaryNames.ToArray();
			}

			var devices = new ISystemDevice[ids.Count];
			for (int i = 0; i < ids.Count; i++)
			{
				devices[i] = new SystemDevice(this, type, ids[i]) { Name = names[i] };
				// Attribute values are applied before the device joins the list and before
				// DevicesCreated, so listeners see them already set. Missing entries leave the
				// defaults.
				if (deviceAttributeValues != null && deviceAttributeValues.Count > i)
					SetSpecifiedAttributeValues(devices[i], deviceAttributeValues[i]);
				_devicesById[ids[i]] = devices[i];
			}


			if (type.LayoutDescriptor != null &&
				type.LayoutDescriptor.IsCustomFixture)
			{
				_customFixturesCount += ids.Count;
			}

			_devices.AddRange(devices);

			FireDevicesCreated(devices);

			return devices;
		}

		public ISystemDevice[] Create(ISystemDeviceType type, int count)
		{
			ISystemDevice[] devices = new ISystemDevice[count];
			for (int i = 0; i < count; i++)
			{
				// This constructor supplies each device ID itself.
				SystemDevice device = new SystemDevice(this, type);
				devices[i] = device;
				_devicesById[device.ID] = device;
			}

			if (type.LayoutDescriptor != null &&
				type.LayoutDescriptor.IsCustomFixture)
			{
				_customFixturesCount += count;
			}

			_devices.AddRange(devices);

			FireDevicesCreated(devices);

			return devices;
		}


		public IBus Create(IBusType type)
		{
			// Dictionary.Add throws if a bus with the same ID already exists.
			IBus bus = new A.Bus(this, type);
			_busses.Add(bus);
			_bussesById.Add(bus.ID, bus);
			AddBusToBussesByBusTypeDictionary(bus);

			FireBusCreated(bus);

			return bus;
		}

		public void SortBusses()
		{
			SortBusses(_busses);
		}

		public static void SortBusses(List<IBus> buses)
		{
			// Compares names as a text stem followed by a trailing number. "Universe2" versus
			// "Universe10" share stem end index 7, so the comparison falls to the numbers 2 and 10
			// and gives -1, unlike a plain ordinal compare. Names whose stem lengths differ are
			// compared ordinally.
			buses?.Sort((a, b) =>
			{
				if (string.IsNullOrEmpty(a.Name) && string.IsNullOrEmpty(b.Name))
					return 0;
				// When exactly one name is null or empty, the ordinal compare puts that one first.
				if (string.IsNullOrEmpty(a.Name) || string.IsNullOrEmpty(b.Name))
					return string.CompareOrdinal(a.Name, b.Name);

				// Get the index after the non integer part of the name
				var aStart = GetNonIntegerStartIndexFromString(a.Name);
				var bStart = GetNonIntegerStartIndexFromString(b.Name);
				// If only the integer part is different just do a string compare
				if (aStart != bStart)
					return String.Compare(a.Name, b.Name, StringComparison.Ordinal);
				// Check whether only numbers are different.
				int compare = String.Compare(a.Name, 0, b.Name, 0, aStart + 1);
				if (compare == 0)
				{
					// Deal with the case where the name has no number after the non-integer part
					// i.e. Universe vs Universe0
					if ((aStart + 1) == a.Name.Length)
						return (bStart + 1) == b.Name.Length ? 0 : -1;
					if ((bStart + 1) == b.Name.Length)
						return 1;
					// If it has a number sort by that
					int a1 = Int32.Parse(a.Name.Substring(aStart + 1));
					int b1 = Int32.Parse(b.Name.Substring(bStart + 1));
					if (a1 < b1)
						return -1;
					if (a1 > b1)
						return 1;
					return 0;
				}
				return compare;

			});
		}

		public IBus Create(IBusType type, Guid id, int index = -1, string name = null)
		{
			// A negative index appends. Any other index goes through List.Insert, which throws if
			// the index is past the end. Unlike Create(IBusType), this overload sets IsDirty even
			// inside an update bracket.
			A.Bus bus = new A.Bus(this, type, id) { Name = name };
			if (index < 0)
				_busses.Add(bus);
			else
				_busses.Insert(index, bus);
			_bussesById.Add(bus.ID, bus);
			AddBusToBussesByBusTypeDictionary(bus);
			FireBusCreated(bus);
			IsDirty = true;
			return bus;
		}

		public void Delete(ISystemDevice device)
		{
			Delete(new ISystemDevice[] { device });
		}

		/// <summary>
		/// Devices not in the model are skipped. The event still receives the array exactly as
		/// passed. Each removed device releases its name, leaves the ID map, is disconnected from
		/// its busses and updates the custom fixture count.
		/// </summary>
		public void Delete(ISystemDevice[] devices)
		{
			for (int i = 0; i < devices.Length; i++)
			{
				ISystemDevice device = devices[i];
				if (_devices.Remove(device))
				{
					FindUniqueNameComponent(device.Type)?.ReleaseName(device.Name);
					_devicesById.Remove(device.ID);
					foreach (IBusInterface bio in device.BusInterfaces)
						bio.BusConnection = null;

					if (device.Type.LayoutDescriptor != null && device.Type.LayoutDescriptor.IsCustomFixture)
						_customFixturesCount--;
				}
			}

			FireDeviceDeleted(devices);
		}

		/// <summary>
		/// All ids are resolved before anything is removed, so one unknown id throws and nothing is
		/// deleted. A null array does nothing. An empty array still raises DeviceDeleted with no
		/// devices.
		/// </summary>
		public void Delete(params Guid[] ids)
		{
			if (ids == null)
				return;

			ISystemDevice[] devices = new ISystemDevice[ids.Length];
			for (int i = 0; i < devices.Length; i++)
			{
				if (!_devicesById.TryGetValue(ids[i], out devices[i]))
					throw new Exception(NoDeviceFoundWithThisId);
			}
			Delete(devices);
		}

		public bool Delete(IBus bus)
		{
			bool isRemoved = _busses.Remove(bus);
			if (isRemoved)
			{
				FindUniqueNameComponent(bus.Type)?.ReleaseName(bus.Name);
				RemoveBusFromBussesByBusTypeDictionary(bus);
				_bussesById.Remove(bus.ID);
				foreach (IBusRole busRole in bus.Roles)
					foreach (IBusInterface bio in busRole.Devices.ToArray())
						bio.BusConnection = null;
				FireBusDeleted(bus);
			}
			return isRemoved;
		}

		public bool DeleteBus(Guid busId)
		{
			// Returns false when the ID is unknown, without raising any event.
			return _bussesById.TryGetValue(busId, out IBus bus) && Delete(bus);
		}

		public ISystemDevice GetDevice(Guid id)
		{
			return _devicesById.TryGetValue(id, out ISystemDevice device) ? device : null;
		}

		/// <summary>
		/// Unknown ids are skipped, so the result can be shorter than ids. Found devices keep the
		/// order of ids.
		/// </summary>
		public IList<ISystemDevice> GetDevices(IList<Guid> ids)
		{
			var output = new List<ISystemDevice>();
			for (var i = 0; i < ids.Count; i++)
			{
				if (_devicesById.TryGetValue(ids[i], out ISystemDevice device))
				{
					output.Add(device);
				}
			}

			return output;
		}

		public IBus GetBus(Guid id)
		{
			_bussesById.TryGetValue(id, out IBus bus);
			return bus;
		}

		// Topology updates

		public Dictionary<ISystemDevice, ISystemDevice> GetReplacedDevices(IList<ISystemDevice> oldDevices)
		{
			var replacedDevices = new Dictionary<ISystemDevice, ISystemDevice>();
			for (var i = 0; i < oldDevices.Count; i++)
			{
				ISystemDevice oldDevice = oldDevices[i];
				if (_devicesById.TryGetValue(oldDevice.ID, out ISystemDevice device))
				{
					replacedDevices[oldDevice] = device;
				}
			}
			return replacedDevices;
		}

		/// <summary>
		/// Calls nest and must be paired with EndUpdate. An unmatched EndUpdate pushes _loadCount
		/// below zero, and the Fire methods treat that like an open bracket.
		/// </summary>
		public void BeginUpdate(UpdateCallerType callerType)
		{
			if (_loadCount == 0)
			{
				_loaded = false;
				DeviceListChangedDuringSilentUpdate = false;
			}
			_loadCount++;
		}

		public void EndUpdate(UpdateCallerType callerType)
		{
			// Only the outermost EndUpdate, and only if something changed, marks the model dirty
			// and raises Loaded once, with the callerType of that final call.
			if (--_loadCount == 0 && _loaded)
			{
				IsDirty = true;
				_loadedTopology?.Invoke(this, new EventArgs.LoadedTopologyObserverEventArgs(callerType));
			}
		}

		public string GetUniqueBusName(IBusType type, string prefix, int startIndex)
		{
			// -1 means one past the highest number after the prefix. With busses "U1", "U3" and
			// "Ux" and prefix "U", this gives 4, so the candidate name is "U4". The name component
			// may still change it, and an unregistered bus type throws ArgumentException.
			if (startIndex == -1)
				startIndex = GetBiggestNumberInNames(prefix) + 1;
			string name = prefix + startIndex;
			IUniqueNameComponent nameComponent = FindUniqueNameComponent(type);

			if (nameComponent == null)
				throw new ArgumentException(Exception_NoUniqueNameComponentOnTypeWithName, nameof(type));

			return nameComponent.SuggestName(name);
		}

		/// <summary>
		/// Walks the busses in list order and looks for universeAmountRequired consecutive usable
		/// busses named prefix plus a number of at least minIndex. If it finds a gap in the
		/// numbering wide enough for that many busses, it returns the gap's first name with empty
		/// Guids. For example, with U1 occupied, U2 and U3 empty, minIndex 1 and 2 required, the
		/// result is "U2" with the IDs of U2 and U3. With U1 occupied and next U5, it returns "U2"
		/// with empty Guids.
		/// </summary>
		public void GetUniqueOrFreeBusName(string prefix, int minIndex, IBusRoleDescriptor busRoleDescriptor, out string startName, out Guid[] universeGuids, int universeAmountRequired = 1, HashSet<Guid> allowedGuids = null)
		{
			allowedGuids = allowedGuids ?? new HashSet<Guid>();
			universeGuids = new Guid[universeAmountRequired];
			int universeAmount = 0;
			int lastUsedIndex = 0;
			int firstUsedIndex = 0;
			for (var idx = 0; idx < Busses.Count; idx++)
			{
				IAttributedElement bus = Busses[idx];
				if (!bus.Name.StartsWith(prefix, StringComparison.Ordinal))
					continue;
				// A bare prefix fails to parse, and the next check counts it as number minIndex.
				bool parsed = Int32.TryParse(bus.Name.Substring(prefix.Length), out int indexOfBus);
				if (!parsed &&
					bus.Name.Length == prefix.Length)
				{
					//Accept it as if the first index is omitted (i.e. U1 vs U)
					parsed = true;
					indexOfBus = minIndex;
				}
				if (parsed &&
					indexOfBus >= minIndex)
				{
					// The condition checks whether the numbers strictly between the last used
					// index and this one can hold the required count. Before any bus has been
					// counted, lastUsedIndex is 0.
					if (lastUsedIndex >= minIndex && (indexOfBus - (lastUsedIndex + 1)) - universeAmountRequired >= 0)
					{
						// Gap before this bus
						universeGuids = new Guid[universeAmountRequired];
						startName = prefix + (lastUsedIndex + 1);
						return;
					}

					IBusRole busRole = ((IBus)bus).GetRole(busRoleDescriptor);
					// allowedgroup ends up true when the bus is blocked, that is, when its role
					// has a device whose ID is not in allowedGuids. A role with no devices is
					// usable.
					bool allowedgroup = ((IBus)bus).GetRole(busRoleDescriptor).Devices.Any();
					if (allowedgroup)
					{
						allowedgroup = false;
						foreach (IBusInterface busInterface in busRole.Devices)
						{
							// Remove consumes matching IDs, so the caller's HashSet is changed,
							// and each allowed ID can clear only one bus.
							if (!allowedGuids.Remove(busInterface.Device.ID))
							{
								allowedgroup = true;
								break;
							}
						}
					}

					if (!allowedgroup)
					{
						if (universeAmount <= 0)
						{
							firstUsedIndex = indexOfBus;
						}
						universeGuids[universeAmount] = bus.ID;
						universeAmount++;
						if (universeAmount >= universeAmountRequired)
						{
							startName = prefix + firstUsedIndex;
							return;
						}
					}
					else
					{
						// An occupied bus breaks the run, so counting restarts at the next usable
						// bus.
						universeAmount = 0;
						universeGuids = new Guid[universeAmountRequired];
					}
					lastUsedIndex = indexOfBus;
				}
			}

			// After the loop, a partial run returns its start name with the Guids found so far.
			// Otherwise the name is one past the last used index, with empty Guids.
			if (universeAmount == 0)
			{
				universeGuids = new Guid[universeAmountRequired];
				startName = prefix + (lastUsedIndex + 1);
			}
			else
			{
				startName = prefix + firstUsedIndex;
			}
		}

		/// <summary>
		/// Names are DisplayName + "*" + counter, passed through the type's name component. If the
		/// type has no component, the name is null. The advanced counter is stored back, so the
		/// next call continues from there.
		/// </summary>
		public string[] SetDeviceNames(ISystemDeviceType deviceType, ISystemDevice[] newDevices)
		{
			int deviceCount = newDevices.Length;

			var nameExtension = deviceType.DisplayName + "*";
			var temporaryNames = new List<string>(deviceCount);
			_deviceTypeCounter.TryGetValue(deviceType, out long typeCounter);
			for (int i = 0; i < deviceCount; i++)
			{
				var compositeName = nameExtension + unchecked(++typeCounter);
				compositeName = FindUniqueNameComponent(deviceType)?.SuggestName(compositeName);
				newDevices[i].Name = compositeName;
				temporaryNames.Add(compositeName);
			}

			_deviceTypeCounter[deviceType] = typeCounter;
			return temporaryNames.ToArray();
		}

		/// <summary>
		/// Rebuilds each type's counter as the largest number that ParseStringUtility.ParseNumber
		/// extracts from that type's device names. Later generated names then continue above it.
		/// Devices with null or unparsable names are ignored.
		/// </summary>
		public void UpdateTypeCounterDictionary()
		{
			_deviceTypeCounter.Clear();
			foreach (ISystemDevice device in Devices)
			{
				if (device.Name != null &&
					ParseStringUtility.ParseNumber(device.Name, out long result))
				{
					_deviceTypeCounter.TryGetValue(device.Type, out long tentavive);
					if (result > tentavive)
					{
						_deviceTypeCounter[device.Type] = result;
					}
				}
			}
		}

		/// <summary>
		/// Walks backwards over busses that match the type and prefix, and stops at the first one
		/// with a connected role. It returns the earliest bus of that trailing run of free busses.
		/// For example, with U1 used and U2, U3 free, it returns U2. If the last matching bus is
		/// used, it returns null.
		/// </summary>
		public IBus GetLastAvailableBus(IBusType type, string prefix)
		{
			IBus lastAvailableUniverse = null;
			for (int idx = Busses.Count - 1; idx >= 0; idx--)
			{
				IBus current = Busses[idx];
				if (current == null || current.Type != type || !current.Name.StartsWith(prefix, StringComparison.Ordinal))
					continue;

				if (!BusHasNoDevices(current.Roles))
					break;
				lastAvailableUniverse = current;
			}

			return lastAvailableUniverse;
		}

		/// <summary>
		/// A bus with no roles counts as having no devices.
		/// </summary>
		static bool BusHasNoDevices(ReadOnlyCollection<IBusRole> roles)
		{
			foreach (IBusRole busRoles in roles)
			{
				if (busRoles.IsConnected())
					return false;
			}
			return true;
		}

		static void SetSpecifiedAttributeValues(ISystemDevice device, List<Tuple<IAttributeDescriptorBase, object>> attributes)
		{
			if (attributes == null || device == null)
				return;


			foreach (Tuple<IAttributeDescriptorBase, object> attribute in attributes)
				device.GetAttribute(attribute.Item1)?.SetValue(attribute.Item2);
		}

		/// <summary>
		/// Returns 0 when no name after the prefix parses as a number greater than 0. Negative
		/// numbers are therefore ignored.
		/// </summary>
		int GetBiggestNumberInNames(string prefix)
		{
			var biggestNumber = 0;
			for (int idx = 0; idx < Busses.Count; idx++)
			{
				var heaviestBub = Busses[idx];
				if (heaviestBub.Name.StartsWith(prefix, StringComparison.Ordinal))
					if (int.TryParse(heaviestBub.Name.Substring(prefix.Length), out int number)
					    && number > biggestNumber)
						biggestNumber = number;
			}
			return biggestNumber;
		}

		// Event firing

		public void FireConnected(IBusRole busRole, IBusInterface busInterface)
		{
			if (_loadCount == 0)
			{
				IsDirty = true;
				_deviceConnected?.Invoke(this, new EventArgs.BusRoleEventArgs(busRole, busInterface));
			}
			else _loaded = true;
		}

		public void FireAttributeChanged(IAttributeAccessorBase attribute)
		{
			if (_loadCount == 0)
			{
				IsDirty = true;
				_attributeChanged?.Invoke(this, new EventArgs.AttributeEventArgs(attribute));
			}
			else _loaded = true;
		}

		public void FireAttributeChanging(IAttributeAccessorBase attribute)
		{
			// Unlike the other Fire methods, this one does not set IsDirty, because the change has
			// not happened yet.
			if (_loadCount == 0)
			{
				_attributeChanging?.Invoke(this, new EventArgs.AttributeEventArgs(attribute));
			}
			else _loaded = true;
		}

		internal void FireDisconnected(IBusRole busRole, IBusInterface busInterface)
		{
			if (_loadCount == 0)
			{
				IsDirty = true;
				_deviceDisconnected?.Invoke(this, new EventArgs.BusRoleEventArgs(busRole, busInterface));
			}
			else _loaded = true;
		}

		void FireBusCreated(IBus bus)
		{
			if (_loadCount == 0)
			{
				IsDirty = true;
				_busCreated?.Invoke(this, new EventArgs.BusEventArgs(bus));
			}
			else _loaded = true;
		}

		void FireBusDeleted(IBus bus)
		{
			if (_loadCount == 0)
			{
				IsDirty = true;
				_busDeleted?.Invoke(this, new EventArgs.BusEventArgs(bus));
			}
			else _loaded = true;
		}

		void FireDevicesCreated(params ISystemDevice[] devices)
		{
			if (_loadCount == 0)
			{
				IsDirty = true;
				_devicesCreated?.Invoke(this, new EventArgs.SystemDeviceEventArgs(devices));
			}
			else
			{
				// Device creation and deletion also set DeviceListChangedDuringSilentUpdate, so
				// callers can tell that the device list itself changed during the bracket.
				_loaded = true;
				DeviceListChangedDuringSilentUpdate = true;
			}
		}

		void FireDevicesCreated(ISystemDevice device)
		{
			if (_loadCount == 0)
			{
				IsDirty = true;
				_devicesCreated?.Invoke(this, new EventArgs.SystemDeviceEventArgs(device));
			}
			else
			{
				_loaded = true;
				DeviceListChangedDuringSilentUpdate = true;
			}
		}

		void FireDeviceDeleted(ISystemDevice device)
		{
			if (_loadCount == 0)
			{
				IsDirty = true;
				_deviceDeleted?.Invoke(this, new EventArgs.SystemDeviceEventArgs(new ISystemDevice[] { device }));
			}
			else
			{
				_loaded = true;
				DeviceListChangedDuringSilentUpdate = true;
			}
		}

		void FireDeviceDeleted(ISystemDevice[] devices)
		{
			if (_loadCount == 0)
			{
				IsDirty = true;
				_deviceDeleted?.Invoke(this, new EventArgs.SystemDeviceEventArgs(devices));
			}
			else
			{
				_loaded = true;
				DeviceListChangedDuringSilentUpdate = true;
			}
		}

		void AddBusToBussesByBusTypeDictionary(IBus bus)
		{
			if (bus == null)
				return;

			// The per-type list is created the first time a bus of that type is added.
			if (!_bussesByBusType.TryGetValue(bus.Type, out List<IBus> busListByType))
			{
				busListByType = new List<IBus>();
				_bussesByBusType[bus.Type] = busListByType;
			}
			busListByType.Add(bus);
		}

		void RemoveBusFromBussesByBusTypeDictionary(IBus bus)
		{
			if (bus == null)
				return;

			if (_bussesByBusType.TryGetValue(bus.Type, out List<IBus> busListByType))
			{
				_ = busListByType.Remove(bus);
				// The key is dropped when its list becomes empty, so the dictionary never holds
				// empty lists.
				if (busListByType.Count == 0)
					_ = _bussesByBusType.Remove(bus.Type);
			}
		}
		#endregion // System Context Support
	}
}
