/*
 * Design-time block property for byte values; it adds nothing to the generic base beyond fixing
 * both descriptor type arguments to byte.
 */
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model {
	internal sealed class ByteDesignTimeBlockProperty : DesignTimeBlockProperty<byte> {
		public ByteDesignTimeBlockProperty(BlockPropertyDescriptor<byte, byte> propertyDescriptor, IDesignTimeBlock owner, byte initialValue) : base(propertyDescriptor, owner, initialValue) { }
	}
}
