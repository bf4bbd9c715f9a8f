/*
 * Design-time block property holding a DateTime; the day-time variant has the same shape,
 * differing only in class name.
 */
using System;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model {
	internal sealed class DateTimeDesignTimeBlockProperty : DesignTimeBlockProperty<DateTime> {
		public DateTimeDesignTimeBlockProperty(BlockPropertyDescriptor<DateTime, DateTime> propertyDescriptor, IDesignTimeBlock owner, DateTime initialValue) : base(propertyDescriptor, owner, initialValue) { }
	}
}
