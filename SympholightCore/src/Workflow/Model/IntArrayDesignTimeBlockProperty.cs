/*
 * A typed block property holding an int array. It passes the descriptor, owning block and starting
 * array unchanged to DesignTimeBlockProperty<int[]>.
 */
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model {
    internal sealed class IntArrayDesignTimeBlockProperty : DesignTimeBlockProperty<int[]> {
        public IntArrayDesignTimeBlockProperty(BlockPropertyDescriptor<int[], int[]> propertyDescriptor,
                                            IDesignTimeBlock owner,
                                            int[] initialValue) : base(propertyDescriptor, owner, initialValue) { }
    }
}
