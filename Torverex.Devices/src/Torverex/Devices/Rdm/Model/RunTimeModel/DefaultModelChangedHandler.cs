/*
 * Filters changes in an RDM run-time model against a shared static registry and turns matching
 * ones into fixture-level notifications. The registry maps each RDM parameter id to one entry
 * holding a manufacturer id, which is 0 for standard parameters, and the model event types that
 * count. The static constructor seeds the registry, and the public static methods edit it under a
 * lock. Every instance subscribes to the model's attribute-changed event when it is built and
 * unsubscribes when disposed. For each change, the handler resolves a parameter id and checks it
 * against the registry. On a match, it acknowledges the element and raises FixtureDataUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
    /// <summary>
    /// Default handling of updates on the model (based on RdmParameterId).
    /// The default configuration results are equal to the old behaviour without the model.
    /// </summary>
    internal sealed class DefaultModelChangedHandler : IDisposable
    {
        /// <summary>
        /// Immutable registry entry; the event types are copied into a new list, so later changes
        /// to the caller's sequence have no effect on it.
        /// </summary>
        private sealed class EventIdentifier
        {
            private readonly ushort manufacturerId;
            private readonly System.Collections.ObjectModel.ReadOnlyCollection<RdmModelEventType> eventTypes;

            public EventIdentifier(ushort manufacturerId, IEnumerable<RdmModelEventType> eventTypes)
            {
                this.manufacturerId = manufacturerId;
                this.eventTypes = new System.Collections.ObjectModel.ReadOnlyCollection<RdmModelEventType>(eventTypes.ToList());
            }

            public ushort ManufacturerId
            {
                get { return manufacturerId; }
            }

            public System.Collections.ObjectModel.ReadOnlyCollection<RdmModelEventType> EventTypes
            {
                get { return eventTypes; }
            }
        }

        /// <summary>
        /// Shared by every instance and keyed only by parameter id, so each parameter holds at most
        /// one entry, standard or manufacturer specific, and registering the same id twice throws
        /// from Dictionary.Add.
        /// </summary>
        private static readonly Dictionary<RdmParameterId, EventIdentifier> eventsToReadNewDataFrom = new Dictionary<RdmParameterId, EventIdentifier>();

        private readonly IRdmRunTimeModel model;
        private bool isDisposed;

        public event EventHandler<RdmIdentifier> FixtureDataUpdated;

        /// <summary>
        /// Seeds the default entries before first use; entries with manufacturer id 5852 match only
        /// attributes whose grandparent element carries that manufacturer id.
        /// </summary>
        static DefaultModelChangedHandler()
        {
            AppendRdmParameterIntoListForUpdating(RdmParameterId.E133StatusMessages, new[] { RdmModelEventType.Changed, RdmModelEventType.Confirmed });
            AppendRdmParameterIntoListForUpdating(RdmParameterId.DeviceLabel, RdmModelEventType.Confirmed);
            AppendRdmParameterIntoListForUpdating(RdmParameterId.EuroDmxRdmBus, RdmModelEventType.Confirmed);
            AppendRdmParameterIntoListForUpdating(RdmParameterId.NrtzDimmerSolutionsStreamServerMsgStatus, RdmModelEventType.Confirmed);
            AppendRdmParameterIntoListForUpdating(RdmParameterId.NrtzDimmerSolutionsStreamServerMsgResult, RdmModelEventType.Confirmed);
            AppendRdmParameterIntoListForUpdating(RdmParameterId.DmxPersonality, new[] { RdmModelEventType.Changed, RdmModelEventType.Confirmed });

            AppendRdmParameterIntoListForUpdating(RdmParameterId.ManufacturerActualDmxStartAddress, 5852, RdmModelEventType.Confirmed);
            AppendRdmParameterIntoListForUpdating(RdmParameterId.ManufacturerBurnIn, 5852, RdmModelEventType.Confirmed);
            AppendRdmParameterIntoListForUpdating(RdmParameterId.ManufacturerDmxDimMin, 5852, RdmModelEventType.Confirmed);
            AppendRdmParameterIntoListForUpdating(RdmParameterId.ManufacturerFanSpeed, 5852, RdmModelEventType.Confirmed);
        }

        /// <summary>
        /// The model's event keeps a reference to this instance until Dispose removes the
        /// subscription.
        /// </summary>
        public DefaultModelChangedHandler(IRdmRunTimeModel model)
        {
            this.model = model;
            this.model.RdmAttributeChanged += OnModelRdmAttributeChanged;
        }

        /// <summary>
        /// The isDisposed flag makes repeated calls unsubscribe only once.
        /// </summary>
        public void Dispose()
        {
            if (!isDisposed)
            {
                isDisposed = true;
                model.RdmAttributeChanged -= OnModelRdmAttributeChanged;
            }
        }

        public static void AppendRdmParameterIntoListForUpdating(RdmParameterId parameterId, RdmModelEventType eventType)
        {
            AppendRdmParameterIntoListForUpdating(parameterId, new[] { eventType });
        }

        public static void AppendRdmParameterIntoListForUpdating(RdmParameterId parameterId, IEnumerable<RdmModelEventType> eventTypes)
        {
            lock (eventsToReadNewDataFrom)
            {
                // Manufacturer id 0 marks a standard parameter; IsEventTypeInListForUpdating
                // without a manufacturer id looks for exactly this value.
                eventsToReadNewDataFrom.Add(parameterId, new EventIdentifier(0, eventTypes));
            }
        }

        public static void AppendRdmParameterIntoListForUpdating(RdmParameterId parameterId, ushort manufacturerId, RdmModelEventType eventType)
        {
            AppendRdmParameterIntoListForUpdating(parameterId, manufacturerId, new[] { eventType });
        }

        public static void AppendRdmParameterIntoListForUpdating(RdmParameterId parameterId, ushort manufacturerId, IEnumerable<RdmModelEventType> eventTypes)
        {
            // Accepts 1 to 32767 only, so 0 stays reserved for standard entries; for example,
            // 40000 throws.
            if (manufacturerId < 1 || manufacturerId > Int16.MaxValue)
                throw new ArgumentOutOfRangeException("The manufacturerId must be a valid manufacturer.");

            lock (eventsToReadNewDataFrom)
            {
                eventsToReadNewDataFrom.Add(parameterId, new EventIdentifier(manufacturerId, eventTypes));
            }
        }
        public static void RemoveRdmParameterFromListFromUpdating(RdmParameterId parameterId)
        {
            RemoveRdmParameterFromListFromUpdating(parameterId, 0);
        }

        /// <summary>
        /// Removes the entry only if its manufacturer id matches; removing DeviceLabel with 5852
        /// leaves the standard DeviceLabel entry in place.
        /// </summary>
        public static void RemoveRdmParameterFromListFromUpdating(RdmParameterId parameterId, ushort manufacturerId)
        {
            lock (eventsToReadNewDataFrom)
            {
                EventIdentifier existingFilter;
                if (eventsToReadNewDataFrom.TryGetValue(parameterId, out existingFilter) && existingFilter.ManufacturerId == manufacturerId)
                {
                    eventsToReadNewDataFrom.Remove(parameterId);
                }
            }
        }

        public static bool IsEventTypeInListForUpdating(RdmParameterId parameterId, RdmModelEventType eventType)
        {
            return IsEventTypeInListForUpdating(parameterId, 0, eventType);
        }

        /// <summary>
        /// True only when the manufacturer id and the event type both match; for example,
        /// DeviceLabel with Changed returns false because only Confirmed is registered.
        /// </summary>
        public static bool IsEventTypeInListForUpdating(RdmParameterId parameterId, ushort manufacturerId, RdmModelEventType eventType)
        {
            lock (eventsToReadNewDataFrom)
            {
                EventIdentifier existingFilter;
                if (eventsToReadNewDataFrom.TryGetValue(parameterId, out existingFilter))
                    return existingFilter.ManufacturerId == manufacturerId && existingFilter.EventTypes.Contains(eventType);
                else
                    return false;
            }
        }

        private void OnModelRdmAttributeChanged(object sender, RdmModelAttributeChangedEventArgs eventArgs)
        {
            RdmAttributeBase attribute = eventArgs.ModelElement;

            bool existsInListForUpdating = false;

            // Looks up the attribute's own identifier first and falls back to its parent's
            // identifier, so changes on an attribute nested under a parameter still resolve.
            var parDesc = RdmStaticDefs.GetRdmParameterIdByIdentifier(attribute.Identifier) ?? RdmStaticDefs.GetRdmParameterIdByIdentifier(attribute.Parent.Identifier);
            if (parDesc != null)
            {
                existsInListForUpdating = IsEventTypeInListForUpdating(parDesc.Value, eventArgs.EventType);
            }
            else
            {
                // The manufacturer-specific lookup runs only when no standard parameter matched; a
                // grandparent without a manufacturer id leaves the result false.
                parDesc = RdmStaticDefs.GetRdmParameterIdByManufacturerSpecificIdentifier(attribute.Identifier) ?? RdmStaticDefs.GetRdmParameterIdByManufacturerSpecificIdentifier(attribute.Parent.Identifier);
                if (parDesc != null)
                {
                    var manId = attribute.Parent.Parent.Id.ManufacturerId;
                    if (manId != null)
                        existsInListForUpdating = IsEventTypeInListForUpdating(parDesc.Value, manId.Value, eventArgs.EventType);
                }
            }
            if (existsInListForUpdating)
            {
                // The notification uses the id of the event's grandparent element, not the id of
                // the changed attribute.
                OnModelParameterUpdated(eventArgs.Parent.Parent.Id);
            }
        }

        private void OnModelParameterUpdated(RdmModelElementId id)
        {
            // Acknowledgement happens before the fixture event is raised; an id that yields no
            // fixture identifier gets acknowledged but raises nothing.
            RdmModelHelper.AllAcknowledged(id, model, true);

            var fixtureId = id.ToFixtureIdentifier();
            if (fixtureId != null)
                OnFixtureDataUpdated(fixtureId.Value);
        }

        private void OnFixtureDataUpdated(RdmIdentifier identifier)
        {
            // Copying the delegate to a local prevents a null invoke if the last subscriber
            // detaches between the check and the call.
            EventHandler<RdmIdentifier> handler = FixtureDataUpdated;
            if (handler != null)
                handler(this, identifier);
        }
    }
}
