/*
 * A typed block property for an optional double, so null is a valid value. It passes the
 * descriptor, owning block and starting value unchanged to DesignTimeBlockProperty<double?>.
 */
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model {
    internal sealed class NullableDoubleDesignTimeBlockProperty : DesignTimeBlockProperty<double?> {
        public NullableDoubleDesignTimeBlockProperty(BlockPropertyDescriptor<double?, double?> propertyDescriptor,
                                                     IDesignTimeBlock owner,
                                                     double? initialValue)
            : base(propertyDescriptor, owner, initialValue) { }
    }
}
