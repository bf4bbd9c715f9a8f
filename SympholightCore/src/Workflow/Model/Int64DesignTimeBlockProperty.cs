/*
 * A typed block property holding a 64-bit integer. It passes the descriptor, owning block and
 * starting value unchanged to DesignTimeBlockProperty<long>.
 */
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model {
    internal sealed class Int64DesignTimeBlockProperty : DesignTimeBlockProperty<long> {
        public Int64DesignTimeBlockProperty(BlockPropertyDescriptor<long, long> propertyDescriptor,
                                            IDesignTimeBlock owner,
                                            long initialValue) : base(propertyDescriptor, owner, initialValue) { }
    }
}
