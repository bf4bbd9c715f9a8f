/*
 * Design-time block property for bool values; it adds nothing to the generic base beyond fixing
 * both descriptor type arguments to bool.
 */
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model {
	internal sealed class BoolDesignTimeBlockProperty : DesignTimeBlockProperty<bool> {
		public BoolDesignTimeBlockProperty(BlockPropertyDescriptor<bool, bool> propertyDescriptor, IDesignTimeBlock owner, bool initialValue) : base(propertyDescriptor, owner, initialValue) { }
	}
}
