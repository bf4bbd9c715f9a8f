/*
 * Maps parameter priorities to scheduler priorities and finds the priority that currently applies
 * to an RDM element. The mapping table is filled once in the static constructor.
 * GetCurrentPriority starts from the element's own priority and replaces it with a design-time
 * setting when the parent's id resolves to a design-time device that has an entry for the element.
 * ToSchedulerPriority then turns that value into a scheduler priority.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using System;
using System.Collections.Generic;

namespace Torverex.Devices.Rdm.Logic
{
    internal static class RdmParameterPriorityMapper
    {
        /// <summary>
        /// Holds exactly three entries, Always, Often and Rare, set in the static constructor.
        /// </summary>
        private static readonly Dictionary<RdmParameterPriority, RdmSchedulerPriority> _toSchedulerPrioMapping;

        static RdmParameterPriorityMapper()
        {
            _toSchedulerPrioMapping = new Dictionary<RdmParameterPriority, RdmSchedulerPriority>();
            RegisterPriorityMapping(RdmParameterPriority.Always, RdmSchedulerPriority.EveryRound);
            RegisterPriorityMapping(RdmParameterPriority.Often, RdmSchedulerPriority.SecondRound);
            RegisterPriorityMapping(RdmParameterPriority.Rare, RdmSchedulerPriority.FifthRound);
        }

        #region Public Methods

        /// <summary>
        /// For example, an element whose own priority is Rare but whose design-time device lists it
        /// as Always returns Always; without a fixture id or a matching entry, it returns Rare.
        /// </summary>
        public static RdmParameterPriority GetCurrentPriority(RdmElement rdmElement)
        {
            if (rdmElement == null)
            {
                throw new ArgumentNullException(nameof(rdmElement));
            }
            
            RdmParameterPriority priority = rdmElement.Priority;

            var id = rdmElement.Parent.Id.ToFixtureIdentifier();

            if (id != null)
            {
                var designTimeDevice = rdmElement.RdmModelManager.DesignTimeModel.GetDesignTimeDevice((RdmIdentifier)id);

                if (designTimeDevice != null && designTimeDevice
                        .ReadOnlyPrioritySettings
                        .TryGetValue(
                            rdmElement.Identifier,
                            out var rdm))
                {
                    priority = rdm.Priority;
                }
            }
            
            return priority;
        }

        /// <summary>
        /// Returns null for any parameter priority without an entry, so callers must handle the
        /// missing value.
        /// </summary>
        public static RdmSchedulerPriority? ToSchedulerPriority(this RdmParameterPriority prio)
        {
            return _toSchedulerPrioMapping.TryGetValue(prio, out RdmSchedulerPriority schedulerPrio)
                ? schedulerPrio
                : null;
        }
        #endregion

        #region Private methods
        private static void RegisterPriorityMapping(RdmParameterPriority parameterPriority,
            RdmSchedulerPriority schedulerPriority)
        {
            // Dictionary.Add throws on a duplicate key, so each parameter priority can be
            // registered only once.
            _toSchedulerPrioMapping.Add(parameterPriority, schedulerPriority);
        }
        #endregion
    }
}
