/*
 * Design-time block property for char values; it adds nothing to the generic base beyond fixing
 * both descriptor type arguments to char.
 */
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model {
	internal sealed class CharDesignTimeBlockProperty : DesignTimeBlockProperty<char> {
		public CharDesignTimeBlockProperty(BlockPropertyDescriptor<char, char> propertyDescriptor, IDesignTimeBlock owner, char initialValue) : base(propertyDescriptor, owner, initialValue) { }
	}
}
