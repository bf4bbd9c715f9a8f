/*
 * Maps parameter priorities to scheduler rounds and back through two dictionaries filled in pairs,
 * and resolves an element's effective priority. That priority is the element's own value, unless
 * the design-time model holds a setting for it.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Rdm.Enum;
using Torverex.Devices.Rdm.Logic.Scheduler;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.DesignTimeModel;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace A
{
	internal static class RdmSchedulerPriorityMapper
	{
		private static readonly Dictionary<RdmParameterPriority, RdmSchedulerPriority> schedulerPriorities;
		private static readonly Dictionary<RdmSchedulerPriority, RdmParameterPriority> parameterPriorities;

		static RdmSchedulerPriorityMapper()
		{
			schedulerPriorities = new Dictionary<RdmParameterPriority, RdmSchedulerPriority>();
			parameterPriorities = new Dictionary<RdmSchedulerPriority, RdmParameterPriority>();

			Register(RdmParameterPriority.Initial, RdmSchedulerPriority.EveryRound);
			Register(RdmParameterPriority.Normal, RdmSchedulerPriority.SecondRound);
			Register(RdmParameterPriority.Low, RdmSchedulerPriority.FifthRound);
			Register(RdmParameterPriority.Instant, RdmSchedulerPriority.InstantOnce);
		}

		public static RdmParameterPriority GetPriority(RdmElement element)
		{
			if (element == null)
				throw new ArgumentNullException("An excepted null instance was sent from the Rdm model element as an argument to an RdmParameterPriority instance.");

			var priority = element.Priority;

			// From hereby, get the rdm design time model prio value, if exists
			var fixtureIdentifier = element.Parent.RdmModelElementId.ToFixtureIdentifier();
			// Without a fixture identifier for the parent, the element's own priority stands.
			if (!fixtureIdentifier.HasValue) return priority;
			var device = element.RdmModelManager.DesignTimeModel.GetDesignTimeDevice(fixtureIdentifier.Value);
			RdmDesignTimePrioritySetting setting;
			// The design-time setting wins only when the device exists and has an entry for this
			// element's identifier.
			if (device != null && device.ReadOnlyPrioritySettings.TryGetValue(element.Identifier, out setting))
				priority = setting.Priority;

			return priority;
		}
		public static RdmSchedulerPriority? ToSchedulerPriority(this RdmParameterPriority priority)
		{
			RdmSchedulerPriority schedulerPriority;
			// Values outside the four registered pairs map to null.
			return schedulerPriorities.TryGetValue(priority, out schedulerPriority) ? schedulerPriority : (RdmSchedulerPriority?) null;
		}

		public static RdmParameterPriority? ToParameterPriority(this RdmSchedulerPriority priority)
		{
			RdmParameterPriority parameterPriority;
			return parameterPriorities.TryGetValue(priority, out parameterPriority) ? parameterPriority : (RdmParameterPriority?) null;
		}

		private static void Register(RdmParameterPriority parameterPriority, RdmSchedulerPriority schedulerPriority)
		{
			// Both directions are added together, so each priority may appear once per side. A
			// duplicate makes Add throw inside the static constructor, which leaves the type
			// unusable.
			parameterPriorities.Add(schedulerPriority, parameterPriority);
			schedulerPriorities.Add(parameterPriority, schedulerPriority);
		}
	}
}
