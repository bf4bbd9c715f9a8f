namespace SympholightCore.Workflow.Model
{
    /// <summary>
    /// A design-time data port whose data type is fixed by its descriptor.
    /// </summary>
    public interface ISingleTypeDesignTimeDataPort : IDesignTimeDataPort
    {
    }
}
