/*
 * Data port whose descriptor is narrowed to a dynamic port descriptor.
 */
namespace SympholightCore.Workflow.Model
{
    using SympholightCore.Workflow.Model.Descriptors;

    internal interface IDynamicDesignTimeDataPort : IDesignTimeDataPort
    {
        new DynamicPortDescriptor PortDescriptor { get; }
    }
}
