/*
 * Decides when a device in the RDM run time model needs a fresh full discovery. A static,
 * lock-guarded table maps each parameter id to a manufacturer id (0 for standard parameters) and
 * to the model event types that count. The static constructor seeds that table, and the public
 * static methods add, remove or query entries. Each instance subscribes to one run time model's
 * attribute change events and resolves the changed attribute to a parameter id. On a table hit it
 * sets the device flag in the model and raises DiscoveryNeeded with the fixture identifier, while
 * Dispose detaches from the model but leaves the shared table untouched.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;

using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Logic
{
    /// <summary>
    /// Watches changes of the RDM run time model and signals when a discovery is needed.
    /// The class is very specialized for its context. It is used for
    /// triggering discoveries on a <see cref="RdmControllerDevice" />.
    /// </summary>
    /// <seealso cref="IDisposable" />
    internal sealed class FullDiscoveryTriggerManager : IDisposable
    {
        /// <summary>
        /// Shared by all instances and keyed by parameter id alone, so one pid holds at most one
        /// descriptor; every access goes through a lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<RdmParameterId, EventDescriptor> _registeredPids
            = new Dictionary<RdmParameterId, EventDescriptor>();

        private readonly IRdmRunTimeModel _runTimeModel;
        private bool _isDisposed;

        /// <summary>
        /// Seeds the table before first use. DeviceInfo and DetectCapabilityNames trigger on
        /// Changed or Confirmed, the others only on Confirmed, so a Changed event on Name is
        /// ignored.
        /// </summary>
        static FullDiscoveryTriggerManager()
        {
            /* Global Parameters */
            RegisterPid(RdmParameterId.DeviceInfo, new[] { RdmModelEventType.Changed, RdmModelEventType.Confirmed });
            RegisterPid(RdmParameterId.Name, RdmModelEventType.Confirmed);
            RegisterPid(RdmParameterId.CapabilityList, RdmModelEventType.Confirmed);
            RegisterPid(RdmParameterId.RoleList, RdmModelEventType.Confirmed);
            RegisterPid(RdmParameterId.DeviceLabel, RdmModelEventType.Confirmed);
            RegisterPid(RdmParameterId.DetectCapabilityNames, new[] { RdmModelEventType.Changed, RdmModelEventType.Confirmed });

            // These four are registered as manufacturer-specific under id 5852, so they only match
            // attributes whose device reports that manufacturer id.
            RegisterPid(RdmParameterId.DimmerHours, 5852, RdmModelEventType.Confirmed);
            RegisterPid(RdmParameterId.PowerUpTime, 5852, RdmModelEventType.Confirmed);
            RegisterPid(RdmParameterId.PowerControlStates, 5852, RdmModelEventType.Confirmed);
            RegisterPid(RdmParameterId.PowerUsageIndex, 5852, RdmModelEventType.Confirmed);
        }

        public FullDiscoveryTriggerManager(IRdmRunTimeModel runTimeModel)
        {
            _runTimeModel = runTimeModel;
            // The handler stays attached until Dispose; until then the model's event keeps a
            // reference to this instance and keeps driving discoveries.
            _runTimeModel.RdmAttributeChanged += HandleRdmAttributeChanged;
        }

        public event EventHandler<RdmIdentifier> DiscoveryNeeded;

        public void Dispose()
        {
            // The guard makes repeated Dispose calls harmless, because the handler is removed only
            // once.
            if (!_isDisposed)
            {
                _isDisposed = true;
                _runTimeModel.RdmAttributeChanged -= HandleRdmAttributeChanged;
            }
        }

        public static void RegisterPid(RdmParameterId pid, RdmModelEventType eventType)
        {
            RegisterPid(pid, new[] { eventType });
        }

        public static void RegisterPid(RdmParameterId pid, IEnumerable<RdmModelEventType> eventTypes)
        {
            lock (_registeredPids)
            {
                // Standard parameters are stored under manufacturer id 0, which the manufacturer
                // overload rejects, so the two kinds never share an id value. Dictionary.Add
                // throws ArgumentException if the pid is already registered, whatever its
                // manufacturer.
                _registeredPids.Add(pid, new EventDescriptor(default(ushort), eventTypes));
            }
        }

        public static void RegisterPid(RdmParameterId pid, ushort manufacturerId, RdmModelEventType eventType)
        {
            RegisterPid(pid, manufacturerId, new[] { eventType });
        }

        public static void RegisterPid(RdmParameterId pid, ushort manufacturerId, IEnumerable<RdmModelEventType> eventType)
        {
            // The accepted range is 1 to 0x7FFF, while 0 is the value standard registrations use.
            if (manufacturerId < 0x0001 || manufacturerId > 0x7FFF)
            {
                throw new ArgumentOutOfRangeException(nameof(manufacturerId));
            }

            lock (_registeredPids)
            {
                _registeredPids.Add(pid, new EventDescriptor(manufacturerId, eventType));
            }
        }

        public static void UnregisterPid(RdmParameterId pid)
        {
            UnregisterPid(pid, default(ushort));
        }

        public static void UnregisterPid(RdmParameterId pid, ushort manufacturerId)
        {
            lock (_registeredPids)
            {
                EventDescriptor descriptor;
                // Removes the entry only when the stored manufacturer id matches, so
                // UnregisterPid(pid) leaves a manufacturer-specific entry for the same pid in
                // place.
                if (_registeredPids.TryGetValue(pid, out descriptor) && descriptor.ManufacturerId == manufacturerId)
                {
                    _registeredPids.Remove(pid);
                }
            }
        }

        public static bool IsRegistered(RdmParameterId pid, RdmModelEventType eventType)
        {
            return IsRegistered(pid, default(ushort), eventType);
        }

        public static bool IsRegistered(RdmParameterId pid, ushort manufacturerId, RdmModelEventType eventType)
        {
            lock (_registeredPids)
            {
                EventDescriptor descriptor;
                if (_registeredPids.TryGetValue(pid, out descriptor))
                {
                    // Both must match. For example, DimmerHours queried with manufacturer 0
                    // returns false because it was stored with 5852.
                    return descriptor.ManufacturerId == manufacturerId && descriptor.EventTypes.Contains(eventType);
                }

                return false;
            }
        }

        private void HandleRdmAttributeChanged(object sender, RdmModelAttributeChangedEventArgs e)
        {
            RdmAttributeBase typedAttribute = e.ModelElement;

            bool isRegistered = false;

            // Tries the attribute's own identifier first, then its parent's, as a standard
            // parameter. Only when neither maps does it try the manufacturer-specific mapping,
            // again attribute first, then parent.
            RdmParameterId? pid = RdmStaticDefs.GetRdmParameterIdByIdentifier(typedAttribute.Identifier);
            pid = pid.HasValue ? pid : RdmStaticDefs.GetRdmParameterIdByIdentifier(typedAttribute.Parent.Identifier);
            if (pid.HasValue)
            {
                isRegistered = IsRegistered(pid.Value, e.EventType);
            }
            else
            {
                pid = RdmStaticDefs.GetRdmParameterIdByManufacturerSpecificIdentifier(typedAttribute.Identifier);
                pid = pid.HasValue ? pid : RdmStaticDefs.GetRdmParameterIdByManufacturerSpecificIdentifier(typedAttribute.Parent.Identifier);
                if (pid.HasValue)
                {
                    // The manufacturer id comes from the id of the attribute's grandparent
                    // element. If that id has no manufacturer id, the event is dropped without a
                    // lookup.
                    var manufacturerId = typedAttribute.Parent.Parent.Id.ManufacturerId;
                    if (manufacturerId.HasValue)
                    {
                        isRegistered = IsRegistered(pid.Value, manufacturerId.Value, e.EventType);
                    }
                }
            }

            if (isRegistered)
            {
                // The flag and the discovery event use the id of the event's Parent.Parent
                // element.
                SetTriggerDiscoveryAttribute(e.Parent.Parent.Id);
            }
        }

        private void SetTriggerDiscoveryAttribute(RdmModelElementId elementId)
        {
            // The device flag is set in the model even when no fixture identifier can be derived,
            // and in that case no event is raised.
            RdmModelHelper.SetDeviceFlag(elementId, _runTimeModel, true);

            var fixtureIdentifier = elementId.ToFixtureIdentifier();
            if (fixtureIdentifier.HasValue)
            {
                OnDiscoveryNeeded(fixtureIdentifier.Value);
            }
        }

        private void OnDiscoveryNeeded(RdmIdentifier fixtureIdentifier)
        {
            DiscoveryNeeded?.Invoke(this, fixtureIdentifier);
        }

        private class EventDescriptor
        {
            public EventDescriptor(ushort manufacturerId, IEnumerable<RdmModelEventType> eventTypes)
            {
                ManufacturerId = manufacturerId;
                // ToList copies the sequence once, so later changes to the caller's collection
                // don't alter the registration.
                EventTypes = new ReadOnlyCollection<RdmModelEventType>(eventTypes.ToList());
            }

            public ushort ManufacturerId { get; }

            public ReadOnlyCollection<RdmModelEventType> EventTypes { get; }
        }
    }
}
