/*
 * Design-time block property also holding a DateTime, built exactly like the DateTime variant but
 * as a separate sealed class.
 */
using System;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model {
	internal sealed class DayTimeDesignTimeBlockProperty : DesignTimeBlockProperty<DateTime> {
		public DayTimeDesignTimeBlockProperty(BlockPropertyDescriptor<DateTime, DateTime> propertyDescriptor, IDesignTimeBlock owner, DateTime initialValue) : base(propertyDescriptor, owner, initialValue) { }
	}
}
