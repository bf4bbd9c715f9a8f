/*
 * Keeps one process-wide table that says, per parameter id, which manufacturer id and model event
 * types call for a follow-up response. Each instance listens to one run-time model's
 * RdmAttributeChanged event and resolves the changed element to a parameter id. When the table
 * matches, it calls RdmModelHelper.M with the grandparent id and raises SendResponse with the
 * derived fixture identifier. Registration, removal and lookup are static and share the table, so
 * they affect every instance. A small helper also converts strings to and from Base64 through
 * UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
namespace A;

/// <summary>Events for dependent RDM responses.</summary>
internal sealed class DependentResponseManager : IDisposable
{
    /// <summary>
    /// The table is shared by all instances and keyed by parameter id, so each parameter has at
    /// most one entry. Dictionary.Add throws ArgumentException for a parameter that already has an
    /// entry, including those registered in the static constructor.
    /// </summary>
    private static readonly Dictionary<RdmParameterId, DependentResponse> dependentResponses = new Dictionary<RdmParameterId, DependentResponse>();
    private readonly IRdmRunTimeModel rdmRunTimeModel;
    private bool disposed;

    static DependentResponseManager()
    {
        // Standard parameters are stored with manufacturer id 0. The four spectrum parameters
        // below are manufacturer-specific and stored with 5852.
        DependentResponseManager.AddDependentResponse(RdmParameterId.FixtureIdentifierControlClass, new RdmModelEventType[2]
        {
            RdmModelEventType.Changed,
            RdmModelEventType.Confirmed
        });
        DependentResponseManager.AddDependentResponse(RdmParameterId.LampNormalizedHours, RdmModelEventType.Confirmed);
        DependentResponseManager.AddDependentResponse(RdmParameterId.LampResetLifetimeTimer, RdmModelEventType.Confirmed);
        DependentResponseManager.AddDependentResponse(RdmParameterId.LampReplaceLevelEnable, RdmModelEventType.Confirmed);
        DependentResponseManager.AddDependentResponse(RdmParameterId.LampTimedMode, RdmModelEventType.Confirmed);
        DependentResponseManager.AddDependentResponse(RdmParameterId.PerceivedColor, new RdmModelEventType[2]
        {
            RdmModelEventType.Changed,
            RdmModelEventType.Confirmed
        });
        DependentResponseManager.AddDependentResponse(RdmParameterId.SetCurrentSpectrum, (ushort) 5852, RdmModelEventType.Confirmed);
        DependentResponseManager.AddDependentResponse(RdmParameterId.Spectrum1, (ushort) 5852, RdmModelEventType.Confirmed);
        DependentResponseManager.AddDependentResponse(RdmParameterId.Spectrum2, (ushort) 5852, RdmModelEventType.Confirmed);
        DependentResponseManager.AddDependentResponse(RdmParameterId.Spectrum3, (ushort) 5852, RdmModelEventType.Confirmed);
    }

    /// <summary>Creates a dependent response manager for a port.</summary>
    public DependentResponseManager(IRdmRunTimeModel rdmRunTimeModel)
    {
        this.rdmRunTimeModel = rdmRunTimeModel;
        // The handler stays subscribed until Dispose, so the model keeps this instance reachable
        // until then.
        this.rdmRunTimeModel.RdmAttributeChanged += new EventHandler<RdmModelAttributeChangedEventArgs>(this.OnRdmAttributeChanged);
    }

    /// <summary>Removes event handlers.</summary>
    public void Dispose()
    {
        if (this.disposed)
            return;
        this.disposed = true;
        // Removal works because a new delegate for the same method and target compares equal to
        // the one added.
        this.rdmRunTimeModel.RdmAttributeChanged -= new EventHandler<RdmModelAttributeChangedEventArgs>(this.OnRdmAttributeChanged);
    }

    /// <summary>Raised in response to a RdmModelAttributeChanged event.</summary>
    public event EventHandler<RdmIdentifier> SendResponse;

    public static void AddDependentResponse(RdmParameterId parameterId, RdmModelEventType eventType)
    {
        DependentResponseManager.AddDependentResponse(parameterId, (IEnumerable<RdmModelEventType>) new RdmModelEventType[1]
        {
            eventType
        });
    }

    public static void AddDependentResponse(RdmParameterId parameterId, IEnumerable<RdmModelEventType> eventTypes)
    {
        // Every access to the shared table takes this same lock.
        lock (DependentResponseManager.dependentResponses)
            DependentResponseManager.dependentResponses.Add(parameterId, new DependentResponse((ushort) 0, eventTypes));
    }

    public static void AddDependentResponse(RdmParameterId parameterId, ushort manufacturerId, RdmModelEventType eventType)
    {
        DependentResponseManager.AddDependentResponse(parameterId, manufacturerId, (IEnumerable<RdmModelEventType>) new RdmModelEventType[1]
        {
            eventType
        });
    }

    public static void AddDependentResponse(RdmParameterId parameterId, ushort manufacturerId, IEnumerable<RdmModelEventType> eventTypes)
    {
        // Valid ids run from 1 to 32767. The value 0 is what the overloads without a manufacturer
        // id store, so it is rejected here.
        if (manufacturerId < (ushort) 1 || manufacturerId > (ushort) 32767)
            throw new ArgumentOutOfRangeException(CXX.E(9990));
        lock (DependentResponseManager.dependentResponses)
            DependentResponseManager.dependentResponses.Add(parameterId, new DependentResponse(manufacturerId, eventTypes));
    }

    /// <summary>Remove dependent response for parameter.</summary>
    /// <param name="parameterId">The parameterId.</param>
    public static void RemoveDependentResponse(RdmParameterId parameterId) => DependentResponseManager.RemoveDependentResponse(parameterId, (ushort) 0);

    /// <summary>Remove dependent response for parameter.</summary>
    /// <param name="parameterId">The parameterId.</param>
    /// <param name="manufacturerId">The manufacturerId.</param>
    public static void RemoveDependentResponse(RdmParameterId parameterId, ushort manufacturerId)
    {
        lock (DependentResponseManager.dependentResponses)
        {
            DependentResponse dependentResponse;
            // Nothing is removed unless the stored manufacturer id matches. The one-argument
            // overload therefore only removes entries stored with 0.
            if (!DependentResponseManager.dependentResponses.TryGetValue(parameterId, out dependentResponse) || (int) dependentResponse.ManufacturerId != (int) manufacturerId)
                return;
            DependentResponseManager.dependentResponses.Remove(parameterId);
        }
    }

    public static bool HasDependentResponse(RdmParameterId parameterId, RdmModelEventType eventType)
    {
        return DependentResponseManager.HasDependentResponse(parameterId, (ushort) 0, eventType);
    }

    public static bool HasDependentResponse(
        RdmParameterId parameterId,
        ushort manufacturerId,
        RdmModelEventType eventType)
    {
        lock (DependentResponseManager.dependentResponses)
        {
            DependentResponse dependentResponse;
            // This returns true only when the entry exists, its manufacturer id matches and its
            // event types include eventType. For example, PerceivedColor with 0 and Changed
            // matches, but LampTimedMode with Changed does not.
            if (DependentResponseManager.dependentResponses.TryGetValue(parameterId, out dependentResponse))
                return (int) dependentResponse.ManufacturerId == (int) manufacturerId && dependentResponse.EventTypes.Contains(eventType);
        }
        return false;
    }

    private void OnRdmAttributeChanged(object sender, RdmModelAttributeChangedEventArgs e)
    {
        // Resolution order is the element's standard id, then its parent's, then the element's
        // manufacturer-specific id, then its parent's. The first hit decides which lookup is used.
        RdmAttributeBase modelElement = e.ModelElement;
        bool flag = false;
        RdmParameterId? nullable = RdmStaticDefs.GetRdmParameterIdByIdentifier(modelElement.Identifier);
        RdmParameterId? attributeByManufacturerSpecificIdentifier;
        if (nullable.HasValue)
        {
            attributeByManufacturerSpecificIdentifier = nullable;
        }
        else
        {
            nullable = RdmStaticDefs.GetRdmParameterIdByIdentifier(modelElement.Parent.Identifier);
            attributeByManufacturerSpecificIdentifier = (RdmParameterId?) nullable;
        }
        if (attributeByManufacturerSpecificIdentifier.HasValue)
        {
            // Standard ids are checked with manufacturer id 0.
            flag = DependentResponseManager.HasDependentResponse(attributeByManufacturerSpecificIdentifier.Value, e.EventType);
        }
        else
        {
            nullable = RdmStaticDefs.GetRdmParameterIdByManufacturerSpecificIdentifier(modelElement.Identifier);
            // If the manufacturer-specific lookup fails, the parent's manufacturer-specific
            // identifier is tried next.
            attributeByManufacturerSpecificIdentifier = nullable ?? RdmStaticDefs.GetRdmParameterIdByManufacturerSpecificIdentifier(modelElement.Parent.Identifier);
            if (attributeByManufacturerSpecificIdentifier.HasValue)
            {
                // Manufacturer-specific entries also need the manufacturer id from the element's
                // grandparent id. Without one, no response is raised.
                ushort? manufacturerId = modelElement.Parent.Parent.Id.ManufacturerId;
                if (manufacturerId.HasValue)
                    flag = DependentResponseManager.HasDependentResponse(attributeByManufacturerSpecificIdentifier.Value, manufacturerId.Value, e.EventType);
            }
        }
        if (!flag)
            return;
        // The id passed on comes from the event arguments' Parent.Parent, not from the model
        // element's.
        this.OnDependentAttributeChanged(e.Parent.Parent.Id);
    }

    private void OnDependentAttributeChanged(RdmModelElementId changedAttributeId)
    {
        // RdmModelHelper.M runs even when no fixture identifier can be derived and no event
        // follows.
        RdmModelHelper.M(changedAttributeId, this.rdmRunTimeModel, true);
        RdmIdentifier? fixtureIdentifier = changedAttributeId.ToFixtureIdentifier();
        if (!fixtureIdentifier.HasValue)
            return;
        this.OnSendResponse(fixtureIdentifier.Value);
    }

    private void OnSendResponse(RdmIdentifier rdmIdentifier)
    {
        // Copying the delegate keeps a concurrent unsubscribe from nulling it between the check
        // and the call.
        EventHandler<RdmIdentifier> sendResponse = this.SendResponse;
        if (sendResponse == null)
            return;
        sendResponse((object) this, rdmIdentifier);
    }

    private sealed class DependentResponse
    {
        private readonly ushort manufacturerId;
        private readonly ReadOnlyCollection<RdmModelEventType> eventTypes;

        public DependentResponse(ushort manufacturerId, IEnumerable<RdmModelEventType> eventTypes)
        {
            this.manufacturerId = manufacturerId;
            // ToList copies the event types, so later changes to the caller's sequence do not
            // alter the entry.
            this.eventTypes = new ReadOnlyCollection<RdmModelEventType>((IList<RdmModelEventType>) eventTypes.ToList<RdmModelEventType>());
        }

        public ushort ManufacturerId => this.manufacturerId;

        public ReadOnlyCollection<RdmModelEventType> EventTypes => this.eventTypes;
    }
}

/// <summary>Helpers to Base64-encode strings.</summary>
internal sealed class Base64Helper
{
    /// <summary>Converts a string to Base64 representation.</summary>
    /// <param name="s">The string.</param>
    /// <returns>The Base64 representation of the string.</returns>
    public static string ToBase64(string s)
    {
        // Null is treated as an empty string and gives an empty result.
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? ""));
    }

    /// <summary>Converts a string from Base64 representation.</summary>
    /// <param name="base64">The Base64 string.</param>
    /// <returns>The string.</returns>
    public static string FromBase64(string base64)
    {
        // Null decodes to an empty string. Input that is not valid Base64 makes
        // Convert.FromBase64String throw FormatException.
        byte[] bytes = Convert.FromBase64String(base64 ?? "");
        return Encoding.UTF8.GetString(bytes);
    }
}
