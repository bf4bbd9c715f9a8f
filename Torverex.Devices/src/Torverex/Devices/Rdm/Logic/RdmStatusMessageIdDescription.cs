/*
 * Pairs an RdmStatusMessageId with a description string, and holds a fixed list of such pairs that
 * the static constructor fills once. FindPredefinedStatusId searches that list. Instances never
 * change after construction, compare equal when both id and description match, and Clone produces
 * a new instance with the same two values.
 */
using Torverex.Devices.Rdm.Enum;
using System.Collections.Generic;
using System.Linq;

namespace Torverex.Devices.Rdm.Logic
{
    public sealed class RdmStatusMessageIdDescription
    {
        #region Fields

        /// <summary>
        /// Filled once by the static constructor and not changed elsewhere in this class; lookups
        /// search it in insertion order.
        /// </summary>
        private static readonly List<RdmStatusMessageIdDescription> PredefinedDescriptions;
        private readonly Torverex.Devices.Rdm.Enum.RdmStatusMessageId statusMessageId;
        private readonly string description;

        #endregion

        #region .Ctors

        /// <summary>
        /// Runs before the type is first used, so FindPredefinedStatusId always sees the full list.
        /// If an id were added twice, the earlier entry would be the one found.
        /// </summary>
        static RdmStatusMessageIdDescription()
        {
            PredefinedDescriptions = new List<RdmStatusMessageIdDescription>();
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.CalFail, A.LFD.K(19818)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.SensNotFound, A.LFD.K(19861)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.SensAlwaysOn, A.LFD.K(19900)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.LampDoused, A.LFD.K(19939)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.LampStrike, A.LFD.K(19962)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.OverTemp, A.LFD.K(20005)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.UnderTemp, A.LFD.K(20076)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.SensOutRange, A.LFD.K(20149)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.OverVoltagePhase, A.LFD.K(20194)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.UnderVoltagePhase, A.LFD.K(20255)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.OverCurrent, A.LFD.K(20318)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.UnderCurrent, A.LFD.K(20379)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.Phase, A.LFD.K(20442)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.PhaseError, A.LFD.K(20493)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.Amps, A.LFD.K(20524)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.Volts, A.LFD.K(20539)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.DimSlotOccupied, A.LFD.K(20556)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.BreakerTrip, A.LFD.K(20575)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.Watts, A.LFD.K(20606)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.DimFailure, A.LFD.K(20623)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.DimPanic, A.LFD.K(20652)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.Ready, A.LFD.K(20673)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.NotReady, A.LFD.K(20690)));
            PredefinedDescriptions.Add(new RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId.LowFluid, A.LFD.K(20715)));
        }

        /// <summary>
        /// Public, so callers can create pairs outside the predefined list; such instances are not
        /// added to it.
        /// </summary>
        public RdmStatusMessageIdDescription(Torverex.Devices.Rdm.Enum.RdmStatusMessageId statusMessageId, string description)
        {
            this.statusMessageId = statusMessageId;
            this.description = description;
        }

        #endregion

        public Torverex.Devices.Rdm.Enum.RdmStatusMessageId Id
        {
            get { return statusMessageId; }
        }

        public string Description
        {
            get { return description; }
        }

        #region Methods

        /// <summary>
        /// Linear search that returns null for an id with no predefined entry.
        /// </summary>
        public static RdmStatusMessageIdDescription FindPredefinedStatusId(Torverex.Devices.Rdm.Enum.RdmStatusMessageId id)
        {
            return PredefinedDescriptions.FirstOrDefault(a => a.Id == id);
        }

        #endregion

        /// <summary>
        /// Both id and description must match. The description comparison is ordinal and
        /// case-sensitive, and two null descriptions count as equal.
        /// </summary>
        public bool Equals(RdmStatusMessageIdDescription other)
        {
            return Id == other.Id && string.Equals(Description, other.Description);
        }

        #region Object Overrides

        /// <summary>
        ///     Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <returns>
        ///     true if <paramref name="obj" /> and this instance are the same type and represent the same value; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current instance. </param>
        public override bool Equals(object obj)
        {
            // Identical references are equal without any field comparison.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The 'as' cast yields null both for a null obj and for other types, which makes the
            // result false.
            var other = obj as RdmStatusMessageIdDescription;
            return other != null && other.Equals(this);
        }

        /// <summary>
        ///     Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        ///     A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same two fields that Equals compares, so equal instances share a hash.
                // An id with numeric value 3 contributes 3 * 397 = 1191, which is XORed with the
                // description's hash, or with 0 when the description is null.
                return (((ushort)Id) * 397) ^ (Description != null ? Description.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// The copy equals the original under Equals but is a different reference.
        /// </summary>
        public RdmStatusMessageIdDescription Clone()
        {
            return new RdmStatusMessageIdDescription(Id, Description);
        }

        #endregion
    }
}
