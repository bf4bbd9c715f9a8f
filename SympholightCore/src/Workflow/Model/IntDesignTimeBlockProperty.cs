/*
 * A typed block property holding a 32-bit integer. It passes the descriptor, owning block and
 * starting value unchanged to DesignTimeBlockProperty<int>.
 */
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model {
    internal sealed class IntDesignTimeBlockProperty : DesignTimeBlockProperty<int> {
        public IntDesignTimeBlockProperty(BlockPropertyDescriptor<int, int> propertyDescriptor,
                                            IDesignTimeBlock owner,
                                            int initialValue) : base(propertyDescriptor, owner, initialValue) { }
    }
}
