namespace Torverex.Contracts.Workflow
{
    /// <summary>
    /// Represents a property of a runtime block.
    /// </summary>
    public interface IRuntimeBlockProperty
    {
    }
}
