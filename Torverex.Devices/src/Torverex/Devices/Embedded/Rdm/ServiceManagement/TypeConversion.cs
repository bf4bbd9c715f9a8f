/*
 * Translates between the parameter priorities stored on RDM elements and the priorities the
 * scheduler uses, and works out an element's effective priority. The static constructor fills two
 * dictionaries as mirror images through one helper, so each mapped pair can be looked up in either
 * direction. The two extension methods return null for any value outside the four mapped pairs.
 * GetElementPriorityTableValue starts from the element's own priority and replaces it with a
 * design-time setting from its parent device when one exists.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Rdm;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Embedded.Rdm.Data;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Embedded.Rdm.ServiceManagement
{
    internal static class TypeConversion
    {
        #region fields

        /// <summary>
        /// Written only by AddToPriorityConversion, which fills this table and its inverse together
        /// and so keeps them in step.
        /// </summary>
        private static Dictionary<RdmParameterPriority, RdmSchedulerPriority> s_priorityConversion;
        private static Dictionary<RdmSchedulerPriority, RdmParameterPriority> s_priorityInvConversion;

        #endregion

        #region constructor

        static TypeConversion()
        {
            s_priorityConversion = new Dictionary<RdmParameterPriority, RdmSchedulerPriority>();
            s_priorityInvConversion = new Dictionary<RdmSchedulerPriority, RdmParameterPriority>();

            // Four pairs. For example, Status converts to SecondRound and SecondRound converts
            // back to Status, while an unlisted value on either side converts to null.
            AddToPriorityConversion(RdmParameterPriority.RoundRobin, RdmSchedulerPriority.EveryRound);
            AddToPriorityConversion(RdmParameterPriority.Status, RdmSchedulerPriority.SecondRound);
            AddToPriorityConversion(RdmParameterPriority.EventSettings, RdmSchedulerPriority.FifthRound);
            AddToPriorityConversion(RdmParameterPriority.InstantOnce, RdmSchedulerPriority.InstantOnce);
        }
        #endregion

        #region public methods

        /// <summary>
        /// Throws for a null element. Example: an element whose own Priority is RoundRobin, with an
        /// entry for its Identifier holding Status in its parent device's design-time priority
        /// settings, returns Status. With no design-time device or no entry, it returns RoundRobin.
        /// </summary>
        public static RdmParameterPriority GetElementPriorityTableValue(RdmElement rdmElement)
        {
            if (rdmElement == null)
            {
                throw new ArgumentNullException(@"rdmElement");
            }

            RdmParameterPriority schedulingPriority = rdmElement.Priority;
            // Casts the parent's id to IRdmTopologyElementId, so Parent must be non-null and its
            // id of that type. A parent that yields no fixture identifier leaves the element's own
            // priority in place.
            RdmIdentifier? parentIdentifier = ((IRdmTopologyElementId) rdmElement.Parent.Id).ToFixtureIdentifier();
            if (parentIdentifier != null)
            {
                RdmDesignTimeDevice rdmDesignTimeDevice = rdmElement.RdmModelManager.DesignTimeModel.GetDesignTimeDevice(parentIdentifier.Value);
                RdmDesignTimePrioritySetting modifier;
                if (rdmDesignTimeDevice != null &&
                    rdmDesignTimeDevice.ReadOnlyPrioritySettings.TryGetValue(rdmElement.Identifier, out modifier))
                {
                    schedulingPriority = modifier.Priority;
                }
            }

            return schedulingPriority;
        }


        /// <summary>
        /// Converts RdmParameterPriority into RdmSchedulerPriority
        /// </summary>
        /// <returns>
        /// It returns a nullable value of RdmSchedulerPriority
        /// </returns>
        public static RdmSchedulerPriority? CastToRdmSchedulerPriority(this RdmParameterPriority rdmParameterPriority)
        {
            RdmSchedulerPriority rdmSchedulerPriority;

            if (s_priorityConversion.TryGetValue(rdmParameterPriority, out rdmSchedulerPriority))
            {
                return rdmSchedulerPriority;
            }
            return null;
        }

        /// <summary>
        /// Converts RdmSchedulerPriority into RdmParameterPriority
        /// </summary>
        /// <returns>
        /// It returns a nullable value of RdmParameterPriority
        /// </returns>
        public static RdmParameterPriority? CastToRdmParameterPriority(this RdmSchedulerPriority rdmSchedulerPriority)
        {
            RdmParameterPriority rdmParameterPriority;

            if (s_priorityInvConversion.TryGetValue(rdmSchedulerPriority, out rdmParameterPriority))
            {
                return rdmParameterPriority;
            }

            return null;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Adds cast rules for RdmScheduler conversion
        /// </summary>
        private static void AddToPriorityConversion(RdmParameterPriority rdmParameterPriority, RdmSchedulerPriority rdmSchedulerPriority)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so a new pair that
            // reuses either side fails during static initialization, which surfaces as a
            // TypeInitializationException on first use of the class.
            s_priorityInvConversion.Add(rdmSchedulerPriority, rdmParameterPriority);
            s_priorityConversion.Add(rdmParameterPriority, rdmSchedulerPriority);
        }

        #endregion
    }
}
