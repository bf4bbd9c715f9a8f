/*
 * Watches DALI device state changes reported by the external manager, filters them against a
 * configured state, sub-state and target, and turns matches into workflow outputs. The manager's
 * event handler checks the filter under _access, enqueues matching event args into a concurrent
 * queue and asks the owner to schedule the block. RunInternal later drains that queue, resolves
 * the device name and sub-state text, writes three output ports and fires StatusChanged only when
 * the combined text differs from the last one fired. OnInitialized, OnPropertyCreated and
 * OnPropertyChanged build and refresh the filter state, and a subscription to the selected group's
 * item list rebuilds the device set when its members change. OnDestroy removes the constructor's
 * subscriptions and the group subscription.
 */
using Torverex.Devices.Arrangement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Faders;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

using SympholightCore.Workflow.Blocks.Dali.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Dali.Engine
{
	internal sealed class DaliObserverRuntimeBlock : RuntimeBlock
	{
		/// <summary>
		/// Raises DeviceStateChanged and supplies the DaliDevices list that addressed device ids
		/// are resolved against.
		/// </summary>
		private readonly SympholightCore.DaliSL.ExternalDaliManager _daliManager;
		private readonly LayoutModel _layoutModel;
		private readonly ISystemModel _systemModel;
		/// <summary>
		/// Last "#source#state#category#" text that fired StatusChanged. Every built text contains
		/// '#', so the first complete event always differs from the initial value.
		/// </summary>
		private string _lastDeviceStateInfo;
		/// <summary>
		/// Hands events from the manager's thread to RunInternal: the handler enqueues and
		/// RunInternal dequeues, so neither needs _access for the queue itself.
		/// </summary>
		private readonly ConcurrentQueue<DaliDeviceStateEventArgs> _eventQueue = new ConcurrentQueue<DaliDeviceStateEventArgs>();
		/// <summary>
		/// Guards _deviceStateType, _blockTarget and _addressedDaliDevices, which are written by
		/// property callbacks and read by the device event handler and RunInternal.
		/// </summary>
		private readonly object _access = new object();
		/// <summary>
		/// Item1 is the main state to match; Item2 is the boxed sub-state enum that belongs to that
		/// state, or null for Any.
		/// </summary>
		private Tuple<DaliDeviceStateEventArgs.DeviceStateType, object> _deviceStateType;
		private DaliObserverBlockTarget _blockTarget;
		/// <summary>
		/// Layout id and group id whose GroupItemsListChanged is currently subscribed, or null when
		/// none; kept so the same group can be looked up again to unsubscribe.
		/// </summary>
		private Tuple<Guid, Guid> _daliGroupTuple;
		/// <summary>
		/// Devices from DaliDevices that a DaliDevice or DaliGroup target resolves to; left empty
		/// for AllDaliDevices, where the system model is used instead.
		/// </summary>
		private readonly HashSet<ISystemDevice> _addressedDaliDevices = new HashSet<ISystemDevice>();

		public DaliObserverRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, IBlockType type, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, SympholightCore.DaliSL.ExternalDaliManager daliManager, LayoutModel layoutModel, ISystemModel systemModel, string targetId = null)
		:base(owner, notifyInitialized, type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance, targetId)
		{
			_daliManager = daliManager;
			_layoutModel = layoutModel;
			_systemModel = systemModel;
			_lastDeviceStateInfo = string.Empty;
			// Both subscriptions stay attached until OnDestroy removes them.
			_layoutModel.LayoutGroupsListChanged += HandleLayoutGroupsListChanged;
			daliManager.DeviceStateChanged += HandleDaliDeviceStateChanged;
		}

		protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
		{
			// Drains every event queued since the last run, so several device changes can be
			// processed in one scheduling pass.
			waitingForBlocks = null;
			bool triggerWorkflow = false;
			if (GetPort(DaliObserverBlock.StatusChanged) is RuntimeEventOutPort eventOutPort)
			{
				while (!_eventQueue.IsEmpty)
				{
					if (_eventQueue.TryDequeue(out DaliDeviceStateEventArgs daliEvent))
					{
						// The run reports a trigger for any dequeued event, even one that later
						// fails the checks below or is deduplicated.
						triggerWorkflow = true;
						string source;
						string eventCategory;
						string eventSource;
						lock (_access)
						{
							// The lookup runs under the lock because _addressedDaliDevices may be
							// rebuilt concurrently. If a device left the target after its event
							// was queued, it resolves to null and gets an empty source.
							ISystemDevice systemDevice = _blockTarget == DaliObserverBlockTarget.AllDaliDevices ? _systemModel.GetDevice(daliEvent.DeviceId) : _addressedDaliDevices.FirstOrDefault(o => o.ID == daliEvent.DeviceId);
							source = systemDevice?.Name ?? string.Empty;
							eventCategory = GetDaliEventDescriptionText(daliEvent.SubState);
							eventSource = daliEvent.State.ToString();
						}

						// An event is dropped unless the device name, state name and sub-state
						// text are all non-empty; for example, a null sub-state yields a null
						// description.
						if (!string.IsNullOrEmpty(source) && !string.IsNullOrEmpty(eventSource) && !string.IsNullOrEmpty(eventCategory))
						{
							SetOutPortValue(DaliObserverBlock.Source, source);
							SetOutPortValue(DaliObserverBlock.EventCategory, eventSource);
							SetOutPortValue(DaliObserverBlock.EventSource, eventCategory);
							string stateInfo = $"#{source}#{eventSource}#{eventCategory}#";
							// Consecutive identical events fire only once. Two identical warnings
							// from device "L1" build the same "#L1#Warning#...#" text, so the
							// second does not fire; any different event in between lets it fire
							// again.
							if (!stateInfo.Equals(_lastDeviceStateInfo))
							{
								_lastDeviceStateInfo = stateInfo;
								eventOutPort.FireEvent();
							}
						}
					}
				}
			}

			return triggerWorkflow;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Detaching from the manager first stops further events being queued for a block that
			// is being torn down.
			_daliManager.DeviceStateChanged -= HandleDaliDeviceStateChanged;
			_layoutModel.LayoutGroupsListChanged -= HandleLayoutGroupsListChanged;
			// Uses the stored ids rather than the current properties so the group that was
			// actually subscribed is the one released.
			if (_daliGroupTuple != null)
			{
				UnregisterGroupEvents(_daliGroupTuple.Item1, _daliGroupTuple.Item2);
				_daliGroupTuple = null;
			}
			_addressedDaliDevices.Clear();
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			lock (_access)
			{
				// Each listed main state takes its sub-state from the matching property. A value
				// outside these cases leaves _deviceStateType as OnPropertyCreated set it.
				DaliDeviceStateEventArgs.DeviceStateType eType = GetPropertyValue(DaliObserverBlock.PropertyDeviceState);
				switch (eType)
				{
					case DaliDeviceStateEventArgs.DeviceStateType.Any:
						_deviceStateType = new Tuple<DaliDeviceStateEventArgs.DeviceStateType, object>(eType, null);
						break;
					case DaliDeviceStateEventArgs.DeviceStateType.Connection:
						_deviceStateType = new Tuple<DaliDeviceStateEventArgs.DeviceStateType, object>(eType, GetPropertyValue(DaliObserverBlock.PropertyConnectionStates));
						break;
					case DaliDeviceStateEventArgs.DeviceStateType.Warning:
						_deviceStateType = new Tuple<DaliDeviceStateEventArgs.DeviceStateType, object>(eType, GetPropertyValue(DaliObserverBlock.PropertyWarningStates));
						break;
					case DaliDeviceStateEventArgs.DeviceStateType.Error:
						_deviceStateType = new Tuple<DaliDeviceStateEventArgs.DeviceStateType, object>(eType, GetPropertyValue(DaliObserverBlock.PropertyErrorStates));
						break;
				}

				_blockTarget = GetPropertyValue(DaliObserverBlock.PropertyTargetOfBlock);
				// The group subscription is made only for a DaliGroup target with both a layout
				// and a group selected; otherwise _daliGroupTuple stays null.
				if (_blockTarget == DaliObserverBlockTarget.DaliGroup)
				{
					Guid? layoutId = GetPropertyValue(DaliObserverBlock.PropertyLayout)?.Id;
					Guid? groupId = GetPropertyValue(DaliObserverBlock.PropertyDaliGroup)?.Id;
					if (layoutId.HasValue && groupId.HasValue)
					{
						_daliGroupTuple = new Tuple<Guid, Guid>(layoutId.Value, groupId.Value);
						RegisterGroupEvents(layoutId.Value, groupId.Value);
					}
				}
				// Runs under the already held lock; the nested lock inside is re-entrant on the
				// same thread.
				UpdateAddressedDevicesCollection(_blockTarget);
			}
		}

		protected override void OnPropertyChanged(RuntimeBlockProperty property)
		{
			base.OnPropertyChanged(property);
			lock (_access)
			{
				if (property.Descriptor == DaliObserverBlock.PropertyDeviceState)
				{
					// Changing the main state takes the sub-state from the matching sub-state
					// property; for Any the sub-state is null.
					DaliDeviceStateEventArgs.DeviceStateType eType = ((EnumRuntimeBlockProperty<DaliDeviceStateEventArgs.DeviceStateType>)property).Value;
					_deviceStateType = new Tuple<DaliDeviceStateEventArgs.DeviceStateType, object>(eType,
						eType == DaliDeviceStateEventArgs.DeviceStateType.Connection ? GetPropertyValue(DaliObserverBlock.PropertyConnectionStates) :
						eType == DaliDeviceStateEventArgs.DeviceStateType.Warning ? GetPropertyValue(DaliObserverBlock.PropertyWarningStates) :
						eType == DaliDeviceStateEventArgs.DeviceStateType.Error ? GetPropertyValue(DaliObserverBlock.PropertyErrorStates) : null);
				}
				else if (property.Descriptor == DaliObserverBlock.PropertyConnectionStates)
				{
					// Keeps the main state and replaces only the boxed sub-state, so a sub-state
					// edit never changes which main state is matched.
					_deviceStateType = new Tuple<DaliDeviceStateEventArgs.DeviceStateType, object>(_deviceStateType.Item1, ((EnumRuntimeBlockProperty<DaliDeviceInfoStateEventArgs.DeviceStateConnectionType>)property).Value);
				}
				else if (property.Descriptor == DaliObserverBlock.PropertyWarningStates)
				{
					_deviceStateType = new Tuple<DaliDeviceStateEventArgs.DeviceStateType, object>(_deviceStateType.Item1, ((EnumRuntimeBlockProperty<DaliDeviceWarningStateEventArgs.DeviceStateWarningType>)property).Value);
				}
				else if (property.Descriptor == DaliObserverBlock.PropertyErrorStates)
				{
					_deviceStateType = new Tuple<DaliDeviceStateEventArgs.DeviceStateType, object>(_deviceStateType.Item1, ((EnumRuntimeBlockProperty<DaliDeviceErrorStateEventArgs.DeviceStateErrorType>)property).Value);
				}
				else if (property.Descriptor == DaliObserverBlock.PropertyTargetOfBlock)
				{
					// The target kind is stored and the addressed device set and group
					// subscription are rebuilt for it.
					_blockTarget = GetPropertyValue(DaliObserverBlock.PropertyTargetOfBlock);
					UpdateAddressedDevicesCollection(_blockTarget);
					// Drops any previous group subscription and subscribes to the currently
					// selected layout and group, if both are set.
					UpdateGroupEventRegistration();
				}
				else if (property.Descriptor == DaliObserverBlock.PropertyDaliDevice)
				{
					UpdateAddressedDevicesCollection(DaliObserverBlockTarget.DaliDevice);
					UpdateGroupEventRegistration();
				}
				else if (property.Descriptor == DaliObserverBlock.PropertyLayout)
				{
					// A layout change alone does not alter the device set; it only moves the
					// subscription, because the set is built from the group id across all layouts.
					UpdateGroupEventRegistration();
				}
				else if (property.Descriptor == DaliObserverBlock.PropertyDaliGroup)
				{
					UpdateAddressedDevicesCollection(DaliObserverBlockTarget.DaliGroup);
					UpdateGroupEventRegistration();
				}
			}
		}

		protected override void OnPropertyCreated(RuntimeBlockProperty property)
		{
			base.OnPropertyCreated(property);
			lock (_access)
			{
				if (property.Descriptor == DaliObserverBlock.PropertyDeviceState)
				{
					// The sub-state starts as null; the sub-state properties created afterwards
					// fill Item2. They read _deviceStateType.Item1, so the state property must be
					// created before them.
					_deviceStateType = new Tuple<DaliDeviceStateEventArgs.DeviceStateType, object>(((EnumRuntimeBlockProperty<DaliDeviceStateEventArgs.DeviceStateType>)property).Value, null);
				}
				else if (property.Descriptor == DaliObserverBlock.PropertyConnectionStates)
				{
					_deviceStateType = new Tuple<DaliDeviceStateEventArgs.DeviceStateType, object>(_deviceStateType.Item1, ((EnumRuntimeBlockProperty<DaliDeviceInfoStateEventArgs.DeviceStateConnectionType>)property).Value);
				}
				else if (property.Descriptor == DaliObserverBlock.PropertyWarningStates)
				{
					_deviceStateType = new Tuple<DaliDeviceStateEventArgs.DeviceStateType, object>(_deviceStateType.Item1, ((EnumRuntimeBlockProperty<DaliDeviceWarningStateEventArgs.DeviceStateWarningType>)property).Value);
				}
				else if (property.Descriptor == DaliObserverBlock.PropertyErrorStates)
				{
					_deviceStateType = new Tuple<DaliDeviceStateEventArgs.DeviceStateType, object>(_deviceStateType.Item1, ((EnumRuntimeBlockProperty<DaliDeviceErrorStateEventArgs.DeviceStateErrorType>)property).Value);
				}
			}
		}

		private void UpdateGroupEventRegistration()
		{
			// Unsubscribing before subscribing keeps HandleLayoutGroupChanged attached at most
			// once per group.
			if (_daliGroupTuple != null)
			{
				UnregisterGroupEvents(_daliGroupTuple.Item1, _daliGroupTuple.Item2);
				_daliGroupTuple = null;
			}
			var layoutProp = GetProperty(DaliObserverBlock.PropertyLayout);
			var groupProp = GetProperty(DaliObserverBlock.PropertyDaliGroup);
			if (layoutProp != null && groupProp != null)
			{
				Guid? layoutId = layoutProp.Value?.Id;
				Guid? groupId = groupProp.Value?.Id;
				if (layoutId.HasValue && groupId.HasValue)
				{
					_daliGroupTuple = new Tuple<Guid, Guid>(layoutId.Value, groupId.Value);
					RegisterGroupEvents(layoutId.Value, groupId.Value);
				}
			}
		}

		private void RegisterGroupEvents(Guid layoutId, Guid groupId)
		{
			// If the layout or group is not found, nothing is subscribed, but the caller still
			// records the ids; UnregisterGroupEvents repeats the same lookup and then does
			// nothing.
			Layout layout = _layoutModel.GetLayout(layoutId);
			LayoutGroup group = layout?.Groups.FirstOrDefault(x => x.ID == groupId);
			if (group != null)
			{
				group.GroupItemsListChanged += HandleLayoutGroupChanged;
			}
		}

		private void UnregisterGroupEvents(Guid layoutId, Guid groupId)
		{
			Layout layout = _layoutModel.GetLayout(layoutId);
			LayoutGroup group = layout?.Groups.FirstOrDefault(x => x.ID == groupId);
			if (group != null)
			{
				group.GroupItemsListChanged -= HandleLayoutGroupChanged;
			}
		}

		private void UpdateAddressedDevicesCollection(DaliObserverBlockTarget blockTarget)
		{
			// Ids are collected outside the lock and then swapped in under it, so readers see
			// either the old set or the new one.
			var targetDevices = new HashSet<Guid>();

			if (blockTarget != DaliObserverBlockTarget.AllDaliDevices)
			{
				if (blockTarget == DaliObserverBlockTarget.DaliDevice)
				{
					Guid? deviceId = GetPropertyValue(DaliObserverBlock.PropertyDaliDevice)?.ID;
					// An unset device property or an empty id leaves the set empty, so no device
					// events pass for this target.
					if (deviceId != null && deviceId != Guid.Empty)
					{
						targetDevices.Add(deviceId.Value);
					}
				}
				else if (blockTarget == DaliObserverBlockTarget.DaliGroup)
				{
					Guid? groupID = GetPropertyValue(DaliObserverBlock.PropertyDaliGroup)?.Id;
					if (groupID != null && groupID != Guid.Empty)
					{
						foreach (Layout layout in _layoutModel.Layouts)
						{
							LayoutGroup layoutGroup = layout.Groups.FirstOrDefault(x => x.ID == groupID.Value);
							// Only groups with the ballast or OSM input function class contribute
							// devices. The first layout with such a group wins, and the break
							// skips the remaining layouts.
							if (layoutGroup != null && (layoutGroup.FunctionClass == DaliBallastFuncSpec.Class || layoutGroup.FunctionClass == DaliOsmInputFuncSpec.Class))
							{
								// Group items are indices into layout.Elements; only LayoutItem
								// elements carry a device, so other element kinds are skipped.
								foreach (int elementIdx in layoutGroup.Items)
								{
									if (layout.Elements[elementIdx] is LayoutItem layoutItem)
									{
										targetDevices.Add(layoutItem.Device.ID);
									}
								}

								break;
							}
						}
					}
				}
			}

			lock (_access)
			{
				_addressedDaliDevices.Clear();
				foreach (Guid targetId in targetDevices)
				{
					// Ids missing from the manager's DaliDevices list are silently dropped. An id
					// in the group but not known to the manager never matches events.
					ISystemDevice systemDevice = _daliManager.DaliDevices.FirstOrDefault(o => o.ID == targetId);
					if (systemDevice != null)
					{
						_addressedDaliDevices.Add(systemDevice);
					}
				}
			}
		}

		private void HandleLayoutGroupsListChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// When the subscribed group is removed from a layout, its handler is detached here,
			// because a later lookup by id through the layout would no longer find it.
			if (e.Action == NotifyCollectionChangedAction.Remove && _daliGroupTuple != null)
			{
				LayoutGroup removedLayout = e.OldItems.Cast<LayoutGroup>().FirstOrDefault(x => x.ID == _daliGroupTuple.Item2);
				if (removedLayout != null)
				{
					removedLayout.GroupItemsListChanged -= HandleLayoutGroupChanged;
				}
			}
		}

		private void HandleLayoutGroupChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only a DaliGroup target reacts to membership changes, and only for the group stored
			// in _daliGroupTuple. Events from other groups are ignored.
			if (_blockTarget == DaliObserverBlockTarget.DaliGroup && sender is LayoutGroup layoutGroup)
			{
				if (_daliGroupTuple != null && _daliGroupTuple.Item2 == layoutGroup.ID)
				{
					UpdateAddressedDevicesCollection(DaliObserverBlockTarget.DaliGroup);
				}
			}
		}

		private void HandleDaliDeviceStateChanged(object sender, DaliDeviceStateEventArgs daliDeviceStateEventArgs)
		{
			// A disabled block neither queues nor schedules, so events that arrive while it is
			// disabled are lost rather than replayed later.
			if (Enabled)
			{
				bool triggerWorkflow = false;
				lock (_access)
				{
					// With the Any state the sub-state and the device target are not checked, so
					// events from every device pass.
					if (_deviceStateType.Item1 == DaliDeviceStateEventArgs.DeviceStateType.Any)
					{
						triggerWorkflow = true;
					}
					else if (daliDeviceStateEventArgs.State == _deviceStateType.Item1)
					{
						// A sub-state of Any accepts every event of the main state; otherwise the
						// event's own sub-state must equal the configured one. For example,
						// Warning with sub-state Any passes every warning.
						bool eventTypeTrigger = false;
						switch (_deviceStateType.Item1)
						{
							case DaliDeviceStateEventArgs.DeviceStateType.Connection:
								// Item2 holds the sub-state enum boxed as object; the unboxing throws
								// only if a sub-state property of another state was set after the
								// state property.
								DaliDeviceInfoStateEventArgs.DeviceStateConnectionType connType = (DaliDeviceInfoStateEventArgs.DeviceStateConnectionType)_deviceStateType.Item2;
								eventTypeTrigger = connType == DaliDeviceInfoStateEventArgs.DeviceStateConnectionType.Any || connType == ((DaliDeviceInfoStateEventArgs)daliDeviceStateEventArgs).ConnectionState;
								break;
							case DaliDeviceStateEventArgs.DeviceStateType.Warning:
								DaliDeviceWarningStateEventArgs.DeviceStateWarningType warnType = (DaliDeviceWarningStateEventArgs.DeviceStateWarningType)_deviceStateType.Item2;
								eventTypeTrigger = warnType == DaliDeviceWarningStateEventArgs.DeviceStateWarningType.Any || warnType == ((DaliDeviceWarningStateEventArgs)daliDeviceStateEventArgs).WarningState;
								break;
							case DaliDeviceStateEventArgs.DeviceStateType.Error:
								DaliDeviceErrorStateEventArgs.DeviceStateErrorType errType = (DaliDeviceErrorStateEventArgs.DeviceStateErrorType)_deviceStateType.Item2;
								eventTypeTrigger = errType == DaliDeviceErrorStateEventArgs.DeviceStateErrorType.Any || errType == ((DaliDeviceErrorStateEventArgs)daliDeviceStateEventArgs).ErrorState;
								break;
						}

						// If the address target is defined to be all DALI devices on the bus ->
						if (_blockTarget == DaliObserverBlockTarget.AllDaliDevices)
						{
							// For the all-devices target, the event's device must also resolve in
							// the system model to a DALI device.
							if (eventTypeTrigger && DaliTypes.IsDaliDevice(_systemModel.GetDevice(daliDeviceStateEventArgs.DeviceId)))
							{
								triggerWorkflow = true;
							}
						}
						else
						{
							if (eventTypeTrigger)
							{
								// An event with an empty device id never matches an addressed
								// device.
								ISystemDevice systemDevice = _addressedDaliDevices.FirstOrDefault(o => daliDeviceStateEventArgs.DeviceId != Guid.Empty && o.ID == daliDeviceStateEventArgs.DeviceId);
								if (systemDevice != null)
								{
									triggerWorkflow = true;
								}
							}
						}
					}
				}

				// Enqueueing and scheduling happen outside the lock, so the owner's scheduling is
				// never called while _access is held.
				if (triggerWorkflow)
				{
					_eventQueue.Enqueue(daliDeviceStateEventArgs);
					Owner.ScheduleBlock(this);
				}
			}
		}

		/// <summary>
		/// Get the enum description in case it has anyhow defined enum values otherwise it fallsback to gettting back the simple string.
		/// </summary>
		/// <param name="eventType">Available enum types.</param>
		/// <returns>The title string.</returns>
		private static string GetDaliEventDescriptionText(Enum eventType)
		{
			// A null enum gives a null result, which RunInternal treats as missing text and drops.
			string enumName = eventType?.ToString();
			if (!string.IsNullOrEmpty(enumName))
			{
				// The field is looked up by the enum's name text. A combined flags value such as
				// "A, B" has no field of that name, so the plain name is returned.
				FieldInfo fi = eventType.GetType().GetField(enumName);

				if (fi?.GetCustomAttributes(typeof(DescriptionAttribute), false) is DescriptionAttribute[] attributes && attributes.Length > 0)
				{
					return attributes[0].Description;
				}
			}

			return enumName;
		}
	}
}
